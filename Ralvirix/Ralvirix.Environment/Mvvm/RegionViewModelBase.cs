using System;
using System.Windows;

using Prism.Regions;

using at2.DotNet;

namespace Ralvirix.Environment.Mvvm
{
    /// <summary>
    /// This ViewModelBase should be used for anything that is to be shown into a Region and not a Window.
    /// </summary>
    public class RegionViewModelBase
        : ViewModelBase
        , INavigationAware
        , IConfirmNavigationRequest
    {
        private bool _HasNavigationError;
        public bool HasNavigationError
        {
            get => _HasNavigationError;
            protected set => SetProperty(ref _HasNavigationError, value);
        }

        [Obsolete("this should only be called by Prism, not manually.")]
        public virtual void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // After a failed OnNavigatedTo the subclass never saw a successful arrival, so its
            // leave handler is skipped too.
            if (HasNavigationError == false)
            {
                this.OnNavigatedFromSafe(navigationContext);
            }
        }

        [Obsolete("this should only be called by Prism, not manually.")]
        public virtual void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Any exception thrown by PrepareNavigatingTo or OnNavigatedToSafe is caught here, so
            // navigation itself does not throw.
            try
            {
                this.PrepareNavigatingTo(navigationContext);
                // Reset only after PrepareNavigatingTo succeeds, so a throw there leaves the flag
                // set below.
                HasNavigationError = false;
                this.OnNavigatedToSafe(navigationContext);
            }
            catch (Exception anException)
            {
                HasNavigationError = true;
                ExceptionErrorHandling.MessageError("Region signalled disallowed navigation");
                // The user sees the German message that this area cannot be navigated to at the
                // moment.
                MessageBox.Show("In diesen Bereich kann aktuell nicht navigiert werden.");
                ExceptionErrorHandling.DealMessageError(anException);
            }
        }

        public virtual bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Always true, so Prism reuses an existing instance of this view instead of creating a
            // new one.
            return true;
        }

        #region Protected Methods

        /// <summary>Can be overriden instead of OnNavigatedTo to avoid having to call base.OnNavigatedTo(navigationContext);</summary>
        /// <param name="navigationContext"></param>
        protected virtual void OnNavigatedToSafe(NavigationContext navigationContext)
        {
        }
        /// <summary>Can be overriden instead of OnNavigatedFrom to avoid having to call base.OnNavigatedFrom(navigationContext);</summary>
        /// <param name="navigationContext"></param>
        protected virtual void OnNavigatedFromSafe(NavigationContext navigationContext)
        {
        }
        /// <summary>
        /// Gets invoked before OnNavigatedTo(NavigationContext navigationContext)
        /// </summary>
        /// <param name="navigationContext"></param>
        protected virtual void PrepareNavigatingTo(NavigationContext navigationContext)
        {
        }

        #endregion Protected Methods

        #region IConfirmNavigationRequest impl

        public virtual void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            // Always confirms, so navigating away is never blocked unless a subclass overrides
            // this.
            continuationCallback(true);
        }

        #endregion
    }
}
