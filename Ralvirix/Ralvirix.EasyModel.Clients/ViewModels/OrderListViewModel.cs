/*
 * Backs the order list: it shows the order service's shared Orders through a filtered
 * CollectionViewSource, and its commands add, edit, select and delete orders through the order and
 * user-focus services. The filter text is stored lowercased and matched against order ids and, for
 * configurable orders, patient names; changing it refreshes the view. A new order is registered
 * with the service and then opened for editing at once. Deletion is blocked while an order is
 * being sent and otherwise asks the user to confirm.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Data;

using Prism.Events;
using Prism.Commands;
using Prism.Regions;

using Ralvirix.Environment.Events;
using Ralvirix.EasyModel.Clients.Views;
using Ralvirix.EasyModel.Localization;
using Ralvirix.EasyModel.Services;
using Ralvirix.EasyModel.Models;
using Ralvirix.Environment.Mvvm;
using Ralvirix.Models;
using at2.DotNet;
using Ralvirix.Services;

namespace Ralvirix.EasyModel.Clients.ViewModels
{
    public class OrderListViewModel
        :
        RegionViewModelBase
    {
        #region COMMAND EVENT-HANDLERS:

        DelegateCommand
            _CmdAddOrderConfigurator,
            _CmdAddOrderMinimum,
            _CmdClearOrderFilterQuery;
        DelegateCommand<OrderBase>
            _CmdEditOrder,
            _CmdSelectOrder,
            _CmdDeleteOrder;        

        #endregion

        #region PROPERTIES:

        /// <summary>
        /// Each command is built on first read and cached in its field, so every binding gets the
        /// same instance.
        /// </summary>
        public DelegateCommand
            CmdAddOrderConfigurator
            => _CmdAddOrderConfigurator
            ?? (
                _CmdAddOrderConfigurator = new DelegateCommand(ExecCmdAddOrderConfigurator)
            );
        public DelegateCommand
            CmdAddOrderMinimum
            => _CmdAddOrderMinimum
            ?? (
                _CmdAddOrderMinimum = new DelegateCommand(ExecCmdAddOrderMinimum)
            );
        public DelegateCommand<OrderBase>
            CmdEditOrder
            => _CmdEditOrder
            ?? (
                _CmdEditOrder = new DelegateCommand<OrderBase>(ExecCmdEditOrder)
            );
        public DelegateCommand<OrderBase>
            CmdSelectOrder
            => _CmdSelectOrder
            ?? (
                _CmdSelectOrder = new DelegateCommand<OrderBase>(ExecCmdSelectOrder)
            );
        public DelegateCommand<OrderBase>
            CmdDeleteOrder
            => _CmdDeleteOrder
            ?? (
                _CmdDeleteOrder = new DelegateCommand<OrderBase>(ExecCmdDeleteOrder)
            );
        public DelegateCommand
            CmdClearOrderFilterQuery
            => _CmdClearOrderFilterQuery
            ?? (
                _CmdClearOrderFilterQuery = new DelegateCommand(ExecCmdClearOrderFilterQuery)
            );

        /// <summary>
        /// The query as typed, and its lowercased copy that FilterByVisibleText compares against so
        /// it does not lowercase the query for every item.
        /// </summary>
        private string _OrderFilterQuery = "";
        private string _OrderFilterQueryInternal = "";

        public ReadOnlyObservableCollection<OrderBase> Orders { get; }
        
        public OrderEditing EditingInfo { get; }
        public string OrderFilterQuery 
        {
            get => _OrderFilterQuery;
            set 
            {
                // The lowercased copy and the refresh happen only when the value actually changed.
                if (SetProperty(ref _OrderFilterQuery, value))
                {
                    _OrderFilterQueryInternal = _OrderFilterQuery.ToLower();
                    OrdersFiltered.View.Refresh();
                }
            }
        }

        #endregion

        #region CONSTRUCTORS & INITIALIZERS:

        protected IOrderService _OrderService;
        protected IUserFocusService _UserFocusService;
        protected IPushyInteractionsService _PushyInteractionsService;

        public OrderListViewModel(
            IOrderService orderService,
            IUserFocusService userFocusService,
            IEventAggregator eventAggregator,
            IPushyInteractionsService pushyInteractionsService)
        {
            // The service's collection is shared, so orders registered or removed through the
            // service show up here.
            Orders = orderService.Orders;
            EditingInfo = userFocusService.OrderEditingInfo;

            _UserFocusService = userFocusService;
            _OrderService = orderService;
            _PushyInteractionsService = pushyInteractionsService;

            // FilterByVisibleText is called for each item whenever the view is built or refreshed.
            OrdersFiltered.Source = Orders;
            OrdersFiltered.Filter += FilterByVisibleText;
        }

        #endregion

        #region COMMANDS-EXECUTIONS:
        
        private void ExecCmdClearOrderFilterQuery()
        {
            // Goes through the property setter, so the view refreshes and shows all orders again.
            OrderFilterQuery = "";
        }

        protected void ExecCmdEditOrder(OrderBase pOrder)
        {
            EditOrder(pOrder);
        }

        private void ExecCmdSelectOrder(OrderBase obj)
        {
            SelectOrder(obj);
        }

        private void ExecCmdDeleteOrder(OrderBase pOrder)
        {
            // An order still being sent cannot be deleted; the user is told why and no
            // confirmation is asked.
            if (pOrder.IsBeingSent)
            {
                ShowReasonAbortSending();
                return;
            }

            Choose lvInteraction = new Choose();

            lvInteraction.Headline = Strings.OrderConfigurator_Popup_DeleteOrder_Headline;
            lvInteraction.Description = Strings.OrderConfigurator_Popup_DeleteOrder_Description;
            string lvDo = Strings.OrderConfigurator_Popup_DeleteOrder_Do;
            lvInteraction.Choices = new string[] {
                    lvDo,
                    Strings.OrderConfigurator_Popup_DeleteOrder_Abort
                };

            _PushyInteractionsService.RunInteraction(lvInteraction);

            // Chosen is read right after RunInteraction returns; anything other than the confirm
            // text, such as the abort choice, cancels the deletion.
            if (lvInteraction.Chosen != lvDo)
                return;

            DeleteOrder(pOrder);
        }

        protected void ShowReasonAbortSending()
        {
            _PushyInteractionsService.RunInteraction(new Info()
            {
                Headline = Strings.OrderConfigurator_Popup_DeleteOrderAbort_Headline,
                Description = Strings.OrderConfigurator_Popup_DeleteOrderAbort_Description
            });
        }

        /// <summary>
        /// The configurator command creates an OrderPrintCreatable, while the minimum command
        /// creates a plain OrderMinimum.
        /// </summary>
        private void ExecCmdAddOrderConfigurator()
        {
            AddOrderPost(new OrderPrintCreatable());
        }

        private void ExecCmdAddOrderMinimum()
        {
            AddOrderPost(new OrderMinimum());
        }

        #endregion

        #region EVENT-HANDLERS & NOTIFIERS:

        /// <summary>
        /// Registration comes first, so the order is already in Orders when it is opened for
        /// editing.
        /// </summary>
        protected void AddOrderPost(OrderBase p)
        {
            _OrderService.RegisterOrder(p);
            EditOrder(p);
        }

        /// <summary>
        /// A null order makes Require throw; that error and any from the focus service are reported
        /// as error messages instead of propagating to the command.
        /// </summary>
        protected virtual void EditOrder(OrderBase p)
        {
            try
            {
                ExceptionErrorHandling.Require(p, "p");
                _UserFocusService.EditOrder(p);
            }
            catch (Exception ex)
            {
                ExceptionErrorHandling.DealMessageError(ex);
            }
        }

        private void SelectOrder(OrderBase value)
        {
            try
            {
                ExceptionErrorHandling.Require(value, "value");
                _UserFocusService.SelectOrder(value);
            }
            catch (Exception ex)
            {
                ExceptionErrorHandling.DealMessageError(ex);
            }
        }

        private void DeleteOrder(OrderBase value)
        {
            try
            {
                ExceptionErrorHandling.Require(value, "value");
                // The order's edit process is stopped before the order is removed from the
                // service.
                _UserFocusService.StopOrderEditProcess(_UserFocusService.OrderToProcess(value));
                _OrderService.RemoveOrder(value);
            }
            catch (Exception ex)
            {
                ExceptionErrorHandling.DealMessageError(ex);
            }
        }

        private void FilterByVisibleText(object sender, FilterEventArgs e)
        {
            // Rejected by default; only the empty query or a match in one of the fields below
            // accepts the item.
            e.Accepted = false;

            if (string.IsNullOrEmpty(OrderFilterQuery))
            {
                e.Accepted = true;
                return;
            }

            // Items that are not OrderMinimum are never accepted while a query is set. Example:
            // query "B1" is stored as "b1" and matches an ExchangeId of "AB12".
            if (e.Item is OrderMinimum lvOrder)
            {
                e.Accepted |= lvOrder.ExchangeId.ToLower().Contains(_OrderFilterQueryInternal);
                e.Accepted |= lvOrder.FixedRandomId.ToLower().Contains(_OrderFilterQueryInternal);

                // Configurable orders also match on the patient's surname or forename.
                if (lvOrder is OrderConfigurable)
                {
                    var lvOrderConf = e.Item as OrderConfigurable;
                    e.Accepted |= lvOrderConf.ForPatient.Surname.ToLower().Contains(_OrderFilterQueryInternal);
                    e.Accepted |= lvOrderConf.ForPatient.Forename.ToLower().Contains(_OrderFilterQueryInternal);
                }
            }
        }

        /// <summary>
        /// The view binds to this filtered view instead of Orders directly.
        /// </summary>
        public CollectionViewSource OrdersFiltered { get; } = new CollectionViewSource();

        #endregion
    }
}
