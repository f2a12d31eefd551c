/*
 * Drives an obsolete variant of the viewport that leaves readiness to the user control's own
 * EnsureReady. It registers as a messenger recipient and forwards every page message to the
 * subclass's OnMessageFromJs. InitializeAsync waits for the control, then replaces the render host
 * created in the constructor and hooks the new host's size changes. Those size changes become
 * VIEWPORT_RESIZE messages. Dispose only clears IsInitialized.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Web.WebView2.Core;
using NextDesignerConnector.DataModels;
using NextDesignerWPF.Adapters;
using NextDesignerWPF.Commands;
using NextDesignerWPF.Interfaces;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Connector.DataModels;
using Connector.Interfaces;
using NextDesignerWPF.Components.ThreeJsViewport;

namespace NextDesignerWPF.Components.Webview2Control
{
    [Obsolete]
    public abstract class Web2ViewControllerBase_Obsolete : ObservableRecipient, IDisposable, IRecipient<MessageFromJsAction>
    {
        public Web2ViewUserControl_Obsolete _viewport;
        protected IMessenger _messenger;
        protected IExceptionHandler _exceptionHandler;
        protected ILogger _logger;

        protected abstract void OnMessageFromJs(MessageFromJsAction message);

        public IRenderHost RenderHost {
            get;
            private set;
        }

        public bool IsInitialized
        {
            get; set;
        }

        #region Constructors
        /// <summary>
        /// The render host created here gets no size handler. Resizes are tracked only after
        /// InitializeAsync swaps in a new host.
        /// </summary>
        public Web2ViewControllerBase_Obsolete(Web2ViewUserControl_Obsolete viewport, IExceptionHandler exceptionHandler, ILogger logger, IMessenger messenger)
            : base(messenger)
        {
            _exceptionHandler = exceptionHandler;
            _logger = logger;
            IsActive = true;
            _viewport = viewport;
            _messenger = messenger;
            RenderHost = new WpfRenderHost(_viewport);
        }

        public async Task InitializeAsync()
        {
            await EnsureReady();
            RenderHost = new WpfRenderHost(_viewport);
            RenderHost.SizeChanged += new EventHandler<SizeChangedEventArgs>(OnSizeChanged);
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            Resize((int)e.NewSize.Width, (int)e.NewSize.Height);
        }

        protected async Task EnsureReady()
        {
            await _viewport.EnsureReady();
        }

        /// <summary>
        /// Being async void, this cannot be awaited by callers. The send is marshalled onto the
        /// application dispatcher from a pool thread. A size of 640 by 480 is sent as [640, 480]
        /// with the control id.
        /// </summary>
        public async void Resize(int width, int height)
        {
            await EnsureReady();
            await Task.Run(() =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    return _messenger.Send<MessageJsAction>(new MessageJsAction("VIEWPORT_RESIZE", new int[] { width, height }, _viewport.ControlId));
                });
            });
        }

        #endregion Constructors

        public void Dispose()
        {
            if (IsInitialized)
            {
                IsInitialized = false;
            }
        }

        public void Receive(MessageFromJsAction message)
        {
            OnMessageFromJs(message);
        }
    }
}
