/*
 * Hosts a Prism region in a WPF TabControl by copying views added to or removed from the region
 * into the control's Items. CreateRegion returns a single-active region, so at most one view in it
 * is active at a time, matching one selected tab.
 */
using Prism.Regions;
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace Ralvirix.RegionAdapters
{
    public class TabControlRegionAdapter : RegionAdapterBase<TabControl>
    {
        public TabControlRegionAdapter(IRegionBehaviorFactory factory) :
            base(factory)
        {

        }

        protected override void Adapt(IRegion region, TabControl regionTarget)
        {
            if (region == null)
            {
                throw new ArgumentNullException("region");
            }

            if (regionTarget == null)
            {
                throw new ArgumentNullException("regionTarget");
            }

            // Only Add and Remove notifications are handled; other collection actions change
            // nothing in the tab control.
            region.Views.CollectionChanged += delegate (object s, NotifyCollectionChangedEventArgs e)
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    // Views must themselves be TabItem objects; any other view type makes this
                    // cast throw InvalidCastException.
                    foreach (TabItem item in e.NewItems)
                    {
                        regionTarget.Items.Add(item);
                    }
                }
                else if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    foreach (TabItem item in e.OldItems)
                    {
                        regionTarget.Items.Remove(item);
                    }
                }
            };
        }

        protected override IRegion CreateRegion()
        {
            return new SingleActiveRegion();
        }
    }
}
