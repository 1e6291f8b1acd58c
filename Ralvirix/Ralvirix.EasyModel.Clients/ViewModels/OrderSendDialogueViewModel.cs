/*
 * Dialog that performs the upload as soon as it opens: it takes the order and an optional "what"
 * value from the dialog parameters and calls the outbox service. State moves from UPLOADING to
 * SUCCEEDED or FAILED, and each step updates the title, header, info text and progress. The dialog
 * cannot close while uploading, and an application quit is vetoed while the order is being sent.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using Ralvirix.Environment.Mvvm;
using Ralvirix.EasyModel.Models;
using Ralvirix.EasyModel.Services;
using System;
using Ralvirix.EasyModel.Localization;
using Ralvirix.Environment.Events;
using Ralvirix.Services;
using Ralvirix.Models;
using at2.DotNet;

namespace Ralvirix.EasyModel.Clients.ViewModels
{
    public class OrderSendDialogueViewModel
        :
        ViewModelBase,
        IDialogAware
    {
        #region CONSTANTS:

        /// <summary>
        /// Parameter keys shared with OrderSenderViewModelBase, which fills them when it opens this
        /// dialog.
        /// </summary>
        public const string PARAMETER_SUCCESS_BOOL = "success";
        public const string PARAMETER_ORDER_TO_SEND = "order";
        public const string PARAMETER_WHAT = "what";

        #endregion CONSTANTS

        #region COMMAND EVENT-HANDLERS:

        private DelegateCommand _CmdConfirm;

        #endregion DELEGATE COMMAND EVENT-HANDLERS
        
        #region PROPERTIES:

        public DelegateCommand
            CmdConfirm
            => _CmdConfirm
            ?? (
                _CmdConfirm = new DelegateCommand(ExecCmdConfirm)
            );

        private string _Title;
        private string _Header;
        private string _Info;
        private double _Progress = 0.0;
        
        public string Title
        { get => _Title; protected set { SetProperty(ref _Title, value); } }
        public string Header
        { get => _Header; protected set { SetProperty(ref _Header, value); } }
        public string Info
        { get => _Info; protected set { SetProperty(ref _Info, value); } }
        public double Progress
        { get => _Progress; protected set { SetProperty(ref _Progress, value); } }
        /// <summary>
        /// CanCloseDialog, Success and Fail all depend on this value; it starts at UPLOADING, the
        /// enum's default.
        /// </summary>
        public eState State
        { get => _State; protected set { SetProperty(ref _State, value); } }

        private eState _State;
        public enum eState { UPLOADING, FAILED, SUCCEEDED }
        public enum eFailReason { START, PROCESS }

        #endregion PROPERTIES

        #region CONSTRUCTORS & INITIALIZERS:

        protected OrderMinimum _OrderToSend;
        protected string _What;
        private IOutboxService _OutboxService;
        private readonly IEventAggregator _EventAggregator;
        private readonly IPushyInteractionsService _PushyInteractionsService;

        public OrderSendDialogueViewModel(
            IOutboxService outboxService,
            IEventAggregator eventAggregator,
            IPushyInteractionsService pushyInteractionsService)
        {
            _OutboxService = outboxService;
            _EventAggregator = eventAggregator;
            _PushyInteractionsService = pushyInteractionsService;
            // Every instance handles TryQuit and can veto quitting the application.
            _EventAggregator.GetEvent<TryQuit>().Subscribe(OnTryQuit);
        }

        protected void ShowMessageIsSending()
        {
            _PushyInteractionsService.RunInteraction(new Info()
            {
                Headline = Strings.App_Popup_AbortClose_IsSending_Headline,
                Description = Strings.App_Popup_AbortClose_IsSending_Description
            });
        }

        #region COMMANDS-EXECUTIONS:

        protected virtual void ExecCmdConfirm()
        {
            // Closes with a null result; the caller's callback in OrderSenderViewModelBase ignores
            // the result.
            RequestClose?.Invoke(null);
        }

        #endregion

        #region IDIALOGAWARE IMPLEMENTATION:

        public event Action<IDialogResult> RequestClose;

        public bool CanCloseDialog()
        {
            // The dialog can be closed only after the upload has succeeded or failed.
            return State != eState.UPLOADING;
        }

        public void OnDialogClosed()
        {
            
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            try
            {
                ExceptionErrorHandling.Require(
                    parameters.TryGetValue(PARAMETER_ORDER_TO_SEND, out _OrderToSend),
                    $"{nameof(parameters.TryGetValue)}({nameof(PARAMETER_SUCCESS_BOOL)})"
                    );
            }
            catch (Exception ex)
            {
                ExceptionErrorHandling.DealMessageError(ex);
            }
            
            // With no "what" parameter, _What stays null and StartSend takes the files branch.
            parameters.TryGetValue(PARAMETER_WHAT, out _What);

            StartSend();
        }
        #endregion

        #endregion

        #region EVENT-HANDLERS & NOTIFIERS:

        /// <summary>
        /// Does nothing once the upload has succeeded. The "design" case requires the order to be
        /// an OrderPrintCreatable; any other type makes Require throw, and that ends in Fail.
        /// </summary>
        protected async void StartSend()
        {
            if (State == eState.SUCCEEDED) return;

            State = eState.UPLOADING;
            Title = Strings.OrderSent_SendingTitle;
            Header = Strings.OrderSent_SendingHeader;
            Info = Strings.OrderSent_SendingDescription;

            try
            {
                if (_What == "design")
                {
                    OrderPrintCreatable pc = _OrderToSend as OrderPrintCreatable;
                    ExceptionErrorHandling.Require(pc, $"Order to send is {nameof(OrderPrintCreatable)}");
                    await _OutboxService.SendOrderWithDesignOutputAsync(
                        pc,
                        new Progress((p) =>
                        {
                            // The callback scales FractionDone to a percentage, so a fraction of
                            // 0.25 shows 25.
                            Progress = 100d * p.FractionDone;
                        })
                    );
                }
                else
                {
                    await _OutboxService.SendOrderWithFilesAsync(
                        _OrderToSend,
                        new Progress((p) =>
                        {
                            Progress = 100d * p.FractionDone;
                        })
                    );
                }

                Success();
            }
            catch (Exception ex)
            {
                ExceptionErrorHandling.DealMessageError(ex);
                // Any exception from either send path is reported first and then moves the dialog
                // to FAILED with the PROCESS reason.
                Fail(eFailReason.PROCESS, ex);
            }
        }

        protected void Fail(eFailReason p, Exception exception = null)
        {
            // Only an upload in progress can fail, so a later failure cannot overwrite a result
            // that is already set.
            if (State != eState.UPLOADING) return;
            State = eState.FAILED;
            Title = Strings.OrderSent_FailTitle;
            Header = Strings.OrderSent_FailHeader;

            if (p == eFailReason.PROCESS)
            {
                Info = Strings.OrderSent_FailDescription;
            }
            else
            {
                Info = Strings.OrderSent_FailStartDescription;
            }

            if (exception != null)
            {
                // The exception's message is appended after a blank line below the localized
                // description.
                Info += "\n\nQuelle: " + exception.Message;
            }

            Progress = 0;
        }

        protected void Success()
        {
            // Like Fail, it acts only while uploading, so the first outcome is the one shown.
            if (State != eState.UPLOADING) return;
            State = eState.SUCCEEDED;
            Title = Strings.OrderSent_SuccessTitle;
            Header = Strings.OrderSent_SuccessHeader;
            Info = Strings.OrderSent_SuccessDescription;
            Progress = 100;
        }

        private void OnTryQuit(TryQuitArgs obj)
        {
            // While the order is being sent, the user is told so and the quit is refused;
            // otherwise the quit is left as it was.
            if (_OrderToSend.IsBeingSent)
            {
                ShowMessageIsSending();
                obj.Allow = false;
            }
        }
        #endregion
    }
}
