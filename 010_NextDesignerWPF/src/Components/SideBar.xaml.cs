/*
 * Code-behind for the sidebar control that only loads its XAML-defined layout.
 */
using NextDesignerWPF.Components;
using System.Windows.Controls;

namespace NextDesignerWPF.Components
{
    public partial class SideBar : UserControl
    {
        public SideBar()
        {
            InitializeComponent();
        }
    }
}
