/*
 * Shows a list of parameter rows bound to a SettingsWindowParameterViewModel and refreshes that
 * list whenever the view model raises PanelChanged. The subscription follows the DataContext.
 * CustomContent is a bindable slot for extra content that defaults to null.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace UI_WPF.Components;

/// <summary>
/// Interaction logic for SettingsWindowParameter.xaml
/// </summary>
public partial class SettingsWindowParameter : IDisposable
{
    public static readonly DependencyProperty CustomContentProperty =
         DependencyProperty.Register(
             "CustomContent",
             typeof(object),
             typeof(SettingsWindowParameter),
             new PropertyMetadata(null));

    public object CustomContent
    {
        get { return GetValue(CustomContentProperty); }
        set { SetValue(CustomContentProperty, value); }
    }



    public SettingsWindowParameter()
    {
        InitializeComponent();
        DataContextChanged += OnDataContextChanged;
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Detaching from the old view model before attaching to the new one means only the current
        // DataContext can trigger refreshes, and a replaced view model no longer holds a handler
        // into this control.
        if (e.OldValue is SettingsWindowParameterViewModel oldViewModel) oldViewModel.PanelChanged -= OnPanelChanged;
        if (e.NewValue is SettingsWindowParameterViewModel newViewModel) newViewModel.PanelChanged += OnPanelChanged;
    }

    /// <summary>
    /// Rebuilds the parameter rows, so the template selector picks again for the new user mode.
    /// </summary>
    private void OnPanelChanged(object sender, EventArgs e)
    {
        ParameterList.Items.Refresh();
    }

    public void Dispose()
    {
      
    }
    
}
