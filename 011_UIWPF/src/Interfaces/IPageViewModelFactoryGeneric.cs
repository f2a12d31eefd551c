/*
 * Declares creating a view model of a requested type, returned as TViewModelBase.
 */
using UI_WPF.ViewModel;

namespace UI_WPF.Interfaces
{
    public interface IPageViewModelFactoryGeneric<TViewModelBase>
    {
        TViewModelBase CreateViewModel<TViewModel>();
    }
}
