/*
 * Editor for a minimum order: after the base class has handled navigation, it adds the
 * unconfigurable scan types as "Options" to the incoming navigation parameters and shows FilesView
 * in the FilesMinimumRegion with them.
 */
using Prism.Services.Dialogs;
using Prism.Regions;
using Prism.Events;

using Ralvirix.EasyModel.Clients.Views;
using Ralvirix.EasyModel.Models;
using Ralvirix.EasyModel.Services;
using Ralvirix.Services;

namespace Ralvirix.EasyModel.Clients.ViewModels
{
    public class OrderMinimumEditorViewModel
        :
        OrderSenderViewModelBase<OrderMinimum>
    {
        #region CONSTRUCTORS & INITIALIZERS:

        readonly IRegionManager _RegionManager;

        public OrderMinimumEditorViewModel(
            IUserFocusService userFocusService,
            IDialogService dialogService,
            IOutboxService outboxService,
            IEventAggregator eventAggregator,
            IRegionManager regionManager,
            IPushyInteractionsService pushyInteractionsService)
            :
            base(dialogService, outboxService, eventAggregator, pushyInteractionsService)
        {
            _RegionManager = regionManager;
        }

        protected override void OnNavigatedToSafe(NavigationContext navigationContext)
        {
            base.OnNavigatedToSafe(navigationContext);
            navigationContext.Parameters.Add("Options", Catalogue.ScanTypesUnconfigurable);
            // The files view receives the same parameter set this editor was navigated with,
            // including the added options.
            _RegionManager.RequestNavigate("FilesMinimumRegion", nameof(FilesView), navigationContext.Parameters);
        }
        #endregion
    }
}
