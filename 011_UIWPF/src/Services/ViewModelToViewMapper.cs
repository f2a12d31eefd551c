/*
 * Maps each view-model type to a view type. Registering a view model again overwrites its view,
 * and lookups match the exact type only, returning null when nothing is registered.
 */
using System;
using System.Collections.Generic;
using UI_WPF.Interfaces;

namespace UI_WPF.Services
{
    public class ViewModelToViewMapper : IViewModelToViewMapper
    {
        private readonly Dictionary<Type, Type> _mappings = new Dictionary<Type, Type>();

        public void RegisterMapping<TViewModel, TView>()
            where TViewModel : class
            where TView : class
        {
            _mappings[typeof(TViewModel)] = typeof(TView);
        }

        public Type GetViewTypeForViewModel(Type viewModelType)
        {
            if (!_mappings.ContainsKey(viewModelType))
                return null;

            return _mappings[viewModelType];
        }
    }
}
