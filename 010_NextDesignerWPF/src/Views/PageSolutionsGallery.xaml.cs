/*
 * Code-behind for a page view with no logic beyond loading its XAML markup through
 * InitializeComponent.
 */
using NextDesignerWPF.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace NextDesignerWPF.Views
{
    /// <summary>
    /// Interaction logic for PageSolutionsGallery.xaml
    /// </summary>
    public partial class PageSolutionsGallery : UserControl
    {
        public PageSolutionsGallery()
        {
            InitializeComponent();
        }
   
    }
}
