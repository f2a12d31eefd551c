namespace UI_WPF.ViewModel;

/// <summary>
/// Modal view model of the loading modal; its view is View.LoadingCircleModal (see NavigationModalService.GetViewBasedOnViewModel).
/// </summary>
public class LoadingCircleModalViewModel : ViewModelBase
{
}
