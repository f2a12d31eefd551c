using System.Windows.Controls;
using NextDesignerWPF.ViewModel;

namespace NextDesignerWPF.Views
{
    /// <summary>
    /// Interaction logic for PageStart.xaml
    /// </summary>
    public partial class PageStart : UserControl
    {
        /// <summary>
        /// Code-behind for the start page; only loads its XAML.
        /// </summary>
        public PageStart()
        {
            InitializeComponent();
        }
    }
}
