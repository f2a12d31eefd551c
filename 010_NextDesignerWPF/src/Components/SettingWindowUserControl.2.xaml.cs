using System.Windows.Controls;

namespace NextDesignerWPF.Components
{
    public partial class SettingWindowUserControl : UserControl
    {
        public SettingWindowUserControl()
        {
            // Builds the visual tree declared in SettingWindowUserControl.xaml.
            InitializeComponent();
        }
    }
}
