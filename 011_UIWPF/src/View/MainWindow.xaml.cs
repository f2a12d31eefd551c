/*
 * Code-behind for the main window; the constructor only loads the XAML-defined content through
 * InitializeComponent.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Interop;
using UI_WPF.Interfaces;
using UI_WPF.Validators;
using UI_WPF.ViewModel;
using Connector;

namespace UI_WPF.View;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : IMainWindow
{
	public MainWindow() {
        InitializeComponent();
	}
}
