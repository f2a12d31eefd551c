/*
 * Shows a web map page in a WebView2 inside a separate floating window and copies model data
 * exported by that page back into the active project. OpenMapFreeFloat either brings the open
 * window to the front or builds a new one. It then gets an authentication token, exchanges it for
 * a custom token, and loads the page once with that token in its query string. Messages from the
 * page arrive through OnMessageFromJs: ready signals get a desktop mode message in reply, and
 * EXPORT_JSON replaces the active project's data.
 */
using Connector.DataModels;
using Connector.Interfaces;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Web.WebView2.Core;
using NextDesignerWPF.Components.MapboxViewport;
using NextDesignerConnector.DataModels;
using NextDesignerConnector.Interfaces;
using NextDesignerConnector.NextDesignerServices;
using NextDesignerConnector.Services;
using NextDesignerElements;
using NextDesignerWPF.Messengers;
using System;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using UI_WPF.Interfaces;
using NextDesignerWPF.Components.ThreeJsViewport;

namespace NextDesignerWPF.Components
{
    /// <summary>
    /// A map viewer using a WebView2
    /// </summary>
    public class MapBoxViewport : NextDesignerWPF.Components.ThreeJsViewport.Web2ViewControllerBase
    {
        private IDocumentManager _documentManager;

        MapWindow _mapWindow;
        IMainWindow _mainWindow;
        CustomTokenService _customTokenService;

        IAuthenticationService _authenticationService;

        /// <summary>
        /// Set only after the first successful SetSource; once true, the page is never reloaded,
        /// and each new window takes the size saved in _width and _height.
        /// </summary>
        bool _isLoaded;
        double _width;
        double _height;

        public MapBoxViewport(IMainWindow mainWindow
            , CustomTokenService customTokenService
            , IAuthenticationService authenticationService
            , [FromKeyedServices("MapControl")] NextDesignerWPF.Components.ThreeJsViewport.Web2ViewUserControl viewport
            , IDocumentManager documentManager
            , IDispatcherService dispatcherService
            , IExceptionHandler exceptionHandler
            , ILogger<MapBoxViewport> logger
            , IMessenger messenger
            , IOptions<Connector.DataModels.AppSettings> appSettings
            )
            : base(viewport, dispatcherService, messenger, exceptionHandler, logger, appSettings, "app.local", "wwwroot_map", null)
        {

            _documentManager = documentManager;
            _mainWindow = mainWindow;
            _customTokenService = customTokenService;
            _authenticationService = authenticationService;
        }

        public async Task OpenMapFreeFloat()
        {
            // Only one map window exists at a time, so a repeat call just focuses the existing
            // one.
            if (_mapWindow != null)
            {
                _mapWindow.Activate();
                return;
            }

            var window = _mainWindow as Window;

            _mapWindow = new MapWindow();

            // The first window keeps its default size, because _width and _height stay zero until
            // a window has closed once.
            if (_isLoaded)
            {
                _mapWindow.Width = _width;
                _mapWindow.Height = _height;
            }

            // The size is read in Closing, before the Closed handler clears _mapWindow.
            _mapWindow.Closing += (s, e) =>
            {
                _width = _mapWindow.Width;
                _height = _mapWindow.Height;
            };

            _mapWindow.Closed += (s, e) =>
            {
                _mapWindow = null;

            };

            _mapWindow.Owner = window;

            string customToken;
            try
            {
                var nonceToken = await _authenticationService.GetToken();

                customToken = await _customTokenService.CreateCustomTokenAsync(nonceToken);
            }
            catch
            {
                // Clearing the field lets the next call build a fresh window instead of activating
                // one that was never shown; the exception still reaches the caller.
                _mapWindow = null;
                throw;
            }

            // The token is fetched on every call but used only for the first page load.
            if (!_isLoaded)
            {
                // Escaping keeps characters such as '+' or '&' in the token from splitting the
                // query string.
                await SetSource(new Uri("https://app.local/index.html?token=" + Uri.EscapeDataString(customToken)));
                _isLoaded = true;
            }
            _mapWindow.DataContext = this;
            _mapWindow.Show();
        }
       
        private void _mapWindow_Activated(object sender, EventArgs e)
        {
            _messenger.Send(new MessageJsAction(MessageType.MODE, "desktop", _viewport.ControlId));        
        }

        protected override void OnMessageFromJs(MessageFromJsAction message)
        {
            try
            {
                // Other message types are ignored.
                switch (message.type)
                {
                    case "READY":
                    case "IFRAME_READY":
                        _messenger.Send(new MessageJsAction(MessageType.MODE, "desktop", _viewport.ControlId));
                        break;
                    case "EXPORT_JSON":
                        Solution? solution = Solution.FromJson(message.payload);
                        NextDesignerConnector.DataModels.Project project = _documentManager.ActiveProject;
                        // With no active project, the exported data is discarded.
                        if (project == null)
                            return;

                        project.ProjectData = solution.Input.ProjectData;
                        project.InputModel = solution.Input.InputModel;

                        // The data is replaced before this call, so the project is passed on
                        // already updated.
                        _documentManager.SetActiveDocument(project);

                        break;
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a payload FromJson cannot parse, goes to the handler
                // instead of leaving the message callback.
                _exceptionHandler.HandleException(ex, true);
            }
        }
    }
}
