/*
 * Code-behind for the lighter solution card variant, whose construction only loads the layout
 * defined in its XAML.
 */
using System.Windows.Controls;

namespace NextDesignerWPF.Components
{
    /// <summary>
    /// Interaction logic for SolutionViewerCardLite.xaml
    /// </summary>
    public partial class SolutionViewerCardLite : UserControl
    {
        public SolutionViewerCardLite()
        {
            InitializeComponent();
        }
    }
}
