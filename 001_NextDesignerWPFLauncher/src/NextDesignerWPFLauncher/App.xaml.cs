/*
 * Starts the WPF application. The constructor builds a generic host whose container holds the
 * services, view models, views and the page-to-view mappings. OnStartup starts that host and
 * resolves the main window and layout from it. It then sets the layout view model as the window's
 * data context, navigates to the start page, and opens a login modal if the user is not
 * authenticated. OnExit saves the active project if the document manager is ready, then stops and
 * disposes the timer and the host. OnStartup, OnExit and the unhandled-exception handler all read
 * services from the static AppHost, so it must be built first.
 */
using Authenticator;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using NextDesignerConnector.Interfaces;
using NextDesignerWPF.Services;
using NextDesignerWPF.ViewModel;
using NextDesignerWPFLauncher;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using UI_WPF.ViewModel;
using UI_WPF.Components;
using UI_WPF.Services;
using Connector.Interfaces;
using AuthenticatorConnector.Bootstrap;
using NextDesignerWPF.Components;
using WPFLocalizeExtension.Engine;
using System.Windows.Interactivity;
using NextDesignerWPF.Views;
using UI_WPF.Interfaces;
using Microsoft.Extensions.Localization;
using Connector.DataModels;
using NextDesignerWPF.Repositories;
using NextDesignerConnector.NextDesignerServices;
using NextDesignerWPF.Components.HelixWindow;
using CommunityToolkit.Mvvm.Messaging;
using Connector.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Serilog.Events;
using System.Diagnostics.CodeAnalysis;
using NextDesignerConnector.Repositories;
using NextDesignerConnector.DataModels;
using NextDesignerConnector;
using NextDesignerConnector.Services;
using NextDesignerConnector.Factories;
using NextDesignerWPF.UserControls;
using NextDesignerWPF;
using NextDesignerConnector.DataServices;

namespace NextDesignerWPFLauncher {
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    public partial class App : Application
    {

        /// <summary>
        /// Assigned in the constructor. It is static so that the static unhandled-exception handler
        /// can resolve the dialog service from it.
        /// </summary>
        public static IHost? AppHost { get; private set; }

        /// <summary>
        /// Set to AppHost.Services only after the host has started in OnStartup, and null before
        /// that. OnExit resolves everything through it.
        /// </summary>
        private IServiceProvider? _serviceProvider;
        /// <summary>
        /// Holds the TimerService singleton resolved in OnStartup. This is the same object the host
        /// runs as a hosted service, because the hosted-service registration below returns that
        /// singleton.
        /// </summary>
        public Connector.Services.TimerService _timer;

        public App()
        {

            // The builder is layered. CreateBuilderStandalone gets the executing assembly, a name
            // string and a string array; AddDefaultServices adds the shared defaults;
            // ConfigureServices adds this application's registrations;
            // ConfigureAuthenticatorBuilder wraps the result before Build creates the host.
            AppHost = AuthenticatorBootstrap.ConfigureAuthenticatorBuilder(
                 Connector.Bootstraper.BasicBuilder.AddDefaultServices(
                     Connector.Bootstraper.BasicBuilder.CreateBuilderStandalone(System.Reflection.Assembly.GetExecutingAssembly(), "NextDesignerWPFLauncher.",
                         new string[] { "assembly" })
                 ).ConfigureServices((hostContext, services) =>
                 {
                     // Register core services
                     _ = services.AddLocalization(o => { o.ResourcesPath = "Resources"; });
 
                     // Each singleton is created on first resolution and then shared by every
                     // consumer for the lifetime of the host.
                     services.AddSingleton<NextDesignerConnector.Interfaces.IApplicationService, NextDesignerConnector.ApplicationConnector>();

                    #region new version

                    services.AddSingleton<INextDesignerGeneratorService, NextDesignerConnector.NextDesignerServices.NextDesignerGeneratorSolutionOptimizerServiceAsync>();
                    services.AddSingleton<IDocumentManager, DocumentManager>();

                    #endregion

                    services.AddSingleton<NextDesignerWPF.Services.IElementSelectionService, NextDesignerWPF.Services.ElementSelectionService>();

                    services.AddSingleton<Connector.Services.RecentProjectService>();
                    services.AddSingleton<IRender, ThreeJsRender>();
                    services.AddSingleton<MapBoxViewport>();

                    services.AddSingleton<SettingsManager>();
                    services.AddSingleton<ISettings, NextDesignerConnector.Settings.NextDesignerSettings>();

                    // Registered under IMainWindow. OnStartup casts the resolved object back to
                    // MainWindow so it can set DataContext and Content.
                    services.AddSingleton<IMainWindow, MainWindow>();

                     services.AddSingleton<IMainPage, NextDesignerWPF.Views.PageLayout>();
                     services.AddSingleton<PageLayoutViewModel>();
                     // MainPageViewModel resolves to PageLayoutFlattenViewModel. OnStartup casts
                     // to that type to attach the navigation bar view model.
                     services.AddSingleton<MainPageViewModel, PageLayoutFlattenViewModel>();

                     services.AddSingleton<WindowService>();
                     services.AddSingleton<IPageViewModelFactory, UI_WPF.Factories.PageViewModelFactory>();
                     services.AddSingleton<INavigationService, DradalioNavigationFlatService>();

                     services.AddSingleton<NextDesignerConnector.NextDesignerServices.IDispatcherService, NextDesignerConnector.NextDesignerServices.WpfDispatcherService>();

                     services.AddSingleton<PageDataTempleSelector>();


                     // The mapper is filled before registration and registered as an existing
                     // instance, so every resolver sees the same populated mappings.
                     UI_WPF.Services.ViewModelToViewMapper mapper = new ();

                     mapper.RegisterMapping<PageStartViewModel, NextDesignerWPF.Views.PageStart>();
                     mapper.RegisterMapping<PageSiteInputViewModel, PageSiteInput>();
                     // Three view models map to the same PageSiteInput view.
                     mapper.RegisterMapping<PageArchitectureInputViewModel, PageSiteInput>();
                     mapper.RegisterMapping<PageUrbanInputViewModel, PageSiteInput>();
                     mapper.RegisterMapping<PageGenerateViewModel, PageGenerate>();
                     // PageSolutionBrowserViewModel is displayed by PageSiteOutput, not by a view
                     // with a matching name.
                     mapper.RegisterMapping<PageSolutionBrowserViewModel, PageSiteOutput>();
                     mapper.RegisterMapping<PageSolutionsGalleryViewModel, PageSolutionsGallery>();
                     mapper.RegisterMapping<PageNewProjectViewModel, PageNewProject>();
                     // This maps the login modal view model that OnStartup opens through the modal
                     // navigation service when the user is not authenticated.
                     mapper.RegisterMapping<Authenticator.Components.ModalLoginViewModel, Authenticator.Components.ModalLogin>();

                     services.AddSingleton<IViewModelToViewMapper>(mapper);
                    // Resolves to the process-wide StrongReferenceMessenger.Default, which keeps
                    // recipients referenced until they unregister.
                    services.AddSingleton<IMessenger>(_ => StrongReferenceMessenger.Default);
                     // The "ViewerControl" and "MapControl" keys each build a Web2ViewUserControl
                     // through ActivatorUtilities, which fills constructor parameters from the
                     // provider. Because the registration is scoped, a consumer gets one instance
                     // per key per scope.
                     services.AddKeyedScoped<NextDesignerWPF.Components.ThreeJsViewport.Web2ViewUserControl>("ViewerControl", (sp, key) =>
                     {
                         var appSettings = sp.GetRequiredService<IOptions<Connector.DataModels.AppSettings>>().Value;

                         return ActivatorUtilities.CreateInstance<NextDesignerWPF.Components.ThreeJsViewport.Web2ViewUserControl>(sp);
                     });

                     services.AddKeyedScoped<NextDesignerWPF.Components.ThreeJsViewport.Web2ViewUserControl>("MapControl", (sp, key) =>
                     {
                         var appSettings = sp.GetRequiredService<IOptions<Connector.DataModels.AppSettings>>().Value;

                         return ActivatorUtilities.CreateInstance<NextDesignerWPF.Components.ThreeJsViewport.Web2ViewUserControl>(sp);
                     });

                     services.AddSingleton<NavigationNextBackService>();
                     services.AddSingleton<UI_WPF.Services.NavigationModalService>();
                     services.AddSingleton<UI_WPF.Containers.PageContainer>();
                     services.AddSingleton<UI_WPF.Containers.ModalContainer>();
                     services.AddSingleton<ModalRepository>();
                     services.AddSingleton<PageLayoutViewModelFactory>();
                     services.AddSingleton<UI_WPF.Factories.ViewModelFactory>();
                     services.AddSingleton<NavigationBarViewModel>();

                     // Register the service
                     services.AddSingleton<ILocalizationService, LocalizationServiceWPF>();

                     // Page view models are transient, so each resolution builds a new instance.
                     // The layout and navigation bar view models, by contrast, are singletons.
                     services.AddTransient<PageStartViewModel>();
                     services.AddTransient<PageNewProjectViewModel>();
                     services.AddTransient<PageSolutionBrowserViewModel>();
                     services.AddTransient<SideBarViewModel>(s => new SideBarViewModel());
                     services.AddTransient<PageUrbanInputViewModel>();
                    // Each PageSiteInput is a new instance, but every one receives the single
                    // shared HelixUserControler.
                    services.AddTransient<PageSiteInput>(s => new PageSiteInput(s.GetRequiredService<HelixUserControler>()));

                    services.AddTransient<PageSiteInputViewModel>();
                     services.AddTransient<PageArchitectureInputViewModel>();
                     services.AddTransient<PageGenerateViewModel>();
                     services.AddTransient<PageSolutionsGalleryViewModel>();
                     services.AddSingleton<HelixUserControlViewModel>();
                    services.AddSingleton<HelixUserControler>(s => new HelixUserControler(s.GetRequiredService<HelixUserControlViewModel>()));


                    services.AddSingleton<SolutionSelectorViewModel>();
                    // Views registered through factory lambdas get their singleton view model as
                    // DataContext when they are created, which pairs each view with one view model
                    // for the host's lifetime.
                    services.AddSingleton<SolutionSelector>(s => 
                    {
                        return new SolutionSelector()
                        {
                            DataContext = s.GetRequiredService<SolutionSelectorViewModel>(),
                        };
                    });


                    // These view models receive the IServiceProvider itself rather than individual
                    // dependencies.
                    services.AddSingleton<DataGridViewerViewModel>(s => new DataGridViewerViewModel(s));
                    services.AddSingleton<DataGridViewer>(s => new DataGridViewer
                    {
                        DataContext = s.GetRequiredService<DataGridViewerViewModel>()
                    });

                    services.AddSingleton<NavigationBarBackNextViewModel>(s => new NavigationBarBackNextViewModel(s));
                    services.AddSingleton<NavigationBarBackNext>(s => new NavigationBarBackNext
                    {
                        DataContext = s.GetRequiredService<NavigationBarBackNextViewModel>()
                    });


                     // Transient, so each resolution returns a separate container. Run or Dispose
                     // affects only the instance returned by the call that resolved it.
                     services.AddTransient<Connector.Containers.ChannelContainer<SolutionData>>();
                     services.AddTransient<Connector.Containers.ChannelContainer<NextDesignerElements.Solution>>();

                    services.AddSingleton<SolutionDataService>();
                    services.AddSingleton<ISolutionLoaderService, SolutionLoaderService>();
                    services.AddSingleton<ExampleProjectService>();
                    services.AddSingleton<SolutionRepository<NextDesignerElements.Solution>>();
                    services.AddSingleton<SolutionDataRepository<SolutionData>>();

                    // Keyed registration. Resolving with RepositoryKeyEnum.ActiveProject returns
                    // its own singleton, kept apart from any unkeyed repository registration.
                    services.AddKeyedSingleton<SolutionDataRepository<NextDesignerConnector.DataModels.SolutionData>>(NextDesignerConnector.DataModels.Enums.RepositoryKeyEnum.ActiveProject);

                    // TimerService is registered once as a singleton, and the hosted-service
                    // registration hands back that same instance. The host's start and stop and
                    // the direct calls through _timer therefore act on one object.
                    services.AddSingleton<Microsoft.Extensions.Logging.ILogger<TimerService>, Logger<TimerService>>();
                    services.AddSingleton<TimerService>(s => new TimerService(s.GetRequiredService<Microsoft.Extensions.Logging.ILogger<TimerService>>()));
                    services.AddHostedService<TimerService>(s => s.GetRequiredService<TimerService>());

                     services.AddSingleton<NextDesignerConnector.Services.CustomTokenService>();
                     // AddHttpClient also registers CustomTokenService as a typed client, whose
                     // HttpClient comes from the client factory.
                     services.AddHttpClient<NextDesignerConnector.Services.CustomTokenService>();

                 }), false).Build();
        }

        protected override async void OnStartup(StartupEventArgs e)
        {

            // Starting the host runs the StartAsync of every registered hosted service,
            // TimerService included, before any UI is built.
            await AppHost.StartAsync();

            _serviceProvider = AppHost.Services;
            // The visibility state is set globally to developer mode before any view is created.
            VisibilityService.CurrentVisiblityState = NextDesignerElements.Enums.UserMode.Developer;

            DialogService dialogService = new DialogService(_serviceProvider.GetRequiredService<IMessagePrompter>());
            // Resolved before the try block so the catch blocks below can report startup failures
            // through it. An exception thrown while resolving it is not caught here.
            IDialogService Dialog = AppHost.Services.GetRequiredService<IDialogService>();
            ISettings settings = _serviceProvider.GetRequiredService<ISettings>();

            ILocalizationService localizationService = AppHost.Services.GetRequiredService<ILocalizationService>();
            // Points localization at the NextDesignerWPF assembly's "Resource" resources, then
            // switches to the system culture before any page is shown.
            localizationService.SetAssembly("NextDesignerWPF", "Resource");
            localizationService.SetToSystemCulture();

            SolutionDataService solution = _serviceProvider.GetRequiredService<SolutionDataService>();

            var channelSolution = _serviceProvider.GetRequiredService<Connector.Containers.ChannelContainer<NextDesignerElements.Solution>>();
            var channelSolutionData = _serviceProvider.GetRequiredService<Connector.Containers.ChannelContainer<SolutionData>>();

            channelSolution.Run();
            channelSolutionData.Run();

            // A default token can never be cancelled, so the timer start below cannot be cancelled
            // through it.
            CancellationToken ct = default;

            AppHost.Services.GetRequiredService<ILogger<App>>().LogInformation("Aplication Initilized.");

            // Attached after the host has started. From here on, any exception that reaches the
            // AppDomain is logged and shown in a "Fatal Error" dialog.
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;


            // Removes the first entry from the merged list of available cultures. If the list is
            // empty, FirstOrDefault yields null and that null is what gets passed to Remove.
            var cultureInfo = LocalizeDictionary.Instance.MergedAvailableCultures.FirstOrDefault();
            LocalizeDictionary.Instance.MergedAvailableCultures.Remove(cultureInfo);
            
            // GetService returns null instead of throwing when TimerService cannot be resolved.
            // When a timer is present, it is started and immediately paused.
            _timer = _serviceProvider.GetService<TimerService>();

            if (_timer != null)
            {
                _timer.StartAsync(ct);
                _timer.Pause();
            }

            try
            {
                var _authenticationService = AppHost.Services
                    .GetRequiredService<IAuthenticationService>();
                
                // Configure is awaited before navigation, so GetIsAuthenticated below reads the
                // configured state.
                await _authenticationService.Configure();
                
                var _nextDesignerService = AppHost.Services.GetRequiredService<NextDesignerConnector.Interfaces.IApplicationService>();

                if (settings.Check)
                {
#pragma warning disable
                    var unused = settings?.IsReady;
#pragma warning restore
                }

                var _navigationService = AppHost.Services.GetRequiredService<INavigationService>();
                var _localizeDictionary = WPFLocalizeExtension.Engine.LocalizeDictionary.Instance;
                var mainWindow = AppHost.Services.GetRequiredService<IMainWindow>() as MainWindow;
                var navigationService = AppHost.Services.GetRequiredService<INavigationService>();
                var mainPageViewModel = AppHost.Services.GetRequiredService<MainPageViewModel>() as PageLayoutFlattenViewModel;
                // The navigation bar view model is attached before the layout goes into the
                // window.
                mainPageViewModel.CurrentNavigationBarViewModel = AppHost.Services.GetRequiredService<NavigationBarViewModel>();
                var mainPage = AppHost.Services.GetRequiredService<IMainPage>();

                // The window's DataContext is the layout view model. Its Content is the IMainPage
                // view, which inherits that DataContext unless it sets its own.
                mainWindow.DataContext = mainPageViewModel;
                mainWindow.Content = mainPage;


                // Navigate to initial page
                navigationService.NavigateTo<PageStartViewModel>();

                // The login modal opens over the start page only when the user is still
                // unauthenticated after Configure.
                if (!_authenticationService.GetIsAuthenticated())
                {
                  AppHost.Services.GetRequiredService<UI_WPF.Services.NavigationModalService>().NavigateTo<Authenticator.Components.ModalLoginViewModel>();
                }

                mainWindow.Show();

                // The renderer and map viewport initializations start after the window is shown.
                // They are not awaited, so startup continues while they run.
                _serviceProvider.GetRequiredService<IRender>().InitializeAsync();

                _serviceProvider.GetRequiredService<MapBoxViewport>().InitializeAsync();

                AppHost.Services.GetRequiredService<ILogger<App>>().LogDebug("test");
                base.OnStartup(e);
            }
            catch (AggregateException ae)
            {
                // Joins the full text of every inner exception, one per line, into a single
                // dialog.
                var sb = new StringBuilder();

                foreach (var e1 in ae.InnerExceptions)
                {
                    sb.AppendLine(e1.ToString());
                }

                Dialog.ShowDialog("Start Up Error", sb.ToString());
            }
            catch (TypeInitializationException ex)
            {
                // Shows two dialogs in turn: the type-initialization message, then the message of
                // its inner exception.
                Dialog.ShowDialog("Start Up Error", ex.Message);

                Dialog.ShowDialog("Start Up Error", ex.InnerException.Message);
            }
            catch (Exception ex)
            {
                // Other exceptions show their message, plus a second dialog with the inner
                // exception's message if there is one.
                Dialog.ShowDialog("Start Up Error", ex.Message);

                if (ex.InnerException != null)
                {
                    Dialog.ShowDialog("Start Up Error Inner", ex.InnerException.Message);
                }
            }

            // Runs after the try block, so it executes both when startup succeeds and when an
            // exception was reported.
            solution.Run();
        }

        /// <summary>
        /// Creates and disposes an Embree device to check that the native library loads, reporting
        /// the outcome through the dialog and the console. A missing native DLL, an architecture
        /// mismatch and any other failure each get their own message.
        /// </summary>
        public void EmbreeHealthCheck(Connector.Interfaces.IDialogService dialogService)
        {
            try
            {
                using (var device = new Embree.Device())
                {
                    dialogService.ShowDialog("Embree", "Embree device created successfully!");
                }
            }
            catch (DllNotFoundException ex)
            {
                dialogService.ShowDialog("Embree", ("ERROR: Embree native DLL not found: " + ex.Message));
                Console.WriteLine("ERROR: Embree native DLL not found: " + ex.Message);
            }
            catch (BadImageFormatException ex)
            {
                dialogService.ShowDialog("Embree", ("ERROR: Platform mismatch (x86 vs x64): " + ex.Message));
                Console.WriteLine("ERROR: Platform mismatch (x86 vs x64): " + ex.Message);
            }

            catch (Exception ex)
            {
                dialogService.ShowDialog("Embree", ("ERROR: " + ex.ToString()));
                Console.WriteLine("ERROR: " + ex.ToString());
            }
        }

        /// <summary>
        /// Logs through the static Serilog logger and shows a "Fatal Error" dialog. ExceptionObject
        /// is not always an Exception; anything else is logged as an object and shown through
        /// ToString.
        /// </summary>
        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var Dialog = AppHost.Services.GetRequiredService<IDialogService>();
            Exception ex = e.ExceptionObject as Exception;
            if (ex != null)
            {
                Log.Fatal(ex, "Unhandled exception:");
                Dialog.ShowDialog("Fatal Error", ex.Message);
            }
            else
            {
                Log.Fatal("Unhandled non-exception object:", e.ExceptionObject);
                Dialog.ShowDialog("Fatal Error", e.ExceptionObject.ToString());
            }
        }

        /// <summary>
        /// Blocks until saving and host shutdown complete, so the process does not end before
        /// they finish.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            try
            {
                var docManager = _serviceProvider.GetRequiredService<IDocumentManager>();
                // Saving happens only when the document manager is ready. IsModified is forced to
                // true first so that SaveActiveProject sees the active project as modified.
                if (docManager.IsReady)
                {
                    docManager.ActiveProject.IsModified = true;
                    _serviceProvider.GetRequiredService<Connector.Containers.ChannelContainer<NextDesignerElements.Solution>>().Dispose();
                    _serviceProvider.GetRequiredService<Connector.Containers.ChannelContainer<SolutionData>>().Dispose();
                    // Task.Run moves the save onto a thread-pool thread before blocking on it, so
                    // continuations that need the UI thread do not deadlock against the blocked UI
                    // thread.
                    Task.Run(() => docManager.SaveActiveProject()).GetAwaiter().GetResult();
                    Task.Run(() => _timer.StopAsync(default)).GetAwaiter().GetResult();
                }

                // The timer is disposed whether or not a save took place.
                Task.Run(async () => await _timer.DisposeAsync()).GetAwaiter().GetResult();

                // The using block disposes AppHost after StopAsync finishes, and StopAsync stops
                // the hosted services, TimerService included.
                using (AppHost)
                {
                    Task.Run(() => AppHost.StopAsync()).GetAwaiter().GetResult();
                }

                AppHost?.Dispose();

                base.OnExit(e);
                Log.Information("Closing app");
            }

            catch (Exception ex)
            {
                // A failure at any step is logged and not rethrown, so the remaining steps,
                // including base.OnExit, are skipped.
                Log.Error("Closing app with error");
                Log.Error(ex.Message);
            }
        }
    }
}
