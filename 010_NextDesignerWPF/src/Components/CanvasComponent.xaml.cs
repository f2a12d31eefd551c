/*
 * Renders an ElementScene onto a WPF Canvas through a view model that signals when to redraw. The
 * control creates its own CanvasComponentViewModel. When the DataContext changes, the control
 * subscribes to RedrawCanvas, keeps the model, and has it load a sample gable-roof building zone.
 * Assigning the scene makes the model raise RedrawCanvas, and UpdateCanvas then replaces the
 * canvas children with the shapes converted from the scene.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using NextDesignerElements;
using NextDesignerElements.Enums;
using CallaNex.Solvers;
using NextDesignerGeometry.Enums;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry;
using NextDesignerWPF.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Point = NextDesignerGeometry.Geometry.Point;

namespace NextDesignerWPF.Components
{
    /// <summary>
    /// Interaction logic for CanvasComponent.xaml
    /// </summary>
    public partial class CanvasComponent : UserControl
    {
        private CanvasComponentViewModel ViewModel { get; set; }

        public CanvasComponent()
        {
            InitializeComponent();
            
            // This is subscribed before the DataContext is assigned below so the handler sees the
            // initial view model. If the two lines were swapped, ViewModel would stay null and
            // UpdateCanvas would fail on it.
            this.DataContextChanged += OnDataContextChanged;

            this.DataContext = new CanvasComponentViewModel(canvas);

            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            canvas?.InvalidateVisual();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var viewModel = ((CanvasComponent)sender).DataContext as CanvasComponentViewModel;

            if (viewModel != null)
            {
                viewModel.RedrawCanvas += OnRedrawRequested;
                this.ViewModel = viewModel;
                // Loading the sample scene assigns ElementScene, which redraws the canvas through
                // OnRedrawRequested.
                viewModel.DrawDummyData();
            }
        }

        private void OnRedrawRequested(object sender, EventArgs args)
        {
            UpdateCanvas();
        }

        public void UpdateCanvas()
        {
            canvas?.InvalidateVisual();

            if (ViewModel.ElementScene == null)
            {
                canvas.Children.Clear();
            }
            else
            {
                // Children are cleared in both branches, so a null scene leaves the canvas empty
                // and a new scene never stacks on the previous shapes.
                canvas.Children.Clear();
                foreach (Shape renderMesh in ViewModel.ElementScene.ToWPF2d())
                {
                    canvas.Children.Add(renderMesh);
                }
            }

            canvas?.UpdateLayout();
        }
    }

    
    [ObservableObject]
    public partial class CanvasComponentViewModel
    {
        
        public delegate void RedrawHandler(object sender, EventArgs args);
        public event RedrawHandler RedrawCanvas;

        [ObservableProperty] private ElementScene _elementScene;
        [ObservableProperty] private bool _isEmpty;

        public CanvasComponentViewModel()
        {
            this.PropertyChanged += OnPropertyChanged;
        }

        public CanvasComponentViewModel(Canvas canvasViewController)
        {
            this.PropertyChanged += OnPropertyChanged;
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of ElementScene triggers a redraw; a change of IsEmpty raises nothing
            // here.
            if (e.PropertyName == nameof(ElementScene))
            {
                RedrawCanvas?.Invoke(this, null);
            }
        }

        public void Draw(ElementScene elementScene)
        {
            // The generated setter raises PropertyChanged only when the value differs, so the
            // explicit invoke below still redraws when the same scene is passed again.
            ElementScene = elementScene;
            RedrawCanvas?.Invoke(this, null);
        }

        public void Clear()
        {
            // Setting null raises a redraw, and UpdateCanvas then empties the canvas.
            ElementScene = null;
            IsEmpty = true;
        }

        public void DrawDummyData()
        {
            BuildingZone buildingZone = BuildingZone.GetDefault();

            buildingZone.RoofType = RoofType.Gable;

            var crosssectionSchemes = BuildingZoneVisualizer.CreateCrossSectionScheme(buildingZone, new Point(0, 0, 0));

            Element element = new(crosssectionSchemes.First().ToRenderMesh().ToRenderMesh());
            ElementScene elementScene = new(new List<Element>() { element });
            
            this.ElementScene = crosssectionSchemes?.ToElementScene();

            RedrawCanvas?.Invoke(this, null);
        }
    }
}
