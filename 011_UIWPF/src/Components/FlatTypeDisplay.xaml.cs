using System.Windows;
using System.Windows.Controls;

namespace UI_WPF.Components;

/// <summary>
/// Interaction logic for FlatTypeDisplay.xaml
/// </summary>
public partial class FlatTypeDisplay : UserControl
{
    public FlatTypeDisplay()
    {
        InitializeComponent();
    }
}
