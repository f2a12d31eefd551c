using CommunityToolkit.Mvvm.ComponentModel;
using UI_WPF.Extensions;

namespace UI_WPF.Components;

public partial class StructureDisplayViewModel : ComponentViewModel
{
    
}
