using CommunityToolkit.Mvvm.Messaging;
using Connector.DataModels;
using Connector.Interfaces;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using NextDesignerConnector.DataModels;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;

namespace NextDesignerWPF.Components.ThreeJsViewport
{
    /// <summary>
    /// OBSOLETE: Ältere Version des WebView2-Control zur Darstellung der Three.js-Anwendung.
    /// 
    /// Diese Version initialisiert die WebView2-Umgebung selbst, bildet einen virtuellen Hostnamen
    /// auf einen lokalen Ordner ab und gilt als initialisiert, sobald JavaScript eine
    /// "VIEWPORT_READY"-Nachricht sendet. Siehe Web2ViewUserControl.xaml.cs für die neuere Implementierung.
    /// </summary>
    [Obsolete]
    public partial class Web2ViewUserControl_Obsolete : UserControl, IRecipient<MessageFromJsAction>, IDisposable
    {
        /// <summary>
        /// Completed by OnInitialized when JavaScript reports VIEWPORT_READY, not when the WebView2
        /// core is ready; it is replaced on every InitializeAsync call.
        /// </summary>
        private TaskCompletionSource<bool> _initializationTcs;

        private IExceptionHandler _exceptionHandler;
        private ILogger<IRender> _logger;
        private IMessenger _messenger;
        private AppSettings _appSettings;

        private string _folder;
        private string _hostName;

        public bool IsInitialized { get; set; } = false;

        public string Source { get; set; }

        public Guid ControlId;


        public Microsoft.Web.WebView2.Wpf.WebView2 WebView => this.WebViewControl;

        public Web2ViewUserControl_Obsolete(IExceptionHandler exceptionHandler, ILogger<IRender> logger, IOptions<AppSettings> appSettings, IMessenger messenger)
        {
            _messenger = messenger;
            _appSettings = appSettings.Value;
            _exceptionHandler = exceptionHandler;
            _logger = logger;

            InitializeComponent();

            // Registration holds this control in the messenger until Dispose calls UnregisterAll.
            _messenger.Register<MessageFromJsAction>(this);

            _folder = "wwwroot_new";
            _hostName = "app";
            ControlId = Guid.NewGuid();
        }


        public Web2ViewUserControl_Obsolete(IExceptionHandler exceptionHandler, ILogger<IRender> logger, IOptions<AppSettings> appSettings, IMessenger messenger, string folder, string hostName)
        {
            _messenger = messenger;
            _appSettings = appSettings.Value;
            _exceptionHandler = exceptionHandler;
            _logger = logger;

            InitializeComponent();

            _messenger.Register<MessageFromJsAction>(this);

            _folder = folder;
            _hostName = hostName;
            ControlId = Guid.NewGuid();
        }


        public async Task EnsureReady()
        {
            if (IsInitialized)
            {
                // Already initialized - no need to wait
                return;
            }

            // Only a pending task is awaited; a completed or faulted one falls through to the
            // IsInitialized check below.
            if (!IsInitialized && _initializationTcs != null)
            {
                // A TaskCompletionSource task reports WaitingForActivation while pending, so this
                // is the state that makes the await happen.
                if (_initializationTcs.Task.Status == TaskStatus.Running ||
                    _initializationTcs.Task.Status == TaskStatus.WaitingForActivation)
                {
                    await _initializationTcs.Task;
                }

            }
            // Reached when initialization never started or failed, so callers always get either a
            // ready renderer or an exception.
            if (!IsInitialized)
            {
                throw new InvalidOperationException("ThreeJS renderer is not initialized");
            }
        }

        public async Task InitializeAsync()
        {
            // Waits for a handshake from an earlier call before replacing the completion source,
            // so that earlier waiters are not left on a task nothing will complete.
            if (_initializationTcs != null)
            {
                if (_initializationTcs.Task.Status == TaskStatus.Running ||
                _initializationTcs.Task.Status == TaskStatus.WaitingForActivation)
                {
                    await _initializationTcs.Task;
                }
            }

            // Created before the IsInitialized check, so a repeat call after success leaves a
            // fresh pending task that nothing completes.
            _initializationTcs = new TaskCompletionSource<bool>();

            if (IsInitialized)
            {
                return;
            }

            try
            {
                // Get the Dispatcher of the application's UI thread
                var dispatcher = Application.Current.Dispatcher;

                // Place WebView2 user data (cache, cookies, etc.) in a user‑writable folder.
                // WebView2 requires that custom cache or user data folders are located instead of program files location.
                string userDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), _appSettings?.AppName ?? "MyApp", "WebView2", "UserData");
                // CreateDirectory does nothing if the folder already exists.
                Directory.CreateDirectory(userDataFolder);

                // Create the environment object; resuming on the calling (UI) context keeps the
                // CoreWebView2 calls below on the UI thread.
                var env = await CoreWebView2Environment.CreateAsync(null, userDataFolder);

                // Create a TaskCompletionSource to track when the core WebView2 is ready
                var tcs = new TaskCompletionSource<bool>();

                // Marshal the Dispatcher call
                await dispatcher.InvokeAsync(async () =>
                {
                    // Exceptions inside the async lambda would otherwise be lost, because
                    // InvokeAsync does not wait for it to finish; tcs carries them back to this
                    // method.
                    try
                    {
                        // This is crucial - call WebView2.EnsureCoreWebView2Async on the UI thread
                        // where the control was created
                        await this.WebView.EnsureCoreWebView2Async(env);
                        tcs.SetResult(true);
                    }
                    catch (Exception ex)
                    {
                        tcs.SetException(ex);
                    }
                });

                // Waits for the core to exist, which the InvokeAsync await above does not
                // guarantee.
                await tcs.Task;

                // Requires CoreWebView2, so it must follow the await on tcs.
                WebView.CoreWebView2.SetVirtualHostNameToFolderMapping(_hostName, _folder, CoreWebView2HostResourceAccessKind.Allow);

                // Any DevelopmentStage other than exactly "Development", including null, disables
                // DevTools.
                if (_appSettings.DevelopmentStage == "Development")
                {
                    WebView.CoreWebView2.Settings.AreDevToolsEnabled = true;
                }
                else
                {
                    WebView.CoreWebView2.Settings.AreDevToolsEnabled = false;
                }
                WebView.CoreWebView2.Settings.IsWebMessageEnabled = true;
                WebView.CoreWebView2.Settings.IsScriptEnabled = true;

                // Navigate to the configured source URL
                WebView.Source = new Uri(Source);


                // Execute JavaScript once the page loads
                WebView.NavigationCompleted += async (sender, args) =>
                {
                    // Disable scrolling on the entire document
                    await WebViewControl.ExecuteScriptAsync(@"
                        document.documentElement.style.overflow = 'hidden';
                        document.body.style.overflow = 'hidden';
                    ");
                };
            }
            catch (Exception ex)
            {
                // Faults the handshake task so EnsureReady rethrows instead of waiting for a
                // VIEWPORT_READY that will not come.
                _initializationTcs.SetException(ex);
                _logger?.LogError(this.GetType().Name, ex.Message);

                _exceptionHandler.HandleException(ex, true);
            }
        }

        private void OnInitialized()
        {
            // Ignored when no handshake is pending or the task is already completed, for example
            // when a second VIEWPORT_READY arrives or initialization has faulted.
            if (_initializationTcs == null || !_initializationTcs.TrySetResult(true))
            {
                return;
            }
            // The task has just completed, so Result does not block.
            IsInitialized = _initializationTcs.Task.Result;
            _logger.LogInformation(this.GetType().Name + ": Initlized");
        }

        /// <summary>
        /// Receptor for JavaScript-Sent Messages via the IRecipient interface.
        /// The messenger calls this method when a message from JavaScript arrives;
        /// a "VIEWPORT_READY" message marks the control as initialized.
        /// </summary>
        /// <param name="message">Action message with action type and payload string.</param>
        public void Receive(MessageFromJsAction message)
        {
            // Every MessageFromJsAction on the messenger reaches every registered instance, so one
            // READY message marks all live controls as initialized.
            if (message?.type == "VIEWPORT_READY")
            {
                this.OnInitialized();
            }
        }

        /// <summary>
        /// Executes an asynchronous action on the Dispatcher thread.
        /// Runs the action directly when already on the UI thread, otherwise marshals it to the Dispatcher.
        /// Used internally in ExecuteAction and ExecuteScript.
        /// </summary>
        /// <param name="action">The asynchronous action to execute.</param>
        private async Task RunOnDispatcher(Func<Task> action)
        {
            // THREAD SAFETY: Wenn bereits im Dispatcher-Thread, ausführen. Wenn nicht, zum
            // Dispatcher wechseln.

            if (this.Dispatcher.CheckAccess())
            {
                // Running inline avoids queuing to the Dispatcher from the UI thread, which would
                // only delay the call.
                await action();
            }
            else
            {
                // InvokeAsync returns when the lambda first yields, so the inner task is awaited
                // as well.
                await await this.Dispatcher.InvokeAsync(async () =>
                {
                    await action();
                });
            }
        }

        /// <summary>
        /// Sends an action and payload message to Javascript.
        /// Uses the WebView2 communication mechanism (PostWebMessageAsJson).
        /// 
        /// The JSON format with the fields "action" and "payload" is parsed on the receiving side.
        /// This allows extensions for future actions.
        /// </summary>
        /// <param name="action">Action name.</param>
        /// <param name="payload">The payload.</param>
        public async Task ExecuteAction(string action, string payload)
        {
            await RunOnDispatcher(async () =>
            {
                var jsonData = System.Text.Json.JsonSerializer.Serialize(new { action, payload });
                // Sent without checking IsInitialized; callers should await EnsureReady first.
                WebView.CoreWebView2.PostWebMessageAsJson(jsonData);
            });
        }

        /// <summary>
        /// Executes generic JavaScript code within the WebView2 control.
        /// 
        /// Unlike ExecuteAction, which sends structured messages,
        /// this method allows direct execution of arbitrary JavaScript code.
        /// This is useful for dynamic Three.js updates or debugging.
        /// </summary>
        /// <param name="script">The JavaScript code to execute as a string.</param>
        public async Task ExecuteScript(string script)
        {
            await RunOnDispatcher(async () =>
            {
                await WebView.CoreWebView2.ExecuteScriptAsync(script);
            });
        }

        /// <summary>
        /// Removes registration from the app messaging system to prevent memory leaks.
        /// Used to clean up resources when the control is destroyed.
        /// </summary>
        public void Dispose()
        {
            // Only the messenger is detached; the WebView2 itself is not disposed here.
            _messenger.UnregisterAll(this);
        }
    }
}
