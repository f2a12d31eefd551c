/*
 * Hosts the main page and hands the injected template selector to its content area, so the
 * selector picks a template for whatever content is placed there.
 */
using UI_WPF.Components;
using UI_WPF.Interfaces;
using System.Windows.Controls;

namespace NextDesignerWPF.Views
{

    public partial class MainPage : UserControl, IMainPage
    {
        private PageDataTempleSelector PageSelector { get; set; }

        public MainPage(PageDataTempleSelector pageSelector)
        {
            InitializeComponent();

            PageSelector = pageSelector;

            // The check skips the assignment if the named XAML element was not created.
            if(MainContent != null)
            {
                MainContent.ContentTemplateSelector = PageSelector;
            }
        }
    }
}
