using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using NextDesignerElements;
using UI_WPF.Validators;

namespace UI_WPF.Components;

public partial class TimeRequirementViewModel : ObservableValidator
{
       
  
}
