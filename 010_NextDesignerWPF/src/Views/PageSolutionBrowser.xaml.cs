/*
 * Code-behind for a page view whose constructor loads its XAML markup through InitializeComponent
 * and adds no behavior.
 */
using System.Windows.Controls;
using NextDesignerWPF.ViewModel;


namespace NextDesignerWPF.Views
{
    /// <summary>
    /// Interaction logic for PageSolutionBrowser.xaml
    /// </summary>
    public partial class PageSolutionBrowser : UserControl
    {
        public PageSolutionBrowser()
        {
            InitializeComponent();
        }
    }
}
