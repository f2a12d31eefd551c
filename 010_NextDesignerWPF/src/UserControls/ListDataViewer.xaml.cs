/*
 * Code-behind for a XAML user control whose constructor only loads its markup through
 * InitializeComponent.
 */
using NextDesignerWPF.ViewModel;
using System.Windows.Controls;

namespace NextDesignerWPF.UserControls
{
    /// <summary>
    /// Interaction logic for ListDataViewer.xaml
    /// </summary>
    public partial class ListDataViewer : UserControl
    {
        
        public ListDataViewer()
        {
            InitializeComponent();
        }
    }
}
