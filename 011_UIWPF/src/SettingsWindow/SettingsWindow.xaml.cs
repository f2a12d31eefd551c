using System.Windows.Controls;

namespace UI_WPF.SettingsWindow;

/// <summary>
/// Interaction logic for SettingsWindow.xaml, the view of SettingsModalWindowViewModel.
/// </summary>
public partial class SettingsWindow : UserControl
{
	public SettingsWindow() {
		InitializeComponent();
	}
}
