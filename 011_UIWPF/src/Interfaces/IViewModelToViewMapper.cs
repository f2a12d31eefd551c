/*
 * Declares a registry pairing view model classes with view classes for later lookup.
 */
using System;

using UI_WPF.ViewModel;

namespace UI_WPF.Interfaces
{
    public interface IViewModelToViewMapper
    {
        void RegisterMapping<TViewModel, TView>() where TView : class where TViewModel : class;
        Type GetViewTypeForViewModel(Type viewModelType);
    }
}
