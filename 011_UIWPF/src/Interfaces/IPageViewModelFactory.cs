/*
 * Declares creating a view model of a caller-chosen type, with no type constraint.
 */
using UI_WPF.ViewModel;

namespace UI_WPF.Interfaces
{
    public interface IPageViewModelFactory
    {
        TViewModel CreateViewModel<TViewModel>();
    }
}
