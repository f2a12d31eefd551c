/*
 * Holds the code-behind for three XAML-defined views: a data grid user control, a fixed-grid
 * window and a wrap gallery user control. Each one builds its content through InitializeComponent.
 * Only the data grid adds further behavior: it subscribes to Loaded in its constructor.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using NextDesignerConnector.DataModels;
using NextDesignerWPF;
using NextDesignerWPF.Interfaces;
using NextDesignerWPF.Views;
using PresentationControls;
using System.ComponentModel;
using System.Dynamic;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;


namespace NextDesignerWPF.Components
{
    /// <summary>
    /// Interaction logic for SolutionViewerDataGrid.xaml
    /// </summary>
    public partial class SolutionViewerDataGrid : UserControl
    {
        /// <summary>
        /// InitializeComponent must run first so that the elements declared in XAML exist. Loaded
        /// fires later, once the control has joined a visual tree.
        /// </summary>
        public SolutionViewerDataGrid()
        {
            InitializeComponent();
            this.Loaded += OnLoaded;
            // At this point DataContext holds only what XAML or inheritance has supplied so far.
            var viewmodel = this.DataContext;
        }

        public void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Looks up the property descriptor for ItemsSource as registered on DataGrid. No
            // change handler is attached to it here.
            DependencyPropertyDescriptor.FromProperty(ItemsControl.ItemsSourceProperty, typeof(DataGrid));
        }
    }


    /// <summary>
    /// Interaction logic for SolutionViewerFixedGrid.xaml
    /// </summary>
    public partial class SolutionViewerFixedGrid : Window
    {
        public SolutionViewerFixedGrid()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Interaction logic for SolutionWrapGallery.xaml
    /// </summary>
    public partial class SolutionWrapGallery : UserControl
    {
        public SolutionWrapGallery()
        {
            InitializeComponent();
        }
    }

}
