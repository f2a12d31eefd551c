using NextDesignerElements.ValueGenearations;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using UI_WPF.Attributes;

namespace UI_WPF.Components;

public partial class SettingsWindowParameterViewModel : ObservableValidator
{
    /// <summary>
    /// Generated Parameters property raises change notification for the parameter dialog bindings.
    /// </summary>
    [ObservableProperty]
    public string? _parameters;
}
