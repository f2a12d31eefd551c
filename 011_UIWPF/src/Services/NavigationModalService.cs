using System;
using System.Windows;
using Connector;
using Connector.DataModels;
using Connector.DataModels.Settings;
using NextDesignerElements.Ixvovik.Common.MessageDialogs.ViewModels;
using UI_WPF.Components;
using UI_WPF.Containers;
using UI_WPF.ViewModel;

namespace UI_WPF.Services;

public class NavigationModalService
{
    /// <summary>
    /// Generates View bsed on viewmodel type
    /// </summary>
    /// <param name="viewModel"></param>
    /// <exception cref="InvalidOperationException"></exception>
    public static object GetViewBasedOnViewModel(ModalViewModelBase viewModel)
    {
        // Every case assigns a FrameworkElement, so the cast below cannot see null.
        object? view = null;

        // Only these three modal view models have a view; any other type throws, so a new modal
        // needs a case here.
        switch (viewModel)
        {
            case SettingsModalWindowViewModel _:
            {
                view = new SettingsWindow.SettingsWindow();
                break;
            }
            case SettingsWindowParameterViewModel _:
            {
                view = new SettingsWindow.SettingsWindowParameter();
                break;
            }
            case LoadingCircleModalViewModel _:
            {
                view = new View.LoadingCircleModal();
                break;
            }
            default:
                throw new InvalidOperationException($"No view for viewmodel {viewModel.GetType()}");
        }

        ((FrameworkElement)view).DataContext = viewModel;

        // The returned view already carries the view model as its DataContext.
        return view;
    }
}
