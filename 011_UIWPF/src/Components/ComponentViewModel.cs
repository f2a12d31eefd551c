using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using NextDesignerElements.ValueGenearations;
using UI_WPF.Attributes;
using UI_WPF.ViewModel;

namespace UI_WPF.Components;

public partial class ComponentViewModel : ObservableValidator
{
    
}
