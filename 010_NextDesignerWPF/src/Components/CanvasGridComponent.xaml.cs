/*
 * Hosts a grid view model that is created in the constructor, and asks it to draw once the control
 * has loaded.
 */
using System.Windows;
using System.Windows.Controls;

namespace NextDesignerWPF.Components
{
    /// <summary>
    /// Interaction logic for CanvasGridComponent.xaml
    /// </summary>
    public partial class CanvasGridComponent : UserControl
    {
        public CanvasGridComponent()
        {
            // This is set before InitializeComponent so XAML bindings resolve against this model
            // from the start.
            var viewModel = new CanvasGridComponentViewModel();
            this.DataContext = viewModel;

            InitializeComponent();

            this.Loaded += OnLoaded;
        }

        public void OnLoaded(object sender, RoutedEventArgs e)
        {
            (this.DataContext as CanvasGridComponentViewModel).Draw();
        }
    }

}
