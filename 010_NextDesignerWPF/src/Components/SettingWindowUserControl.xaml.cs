/*
 * Builds the settings user control and gives each instance its own new view model as its binding
 * source.
 */
using NextDesignerWPF.Services;
using System.Windows;
using System.Windows.Controls;

namespace NextDesignerWPF.Components
{
    /// <summary>
    /// Interaction logic for SettingWindowUserControl.xaml
    /// </summary>
    public partial class SettingWindowUserControl : UserControl
    {
        public SettingWindowUserControl()
        {
            InitializeComponent();
            // Set after InitializeComponent, so the elements loaded from XAML inherit this view
            // model for their bindings.
            this.DataContext = new SetingWindowUserControlViewModel();
        }
    }
}
