/*
 * Code-behind for the navigation bar control; it adds nothing beyond loading the layout defined in
 * its markup.
 */
using NextDesignerWPF.Messengers;
using System.Windows;
using System.Windows.Controls;
using UI_WPF.Interfaces;


namespace NextDesignerWPF.Components
{
    /// <summary>
    /// Interaction logic for NavigationBar.xaml
    /// </summary>
    public partial class NavigationBar : UserControl
    {

        
        public NavigationBar()
        {            

            InitializeComponent();
        }
    }
}
