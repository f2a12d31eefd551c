/*
 * Defines a WPF main window that loads its XAML-declared content when constructed.
 */
using System;
using System.Windows;

namespace NextDesignerWPFLauncher;

public partial class MainWindow : Window, UI_WPF.Interfaces.IMainWindow
{

    public MainWindow(IServiceProvider serviceProvider)
    {
        this.InitializeComponent();
    }

}
