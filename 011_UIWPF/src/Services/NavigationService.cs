/*
 * Navigates between pages by resolving a page view model from the factory and assigning it to the
 * shared PageContainer, which disposes the previous page and raises its change events. Any
 * exception on that path, including one from container event handlers or Dispose, is caught and
 * its full text is shown through the dialog service.
 */
using System;
using Connector.Interfaces;
using UI_WPF.Containers;
using UI_WPF.Interfaces;
using UI_WPF.ViewModel;

namespace UI_WPF.Services
{
    public class NavigationService : INavigationService
    {
        private readonly IDialogService _dialogService;
        private PageContainer _pageContainer;
        private IPageViewModelFactory _pageFactory;

        public NavigationService(IDialogService dialogService, PageContainer pageContainer, IPageViewModelFactory pageFactory)
        {
            _dialogService = dialogService;
            _pageContainer = pageContainer;
            _pageFactory = pageFactory;
        }

        public void NavigateTo<TViewModel>() where TViewModel : PageViewModelBase
        {
            try
            {
                _pageContainer.CurrentViewModel = (PageViewModelBase)_pageFactory.CreateViewModel<TViewModel>();
            }
            catch (Exception e)
            {
                // The full exception text is passed as both arguments.
                _dialogService.ShowDialog(e.ToString(), e.ToString());
            }
        }
    }
}
