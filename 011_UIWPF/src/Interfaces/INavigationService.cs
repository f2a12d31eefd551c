/*
 * Declares navigation keyed by view model type, limited to PageViewModelBase subclasses.
 */
using UI_WPF.ViewModel;

namespace UI_WPF.Interfaces
{
    public interface INavigationService
    {
        void NavigateTo<TViewModel>() where TViewModel : PageViewModelBase;
    }
}
