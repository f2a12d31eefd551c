/*
 * Adapts a Helix viewport hosted in WPF to IRender. The constructor builds the user control and
 * its view model, binds them together, and re-raises the view model's selection events as
 * ViewPortEvent with the same Guid. Scene, camera, zoom and selection calls go to the view model.
 * The control is exposed through WpfRenderHost, so callers can place it and observe its size
 * changes.
 */
using NextDesignerGeometry.Extensions;
using NextDesignerWPF.Components.HelixWindow;
using NextDesignerWPF.Components.ThreeJsViewport;
using NextDesignerWPF.Interfaces;
using NextDesignerWPF.Model;
using System;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace NextDesignerWPF
{
    public class HelixRender : IRender
    {
        private readonly Components.HelixWindow.HelixUserControler _viewport;
        private readonly Components.HelixWindow.HelixUserControlViewModel _viewModel;

        public bool IsInitialized { get; set; }

        public HelixRender()
        {
            _viewport = new HelixUserControler();
            _viewModel = new HelixUserControlViewModel();
            // The view model is the control's DataContext and also holds its inner viewport,
            // because camera and selection calls act on that viewport directly.
            _viewport.DataContext = _viewModel;
            _viewModel.Viewport = _viewport.myViewport;
            _viewModel.SelectionChanged += (s, e) => SelectionChanged?.Invoke(this, new ViewPortEvent() { Guid = e.Guid });
            RenderHost = new WpfRenderHost(_viewport);
        }

        public IRenderHost RenderHost { get; }

        public async Task LoadSceneAsync(ElementScene scene, bool wireframe = false, bool zoomExtents = true)
        {
            await _viewModel.PreviewElementScene(scene, wireframe, zoomExtents);
        }

        public void ClearScene()
        {
            _viewModel.SceneClearMeshes();
        }

        public void SetCamera(CameraConfig cameraConfig)
        {
            // Any camera type other than TopView gets the perspective camera.
            if (cameraConfig.Type == CameraType.TopView)
                _viewModel.Camera = _viewModel.SetUpTopCamera();
            else
                _viewModel.Camera = _viewModel.SetUpPerspectiveCamera();

            // The new camera is also set on the viewport itself, not only kept on the view model.
            _viewport.myViewport.Camera = _viewModel.Camera;
        }

        public void ZoomExtents()
        {
            _viewModel.ZoomExtent();
        }

        public Task SelectObject(Guid objectGuid)
        {
            // The selection is applied on a thread-pool task, and the returned task completes when
            // SetViewportSelection returns.
            return Task.Run(() => { _viewModel.SetViewportSelection(objectGuid); });
        }

        public void Resize(int width, int height)
        {
        }

        public event EventHandler<ViewPortEvent>? SelectionChanged;

        public void Dispose()
        {
            _viewModel.Dispose();
        }

        public Task InitializeAsync()
        {
            // There is no asynchronous startup, so an already completed task is returned.
            return Task.CompletedTask;
        }
    }


    public class WpfRenderHost : IRenderHost
    {
        public UserControl Control { get; }

        public WpfRenderHost(UserControl control)
        {
            Control = control;

            // WPF-specific event handling
            Control.SizeChanged += OnSizeChanged;
        }

        private void OnSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // Passes the control's original sender and arguments through, so subscribers never
            // need to reference the control type.
            SizeChanged?.Invoke(sender, e);
        }

        public event EventHandler<System.Windows.SizeChangedEventArgs>? SizeChanged;
    }
}
