/*
 * Drives a three.js viewport inside a web view. Named MessageJsAction commands are sent through
 * the messenger, tagged with the control's id, and selection changes come back from the page. Each
 * command first awaits the base class's EnsureReady. The last selected Guid is cached in
 * SelectedElement, so repeated selections in either direction are neither resent nor re-raised.
 * Clearing or reloading the scene resets that cache.
 */
using Connector.DataModels;
using Connector.Interfaces;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using NextDesignerConnector.DataModels;
using NextDesignerConnector.Interfaces;
using NextDesignerConnector.NextDesignerServices;
using NextDesignerGeometry.Extensions;
using NextDesignerWPF.Components;
using NextDesignerWPF.Components.ThreeJsViewport;
using NextDesignerWPF.Interfaces;
using NextDesignerWPF.Model;
using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;

namespace NextDesignerWPF
{
    public class ThreeJsRender : Web2ViewControllerBase, IRender
    {
        public event EventHandler<ViewPortEvent>? SelectionChanged;
        private Guid SelectedElement = Guid.Empty;

        public ThreeJsRender(
            [FromKeyedServices("ViewerControl")] Web2ViewUserControl viewport,
            IDocumentManager documentManager,
            IDispatcherService dispatcherService,
            IExceptionHandler exceptionHandler,
            ILogger<MapBoxViewport> logger,
            IMessenger messenger,
            IOptions<AppSettings> appSettings) : base(
                viewport,
                dispatcherService,
                messenger,
                exceptionHandler,
                logger,
                appSettings,
                "app",
                "wwwroot_new",
                "http://app/index.html#/viewport")
        {
        }

        public async Task LoadSceneAsync(ElementScene scene, bool wireframe = false, bool zoomExtents = true)
        {
            if (scene == null)
                return;

            await EnsureReady();

            try
            {
                // Meshing runs on the thread pool. Because of ConfigureAwait(false), the code that
                // follows may run off the UI thread, which is why the messages are sent through
                // the dispatcher.
                var meshedScene = await Task.Run(() => new ElementSceneMeshBased(scene)).ConfigureAwait(false);

                //final send
                var d = Application.Current?.Dispatcher;
                // With no application dispatcher, nothing is sent and the method returns quietly.
                if (d == null)
                    return;

                await d.InvokeAsync(() =>
                {
                    // The old scene is cleared before the new one loads. The selection cache is
                    // then reset, so selecting the same Guid after a reload still reaches the
                    // page.
                    _messenger.Send(new MessageJsAction("SCENEMANGER_CLEARSCENE", null, _viewport.ControlId));

                    _messenger.Send(new MessageJsAction("VIEWPORT_LOADELEMENTSCENE", meshedScene, _viewport.ControlId));
                    SelectedElement = Guid.Empty;
                });
            }
            catch (Exception ex)
            {
                // Meshing and dispatch failures go to the exception handler instead of reaching
                // the awaiting caller.
                _exceptionHandler?.HandleException(ex, true);
            }
        }

        public async void Resize(int width, int height)
        {
            await EnsureReady();
            _messenger.Send(new MessageJsAction("RESIZE", new[] { width, height }, _viewport.ControlId));
        }

        public async Task SelectObject(Guid objectGuid)
        {
            await EnsureReady();
            // Sends nothing when the Guid equals the cached selection, for example right after the
            // page reported it.
            if (SelectedElement == objectGuid)
                return;

            _messenger.Send(new MessageJsAction("SELECT_OBJECT_BY_GUID", objectGuid, _viewport.ControlId));
            SelectedElement = objectGuid;
        }

        public async void SetCamera(CameraConfig cameraConfig)
        {
            await EnsureReady();
        }

        public async void ZoomExtents()
        {
            await EnsureReady();
            _messenger.Send(new MessageJsAction("CAMERA_SET_VIEW", "ZoomExtents", _viewport.ControlId));
        }

        public async void ClearScene()
        {
            await EnsureReady();
            _messenger.Send(new MessageJsAction("SCENEMANGER_CLEARSCENE", null, _viewport.ControlId));
            SelectedElement = Guid.Empty;
        }

        protected override void OnMessageFromJs(MessageFromJsAction message)
        {
            if (message?.type == "SELECTION_CHANGED" && !string.IsNullOrEmpty(message.payload))
            {
                // The payload is a JSON array of id strings, and only the first one is used. An
                // empty array gives a null firstId, and an unparsable id also fails TryParse. In
                // both cases parsedGuid is Guid.Empty, so the event reports no selection.
                var selectedIds = JsonSerializer.Deserialize<string[]>(message.payload);
                var firstId = selectedIds.FirstOrDefault();

                Guid parsedGuid;
                Guid.TryParse(firstId, out parsedGuid);

                // An unchanged selection raises no event, which also keeps a selection made
                // through SelectObject from echoing back to listeners.
                if (this.SelectedElement == parsedGuid)
                    return;

                this.SelectedElement = parsedGuid;

                SelectionChanged?.Invoke(this, new ViewPortEvent()
                {
                    Guid = parsedGuid
                });
            }
        }
    }
}
