/*
 * Drives a WebView2-hosted JavaScript viewport. It creates the WebView2 environment, maps a
 * virtual host name to a local asset folder, and talks to the page through messenger messages.
 * InitializeAsync sets up the environment and the two adapters. The pending initialization task
 * completes only later, when the page sends VIEWPORT_READY through Receive. EnsureReady lets
 * callers such as Resize wait on that task. Render host size changes are forwarded as
 * VIEWPORT_RESIZE messages tagged with the control id. Dispose releases the adapters, the size
 * handler and every messenger registration.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Connector.DataModels;
using Connector.Interfaces;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Web.WebView2.Core;
using NextDesignerConnector.DataModels;
using NextDesignerConnector.NextDesignerServices;
using NextDesignerWPF.Adapters;
using NextDesignerWPF.Interfaces;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace NextDesignerWPF.Components.ThreeJsViewport
{
    public abstract class Web2ViewControllerBase : ObservableRecipient, IDisposable, IRecipient<MessageFromJsAction>
    {
        //======================================================================================
        public Web2ViewUserControl _viewport;
        protected readonly IDispatcherService _dispatcher;
        protected readonly IMessenger _messenger;
        protected readonly IExceptionHandler _exceptionHandler;
        protected readonly ILogger _logger;
        protected readonly AppSettings _appSettings;
        private JsToDotNetAdapter _jsToDotNetAdapter;
        private DotNetToJsAdapter _dotNetToJsAdapter;
        //==========================JSHOST VIEWPORT DETAILS=====================================
        private readonly string _hostName;
        private readonly string _assetsFolder;
        private readonly string _sourceUrl;
        /// <summary>
        /// Stays null until InitializeAsync runs. OnInitialized completes it with true, or
        /// InitializeAsync faults it when setup fails. EnsureReady waits on it.
        /// </summary>
        private TaskCompletionSource<bool> _initializationTcs;

        /// <summary>
        /// Subclasses receive every page message here, including VIEWPORT_READY, after Receive has
        /// processed it.
        /// </summary>
        protected abstract void OnMessageFromJs(MessageFromJsAction message);
        public IRenderHost RenderHost
        {
            get;
            private set;
        }

        public bool IsInitialized
        {
            get;
            set;
        }

        #region Constructors
        protected Web2ViewControllerBase(
            Web2ViewUserControl viewport,
            IDispatcherService dispatcher,
            IMessenger messenger,
            IExceptionHandler exceptionHandler,
            ILogger logger,
            IOptions<AppSettings> appSettings,
            string hostName = "app.local",
            string assetsFolder = "wwwroot",
            string sourceUrl = null)
            : base(messenger)
        {
            _viewport = viewport;
            _dispatcher = dispatcher;
            _messenger = messenger;
            _exceptionHandler = exceptionHandler;
            _logger = logger;
            _appSettings = appSettings.Value;
            _hostName = hostName;
            _assetsFolder = assetsFolder;
            _sourceUrl = sourceUrl;

            // Activating the ObservableRecipient registers it with the messenger, so Receive gets
            // MessageFromJsAction messages from this point on.
            IsActive = true;

            RenderHost = new WpfRenderHost(_viewport);
            RenderHost.SizeChanged += new EventHandler<SizeChangedEventArgs>(OnSizeChanged);
        }

        /// <summary>
        /// Returns at once once initialized. Otherwise it waits on the pending task, rethrowing its
        /// exception if setup failed. It throws InvalidOperationException when InitializeAsync was
        /// never called.
        /// </summary>
        public async Task EnsureReady()
        {
            if (IsInitialized)
            {
                return;
            }

            if (_initializationTcs != null)
            {
                await _initializationTcs.Task;
            }

            if (!IsInitialized)
            {
                throw new InvalidOperationException("ThreeJS renderer is not initialized");
            }
        }

        public async Task InitializeAsync()
        {
            if (IsInitialized)
            {
                return;
            }

            // This task completes when the page reports VIEWPORT_READY, not when this method
            // returns.
            _initializationTcs = new TaskCompletionSource<bool>();

            try
            {
                await EnviromentSetup();
                _jsToDotNetAdapter = new JsToDotNetAdapter(_viewport, _messenger);
                _dotNetToJsAdapter = new DotNetToJsAdapter(_viewport, _messenger);
            }
            catch (Exception ex)
            {
                var message = ex.Message;
                _logger?.LogError(this.GetType().Name, ex.Message);
                // The error is logged and the pending task faulted, so callers waiting in
                // EnsureReady see the exception. InitializeAsync itself does not rethrow.
                _initializationTcs.SetException(ex);
            }
        }

        private async Task EnviromentSetup()
        {
            // Builds LocalApplicationData\<AppName>\WebView2\UserData. When AppName is null the
            // path is LocalApplicationData\MyApp\WebView2\UserData.
            var userDataFolder = System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                _appSettings?.AppName ?? "MyApp",
                "WebView2",
                "UserData"
            );

            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(userDataFolder);

            // Resumes on the calling context; the control is also reached through the dispatcher
            // below.
            var env = await CoreWebView2Environment.CreateAsync(null, userDataFolder);

            // Marshal to UI thread
            var tcs = new TaskCompletionSource<bool>();
            // This method awaits the inner tcs, so it resumes only after EnsureCoreWebView2Async
            // has finished or failed, whatever the dispatcher's own task reports.
            await _dispatcher.InvokeAsync(async () =>
            {
                try
                {
                    await _viewport.WebView.EnsureCoreWebView2Async(env);
                    tcs.SetResult(true);
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            }, DispatcherPriority.Normal);

            await tcs.Task;

            // Needs the CoreWebView2 created above. With the defaults, requests to the host
            // app.local are served from the wwwroot folder.
            _viewport.WebView.CoreWebView2.SetVirtualHostNameToFolderMapping(
                _hostName,
                _assetsFolder,
                CoreWebView2HostResourceAccessKind.Allow);

            // Dev tools are turned on only for the exact string "Development". Any other value,
            // including null, turns them off.
            if (_appSettings.DevelopmentStage == "Development")
                _viewport.WebView.CoreWebView2.Settings.AreDevToolsEnabled = true;
            else
                _viewport.WebView.CoreWebView2.Settings.AreDevToolsEnabled = false;

            // Page scripts must run and exchange web messages for the viewport to work.
            _viewport.WebView.CoreWebView2.Settings.IsWebMessageEnabled = true;
            _viewport.WebView.CoreWebView2.Settings.IsScriptEnabled = true;

            // Without a source URL, navigation waits for a later SetSource call.
            if (_sourceUrl != null)
            {
                await SetSource(new Uri(_sourceUrl));
            }

            // Runs after every completed navigation and hides the page's scrollbars.
            _viewport.WebView.NavigationCompleted += async (sender, args) =>
            {
               await _viewport.WebViewControl.ExecuteScriptAsync(@"
                        document.documentElement.style.overflow = 'hidden';
                        document.body.style.overflow = 'hidden';
                    ");
            };
        }

        /// <summary>
        /// Only the first VIEWPORT_READY after a pending initialization completes it; others are
        /// ignored.
        /// </summary>
        private void OnInitialized()
        {
            if (_initializationTcs == null || !_initializationTcs.TrySetResult(true))
            {
                return;
            }
            // Result does not block here, because TrySetResult has just completed the task with
            // true.
            IsInitialized = _initializationTcs.Task.Result;
            _logger.LogInformation($"{GetType().Name}: Initlized");
        }

        /// <summary>
        /// VIEWPORT_READY is handled before the message is forwarded, so the subclass already sees
        /// IsInitialized true when it handles that message. A null message is still passed on.
        /// </summary>
        public void Receive(MessageFromJsAction message)
        {
            if (message?.type == "VIEWPORT_READY")
            {
                OnInitialized();
            }
            OnMessageFromJs(message);
        }

        /// <summary>
        /// The assignment runs on the UI thread. Failures are logged and handed to the exception
        /// handler rather than thrown to the caller.
        /// </summary>
        public async Task SetSource(Uri uri)
        {
            await _dispatcher.InvokeAsync(() =>
            {
                try
                {
                    _viewport.WebView.Source = uri;
                }
                catch (Exception ex)
                {
                    _logger?.LogError(
                        this.GetType().Name,
                        ex.Message
                    );

                    _exceptionHandler.HandleException(ex, true);
                }
            }, DispatcherPriority.Normal);
        }
        #endregion Constructors



        #region UI
        /// <summary>
        /// Waits for readiness first, so it throws if the controller was never initialized. For
        /// example, a resize to 800 by 600 sends VIEWPORT_RESIZE with the array [800, 600].
        /// </summary>
        public async Task Resize(int width, int height)
        {
            await EnsureReady();
            _messenger.Send<MessageJsAction>(new MessageJsAction("VIEWPORT_RESIZE", new int[] { width, height }, _viewport.ControlId));
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Sizes are truncated, so 800.7 becomes 800. The returned task is not awaited, and the
            // handler returns before the message is sent.
            Resize((int)e.NewSize.Width, (int)e.NewSize.Height);
        }
        #endregion  UI

        public void Dispose()
        {
            (_jsToDotNetAdapter as IDisposable)?.Dispose();
            (_dotNetToJsAdapter as IDisposable)?.Dispose();
            // Removing a new delegate instance works because delegates compare equal by target and
            // method.
            RenderHost.SizeChanged -= new EventHandler<SizeChangedEventArgs>(OnSizeChanged);
            _messenger.UnregisterAll(this);
        }
    }
}
