/*
 * Adds sending to the order editors: the send command validates the configured order, shows
 * validation feedback and stops if errors remain, and otherwise opens the send dialog with the
 * order as a parameter. OrderSendDialogueViewModel then does the actual upload.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using at2.DotNet;
using Ralvirix.EasyModel.Models;
using Ralvirix.EasyModel.Services;
using Prism.Regions;
using Ralvirix.EasyModel.Services.Operations;
using Ralvirix.EasyModel.Clients.Views;

using Ralvirix.EasyModel.Localization;
using Ralvirix.Models;
using Ralvirix.Services;

namespace Ralvirix.EasyModel.Clients.ViewModels
{
    public class OrderSenderViewModelBase<RequiredOrderType>
        :
        OrderEditorViewModelBase<RequiredOrderType>
        where
            RequiredOrderType
            :
            OrderMinimum
    {
        #region COMMAND EVENT-HANDLERS:

        private DelegateCommand _CmdSend;

        #endregion DELEGATE COMMAND EVENT-HANDLERS

        #region PROPERTIES:

        /// <summary>
        /// Built on first read and cached, so every binding gets the same command.
        /// </summary>
        public DelegateCommand
            CmdSend
            => _CmdSend
            ?? (
                _CmdSend = new DelegateCommand(Send)
            );

        #endregion PROPERTIES

        #region CONSTRUCTORS & INITIALIZERS:

        protected IDialogService _DialogService;
        protected IOutboxService _OutboxService;
        private readonly IPushyInteractionsService _PushyInteractionsService;

        public OrderSenderViewModelBase(
            IDialogService dialogService,
            IOutboxService outboxService,
            IEventAggregator eventAggregator,
            IPushyInteractionsService pushyInteractionsService) : base(eventAggregator)
        {
            _DialogService = dialogService;
            _OutboxService = outboxService;
            _PushyInteractionsService = pushyInteractionsService;
        }

        #endregion

        #region COMMANDS-EXECUTIONS:
        
        protected virtual void Send()
        {
            // Validation must run before Error is read, because the check below relies on its
            // result.
            ConfiguredOrder.StartValidation();

            if (!string.IsNullOrEmpty(ConfiguredOrder.Error))
            {
                ValidationFeedback.ShowValidationError(_PushyInteractionsService, ConfiguredOrder);

                return;
            }

            // Passes only the order and, for a print with geometries, the "design" marker. Without
            // the marker, the dialog sends the order with its files.
            DialogParameters lvParameters = new DialogParameters();
            lvParameters.Add(OrderSendDialogueViewModel.PARAMETER_ORDER_TO_SEND, ConfiguredOrder);
            // A created print is sent with its output geometries.
            if ((ConfiguredOrder as OrderPrintCreatable)?.HasGeometries == true)
                lvParameters.Add(OrderSendDialogueViewModel.PARAMETER_WHAT, "design");
            // Shown non-modally, and the callback discards the dialog result.
            _DialogService.Show(nameof(OrderSendDialogueView), lvParameters, result => { });
        }

        #endregion

        #region EVENT-HANDLERS & NOTIFIERS:
        #endregion

        protected override void OnConfiguredOrderChanged()
        {
            base.OnConfiguredOrderChanged();
        }
    }
}
