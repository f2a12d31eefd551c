/*
 * Replaces the page shown in a shared PageContainer with a newly created view model of the
 * requested type, after checking rules based on the page currently shown. The checks run in order.
 * A generate page that refuses to be left blocks the move. Moves between the start and new-project
 * pages skip any save. Leaving either of those for another page first saves the active project;
 * with no project ready, it shows an error dialog and stays put. Any exception is shown in a
 * dialog instead of propagating.
 */
using System;
using Connector.Interfaces;
using NextDesignerConnector.Interfaces;
using NextDesignerWPF.ViewModel;
using UI_WPF.Containers;
using UI_WPF.Interfaces;
using UI_WPF.ViewModel;

namespace NextDesignerWPF.Services;

public class DradalioNavigationFlatService : INavigationService
{
    
    private readonly IDocumentManager _documentManager;
    private readonly IDialogService _dialogService;
    private PageContainer _pageContainer;
    private IPageViewModelFactory _pageFactory;


    public DradalioNavigationFlatService(IDocumentManager documentManager, IDialogService dialogService, PageContainer pageContainer, IPageViewModelFactory pageFactory)
    {
        _documentManager = documentManager;
        _dialogService = dialogService;
        _pageContainer = pageContainer;
        _pageFactory = pageFactory;
    }
    public void NavigateTo<TViewModel>() where TViewModel : PageViewModelBase
    {
        try
        {
            
            Type type = typeof(TViewModel);
            
            var currentViewModelType = _pageContainer.CurrentViewModel;
            
            if (currentViewModelType is PageGenerateViewModel viewModelCurrent)
            {
                // Any CanNavigateFrom value other than true keeps the current page, and the page's
                // own CanNavigateMessage is appended to the dialog text.
                if (viewModelCurrent?.CanNavigateFrom != true)
                {
                    _dialogService.ShowDialog("Can't Navigate to next page", "Can't Navigate to next page " + viewModelCurrent?.CanNavigateMessage);
                    return;
                }
            }
            
            
             // Going from new project back to start replaces the page directly, without the
             // IsReady check and save further down.
             if (_pageContainer.CurrentViewModel is PageNewProjectViewModel &&
                 type == typeof(PageStartViewModel))
             {
                 _pageContainer.CurrentViewModel = _pageFactory.CreateViewModel<TViewModel>();
                 return;
             }

             // Start to start returns early, so no second start page is created.
             if (_pageContainer.CurrentViewModel is PageStartViewModel &&
                 typeof(TViewModel) == typeof(PageStartViewModel))
             {
                 return;
             }

             if (_pageContainer.CurrentViewModel is PageStartViewModel &&
                 typeof(TViewModel) == typeof(PageNewProjectViewModel))               {

              
                 _pageContainer.CurrentViewModel = _pageFactory.CreateViewModel<TViewModel>();
                 return;
             }
             
             // Leaving start or new project for any target not handled above needs a ready
             // document manager. The active project is saved; otherwise the error dialog shows and
             // the current page stays.
             if (_pageContainer.CurrentViewModel is PageStartViewModel ||
                 _pageContainer.CurrentViewModel is PageNewProjectViewModel)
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
             
            _pageContainer.CurrentViewModel = _pageFactory.CreateViewModel<TViewModel>();
            
        }
        catch (Exception ex)
        {
            // The full exception text is used as both the dialog title and the message.
            _dialogService.ShowDialog(ex.ToString(), ex.ToString());
        }
        
    }
    
    private void OnProjectNotOpened()
    {
        if (!_documentManager.IsReady)
            _dialogService.ShowDialog("Open Project Error", "No project open. Dradalio needs to start or open a project to work with.");
    }
}
