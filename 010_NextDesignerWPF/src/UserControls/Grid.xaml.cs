using System.Windows.Controls;

namespace NextDesignerWPF.UserControls
{
    /// <summary>
    /// Interaction logic for Grid.xaml
    /// </summary>
    public partial class Grid : UserControl
    {
       

        /// <summary>
        /// Code-behind for this grid control; only loads its XAML.
        /// </summary>
        public Grid()
        {
            InitializeComponent();
        }
    }
}
