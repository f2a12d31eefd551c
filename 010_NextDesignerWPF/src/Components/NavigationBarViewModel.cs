/*
 * Backs the navigation bar. Each command asks the navigation service to switch to a page view
 * model, and all of them are enabled only while the document manager reports IsReady.
 * CanOpenSections is read at construction and again on every ActiveDocumentChanged event. Its
 * attributes make the toolkit re-query CanExecute on the listed commands whenever the value
 * changes. The CommunityToolkit source generators turn the underscore fields into properties and
 * the methods into ...Command properties.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NextDesignerConnector.Interfaces;
using NextDesignerWPF.ViewModel;
using UI_WPF.Containers;
using UI_WPF.Interfaces;
using UI_WPF.ViewModel;

namespace NextDesignerWPF.Components
{
    public partial class NavigationBarViewModel : PageViewModelBase
    {
        INavigationService _navigationService;
        IDocumentManager _documentManager;
        PageContainer _pageRepository;

        [ObservableProperty]
        public object _selectedExpander;

        [ObservableProperty]
        bool _isVisable;
        [ObservableProperty]
        bool _vis;

        /// <summary>
        /// Every command whose CanExecute reads this flag must be listed here; a new command left
        /// out would keep a stale enabled state.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(NavigateStartPageCommand))]
        [NotifyCanExecuteChangedFor(nameof(NavigatePageArchitectureInputCommand))]
        [NotifyCanExecuteChangedFor(nameof(NavigatePageSiteInputCommand))]
        [NotifyCanExecuteChangedFor(nameof(NavigatePageUrbanInputCommand))]
        [NotifyCanExecuteChangedFor(nameof(NavigatePageGenerateCommand))]
        [NotifyCanExecuteChangedFor(nameof(NavigatePageSolutionsCommand))]
        [NotifyCanExecuteChangedFor(nameof(NavigatePageCompareCommand))]
        [NotifyCanExecuteChangedFor(nameof(NavigatePageExportCommand))]
        bool _canOpenSections;

        public NavigationBarViewModel(
            INavigationService navigationService,
            PageContainer pageRepository,
            IDocumentManager documentManager)
        {
            _pageRepository = pageRepository;
            _documentManager = documentManager;
            _navigationService = navigationService;

            IsVisable = true;
            // Sets the starting state, because the event below only reports later document
            // changes.
            CanOpenSections = _documentManager.IsReady;

            // Re-evaluates readiness on each document switch; assigning the generated property
            // raises CanExecuteChanged for all eight commands.
            _documentManager.ActiveDocumentChanged += (c, _) =>
            {
                var activeDoc = pageRepository.CurrentViewModel.PageName;

                CanOpenSections = _documentManager.IsReady;
            };
        }


        /// <summary>
        /// Generated as NavigateStartPageCommand, enabled only while CanOpenSections is true.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanOpenSections))]
        void NavigateStartPage()
        {
            _navigationService.NavigateTo<PageStartViewModel>();
        }

        [RelayCommand(CanExecute = nameof(CanOpenSections))]
        void NavigatePageSiteInput()
        {
            _navigationService.NavigateTo<PageSiteInputViewModel>();
        }
        [RelayCommand(CanExecute = nameof(CanOpenSections))]
        void NavigatePageUrbanInput()
        {
            _navigationService.NavigateTo<PageUrbanInputViewModel>();
        }
        [RelayCommand(CanExecute = nameof(CanOpenSections))]
        void NavigatePageArchitectureInput()
        {
            _navigationService.NavigateTo<PageArchitectureInputViewModel>();
        }
        [RelayCommand(CanExecute = nameof(CanOpenSections))]
        void NavigatePageSolutions()
        {
            _navigationService.NavigateTo<PageSolutionsGalleryViewModel>();
        }
        [RelayCommand(CanExecute = nameof(CanOpenSections))]
        void NavigatePageCompare()
        {
            _navigationService.NavigateTo<PageArchitectureInputViewModel>();
        }
        [RelayCommand(CanExecute = nameof(CanOpenSections))]
        void NavigatePageExport()
        {
            _navigationService.NavigateTo<PageSolutionsGalleryViewModel>();
        }
        [RelayCommand(CanExecute = nameof(CanOpenSections))]
        public void NavigatePageGenerate()
        {
            _navigationService.NavigateTo<PageGenerateViewModel>();
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
