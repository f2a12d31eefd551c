/*
 * Replaces the current page of a PageContainer with a PageLayoutViewModel that wraps a newly
 * resolved page of the requested type, built by PageLayoutViewModelFactory. The leave rules are
 * checked against the content page inside the current layout. A generate page that refuses to be
 * left blocks the move, and the start and new-project pages switch between each other without
 * saving. Leaving either of those for another page saves the active project or, with no project
 * ready, shows an error and stays. If the current view model is not a layout, no rule applies and
 * the new layout is shown directly.
 */
using System;
using Connector.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using NextDesignerConnector.Interfaces;
using NextDesignerWPF.Repositories;
using NextDesignerWPF.ViewModel;
using UI_WPF.Containers;
using UI_WPF.Interfaces;
using UI_WPF.ViewModel;

namespace NextDesignerWPF.Services
{
    public class DradalioNavigationService : INavigationService
    {
        private readonly IServiceProvider _serviceProvider;


        private readonly IDocumentManager _documentManager;
        private readonly IDialogService _dialogService;
        private PageContainer _pageRepository;
        private PageLayoutViewModelFactory _pageFactory;


        public DradalioNavigationService(IServiceProvider serviceProvider, IDocumentManager documentManager, IDialogService dialogService, PageContainer pageRepository, PageLayoutViewModelFactory pageFactory)
        {
            _documentManager = documentManager;
            _serviceProvider = serviceProvider;
            _dialogService = dialogService;
            _pageRepository = pageRepository;
            _pageFactory = pageFactory;
        }

        public void NavigateTo<TViewModel>() where TViewModel : PageViewModelBase
        {

            try
            {
                Type type = typeof(TViewModel);

                // Only a PageLayoutViewModel is inspected; any other current value, including
                // null, skips every rule below and goes straight to building the new layout.
                if (_pageRepository.CurrentViewModel is PageLayoutViewModel current)
                {
                    if (current.ContentPageViewModel is PageGenerateViewModel viewModelCurrent)
                    {
                        if (viewModelCurrent?.CanNavigateFrom != true)
                        {
                            // This dialog service is resolved from the service provider on each
                            // call, while the other dialogs in this class use the injected
                            // _dialogService.
                            _serviceProvider.GetService<IDialogService>().ShowDialog("Can't Navigate to next page", "Can't Navigate to next page " + viewModelCurrent?.CanNavigateMessage);
                            return;
                        }
                    }

                    if (current.ContentPageViewModel is PageNewProjectViewModel &&
                        type == typeof(PageStartViewModel))
                    {
                        _pageRepository.CurrentViewModel = _pageFactory.CreatePageLayoutViewModel<TViewModel>();
                        return;
                    }

                    if (current.ContentPageViewModel is PageStartViewModel &&
                        typeof(TViewModel) == typeof(PageStartViewModel))
                    {
                        return;
                    }

                    if (current.ContentPageViewModel is PageStartViewModel &&
                        typeof(TViewModel) == typeof(PageNewProjectViewModel))
                    {
                        _pageRepository.CurrentViewModel = _pageFactory.CreatePageLayoutViewModel<TViewModel>();
                        return;
                    }

                    // Leaving start or new project for any page not handled above saves the active
                    // project first. With no ready project, the error dialog shows and the current
                    // layout stays.
                    if (current.ContentPageViewModel is PageStartViewModel ||
                        current.ContentPageViewModel is PageNewProjectViewModel)
                    {
                        if (_documentManager.IsReady)
                        {
                            _documentManager?.SaveActiveProject();
                        }
                        else
                        {
                            OnProjectNotOpened();
                            return;
                        }
                    }
                }

                // Each successful navigation builds a whole new layout around a new page rather
                // than swapping the content of the current layout.
                PageLayoutViewModel currentPageRepository = _pageFactory.CreatePageLayoutViewModel<TViewModel>();

                _pageRepository.CurrentViewModel = currentPageRepository;

            }
            catch (Exception ex)
            {
                // Exceptions from the factory or the save end here, with the full exception text
                // as both the title and the message.
                _dialogService.ShowDialog(ex.ToString(), ex.ToString());
            }
        }

        private void OnProjectNotOpened()
        {
            if (!_documentManager.IsReady)
                _dialogService.ShowDialog("Open Project Error", "No project open. Dradalio needs to start or open a project to work with.");
        }
    }
}
