/*
 * Destroys views that leave a Prism region. Once attached, the behavior watches the region's view
 * collection. Each view that is removed or replaced goes to Prism's MvvmHelpers, which calls
 * Destroy on the view and on its view model wherever either implements IDestructible.
 */
using System;

using Prism.Navigation;
using Prism.Regions;
using Prism.Common;

using at2.DotNet;

namespace Ralvirix.Environment.Mvvm
{
    public class WorkingDestructibleRegionBehavior
        : RegionBehavior
    {
        public const string BehaviorKey = "WorkingDestructibleRegionBehavior";


        public WorkingDestructibleRegionBehavior()
        {
        }

        protected override void OnAttach()
        {
            Region.Views.CollectionChanged += Views_CollectionChanged;
        }

        private void Views_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Replace and Remove are the actions whose OldItems list the views leaving the region;
            // other actions are passed over.
            if (
                (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
                ||
                (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
                )
            {
                foreach (var itOldItem in e.OldItems)
                {
                    this.InvokeDestroy(itOldItem);
                }
            }
        }

        protected void InvokeDestroy(object pOn)
        {
            // Wrapped as an Action<IDestructible> so the helper can apply it to both the view and
            // its DataContext.
            Action<IDestructible> vAction = (IDestructible destructible) =>
            {
                destructible.Destroy();
            };

            MvvmHelpers.ViewAndViewModelAction(pOn, vAction);
        }
    }
}
