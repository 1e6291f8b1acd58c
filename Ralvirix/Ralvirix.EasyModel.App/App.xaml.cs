/*
 * Boots the EasyModel desktop application on Prism with the DryIoc container, and tears it down
 * again on exit. The constructor sets up trace logging and an optional forced culture before Prism
 * starts; Prism then runs RegisterTypes, ConfigureModuleCatalog, ConfigureRegionAdapterMappings
 * and CreateShell from inside base.Initialize. The rest of Initialize registers serialization
 * keys, builds the catalogue, loads the two on-demand modules, waits for the splash dialog to
 * close, starts a 100 ms tick, fills the regions and may look for an update. Accepting an update
 * sets _ScheduleRestart and shuts down, and OnExitEvent then restarts the executable path that
 * TryUpdate saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Diagnostics;
using Prism.DryIoc;
using Prism.Ioc;
using Prism.Modularity;
using at2.DotNet;
using Ralvirix.EasyModel.Models;

using Ralvirix.Services;
using Prism.Events;
using Ralvirix.Environment.Events;
using Prism.Services.Dialogs;
using Ralvirix.EasyModel.Services;
using Ralvirix.EasyModel.Clients.Views;
using System.Collections.ObjectModel;
using Ralvirix.Environment.Data;
using Ralvirix.Models;
using System.Resources;
using System.Windows.Resources;
using System.Reflection;
using System.Globalization;
using Ralvirix.Environment;
using System.Windows.Markup;
using Ralvirix.EasyModel.Clients;
using Ralvirix.UiShared;
using Prism.Regions;
using Ralvirix.RegionAdapters;

using System.Reflection.Metadata;
using System.Windows.Threading;
using Ralvirix.Environment.Models;
using Ralvirix.Environment.HelixExtensions;
using Ralvirix.Views;
using Ralvirix.ViewModels;
using WpfExtensions = Ralvirix.Environment.WpfExtensions;

using Ralvirix.Models.Operations;
using at2.DotNet.Windows;
using at2.Update.Interfaces;
using at2.Update.Implementations;
using System.Net.Http;
using at2.Update;


namespace Ralvirix.EasyModel.App
{
    /// <summary>
    /// Interaktionslogik für "App.xaml"
    /// </summary>
    public partial class App : PrismApplication
    {
        
        //*******************************
        // ctor
        public App()
        //*******************************
        {
            // Logging is set up first, so anything reported during the culture setup or the later
            // Prism startup already reaches trace.txt through the Trace listeners.
            SetupLogging();

            // The forced culture applies only when the ForceCulture setting is non-empty;
            // otherwise the system culture stays in effect. An unknown culture name makes the
            // CultureInfo constructor throw here, before Prism starts.
            if (!String.IsNullOrEmpty(Ralvirix.EasyModel.App.Properties.Settings.Default.ForceCulture))
            {
                // PrepareCulture must run before PrepareCultureForUI, because the latter reads
                // CultureInfo.CurrentCulture for the WPF language tag rather than its own
                // argument.
                PrepareCulture(Ralvirix.EasyModel.App.Properties.Settings.Default.ForceCulture);
                PrepareCultureForUI(Ralvirix.EasyModel.App.Properties.Settings.Default.ForceCulture);
            }

            // OnStartupEvent is empty in this class but virtual, so a subclass can hook startup;
            // OnExitEvent carries all shutdown cleanup and the restart after an accepted update.
            Startup += OnStartupEvent;
            Exit += OnExitEvent;
        }


        //*******************************
        protected virtual void OnStartupEvent(object sender, StartupEventArgs e)
        //*******************************
        {
        }


        //*******************************
        private void PrepareMeshes()
        //*******************************
        {
            try
            {
                _ = Attachment_Plate0.FlippedPlate;
                _ = FillMethod_Hexagons.HexagonPotential;
            }
            catch (Exception ex)
            {
                ExceptionErrorHandling.DealMessageError(ex);
            }
        }


        //*******************************
        protected override async void Initialize()
        //*******************************
        {
            // Create all Views, Services etc
            base.Initialize();
            // Forwards BlockingOperationIndication reports to the BlockingOperation Prism event,
            // which MainWindowViewModel subscribes to on the UI thread to drive its progress
            // overlay; base.Initialize has already filled the container, so the event aggregator
            // resolves here.
            BlockingOperationIndication.Reported += Container.Resolve<IEventAggregator>().GetEvent<BlockingOperation>().Publish;

            // Type keys are registered ahead of the catalogue reads and the module loads that
            // follow.
            RegisterKnownTypesForSerialization();

            Catalogue.ImplantManufacturers = CatalogueData.ReadImplantManufacturers();
            Catalogue.ConstructDefault(SingletonBase<PersistentPageTable>.Instance);


            FileCleanup.CleanUpFtpUpload();


            // Both modules are added as OnDemand in ConfigureModuleCatalog, so neither is
            // initialized until these LoadModule calls; PushyInteractionsModule is loaded before
            // EasyModelModule.
            IModuleManager lModuleManager = Container.Resolve<IModuleManager>();
            lModuleManager.LoadModule(nameof(PushyInteractionsModule));
            lModuleManager.LoadModule(nameof(EasyModelModule));



            DebugOperation.Exec(this);


            // Initialize is async void, so this first await hands control back to Prism, which
            // goes on to show the main window while the rest of this method waits. The flag is
            // cleared by the splash dialog's close callback in ShowSplashScreen and is polled
            // every 100 ms; when the splash was skipped, the flag is false and the loop ends at
            // once.
            while (_ShowingSplashScreen)
            {
                await Task.Delay(100);
            }

            // The tick starts only after the splash has closed and is removed in OnExitEvent with
            // the same handler and interval.
            SingletonBase<TickProvider>.Instance.Add(Tick, TickProvider.INTERVAL_100_MS);


            var lRegionManager = Container.Resolve<IRegionManager>();

            // Views are registered with their regions only after both modules have loaded and the
            // splash has closed.
            lRegionManager.RegisterViewWithRegion("ContentRegion", typeof(OrderEditProcessesView));
            lRegionManager.RegisterViewWithRegion("ToolBarRegion", typeof(LogoutButton));


            // Update may Restart
            if (!UserGroup.Current.SkipUpdate)
            {
                // TryUpdate is async void and not awaited, so Initialize finishes while the
                // version check runs in the background. Users whose group sets SkipUpdate never
                // reach the check.
                TryUpdate();
            }
        }


        //*******************************
        private void Tick(object sender, EventArgs e)
        //*******************************
        {
            // Runs on the 100 ms tick registered in Initialize, so Alive is called about ten times
            // a second until OnExitEvent removes the handler.
            BlockingOperationIndication.Alive();
        }


        //*******************************
        protected override void OnInitialized()
        //*******************************
        {
            base.OnInitialized();
        }

        
        //*******************************
        protected virtual void OnExitEvent(object sender, ExitEventArgs e)
        //*******************************
        {
            // Teardown order: the tick handler is removed first, then Shutdown is published so
            // subscribers can finish, then the two singleton services and the TickProvider
            // singleton are disposed, and the trace listener is closed last so the earlier steps
            // can still log.
            SingletonBase<TickProvider>.Instance.Remove(Tick, TickProvider.INTERVAL_100_MS);


            Container.Resolve<IEventAggregator>().GetEvent<Shutdown>().Publish();

            (Container.Resolve<ISharePointService>() as IDisposable)?.Dispose();
            (Container.Resolve<IRalvirixWebService>() as IDisposable)?.Dispose();



            SingletonBase<TickProvider>.DisposeIfNeeded();


            // Flush before Dispose writes any buffered lines to trace.txt; the listener is then
            // taken out of Trace.Listeners so later Trace calls during exit do not reach the
            // disposed writer.
            _TraceWriter.Flush();
            _TraceWriter.Dispose();
            System.Diagnostics.Trace.Listeners.Remove(_TraceWriter);

            // _ScheduleRestart is set only by the Yes answer in TryUpdate's dialog callback, which
            // then calls Shutdown and so leads here; TryUpdate stores _MainModuleStartName before
            // its check, so the path is set whenever a restart is scheduled.
            if (_ScheduleRestart)
            {
                try
                {
                    Process.Start(_MainModuleStartName);
                }
                catch (Exception ex) { }
            }
        }


        //*******************************
        protected void RegisterKnownTypesForSerialization()
        //*******************************
        {
            // Each call registers the type and three wrapper types under keys derived from the
            // given string, as shown in RegisterKnownTypeAndGenerics.
            RegisterKnownTypeAndGenerics<Jaw                                            >("jaw");
            RegisterKnownTypeAndGenerics<JawBone                                        >("jaw-bone");
            RegisterKnownTypeAndGenerics<Quadrant                                       >("quadrant");
            RegisterKnownTypeAndGenerics<ToothSpot                                      >("tooth-spot");
            RegisterKnownTypeAndGenerics<ToothSpotModifierBase                          >("tooth-spot-modifier-base");
            RegisterKnownTypeAndGenerics<OrderBase                                      >("order-base");
            RegisterKnownTypeAndGenerics<OrderMinimum                                   >("order-minimum");
            RegisterKnownTypeAndGenerics<OrderConfigurable                              >("order-configurable");
            RegisterKnownTypeAndGenerics<Patient                                        >("patient");
            RegisterKnownTypeAndGenerics<Person                                         >("person");
            RegisterKnownTypeAndGenerics<Material                                       >("material");
            RegisterKnownTypeAndGenerics<ModelShape                                     >("model-shape");
            RegisterKnownTypeAndGenerics<ModelDuplicates                                >("model-duplicates");
            RegisterKnownTypeAndGenerics<FileMeta                                       >("file");
            RegisterKnownTypeAndGenerics<NamedBase                                      >("named-base");
            RegisterKnownTypeAndGenerics<OrderType                                      >("order-type");
            RegisterKnownTypeAndGenerics<Stump                                          >("stump");
            RegisterKnownTypeAndGenerics<Implant                                        >("implant");
            RegisterKnownTypeAndGenerics<ImplantManufacturer                            >("implant-manufacturer");
            RegisterKnownTypeAndGenerics<ImplantSystem                                  >("implant-system");
            RegisterKnownTypeAndGenerics<Neighbouring                                   >("neighbouring");
            RegisterKnownTypeAndGenerics<Scan                                           >("scan");
            RegisterKnownTypeAndGenerics<ScanType                                       >("scan-type");
            RegisterKnownTypeAndGenerics<OrderEditProcess                               >("order-edit-process");
            RegisterKnownTypeAndGenerics<SnapshotBundle                                 >("snapshot-bundle");
            RegisterKnownTypeAndGenerics<SnapshotBundle.Entry                           >("snapshot-bundle-entry");
            RegisterKnownTypeAndGenerics<OrderService.SerialGenerationData              >("serial-generation-data");
            RegisterKnownTypeAndGenerics<Ralvirix.Models.Customer                          >("customer");
            RegisterKnownTypeAndGenerics<Ralvirix.Models.Authentication                    >("authentication");
            RegisterKnownTypeAndGenerics<JawRidge                                       >("jaw-ridge");

            // int goes through the same helper, so List<int>, PersistentReference<int> and
            // ObservableCollection<int> get keys too.
            RegisterKnownTypeAndGenerics<int                                            >("integer");

            RegisterKnownTypeAndGenerics<Ralvirix.Environment.HelixExtensions.Pose         >("pose");
            RegisterKnownTypeAndGenerics<Ralvirix.Environment.HelixExtensions.SurfaceSample>("surface-sample");
            RegisterKnownTypeAndGenerics<Ralvirix.Environment.HelixExtensions.SurfaceSeam  >("surface-seam");

            RegisterKnownTypeAndGenerics<KeyValuePair<FileMeta, Pose>                   >("key-value-pair<file-pose>");



            // Dictionaries are not among the four shapes RegisterKnownTypeAndGenerics produces, so
            // each closed dictionary type is added directly under its own key.
            ISerializationService.AddKnownType(typeof(Dictionary<string, bool>),            "dict<string-bool>");
            ISerializationService.AddKnownType(typeof(Dictionary<FileMeta, Pose>),          "dict<file-pose>");


            RegisterKnownTypeAndGenerics<ManufacturingSettings                          >("manufacturing-settings");
            RegisterKnownTypeAndGenerics<OrderPrintCreatable                            >("order-print");

            RegisterKnownTypeAndGenerics<GingivaCut                                     >("gingiva-cut");
            RegisterKnownTypeAndGenerics<GingivaCutType                                 >("gingiva-cut-type");
            RegisterKnownTypeAndGenerics<GingivaCut_Flat                                >("gingiva-cut-flat");
            RegisterKnownTypeAndGenerics<GingivaCut_Freeform                            >("gingiva-cut-freeform");
            RegisterKnownTypeAndGenerics<AttachmentBase                                 >("attachment");
            RegisterKnownTypeAndGenerics<Attachment_ArticulatorPins                     >("attachment-articulator-pins");
            RegisterKnownTypeAndGenerics<Attachment_ArticulatorPins_Single              >("attachment-articulator-pins-single");
            RegisterKnownTypeAndGenerics<Attachment_ArticulatorPins_Double              >("attachment-articulator-pins-double");
            RegisterKnownTypeAndGenerics<Attachment_Bar                                 >("attachment-bar");
            RegisterKnownTypeAndGenerics<Attachment_Plate0                              >("attachment-plate-0");
            RegisterKnownTypeAndGenerics<Attachment_Engraving                           >("attachment-engraving");
            RegisterKnownTypeAndGenerics<AttachmentTypeBase                             >("attachment-type");
            RegisterKnownTypeAndGenerics<FillMethod                                     >("fill-method");
            RegisterKnownTypeAndGenerics<SocketProtection                               >("socket-protection");
            RegisterKnownTypeAndGenerics<Sonderartikulation                             >("sonderartikulation");

        }


        //*******************************
        protected void RegisterKnownTypeAndGenerics<T>(string pKey)
        //*******************************
        {
            // Derives four keys from pKey: for "jaw" they are "jaw", "list<jaw>", "ref<jaw>" and
            // "obs-coll<jaw>", for T, List<T>, PersistentReference<T> and ObservableCollection<T>.
            // Other wrappers are not added here and are registered separately, as the dictionaries
            // above are.
            ISerializationService.AddKnownType(typeof(T),                           pKey);
            ISerializationService.AddKnownType(typeof(List<T>),                     "list<" + pKey + ">");
            ISerializationService.AddKnownType(typeof(PersistentReference<T>),     "ref<" + pKey + ">");
            ISerializationService.AddKnownType(typeof(ObservableCollection<T>),     "obs-coll<" + pKey + ">");
        }


        //*******************************
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        //*******************************
        {
            // What the start shows or resolves before the modules load.
            containerRegistry.RegisterDialog<SplashView>();
            // RegisterDialog<T> keys each dialog by its view type name, which is why
            // ShowSplashScreen and TryUpdate open them as "SplashView" and "UpdateView".
            containerRegistry.RegisterDialog<UpdateView>();
            // Registered as singletons, so OnExitEvent resolves and disposes the same instances
            // the rest of the application used.
            containerRegistry.RegisterSingleton<ISharePointService, SharePointService>();
            containerRegistry.RegisterSingleton<IRalvirixWebService, RalvirixWebService>();
        }


        //*******************************
        protected override void ConfigureRegionAdapterMappings(RegionAdapterMappings regionAdapterMappings)
        //*******************************
        {
            // Call base class functionality first, so our changes can be applied last.
            base.ConfigureRegionAdapterMappings(regionAdapterMappings);
 
            // For each adapter we want to register, call RegionAdapterMappings.RegisterMapping() with 
            // the type of the control we are adapting and an instance of our adapter supplied by Prism's container.
            regionAdapterMappings.RegisterMapping(typeof(System.Windows.Controls.DockPanel), Container.Resolve<DockPanelRegionAdapter>());
        }
      
        //*******************************
        protected override void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        //*******************************
        {
            base.ConfigureModuleCatalog(moduleCatalog);

            // OnDemand means Prism does not initialize these modules at startup; Initialize loads
            // them explicitly with LoadModule by their type names.
            IModuleCatalogExtensions.AddModule<EasyModelModule>(moduleCatalog,          InitializationMode.OnDemand);
            IModuleCatalogExtensions.AddModule<PushyInteractionsModule>(moduleCatalog,  InitializationMode.OnDemand);
        }


        //*******************************
        protected async void TryUpdate()
        //*******************************
        {
            // The path of the running executable is saved first, so OnExitEvent can start it again
            // if the update is accepted.
            _MainModuleStartName = Process.GetCurrentProcess().MainModule.FileName;

            // The client, with a 110 second timeout, lives for the whole using block, including
            // the modal update dialog that receives lUpdater, which is built on this client.
            using (HttpClient lHttpClient = new HttpClient() { Timeout = TimeSpan.FromSeconds(110) })
            {
                Updater<Version_UriAndPath> lUpdater = ProposedUsage.ProposedUpdaterCreation00.Create
                    (
                        lHttpClient, 
                        new Uri("https://updates.example/download"),
                        new AppUpdateStrategy()
                    );

                Version_UriAndPath lTargetVersion = null;
                // If the check throws, the error is reported and lTargetVersion stays null, so the
                // method returns below without showing a dialog.
                try
                {
                    lTargetVersion = await lUpdater.DetermineTargetVersionAsync(new Progress<OperationState>());
                }
                catch (Exception ex)
                {
                    ExceptionErrorHandling.DealMessageError(ex);
                }

                if (lTargetVersion == null)
                    return;

                IDialogService lDialogService = Container.Resolve<IDialogService>();

                DialogParameters lParameters = new DialogParameters();
                // UpdateViewModel takes the updater and the target version from these two
                // parameter keys.
                lParameters.Add(UpdateViewModel.PARAMETER_UPDATER, lUpdater);
                lParameters.Add(UpdateViewModel.PARAMETER_TARGET_VERSION, lTargetVersion);

                lDialogService.ShowDialog("UpdateView", lParameters, delegate(IDialogResult pResult)
                    {
                        // Only a Yes result schedules the restart; Shutdown raises Exit, and
                        // OnExitEvent starts _MainModuleStartName once its cleanup is done.
                        if (pResult.Result == ButtonResult.Yes)
                        {
                            _ScheduleRestart = true;
                            base.Shutdown();
                        }
                    }
                );
            }
        }

        
        //*******************************
        private void AskAgreeToEula()
        //*******************************
        {
            string lFilePath = FileExtensions.UsableFilePath("saved", "eula-agreed.txt");

            try
            {
                string lLicenseText = "";
                using (StreamReader sr = new StreamReader(Application.GetResourceStream(WpfExtensions.ResourceAccess.PackUri("Assets/LatestEULA.txt")).Stream))
                {
                    lLicenseText = sr.ReadToEnd();
                }

                if (File.Exists(lFilePath) && File.ReadAllText(lFilePath) == lLicenseText)
                    return;


                var lPushyService = Container.Resolve<IPushyInteractionsService>();
                string lAccept = "Akzeptieren";
                Choose lChoice = new Choose()
                { Headline = "Endbenutzerlizenzvereinbarung", Description = lLicenseText, Choices = new[] { lAccept, "Ablehnen" }, MaxWidth = 640 };
                lPushyService.RunInteraction(lChoice);

                ExceptionErrorHandling.Require(lChoice.Chosen == lAccept, "EULA was accepted");
                File.WriteAllText(lFilePath, lLicenseText);
            }
            catch (Exception ex)
            {
                ExceptionErrorHandling.DealMessageError(ex);

                this.Shutdown();
            }
        }


        //*******************************
        protected void PrepareCultureForUI(string pName)
        //*******************************
        {
            // Sets the UI culture, used for resource lookup, on the current thread and as the
            // default for threads created later.
            CultureInfo lCultureInfo = new CultureInfo(pName);
            
            Thread.CurrentThread.CurrentUICulture = lCultureInfo;
            CultureInfo.DefaultThreadCurrentUICulture = lCultureInfo;

            // WPF elements otherwise format bound values with an en-US language regardless of
            // thread culture; overriding the default of LanguageProperty makes them use the
            // current culture's IETF tag. OverrideMetadata for FrameworkElement can be done only
            // once per process, so this method must not run a second time.
            FrameworkElement.LanguageProperty.OverrideMetadata(
                typeof(FrameworkElement),
                new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
        }


        //*******************************
        protected void PrepareCulture(string pName)
        //*******************************
        {
            // Sets the formatting culture for numbers and dates on the current thread and as the
            // default for new threads.
            CultureInfo lCultureInfo = new CultureInfo(pName);

            Thread.CurrentThread.CurrentCulture = lCultureInfo;
            CultureInfo.DefaultThreadCurrentCulture = lCultureInfo;
        }

        
        //*******************************
        protected void ShowSplashScreen()
        //*******************************
        {
            // Users whose group allows FreeNavigation get no splash; _ShowingSplashScreen then
            // stays false and Initialize does not wait.
            if (UserGroup.Current.FreeNavigation)
                return;

            try
            {
                // Show is non-modal, so it returns at once and the callback clears the flag when
                // the splash closes, ending the wait loop in Initialize. If resolving or showing
                // fails, the error is reported and the flag stays false, so startup goes on
                // without waiting.
                Container.Resolve<IDialogService>().Show("SplashView", null, p => { _ShowingSplashScreen = false; });
                _ShowingSplashScreen = true;
            }
            catch (Exception ex)
            {
                ExceptionErrorHandling.DealMessageError(ex);
            }
        }


        //*******************************
        protected override Window CreateShell()
        //*******************************
        {
            // The splash is opened before MainWindow is resolved, so it is visible while the shell
            // and its view model are built.
            ShowSplashScreen();
            return Container.Resolve<MainWindow>();
        }


        //*******************************
        protected override void OnActivated(EventArgs e)
        //*******************************
        {
            base.OnActivated(e);
        }


        //*******************************
        private void OnErrorLine(string pLine)
        //*******************************
        {
            Trace.TraceError(pLine);
        }


        //*******************************
        private void OnInfoLine(string pLine)
        //*******************************
        {
            Trace.TraceInformation(pLine);
        }


        //*******************************
        private void OnUnhandledExceptionDispatcher(object sender, DispatcherUnhandledExceptionEventArgs e)
        //*******************************
        {
            // Marking the exception handled keeps the WPF dispatcher running after the error is
            // reported instead of ending the application.
            ExceptionErrorHandling.DealMessageError(e.Exception);
            e.Handled = true;
        }


        //*******************************
        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        //*******************************
        {
            if (e.ExceptionObject is Exception lException)
            {
                ExceptionErrorHandling.DealMessageError(lException);
                return;
            }

            ExceptionErrorHandling.MessageError("Some unhandled exception occured with an unknown ExceptionObject.");
        }


        //*******************************
        protected void SetupLogging()
        //*******************************
        {
            // Each run starts with a fresh trace.txt; the path is relative, so it lies in the
            // process's current directory.
            if (File.Exists(TRACE_FILE_PATH))
                File.Delete(TRACE_FILE_PATH);

            // ExceptionErrorHandling
            ExceptionErrorHandling.InfoLine     += OnInfoLine;
            // Info and error lines from ExceptionErrorHandling are passed to Trace, and so reach
            // _TraceWriter once it is added below.
            ExceptionErrorHandling.ErrorLine    += OnErrorLine;

            // Trace Diagnostics
            Trace.AutoFlush = true;

            // Exceptions thrown on the UI thread go to OnUnhandledExceptionDispatcher, which
            // reports them and marks them handled.
            this.DispatcherUnhandledException += OnUnhandledExceptionDispatcher;


            // The all-levels filter lets every trace event type through to the file, so
            // TraceInformation lines are written as well as errors.
            _TraceWriter.Filter = new EventTypeFilter(SourceLevels.All);
            Trace.Listeners.Add(_TraceWriter);

            PolyhedronExchange.SetupLogging();
        }


        /// <summary>
        /// Set by the update dialog's Yes callback and read in OnExitEvent to decide on a restart.
        /// </summary>
        protected bool                  _ScheduleRestart;
        protected string                _MainModuleStartName;

        /// <summary>
        /// True while the splash dialog is open; Initialize polls it before it continues.
        /// </summary>
        protected bool                  _ShowingSplashScreen;
        /// <summary>
        /// Created by the field initializer, which runs before the constructor body calls
        /// SetupLogging to attach it to Trace.
        /// </summary>
        TextWriterTraceListener         _TraceWriter            = new TextWriterTraceListener(TRACE_FILE_PATH);

        protected const string          TRACE_FILE_PATH         = "trace.txt";


        // ****************
        protected class AppUpdateStrategy : IUpdateStrategy<Version_UriAndPath>
        // ****************
        {
            // ****************
            public async Task<bool> CheckIsUpdateNeededAsync
                // ****************
                (
                    Version_UriAndPath          pFrom,
                    Version_UriAndPath          pTo
                )
            {
                // No asynchronous work is needed; awaiting the completed task lets the method meet
                // the async interface and finish synchronously.
                await Task.CompletedTask;

                // A current version whose name contains "-ud" never asks for an update; otherwise
                // any difference in name counts, including a move to an older name. Example: "2.1"
                // to "2.2" gives true, "2.1-ud" to "2.2" gives false, "2.2" to "2.2" gives false.
                if (pFrom.Name.Contains("-ud"))
                    return false;


                return pFrom.Name != pTo.Name;
            }
        }
    }
}
