/*
 * Hosts a Helix 3D viewport and links it to a HelixUserControlViewModel held in the DataContext.
 * When a view model arrives through DataContextChanged, it gets the viewport and is refreshed, and
 * its ZoomExtents event is wired so the viewport fits its contents. While hit-testing is active,
 * mouse clicks pass the first hit visual, or null, to the view model's Select.
 */
using HelixToolkit.Wpf;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NextDesignerWPF.Components.HelixWindow
{
    /// <summary>
    /// Interaktionslogik für HelixUserControler.xaml
    /// </summary>
    public partial class HelixUserControler : UserControl, IDisposable
    {
        /// <summary>
        /// View Model with DI usage, not implemented so far 
        /// </summary>
        HelixUserControlViewModel _viewModel { get; set; }

        /// <summary>
        /// constructor
        /// </summary>
        public HelixUserControler()
        {
            InitializeComponent();

            // This runs before the DataContextChanged subscription below, so it does not reach
            // OnDataContextChanged. The if block wires the view model directly instead.
            this.DataContext = _viewModel;
            this.DataContextChanged += OnDataContextChanged;

            if (_viewModel != null)
            {
                _viewModel.ZoomExtents += ViewModelOnZoomExtents;
                _viewModel.Viewport = myViewport;
            }

            // A middle click fits the view to its contents. Only this constructor sets the
            // gesture.
            myViewport.ZoomExtentsGesture = new MouseGesture(MouseAction.MiddleClick);


        }


        public HelixUserControler(HelixUserControlViewModel vm)
        {
            InitializeComponent();

            if (vm != null)
            {
                vm.ZoomExtents += ViewModelOnZoomExtents;
                // The handler is attached only when vm is not null, so a null DataContext set
                // below triggers nothing here.
                this.DataContextChanged += OnDataContextChanged;
            }
            // Set after subscribing, so OnDataContextChanged hands vm the viewport.
            this.DataContext = vm;
        }


        /// <summary>
        /// MouseDownOnViewport: Rückmeldung auf evtl. HitTest-Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            HelixViewport3D viewPort = (HelixViewport3D)sender;
            HelixUserControlViewModel hxVM = this.DataContext as HelixUserControlViewModel;
            if (hxVM == null) return;

            if (hxVM.IsHittestActive)
            {
                // The hit test uses the inner Viewport3D with the cursor position relative to the
                // Helix viewport.
                var hitResult = HelixToolkit.Wpf.Viewport3DHelper.FindHits(viewPort.Viewport, e.GetPosition(viewPort)).FirstOrDefault();
                if (hitResult != null)
                {
                    hxVM.Select(hitResult.Visual);
                }
                else
                {
                    // A click on empty space clears the selection.
                    hxVM.Select(null);
                }
            }

        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A null or foreign DataContext skips the wiring, but the viewport still zooms to
            // extents below.
            var vm = e.NewValue as HelixUserControlViewModel;
            if (vm != null)
            {
                vm.Viewport = myViewport; // <-- wichtig
                vm.Refresh();
                vm.ZoomExtents += ViewModelOnZoomExtents;
            }
            myViewport.ZoomExtents();
        }


        /// <summary>
        /// Sender and args are ignored; any raising view model refits the viewport.
        /// </summary>
        private void ViewModelOnZoomExtents(object sender, EventArgs args)
        {
            myViewport.ZoomExtents();
        }

        #region Standard


        /// <summary>
        /// Dispose method for removing event handlers to prevent memory leaks.
        /// </summary>
        public void Dispose()
        {
            if (_viewModel != null)
            {
                // This detaches the handler before the view model is disposed.
                _viewModel.ZoomExtents -= ViewModelOnZoomExtents;

            }
            this.DataContextChanged -= OnDataContextChanged;
            _viewModel?.Dispose();

        }

        #endregion
    }
}
