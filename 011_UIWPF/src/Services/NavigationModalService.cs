/*
 * Switches the modal view model held by a ModalContainer and maps modal view models to their
 * views. NavigateTo asks the ViewModelFactory for a new instance of the requested type and makes
 * it the container's current view model. A failure there is shown through the dialog service
 * instead of being thrown. GetViewBasedOnViewModel creates the matching WPF view and sets the view
 * model as its DataContext.
 */
using System;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using Connector;
using Connector.DataModels;
using Connector.Interfaces;
using UI_WPF.Components;
using UI_WPF.Containers;
using UI_WPF.Factories;
using UI_WPF.ViewModel;

namespace UI_WPF.Services;

public class NavigationModalService
{
    private readonly IDialogService _dialogService;
    private ModalContainer _modalRepository;
    private ViewModelFactory _modalFactory;

    public NavigationModalService(IDialogService dialogService, ModalContainer modalRepository, ViewModelFactory modalFactory)
    {
        _dialogService = dialogService;
        _modalRepository = modalRepository;
        _modalFactory = modalFactory;
    }

    public void NavigateTo<TViewModel>() where TViewModel : ViewModelBase
    {
        try
        {
            _modalRepository.CurrentViewModel = _modalFactory.CreateViewModel<TViewModel>();
        }
        catch (Exception e)
        {
            // The full exception text, stack trace included, is passed as both arguments of
            // ShowDialog.
            _dialogService.ShowDialog(e.ToString(), e.ToString());
        }
    }

    public void CloseModal()
    {
        _modalRepository.Close();
    }

    /// <summary>
    /// Generates View bsed on viewmodel type. Takes the modal view models' common base,
    /// ObservableValidator, since SettingsWindowParameterViewModel is not a ViewModelBase.
    /// </summary>
    /// <param name="viewModel"></param>
    /// <exception cref="InvalidOperationException"></exception>
    public static object GetViewBasedOnViewModel(ObservableValidator viewModel)
    {
        object? view = null;

        // Matching is by runtime type, in the order written, so a subclass matches the first case
        // it derives from.
        switch (viewModel)
        {
            case SettingsModalWindowViewModel _:
            {
                view = new SettingsWindow.SettingsWindow();
                break;
            }
            case SettingsWindowParameterViewModel _:
            {
                view = new SettingsWindowParameter();
                break;
            }
            case LoadingCircleModalViewModel _:
            {
                view = new View.LoadingCircleModal();
                break;
            }
            default:
                // Any other view model type throws, so each new modal view model needs its own
                // case here.
                throw new InvalidOperationException($"No view for viewmodel {viewModel.GetType()}");
        }

        ((FrameworkElement)view).DataContext = viewModel;

        return view;
    }
}
