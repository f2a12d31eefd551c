using System.Windows;

namespace NextDesignerWPF.Components.MapboxViewport
{
    /// <summary>
    /// Interaction logic for MapWindow.xaml
    /// </summary>
    public partial class MapWindow : Window
    {
        /// <summary>
        /// Hosts no content; the XAML defines an empty window.
        /// </summary>
        public MapWindow()
        {
            InitializeComponent();
        }
    }
}
