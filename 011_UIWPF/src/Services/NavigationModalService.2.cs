using System;
using Connector.Interfaces;
using UI_WPF.Containers;
using UI_WPF.Factories;
using UI_WPF.ViewModel;

namespace UI_WPF.Services
{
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

        /// <summary>
        /// Replaces the current modal view model; the container disposes the previous one first.
        /// </summary>
        public void NavigateTo<TViewModel>() where TViewModel : ViewModelBase
        {
            try
            {
                _modalRepository.CurrentViewModel = _modalFactory.CreateViewModel<TViewModel>();
            }
            catch (Exception e)
            {
                // Any failure to create the view model is shown as a dialog, and the modal keeps
                // its previous content.
                _dialogService.ShowDialog(e.ToString(), e.ToString());
            }
        }

        public void CloseModal()
        {
            _modalRepository.Close();
        }
    }
}
