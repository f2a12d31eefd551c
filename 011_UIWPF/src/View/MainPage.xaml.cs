using System.Windows;
using System.Windows.Controls;
using UI_WPF.Interfaces;

namespace UI_WPF.View;

/// <summary>
/// Interaction logic for MainPage.xaml
/// </summary>
public partial class MainPage : IMainPage
{
	/// <summary>
	/// Builds the XAML-defined content; the view model is not set here.
	/// </summary>
	public MainPage() {
		InitializeComponent();
    }
}
