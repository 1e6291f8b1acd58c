// Stand-in for Prism: the application base that builds the container, modules, regions and shell.
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Prism.Services.Dialogs;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.DryIoc")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]

namespace Prism
{
    public abstract class PrismApplicationBase : Application
    {
        internal static IContainerProvider SharedContainer;

        public IContainerProvider Container { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Initialize();
            OnInitialized();
        }

        protected virtual void Initialize()
        {
            var c = new Container();
            Container = SharedContainer = c;
            c.RegisterInstance(typeof(IContainerProvider), c);
            c.RegisterInstance(typeof(IContainerRegistry), c);
            c.RegisterInstance(typeof(IEventAggregator), new EventAggregator());
            c.RegisterSingleton(typeof(IRegionManager), typeof(RegionManager));
            c.RegisterSingleton(typeof(IDialogService), typeof(DialogService));
            c.RegisterSingleton(typeof(IModuleCatalog), typeof(ModuleCatalog));
            c.RegisterSingleton(typeof(IModuleManager), typeof(ModuleManager));
            c.RegisterSingleton(typeof(RegionAdapterMappings), typeof(RegionAdapterMappings));
            c.RegisterSingleton(typeof(IRegionBehaviorFactory), typeof(RegionBehaviorFactory));

            RegisterTypes(c);
            ConfigureModuleCatalog(c.Resolve<IModuleCatalog>());
            ConfigureRegionAdapterMappings(c.Resolve<RegionAdapterMappings>());
            ConfigureDefaultRegionBehaviors(c.Resolve<IRegionBehaviorFactory>());

            // Regions named in the shell's XAML are created while CreateShell builds it.
            var shell = CreateShell();
            if (shell != null)
                MainWindow = shell;
            c.Resolve<IModuleManager>().Run();
        }

        protected virtual void OnInitialized()
        {
            MainWindow?.Show();
        }

        protected abstract Window CreateShell();

        protected virtual void RegisterTypes(IContainerRegistry containerRegistry) { }

        protected virtual void ConfigureModuleCatalog(IModuleCatalog moduleCatalog) { }

        /// <summary>
        /// No default behaviors are added here, so regions get none unless an override adds them;
        /// Prism's base method registers its standard region behaviors.
        /// </summary>
        protected virtual void ConfigureDefaultRegionBehaviors(IRegionBehaviorFactory regionBehaviors) { }

        protected virtual void ConfigureRegionAdapterMappings(RegionAdapterMappings regionAdapterMappings)
        {
            // Only ContentControl gets an adapter here, so a region on an ItemsControl or Selector
            // fails in GetMapping; Prism also maps adapters for those two controls.
            regionAdapterMappings.RegisterMapping(typeof(ContentControl), Container.Resolve<ContentControlRegionAdapter>());
        }
    }
}

namespace Prism.DryIoc
{
    public abstract class PrismApplication : PrismApplicationBase { }
}
