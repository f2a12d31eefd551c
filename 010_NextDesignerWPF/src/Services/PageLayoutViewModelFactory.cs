/*
 * Builds page view models from the dependency injection container, either bare or wrapped in a
 * PageLayoutViewModel together with the navigation bar, the modal navigation service and the modal
 * repository. The icon path and application version are read from ISettings once, in the
 * constructor, and copied onto every layout it creates.
 */
using NextDesignerWPF.Components;
using NextDesignerWPF.Repositories;
using NextDesignerWPF.ViewModel;
using UI_WPF.ViewModel;
using System;
using Connector.Enums;
using Connector.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace NextDesignerWPF.Services
{
    public class PageLayoutViewModelFactory
    {
        private readonly IServiceProvider _serviceProvider;

        private string _iconPath;
        private string _appVersion;
        
        public PageLayoutViewModelFactory(IServiceProvider serviceProvider)
        {

            // GetRequiredService throws InvalidOperationException when ISettings is not
            // registered, so the factory cannot be built without settings.
            _serviceProvider = serviceProvider ?? throw  new ArgumentNullException(nameof(serviceProvider));

            ISettings settings = _serviceProvider.GetRequiredService<Connector.Interfaces.ISettings>();

            _iconPath = settings.GetPathToRecource(ResourceTypeEnum.Icon);
            _appVersion = settings.GetApplicationVersion();
        }
        
        /// <summary>
        /// Resolves any registered class; an unregistered type throws InvalidOperationException.
        /// </summary>
        public TViewModel CreateViewModel<TViewModel>() where TViewModel : class
        {
            return _serviceProvider.GetRequiredService<TViewModel>();
        }
        
        public PageLayoutViewModel CreatePageLayoutViewModel<TViewModel>() where TViewModel : PageViewModelBase
        {
            // The requested page is resolved and placed in the layout as its content page.
            TViewModel page = _serviceProvider.GetRequiredService<TViewModel>();
            PageLayoutViewModel viewModel = new (
                page,
                _serviceProvider.GetRequiredService<NavigationBarViewModel>(), 
                _serviceProvider.GetRequiredService<UI_WPF.Services.NavigationModalService>(),
                _serviceProvider.GetRequiredService<ModalRepository>());
            
            viewModel.IconPath = _iconPath;
            viewModel.AppVersion = _appVersion;
            
            return viewModel;
        }
        
        public PageLayoutViewModel CreatePageLayoutViewModel(Type type)
        {
            // The resolved service is cast with as, so a type that is not a PageViewModelBase
            // reaches the layout as a null content page.
            PageLayoutViewModel viewModel =
                new(_serviceProvider.GetRequiredService(type) as PageViewModelBase, _serviceProvider.GetRequiredService<NavigationBarViewModel>(), _serviceProvider.GetRequiredService<UI_WPF.Services.NavigationModalService>(), _serviceProvider.GetRequiredService<ModalRepository>())
                    {IconPath = _iconPath, AppVersion = _appVersion};

            return viewModel;
        }

    }
}
