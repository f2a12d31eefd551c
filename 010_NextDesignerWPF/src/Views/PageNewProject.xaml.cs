/*
 * Loads this user control's XAML markup in the constructor and adds no further behavior.
 */
using NextDesignerWPF.Components;
using System.Windows;
using System.Windows.Controls;


namespace NextDesignerWPF.Views
{
    public partial class PageNewProject : UserControl
    {
        public PageNewProject()
        {
            InitializeComponent();

        }

    }
}
