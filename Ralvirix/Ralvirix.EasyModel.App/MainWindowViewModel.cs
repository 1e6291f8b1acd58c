/*
 * Backs the main window with its title, its commands, the close check and a progress overlay for
 * blocking operations. BlockingOperation events, received on the UI thread, raise a progress
 * target, and a 40 ms tick moves the shown progress toward it and collapses the overlay once it
 * passes 0.99. Overlay visibility sets MainEnabled, and MainEnabled decides whether MainEffect
 * blurs the main content. The tick subscription made in the constructor is removed in Destroy.
 */
using System;
using System.Linq;

using System.Collections.Generic;

using System.Windows;


using System.ComponentModel;
using System.Windows.Media.Effects;
using System.Windows.Threading;

using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using Prism.Commands;


using Ralvirix.Environment.Mvvm;
using Ralvirix.Environment.Events;

using at2.DotNet;
using at2.DotNet.Windows;
using Prism;
using Ralvirix.Models;
using Ralvirix.Views;
using Ralvirix.UiShared;

namespace Ralvirix.EasyModel.App
{
    //*******************************
    public class MainWindowViewModel : ViewModelBase
    //*******************************
    {
        //*******************************
        public Effect MainEffect
        //*******************************
        {
            // Computed from MainEnabled rather than stored, so OnMainEnabledChanged has to raise
            // its change; while the main content is disabled it returns the blur of radius 8,
            // otherwise null for no effect.
            get
            {
                if (MainEnabled)
                    return null;
                else
                    return _MainEffect;
            }
        }


        //*******************************
        private void OnMainEnabledChanged()
        //*******************************
        {
            RaisePropertyChanged("MainEffect");
        }


        //*******************************
        public string Title
        //*******************************
        {
            get
            {
                // Built on each read from the assembly's product name and version, e.g. product
                // "EasyModel" with version "1.2.0" gives "EasyModel Upload 1.2.0".
                return AssemblyExtensions.GetApplicationInfo().ProductName + " Upload " + AssemblyExtensions.GetApplicationInfo().ProductVersion;
            }
        }
        

        //*******************************
        public DelegateCommand ShowColorPaletteCommand
        //*******************************
        {
            get
            {
                // Created once on first access and reused; each execution opens a new
                // ColorPaletteWindow.
                return showColorPaletteCommand
                    ?? (showColorPaletteCommand = new DelegateCommand(() => { new ColorPaletteWindow().Show(); }));
            }
        }

        //*******************************
        public DelegateCommand<eShortcut?> CmdShortcut
        //*******************************
        {
            get
            {
                // Created lazily like the other commands; the nullable parameter lets a binding
                // pass no shortcut, which Shortcut then rejects.
                return _CmdShortcut
                    ?? (_CmdShortcut = new DelegateCommand<eShortcut?>(Shortcut));
            }
        }


        //*******************************
        public bool MainEnabled
        //*******************************
        {
            get => _MainEnabled;
            // The setter is protected; OnBlockingVisibilityChanged sets it, so the blur follows
            // the overlay.
            protected set => SetProperty(ref _MainEnabled, value, OnMainEnabledChanged);
        }
        

        //*******************************
        public Visibility BlockingVisibility
        //*******************************
        {
            get => _BlockingVisibility;
            protected set => SetProperty(ref _BlockingVisibility, value, OnBlockingVisibilityChanged);
        }


        //*******************************
        public string BlockingDescription
        //*******************************
        {
            get => _BlockingDescription;
            protected set => SetProperty(ref _BlockingDescription, value);
        }

        
        //*******************************
        private void OnBlockingVisibilityChanged()
        //*******************************
        {
            // The main content is enabled exactly when the overlay is not Visible, so Hidden
            // counts as enabled as well as Collapsed.
            MainEnabled = BlockingVisibility != Visibility.Visible;
        }


        //*******************************
        public double BlockingOperationProgress
        //*******************************
        {
            get => _BlockingOperationProgress;
            protected set => SetProperty(ref _BlockingOperationProgress, value);
        }


        //*******************************
        private void Shortcut(eShortcut? obj)
        //*******************************
        {
            try
            {
                // A null shortcut fails this Require and is reported through DealMessageError, and
                // nothing is published.
                ExceptionErrorHandling.Require(obj != null, "shortcut not null");
                _EventAggregator.GetEvent<UiShared.ShortcutEvent>().Publish((eShortcut)obj);
            }
            catch (Exception ex)
            {
                ExceptionErrorHandling.DealMessageError(ex);
            }
        }


        //*******************************
        public DelegateCommand CmdHome
        //*******************************
        {
            get
            {
                return _CmdHome
                    ?? (_CmdHome = new DelegateCommand(Home));
            }
        }


        //*******************************
        protected virtual void Home()
        //*******************************
        {
            _EventAggregator.GetEvent<Homesick>().Publish();
        }


        //*******************************
        public MainWindowViewModel(IDialogService dialogService, IRegionManager regionManager, IEventAggregator eventAggregator)
        //*******************************
        {
            _DialogueService    = dialogService;
            _RegionManager      = regionManager;
            _EventAggregator    = eventAggregator;

            // ThreadOption.UIThread lets the handler set bound properties even when an operation
            // reports from a worker thread.
            _EventAggregator.GetEvent<BlockingOperation>().Subscribe(OnBlockingOperation, ThreadOption.UIThread);


            // The 40 ms tick animates the progress bar; Destroy removes it with the same handler
            // and interval.
            SingletonBase<TickProvider>.Instance.Add(OnTick, TickProvider.INTERVAL_40_MS);
        }


        //*******************************
        private void OnTick(object sender, EventArgs e)
        //*******************************
        {
            // Lerp with factor 0.2 moves the shown progress toward the target on each tick; the
            // overlay collapses only once the shown value passes 0.99, so a target at or below
            // 0.99 keeps it up.
            BlockingOperationProgress = BlockingOperationProgress.Lerp(_BlockingOperationProgressTarget, 0.2);

            if (BlockingOperationProgress > 0.99)
            {
                BlockingVisibility = Visibility.Collapsed;
            }
        }


        //*******************************
        private void OnBlockingOperation(ProgressUpdateValueBase obj)
        //*******************************
        {
            // The target only rises, so a late report with a smaller fraction cannot move the bar
            // back. This runs before the reset below, so a new operation's 0 report first keeps
            // the old target, e.g. 1.0, and the reset then lowers it to 0.05.
            _BlockingOperationProgressTarget = Math.Max(_BlockingOperationProgressTarget, obj.FractionDone);

            // A fraction of zero or less starts a new operation: the overlay is shown, the bar
            // restarts at 0, and the 0.05 target gives it visible motion from the first tick.
            if (obj.FractionDone <= 0f)
            {
                BlockingVisibility = Visibility.Visible;
                BlockingOperationProgress = 0;
                _BlockingOperationProgressTarget = 0.05;
            }

            // Only text reports with a non-empty description change the label; other reports keep
            // the previous text. Example: "Saving" is shown as "Saving ...".
            if (string.IsNullOrEmpty((obj as ProgressUpdateValue_Text)?.StateDescription))
                return;

            BlockingDescription = $"{((ProgressUpdateValue_Text)obj).StateDescription} ...";
        }


        //*******************************
        public void OnClosing
        //*******************************
        (
            object                  sender,
            CancelEventArgs         e
        )
        {
            // TryQuit subscribers can veto the close through lArgs; the window stays open when
            // Allow is false after publishing.
            var lArgs = new TryQuitArgs();
            _EventAggregator.GetEvent<TryQuit>().Publish(lArgs);

            if (!lArgs.Allow)
                e.Cancel = true;
        }


        //*******************************
        public override void Destroy()
        //*******************************
        {
            // Removes the tick added in the constructor, so the TickProvider singleton no longer
            // calls into this view model.
            SingletonBase<TickProvider>.Instance.Remove(OnTick, TickProvider.INTERVAL_40_MS);

            base.Destroy();
        }


        //*******************************
        private Effect _MainEffect = new BlurEffect() { Radius = 8 };


        bool _MainEnabled = true;

        Visibility _BlockingVisibility = Visibility.Collapsed;


        string _BlockingDescription = "";
        double _BlockingOperationProgress;
        /// <summary>
        /// Goal value for BlockingOperationProgress, raised by OnBlockingOperation and followed by
        /// OnTick.
        /// </summary>
        double _BlockingOperationProgressTarget;
        int _BlockingOperationNesting;
        private DelegateCommand showColorPaletteCommand;
        private DelegateCommand<eShortcut?> _CmdShortcut;
        private DelegateCommand _CmdHome;

        protected IDialogService _DialogueService;
        protected IRegionManager _RegionManager;
        protected IEventAggregator _EventAggregator;
    }
}
