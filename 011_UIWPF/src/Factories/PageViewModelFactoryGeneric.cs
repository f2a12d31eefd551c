/*
 * Generic form of the page view-model factory that resolves view models from the
 * dependency-injection container and returns them as TViewModelBase.
 */
using Connector.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using System;
using UI_WPF.Interfaces;
using UI_WPF.ViewModel;

namespace UI_WPF.Factories
{
    public class PageViewModelFactoryGeneric<TViewModelBase> : IPageViewModelFactoryGeneric<TViewModelBase> where TViewModelBase : PageViewModelBase
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly ISettings _settings;
        private string _iconPath;
        public PageViewModelFactoryGeneric(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }
        public TViewModelBase CreateViewModel<TViewModel>()
        {
            // Returns null when the resolved TViewModel is not a TViewModelBase; an unregistered
            // type makes GetRequiredService throw.
            return _serviceProvider.GetRequiredService<TViewModel>() as TViewModelBase;
        }

        public PageViewModelBase CreateViewModel(Type type)
        {
            // A resolved service that is not a PageViewModelBase leaves null here, so the IconPath
            // assignment throws.
            PageViewModelBase pageViewModelBase = _serviceProvider.GetRequiredService(type) as PageViewModelBase;
            pageViewModelBase.IconPath = _iconPath;
            return pageViewModelBase;
        }
    }
}
