using Connector.BH.DataEndpoints;
using NextDesignerElements.ValueGenearations;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using UI_WPF.Validators;
using CommunityToolkit.Mvvm.ComponentModel;

namespace UI_WPF.Components;

public partial class FlatTypeViewModel : ObservableValidator
{
   
}
