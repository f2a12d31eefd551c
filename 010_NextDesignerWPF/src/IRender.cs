/*
 * Declares a disposable scene renderer contract: asynchronous initialization and scene loading,
 * camera and zoom control, resizing, and selecting objects by Guid, with selection changes
 * reported through an event.
 */
using NextDesignerGeometry.Extensions;
using NextDesignerWPF.Interfaces;
using NextDesignerWPF.Model;
using System;
using System.Threading.Tasks;

public interface IRender : IDisposable
{
     IRenderHost RenderHost { get; }
     Task InitializeAsync();
     bool IsInitialized { get; set; }
     /// <summary>
     /// Callers that omit the flags get a solid, non-wireframe load with zoom extents requested.
     /// </summary>
     Task LoadSceneAsync(ElementScene scene, bool wireframe = false, bool zoomExtents = true);
     void ClearScene();
     void SetCamera(CameraConfig cameraConfig);
     void ZoomExtents();
     Task SelectObject (Guid objectGuid);
     void Resize(int width, int height);
     event EventHandler<ViewPortEvent> SelectionChanged;
}
