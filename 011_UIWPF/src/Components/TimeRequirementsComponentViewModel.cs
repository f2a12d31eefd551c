using CommunityToolkit.Mvvm.ComponentModel;
using NextDesignerElements;
using NextDesignerElements.TimeAnalysis;

namespace UI_WPF.Components;

public partial class TimeRequirementsComponentViewModel : ObservableValidator
{
   
}
