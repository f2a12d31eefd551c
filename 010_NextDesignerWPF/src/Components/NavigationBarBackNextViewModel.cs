/*
 * View model for the back/next bar; the [ObservableObject] attribute has the toolkit generate
 * property change notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Connector.DataModels;
using Connector.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using System;

using UI_WPF.Interfaces;

namespace NextDesignerWPF.Components
{
    [ObservableObject]
    public partial class NavigationBarBackNextViewModel
    {

        INavigationService _navigationService;
        

        public NavigationBarBackNextViewModel(IServiceProvider serviceProvider)
        {
            // GetRequiredService throws if no INavigationService is registered.
            _navigationService = serviceProvider.GetRequiredService<INavigationService>();
        }

    }
}
