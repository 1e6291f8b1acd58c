/*
 * Runs an application update inside a Prism dialog. The caller passes an updater and a target
 * version as dialog parameters; OnDialogOpened checks both and starts the update command at once,
 * or skips the update if anything there fails. While the update runs, progress reports set
 * Progress and OperationName, both commands are disabled and the dialog refuses to close.
 * Afterwards the dialog closes with Yes, or with Ignore when skipped.
 */
using at2.DotNet;
using at2.DotNetExtensions.Windows.Mvvm;
using at2.DotNetExtensions.Windows.Prism;
using at2.Update;
using at2.Update.Implementations;
using at2.Update.Interfaces;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System;
using System.Net.Http;
using System.Threading.Tasks;


namespace Ralvirix.ViewModels
{
    public class UpdateViewModel  : Ralvirix.Environment.Mvvm.ViewModelBase, IDialogAware
    {

        #region constants
        /// <summary>
        /// Parameter keys the opening code must use when passing the updater and the target
        /// version.
        /// </summary>
        public const string PARAMETER_UPDATER = "updater";
        public const string PARAMETER_TARGET_VERSION = "version";
        #endregion

        #region fields
        protected HttpClient _HttpClient;
        protected IUpdater<Version_UriAndPath> _Updater;
        private DelegateCommand _CmdStartUpdate = null;
        private DelegateCommand _CmdSkipUpdate = null;
        private double _Progress;
        private string _OperationName;
        private Version_UriAndPath _TargetVersion;
        private bool _UpdateRunning = false;
        #endregion 

        #region commands
        /// <summary>
        /// Both commands are created lazily on first access and can execute only while no update is
        /// running.
        /// </summary>
        public DelegateCommand CmdStartUpdate => _CmdStartUpdate ?? (_CmdStartUpdate = new DelegateCommand(ExecCmdStartUpdate, UpdateNotRunning));
        public DelegateCommand CmdSkipUpdate => _CmdSkipUpdate ?? (_CmdSkipUpdate = new DelegateCommand(ExecCmdSkipUpdate, UpdateNotRunning));

        /// <summary>
        /// Exceptions from Update are caught and reported here, so the dialog still closes with Yes
        /// even when the update failed.
        /// </summary>
        private async void ExecCmdStartUpdate()
        {
            UpdateRunning = true;
            try
            {
                await Update();
            }
            catch (Exception e)
            {
                ExceptionErrorHandling.DealMessageError(e);
            }

            // Waits a second after the update ends before the commands are re-enabled and the
            // dialog closes.
            await Task.Delay(1000);
            UpdateRunning = false;

            RequestClose?.Invoke(new DialogResult(ButtonResult.Yes));
        }

        protected bool UpdateNotRunning()
        {
            return !UpdateRunning;
        }

        private void ExecCmdSkipUpdate()
        {
            RequestClose?.Invoke(new DialogResult(ButtonResult.Ignore));
        }
        #endregion

        #region Properties
        public double Progress
        {
            get => _Progress;
            protected set => SetProperty(ref _Progress, value);
        }

        public string OperationName
        {
            get => _OperationName;
            protected set => SetProperty(ref _OperationName, value);
        }

        public string Title => "Update";

        public Version_UriAndPath TargetVersion
        {
            get => _TargetVersion;
            protected set => SetProperty(ref _TargetVersion, value);
        }

        public bool UpdateRunning
        {
            get => _UpdateRunning;
            // No equality check: every assignment refreshes the CanExecute state of both commands.
            set
            {
                _UpdateRunning = value;
                CmdStartUpdate.RaiseCanExecuteChanged();
                CmdSkipUpdate.RaiseCanExecuteChanged();
            }
        }

        #endregion


        #region DialogServiceBaseCode
        public event Action<IDialogResult> RequestClose;

        public bool CanCloseDialog()
        {
            // Closing is refused while an update is running.
            return UpdateNotRunning();
        }

        public void OnDialogClosed()
        {

        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            try
            {
                // Both values are required; a missing or null value leads to the catch block
                // below.
                _Updater = parameters.GetValue<IUpdater<Version_UriAndPath>>(PARAMETER_UPDATER);
                ExceptionErrorHandling.Require(_Updater, nameof(_Updater));
                TargetVersion = parameters.GetValue<Version_UriAndPath>(PARAMETER_TARGET_VERSION);
                ExceptionErrorHandling.Require(TargetVersion, nameof(TargetVersion));
                CmdStartUpdate.Execute();
            }
            catch (Exception e)
            {
                ExceptionErrorHandling.DealMessageError(e);
                // Any setup failure is reported and the dialog then closes as skipped with Ignore.
                CmdSkipUpdate.Execute();
            }
        }
        #endregion


        #region Methods
        protected async Task Update()
        {
            // Progress<T> posts the callback to the synchronization context captured at
            // construction, so when created on the UI thread the bound properties change on that
            // thread.
            Progress<OperationState> progress = new Progress<OperationState>(pState =>
            {
                Progress = pState.Completion;
                OperationName = pState.Name;
            });

            await _Updater.UpdateAsync(TargetVersion, progress);
        }


        #endregion

    }
}
