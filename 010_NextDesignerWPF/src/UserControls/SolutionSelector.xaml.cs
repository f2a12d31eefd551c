/*
 * Code-behind that only loads the control's XAML markup in its constructor and holds no other
 * logic.
 */
using System.Windows.Controls;
using NextDesignerWPF.ViewModel;

namespace NextDesignerWPF.UserControls
{
    /// <summary>
    /// Interaction logic for SolutionSelector.xaml
    /// </summary>
    public partial class SolutionSelector : UserControl
    {
        public SolutionSelector()
        {
            InitializeComponent();
        }
    }
}
