/*
 * View model behind a HelixToolkit 3D viewport: it turns an ElementScene into Visual3D objects in
 * the bound Objects collection, together with lights, a camera, a selection highlight and the
 * property panels for the selected element and for the scene. Setting ElementScene or Wireframe,
 * or calling Refresh or AddMeshes, runs PreviewElementScene. That method queues the rebuild on the
 * Viewport dispatcher: it clears the scene, adds the lights again, converts each element and then
 * zooms to fit. Selection swaps a visual's material for a shared highlight material and keeps the
 * original in _previousMaterial so it can be put back. All dispatcher work needs the view to
 * assign Viewport first.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using HelixToolkit.Wpf;
using NextDesignerConnector.Interfaces;
using NextDesignerGeometry.Extensions;
using NextDesignerWPF.Commands;
using NextDesignerWPF.Converters;
using NextDesignerWPF.HelixToolkitExtentions;
using NextDesignerWPF.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using Color = System.Windows.Media.Color;

namespace NextDesignerWPF.Components.HelixWindow
{
    [ObservableObject]
    public partial class HelixUserControlViewModel : IDisposable
    {



        public delegate void ZoomExtentsHandler(object sender, EventArgs args);
        /// <summary>
        /// Raised on the Viewport dispatcher by ZoomExtent. The view is expected to handle it by
        /// fitting the camera to the scene.
        /// </summary>
        public event ZoomExtentsHandler ZoomExtents;

        /// <summary>
        /// Carries the Guid of the selected NextDesignerVisual3D, or null when the selection is not
        /// one.
        /// </summary>
        public event EventHandler<ViewPortEvent> SelectionChanged;

        public ICommand ClearSceneCommand { get; set; }

        private Material _previousMaterial;
        /// <summary>
        /// Shared highlight material. The same instance is put on the front and back faces of
        /// whichever visual is selected.
        /// </summary>
        private Material _selectionMaterial;

        private SunLight _sunlight;
        public SunLight Sunlight
        {
            get { return _sunlight; }
            set
            {
                _sunlight = value;
                OnPropertyChanged(nameof(Sunlight));
            }
        }

        /// <summary>
        /// Bound to the viewport's children. SceneClearMeshes replaces the whole instance rather
        /// than clearing it, so the setter must raise the change notification.
        /// </summary>
        private ObservableCollection<Visual3D> _objects = new ObservableCollection<Visual3D>();


        public ObservableCollection<Visual3D> Objects
        {
            get { return _objects; }
            set
            {
                _objects = value;
              
                OnPropertyChanged(nameof(Objects));


            }
        }

        public ProjectionCamera Camera { get; set; }

        /// <summary>
        /// Assigned from outside. While it is null, every Viewport?.Dispatcher call is skipped,
        /// including the light setup and the scene rebuild.
        /// </summary>
        public HelixViewport3D Viewport;

        private IDocumentManager _documentManager;

        private CancellationTokenSource loadingCancellationTokenSource;
        private bool isModelLoading;

        public HelixUserControlViewModel()
        {
            // The command can always execute. It rebuilds an empty scene that holds only the
            // lights.
            ClearSceneCommand = new RouteCommands(o => SceneClearMeshes(), o => true);

            PropertiesVisable = true;
            // The same HTML color string is parsed once for each of the A, R, G and B channels.
            _selectionMaterial = MaterialHelper.CreateMaterial(System.Windows.Media.Color.FromArgb(System.Drawing.ColorTranslator.FromHtml("#CB8F16").A,
                System.Drawing.ColorTranslator.FromHtml("#CB8F16").R, System.Drawing.ColorTranslator.FromHtml("#CB8F16").G,System.Drawing.ColorTranslator.FromHtml("#CB8F16").B), 0.8);


            // Generated setters skip values equal to the current field. Assigning null or false
            // defaults here therefore raises no change callbacks, so OnElementSceneChanged does
            // not clear anything during construction.
            SelectedItemViewModel = null;
            SelectedObject = null;



            ElementScene = null;

            Objects = new ObservableCollection<Visual3D>();

            _planView = false;
            // Viewport is not yet assigned at this point, so no lights are added here; they appear
            // when SceneClearMeshes runs later.
            SetUpLights();
            Camera = SetUpPerspectiveCamera();

            Wireframe = false;

            IsEnabled = true;
            IsHittestActive = true;

            _operations = new List<DispatcherOperation>();
            IsLoading = false;
        }

        public void SetUpLights()
        {

                // Invoke is synchronous, so the lights are already in Objects when this method
                // returns. Objects receives a SunLight, a red-tinted ambient light and the Helix
                // default lights.
                Viewport?.Dispatcher.Invoke(new Action(() =>
                {
                    Sunlight = new SunLight() { Altitude = 0.5, Azimuth = 0.5, Ambient = 0.6, Brightness = 1.0 };
                    Objects.Add(Sunlight);

                    var ambientLight = new AmbientLight(System.Windows.Media.Color.FromRgb(100, 0, 0));
                    var ambientLightVisual = new ModelVisual3D()
                    {
                        Content = ambientLight
                    };
                    Objects.Add(ambientLightVisual);

                    Objects.Add(new DefaultLights());
                }));
        }


        public bool IsHittestActive;


        public void CameraSwitch()
        {
            // Toggles between the orthographic top view and the perspective view, then rebuilds
            // the camera.
            _planView = !_planView;
            SetUpCamera();

        }
        [ObservableProperty]
        private bool _wireframe;


        [ObservableProperty]
        private object _selectedObject;


        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsPanelVisible))]
        private ProprtiesPanelViewModel _selectedItemViewModel;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsPanelVisible))]
        private ProprtiesPanelViewModel _selectedSceneViewModel;

        public void OnPlanViewChanged(PropertyChangingEventArgs args)
        {
            
        }


        [ObservableProperty]
        private Dictionary<string, string> _sceneProperties;

        [ObservableProperty]
        private ElementScene _elementScene;

        [ObservableProperty]
        private bool _isEnabled;

        [ObservableProperty]
        public bool _propertiesVisable;

        public bool IsPanelVisible
        {
            get
            {
                return IsPanelVisibleCheck();
            }
        }


        [ObservableProperty]
        private bool _planView;

        [ObservableProperty]
        private bool _isLoading;

        /// <summary>
        /// The assignment repeats the value already stored, so it raises no further change and
        /// cannot recurse. The scene is then rebuilt with or without wireframes.
        /// </summary>
        async partial void OnWireframeChanged(bool value)
        {
            Wireframe = value;
            await PreviewElementScene(ElementScene, value);
        }

        async partial void OnElementSceneChanged(ElementScene value)
        {
            // A null scene clears the view down to the lights. PreviewElementScene then only
            // aborts pending work and returns.
            if (value == null)
            {
                ClearSceneCommand.Execute(null);
            }

            await PreviewElementScene(value, Wireframe);
        }

        public void ZoomExtent()
        {
            // Called from inside the queued rebuild, which is already on the dispatcher thread, so
            // Invoke runs the handler inline.
            Viewport?.Dispatcher.Invoke(new Action(() =>
            {
                ZoomExtents?.Invoke(this, EventArgs.Empty);

            }));
        }

        public void SetViewportSelection(Guid guid)
        {
            // Restores the material of the current selection before looking up the new one.
            AdjustSelectionMaterialDeselect();

            // Visuals that are not NextDesignerVisual3D become null entries. The list is empty
            // only when Objects is empty.
            var selectedElements = Objects.Select(x => x as NextDesignerVisual3D).ToList();
            if (selectedElements == null || selectedElements.Count == 0)
            {
                return;
            }

            // SingleOrDefault gives null when no visual has this Guid, which leaves nothing
            // highlighted. It throws if two visuals share the Guid.
            var item = selectedElements.Where(x => x?.ElementGuid == guid).SingleOrDefault();
            SelectedObject = item;
            AdjustSelectionMaterialSelect();

        }

        public void SetUpCamera()
        {
            IsLoading = true;
            Viewport?.Dispatcher.Invoke(new Action(() =>
            {
                if (Viewport != null && Camera != null)
                {
                    // The plan branch leaves IsZoomEnabled and IsRotationEnabled as they were.
                    // Only the perspective branch sets them back to true.
                    if (_planView)
                    {
                        Camera = SetUpTopCamera();
                    }
                    else
                    {
                        Camera = SetUpPerspectiveCamera();
                        Viewport.IsZoomEnabled = true;
                        Viewport.IsRotationEnabled = true;
                    }

                    Viewport.Camera = Camera;
                }
            }));

            IsLoading = false;
        }

        public ProjectionCamera SetUpPerspectiveCamera()
        {
            // Looks from (-70,-70,100) back toward the origin along (70,70,-100), with Z as up.
            return new PerspectiveCamera
            {
                Position = new Point3D(-70, -70, 100),
                LookDirection = new Vector3D(70, 70, -100),
                UpDirection = new Vector3D(0, 0, 1),
                FarPlaneDistance = 1000000,
                NearPlaneDistance = 0.3
            };
        }

        public ProjectionCamera SetUpTopCamera()
        {
            // Sits 200 units above the origin looking straight down -Z, so +Y points up on screen.
            return new OrthographicCamera()
            {
                Position = new Point3D(0, 0, 200),
                LookDirection = new Vector3D(0, 0, -1),
                UpDirection = new Vector3D(0, 1, 0),

                FarPlaneDistance = 100000,
                NearPlaneDistance = 0,
            };
        }

        public void Select(Visual3D visual)
        {

            // Puts the old material back on the previous selection before _previousMaterial is
            // overwritten below.
            AdjustSelectionMaterial();

            SelectedObject = visual;


            if (visual is NextDesignerVisual3D selected)
            {
                // Keeps the visual's own material so AdjustSelectionMaterial can restore it on the
                // next selection change.
                _previousMaterial = selected.Material;
                selected.Material = _selectionMaterial;
                selected.BackMaterial = _selectionMaterial;
                SelectedObject = selected;
                SelectedItemViewModel = new ProprtiesPanelViewModel(selected.Properties);
            }
            else
            {
                // Clicking empty space or a non-element visual clears the selection and the item
                // panel.
                SelectedObject = null;
                _previousMaterial = null;
                SelectedItemViewModel = null;
            }


            // Raised in both branches, so listeners also hear about deselection, with a null Guid.
            OnSelectionChanged();
        }



        /// <summary>
        /// Restores only when both a selection and a saved material exist. It does not reset
        /// SelectedObject or _previousMaterial, so callers must overwrite or clear them next.
        /// </summary>
        public void AdjustSelectionMaterial()
        {
            //deselect previous
            if (SelectedObject != null && _previousMaterial != null)
            {
                var previous = SelectedObject as NextDesignerVisual3D;
                previous.Material = _previousMaterial;
                previous.BackMaterial = _previousMaterial;
                SelectedItemViewModel = null;
            }

        }


        /// <summary>
        /// Counterpart of AdjustSelectionMaterialDeselect. It saves the current material, applies
        /// the highlight to both faces and opens the item panel.
        /// </summary>
        public void AdjustSelectionMaterialSelect()
        {
            if (SelectedObject != null)
            {
                var selected = SelectedObject as NextDesignerVisual3D;
                _previousMaterial = selected.Material;
                selected.Material = _selectionMaterial;
                selected.BackMaterial = _selectionMaterial;
                SelectedItemViewModel = new ProprtiesPanelViewModel(selected.Properties);
            }

        }



        /// <summary>
        /// Performs the same restore as AdjustSelectionMaterial and is used by
        /// SetViewportSelection.
        /// </summary>
        public void AdjustSelectionMaterialDeselect()
        {
            //deselect previous
            if (SelectedObject != null && _previousMaterial != null)
            {


                var previous = SelectedObject as NextDesignerVisual3D;
                previous.Material = _previousMaterial;
                previous.BackMaterial = _previousMaterial;
                SelectedItemViewModel = null;
            }

        }

        public void OnSelectionChanged()
        {


            var elementObject = SelectedObject as NextDesignerVisual3D;
            SelectionChanged?.Invoke(this, new ViewPortEvent { Guid = elementObject?.ElementGuid });
        }

        [RelayCommand]
        public void SceneClearMeshes()
        {


            // A new collection instance is bound, so any earlier visuals drop out of the viewport.
            // SetUpLights then adds the lights back.
            Objects = new ObservableCollection<Visual3D>(); ;
            SelectedSceneViewModel = null;
            SelectedItemViewModel = null;
            SetUpLights();

            TextVisual3D textVisual3D = new TextVisual3D();
            textVisual3D.Text = "Text Tag";
            textVisual3D.Position = new Point3D(5, 5, 10);
            textVisual3D.Height = 1;
            textVisual3D.Background = new SolidColorBrush(Color.FromArgb(0, 100, 1, 1));
        }


        public InputGesture MouseWheelClick()
        {
            MouseGesture mouseWheelClickGesture = new MouseGesture(MouseAction.WheelClick);
            // Throws if Viewport has not been assigned yet.
            Viewport.ZoomExtentsGesture = mouseWheelClickGesture;

            return mouseWheelClickGesture;
        }

        public bool IsPanelVisibleCheck()
        {
            // Always true, so the notifications raised for IsPanelVisible only refresh a constant.
            return true;
        }

        [RelayCommand]
        public async void AddMeshes(ElementScene elementScene)
        {
            await PreviewElementScene(elementScene, true);
        }

        public async Task Refresh()
        {
            await PreviewElementScene(ElementScene, true);
        }

        /// <summary>
        /// Dispatcher operations queued by earlier previews. They are aborted so that only the
        /// latest rebuild runs.
        /// </summary>
        List<DispatcherOperation> _operations;
        public async Task PreviewElementScene(ElementScene elementScene, bool wireframe = false, bool zoomExt = true)
        {
            // Entries are null when Viewport was null at queue time, which is why they are checked
            // before Abort.
            foreach(var op in _operations)
            {
                if (op != null && op.Status != DispatcherOperationStatus.Completed)
                {
                    op.Abort();
                }
            }
            _operations = new List<DispatcherOperation>();

            if (elementScene == null)
            {
                return;
            }


            if (isModelLoading)
            {
                //Cancel the loading of the previous one and wait 
                loadingCancellationTokenSource?.Cancel();

                // Blocks the calling thread for 100 ms after cancelling the previous token.
                Thread.Sleep(100);
            }

            loadingCancellationTokenSource = new CancellationTokenSource();

            isModelLoading = true;



            try
            {

                // BeginInvoke returns once the work is queued at Background priority. The rest of
                // this method, including the finally, therefore runs before the scene is actually
                // rebuilt.
                _operations.Add(  Viewport?.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    var wireframeObject = new ModelVisual3D();

                    // Clears and relights the scene on the dispatcher thread before the new
                    // visuals are added.
                    SceneClearMeshes();

                    foreach (var element in elementScene.Elements)
                    {
                        var visual = NextdesignerToHelixConverter.ToHelix(element);
                        Objects.Add(visual);
                        if (visual.Wireframe?.Children.Count > 0)
                        {
                            // Each element's wireframe is gathered into one group so that it can
                            // be dropped as a whole below.
                            wireframeObject.Children.Add(visual.Wireframe);
                        }

                        // Only elements named exactly CheckZone or BuildingZone also get a
                        // billboard label.
                        if (element.Name == "CheckZone" || element.Name == "BuildingZone")
                        {
                            Objects.Add(NextdesignerToHelixConverter.ToHelixBillboard(element));
                        }
                    }

                    // Wireframes are shown only when requested and while fewer than 1000 groups
                    // are collected; at 1000 or more, the scene is drawn without them.
                    if(wireframe && wireframeObject.Children.Count < 1000)
                    {
                        Objects.Add(wireframeObject);
                    }
                   


                    if (zoomExt)
                    {
                        ZoomExtent();
                    }

                })));



               
            }
            catch (OperationCanceledException)
            {
                isModelLoading = false;
                return;
            }
            finally
            {
                isModelLoading = false;

                // Set Model Loading to false
            }



            // Set right after queueing, so the scene panel can show the new properties before the
            // meshes appear.
            SelectedSceneViewModel = new ProprtiesPanelViewModel(elementScene.Properties, "Properties");

            if (Camera == null)
            {
                SetUpCamera();
            }

        }

        /// <summary>
        /// Joins all point lists into one LinesVisual3D, which reads consecutive points as segment
        /// pairs. Thickness and color come from the first input; with empty input they fall back to
        /// 1 and black.
        /// </summary>
        public static LinesVisual3D Merge(IEnumerable<LinesVisual3D> lines)
        {
            var linesVisual3D = new LinesVisual3D();
            var point3Ds = new Point3DCollection();
            foreach (var lineVisual in lines)
            {
                if( lineVisual.Points != null)
                {
                    foreach (var point in lineVisual.Points)
                    {
                        point3Ds.Add(point);
                    }
                }
             
            }

            linesVisual3D.Points = point3Ds;

            // The sequence is enumerated a second time here, so a lazy source is evaluated twice.
            var first = lines.FirstOrDefault();
            if (first != null)
            {
                linesVisual3D.Thickness = first.Thickness;
                linesVisual3D.Color = first.Color;
            }
            else
            {
                linesVisual3D.Thickness = 1;
                linesVisual3D.Color = System.Windows.Media.Colors.Black;
            }

            return linesVisual3D;
        }




        public void Dispose()
        {

        }
    }
}
