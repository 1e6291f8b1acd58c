/*
 * Prism module of the order client: it puts the client's services, dialogs and navigable views
 * into the container and, once the container is ready, creates the order synchronizer at once.
 * RegisterTypes runs before OnInitialized, so the synchronizer resolved there is the singleton
 * registered here, built with whatever services it depends on.
 */
using Prism.Ioc;
using Prism.Modularity;

using Ralvirix.EasyModel.Clients.Services;
using Ralvirix.EasyModel.Clients.Views;
using Ralvirix.EasyModel.Services;
using Ralvirix.Environment.Services;
using Ralvirix.UiShared;
using Ralvirix.UiShared.Views;

namespace Ralvirix.EasyModel.Clients
{
    /// <summary>
    /// Registers the order services, which hold state and so are singletons, the dialogs and the views the
    /// regions navigate to.
    /// </summary>
    public class EasyModelModule : IModule
    {
        /// <summary>
        /// Called by Prism once while the module loads, before any of these types is resolved.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // A singleton gives every consumer the same instance for the life of the container, so
            // the state it holds is shared.
            containerRegistry.RegisterSingleton<ISerializationService, SerializationService>();
            containerRegistry.RegisterSingleton<IUserService, UserService>();
            containerRegistry.RegisterSingleton<IUserUiService, UserUiService>();
            containerRegistry.RegisterSingleton<IUserFocusService, UserFocusService>();
            containerRegistry.RegisterSingleton<IOrderService, OrderService>();
            containerRegistry.RegisterSingleton<IOrderPersistentSynchronizer, OrderPersistentSynchronizer>();
            containerRegistry.RegisterSingleton<IOrderToRalvirixStaffService, OrderToRalvirixStaffService>();
            containerRegistry.RegisterSingleton<IOutboxService, OutboxService>();
            containerRegistry.RegisterSingleton<IFileInteractionService, FileInteractionService>();
            containerRegistry.RegisterSingleton<IViewportService, ViewportService>();

            // Prism registers each dialog under its view type's name, which is the name the dialog
            // service opens it by.
            containerRegistry.RegisterDialog<LoginDialogueView>();
            containerRegistry.RegisterDialog<OrderSendDialogueView>();
            containerRegistry.RegisterDialog<ImplantConfiguratorView>();

            // Each view is registered under its type name, the key region navigation uses.
            containerRegistry.RegisterForNavigation<RalvirixLogoBigView>();
            containerRegistry.RegisterForNavigation<EmptyView>();
            containerRegistry.RegisterForNavigation<OrderListView>();
            containerRegistry.RegisterForNavigation<OrderConfiguratorView>();
            containerRegistry.RegisterForNavigation<OrderMinimumEditorView>();
            containerRegistry.RegisterForNavigation<FilesView>();
        }

        /// <summary>
        /// The synchronizer keeps the order folders in step with the orders, so it runs from the start.
        /// </summary>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Resolving builds the singleton now; the returned instance is not kept, since the
            // container holds it. Without this line it would not exist until something first asked
            // for it.
            containerProvider.Resolve<IOrderPersistentSynchronizer>();
        }
    }
}
