namespace UI_WPF.ViewModel;

/// <summary>
/// Modal view model of the settings modal; its view is SettingsWindow.SettingsWindow (see NavigationModalService.GetViewBasedOnViewModel).
/// </summary>
public class SettingsModalWindowViewModel : ViewModelBase
{
}
