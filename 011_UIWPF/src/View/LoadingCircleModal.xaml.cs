using System.Windows.Controls;

namespace UI_WPF.View;

/// <summary>
/// Interaction logic for LoadingCircleModal.xaml, the view of LoadingCircleModalViewModel.
/// </summary>
public partial class LoadingCircleModal : UserControl
{
	public LoadingCircleModal() {
		InitializeComponent();
	}
}
