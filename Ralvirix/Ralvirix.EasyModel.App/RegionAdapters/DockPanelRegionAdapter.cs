/*
 * Lets a Prism region be hosted by a WPF DockPanel by mirroring views added to or removed from the
 * region as children of the panel. Adapt subscribes once to the region's view collection.
 * CreateRegion makes every view in the region active at the same time, which suits a panel that
 * shows all its children together.
 */
using Prism.Regions;
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace Ralvirix.RegionAdapters
{
    public class DockPanelRegionAdapter : RegionAdapterBase<DockPanel>
    {
        public DockPanelRegionAdapter(IRegionBehaviorFactory factory) :
            base(factory)
        {

        }

        protected override void Adapt(IRegion region, DockPanel regionTarget)
        {
            if (region == null)
            {
                throw new ArgumentNullException("region");
            }

            if (regionTarget == null)
            {
                throw new ArgumentNullException("regionTarget");
            }

            // Only Add and Remove actions are mirrored; Replace, Move and Reset leave the panel's
            // children unchanged. Each view must be a FrameworkElement or the cast in the loop
            // throws.
            region.Views.CollectionChanged += delegate (object s, NotifyCollectionChangedEventArgs e)
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    foreach (FrameworkElement element in e.NewItems)
                    {
                        regionTarget.Children.Add(element);
                    }
                }
                else if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    foreach (FrameworkElement element in e.OldItems)
                    {
                        regionTarget.Children.Remove(element);
                    }
                }
            };
        }

        protected override IRegion CreateRegion()
        {
            return new AllActiveRegion();
        }
    }
}
