/*
 * Code-behind for the back/next navigation bar; it adds nothing beyond loading the layout defined
 * in its markup.
 */
using NextDesignerWPF.Messengers;
using System.Windows;
using System.Windows.Controls;
using UI_WPF.Interfaces;

namespace NextDesignerWPF.Components
{
    /// <summary>
    /// Interaction logic for NavigationBarBackNext.xaml
    /// </summary>
    public partial class NavigationBarBackNext : UserControl
    {

        
        public NavigationBarBackNext()
        {
            InitializeComponent();
        }
    }
}
