/*
 * Drives the order-editing area: it watches the shared OrderEditingInfo for a change of
 * ActiveProcess, moves its subscription to the new process, and navigates the edit,
 * side-navigation and tools regions to match. A change of the observed process's Stage triggers
 * the same navigation, and the Homesick event sets that stage to the overview. _ObservedProcess is
 * the only process whose changes reach UpdateRegions. The view's tab container width is turned
 * into a per-tab maximum width for the tab headers.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System;

using Prism.Commands;
using Prism.Regions;
using Prism.Events;

using at2.DotNet;

using Ralvirix.EasyModel.Models;
using Ralvirix.EasyModel.Services;
using Ralvirix.EasyModel.Clients.Views;
using Ralvirix.Environment.Events;
using Ralvirix.Environment.Mvvm;
using Ralvirix.Models;
using Ralvirix.Services;
using Ralvirix.UiShared.Views;

namespace Ralvirix.EasyModel.Clients.ViewModels
{
    public class OrderEditProcessesViewModel
        :
        RegionViewModelBase
    {
        #region COMMAND EVENT-HANDLERS:

        DelegateCommand<object>
            _CmdStopProcess;
        DelegateCommand
            _CmdEditRegionLoaded,
            _CmdStartPrintCreation;
        DelegateCommand<double?>
            _CmdTabContainerSizeChanged;
        #endregion

        #region PROPERTIES:

        public OrderEditing OrderEditingInfo { get; }

        /// <summary>
        /// Each command is built on first read and cached in its field, so every binding gets the
        /// same instance.
        /// </summary>
        public DelegateCommand<object>
            CmdStopProcess
            => _CmdStopProcess
            ?? (
                _CmdStopProcess = new DelegateCommand<object>(ExecCmdStopProcess)
            );
        public DelegateCommand
            CmdEditRegionLoaded
            => _CmdEditRegionLoaded
            ?? (
                _CmdEditRegionLoaded = new DelegateCommand(ExecCmdEditRegionLoaded)
            );
        public DelegateCommand
            CmdStartPrintCreation
            => _CmdStartPrintCreation
            ?? (
                _CmdStartPrintCreation = new DelegateCommand(StartPrintCreation)
            );
        public DelegateCommand<double?>
            CmdTabContainerSizeChanged
            => _CmdTabContainerSizeChanged
            ?? (
                _CmdTabContainerSizeChanged = new DelegateCommand<double?>(OnContainerSizeChanged)
            );

        /// <summary>
        /// Stays at 10 until the view first reports a container width through
        /// CmdTabContainerSizeChanged.
        /// </summary>
        private double _TabMaxWidth = 10.0;
        public double TabMaxWidth
        { get { return _TabMaxWidth; } protected set { SetProperty(ref _TabMaxWidth, value); } }

        #endregion

        #region CONSTRUCTORS & INITIALIZERS:

        protected IUserFocusService _UserFocusService;
        protected IRegionManager _RegionManager;
        readonly IEventAggregator _EventAggregator;
        readonly IPushyInteractionsService _PushyInteractionsService;

        /// <summary>
        /// Subscribes with a second argument of true, which raises an
        /// initial notification, so the regions are set up for any process already active at
        /// construction.
        /// </summary>
        public OrderEditProcessesViewModel(
            IUserFocusService userFocusService,
            IRegionManager regionManager,
            IEventAggregator eventAggregator,
            IPushyInteractionsService pushyInteractionsService)
        {
            _UserFocusService = userFocusService;
            _RegionManager = regionManager;
            _EventAggregator = eventAggregator;
            _PushyInteractionsService = pushyInteractionsService;

            // Homesick is published elsewhere; this instance reacts by sending the active process
            // back to its overview stage.
            eventAggregator.GetEvent<Homesick>().Subscribe(OnHomesick);
            OrderEditingInfo = userFocusService.OrderEditingInfo;
            OrderEditingInfo.Subscribe(OnInfoChanged, true);
        }

        /// <summary>
        /// Require throws when there is no active process, and that case is shown as an info
        /// message rather than an error. When the stage change is raised on the observed process,
        /// OnProcessPropChanged re-navigates the regions.
        /// </summary>
        protected void OnHomesick()
        {
            try
            {
                ExceptionErrorHandling.Require(OrderEditingInfo.ActiveProcess, "ActiveProcess");
                OrderEditingInfo.ActiveProcess.Stage = OrderEditProcess.STAGE_OVERVIEW;
            }
            catch (Exception ex)
            {
                ExceptionErrorHandling.DealMessageInfo(ex);
            }
        }

        private void OnProcessesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Unsubscribes from the shared editing info and the observed process, which outlive this
        /// view model, so a destroyed instance no longer reacts to process changes.
        /// </summary>
        public override void Destroy()
        {
            OrderEditingInfo.Unsubscribe(OnInfoChanged);
            _ObservedProcess?.Unsubscribe(OnProcessPropChanged);
            base.Destroy();
        }

        private void OnInfoChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes of any other OrderEditingInfo property are ignored.
            if (e.From("ActiveProcess"))
            {
                OrderEditProcess lvProcess = OrderEditingInfo.ActiveProcess;

                // Stop observing the previously
                // observed process:
                if (_ObservedProcess != null)
                {
                    // Remove's the observer and observing relationships
                    _ObservedProcess.Unsubscribe(OnProcessPropChanged);
                    _ObservedProcess = null;
                }

                // If a new process has arrived,
                // then observe its changes:
                if (lvProcess != null)
                {
                    // The old process is unsubscribed before the new one is subscribed, so only
                    // one process at a time can trigger navigation.
                    _ObservedProcess = lvProcess;
                    _ObservedProcess.Subscribe(OnProcessPropChanged, true);
                }

                // Runs for every change of ActiveProcess, also when it becomes null, which shows
                // the logo view in the edit region.
                UpdateRegions();
            }
        }

        #endregion

        private void StartPrintCreation()
        {
            _EventAggregator.GetEvent<TryStartPrintCreationOnCurrent>().Publish();
        }

        /// <summary>
        /// Worked example: a container width of 1000 gives 1000 / 5 - 60 - 5 = 135 for TabMaxWidth.
        /// </summary>
        public void OnContainerSizeChanged(double? pWidth)
        {
            // A null width leaves TabMaxWidth at its previous value.
            if (!pWidth.HasValue)
                return;

            // The width of the outer container divided by the count of elements
            // and finally minus the space to the deletion button and text
            // and the margins
            TabMaxWidth = (pWidth.Value / 5.0) - 60.0 - 5.0;
        }

        /// <summary>
        /// Set and cleared only in OnInfoChanged; UpdateRegions reads it to choose what to show.
        /// </summary>
        protected OrderEditProcess _ObservedProcess = null;

        #region EVENT-HANDLERS & NOTIFIERS:

        /// <summary>
        /// Always sends SideNavigation to the order list and ToolsRegion to the empty view; only
        /// EditRegion depends on whether a process is observed.
        /// </summary>
        protected void UpdateRegions()
        {
            if (_ObservedProcess == null)
            {
                _RegionManager.RequestNavigate("EditRegion", nameof(RalvirixLogoBigView));
                _RegionManager.RequestNavigate("SideNavigation", nameof(OrderListView));
                _RegionManager.RequestNavigate("ToolsRegion", nameof(EmptyView));
            }
            else
            {
                // The edit views receive the process's order under "Order" and the current active
                // process under "EditProcess".
                var pars = new Prism.Regions.NavigationParameters();
                pars.Add("Order", _ObservedProcess.Order);
                pars.Add("EditProcess", _UserFocusService.OrderEditingInfo.ActiveProcess);

                _RegionManager.RequestNavigate("SideNavigation", nameof(OrderListView));
                _RegionManager.RequestNavigate("ToolsRegion", nameof(EmptyView));

                // An order that is neither OrderConfigurable nor OrderMinimum leaves EditRegion
                // where it was.
                OrderBase lvOrder = _ObservedProcess.Order;

                // OrderConfigurable is tested first, because it derives from
                // OrderMinimum and the minimum branch would otherwise take it.
                if (lvOrder is OrderConfigurable)
                    _RegionManager.RequestNavigate("EditRegion", nameof(OrderConfiguratorView), pars);
                else if (lvOrder is OrderMinimum)
                    _RegionManager.RequestNavigate("EditRegion", nameof(OrderMinimumEditorView), pars);

            }
        }

        private void OnProcessPropChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of Stage re-navigates; other property changes of the process are
            // ignored.
            if (e.From(nameof(OrderEditProcess.Stage)))
            {
                UpdateRegions();
            }
        }
        #endregion

        #region COMMANDS-EXECUTIONS:

        protected virtual void ExecCmdStopProcess(object p)
        {
            // A command argument that is not an OrderEditProcess, including null, is ignored.
            OrderEditProcess theProcess = p as OrderEditProcess;
            if (theProcess == null)
                return;
            _UserFocusService.StopOrderEditProcess(theProcess);
        }

        /// <summary>
        /// Fills the regions once the edit region's view has loaded.
        /// </summary>
        protected virtual void ExecCmdEditRegionLoaded()
        {
            UpdateRegions();
        }

        #endregion
    }
}
