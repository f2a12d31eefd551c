/*
 * Resolves view models from the dependency-injection container and returns them as ViewModelBase;
 * a null provider is rejected when the factory is constructed.
 */
using Connector.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using System;
using UI_WPF.Interfaces;
using UI_WPF.ViewModel;

namespace UI_WPF.Factories
{
    public class ViewModelFactory
    {
        private readonly IServiceProvider _serviceProvider;
        private string _iconPath;
        private IOptions<Connector.DataModels.AppSettings> _settings;

        public ViewModelFactory(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        }

        public ViewModelBase CreateViewModel<TViewModel>() where TViewModel : ViewModelBase
        {
            ViewModelBase viewModel = _serviceProvider.GetRequiredService<TViewModel>();
            return viewModel;
        }

        public ViewModelBase CreateViewModel(Type type)
        {
            // An unregistered type throws from GetRequiredService, while a registered one that is
            // not a ViewModelBase makes this return null.
            if (_serviceProvider.GetRequiredService(type) is ViewModelBase viewModelBase)
            {
                return viewModelBase;
            }
            return null;
        }
    }
}
