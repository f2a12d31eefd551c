/*
 * Steps through a fixed linked list of page view model types, from start to solution browser,
 * creating each page through the page factory and placing it in the shared PageContainer. The
 * current position is read from the container, unwrapping a PageLayoutViewModel to its content
 * page, and is matched to the order by simple type name. Next and previous therefore work whether
 * pages are shown bare or inside a layout. Stepping past either end wraps around while Cycle is
 * true. The container's about-to-change event keeps the outgoing page, which NavigateBack uses to
 * create a fresh page of that type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UI_WPF.Containers;
using UI_WPF.ViewModel;

namespace NextDesignerWPF.Services
{
    public partial class NavigationNextBackService
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly NextDesignerConnector.Interfaces.IDocumentManager _documentManager;
        private readonly Connector.Interfaces.IDialogService _dialogService;

        private PageContainer _pageRepository;
        private UI_WPF.Interfaces.IPageViewModelFactory _pageFactory;
        private PageViewModelBase _previousPageViewModel;

        public event Action CurrentViewModelChanged;
        public event Action CurrentNavigationBarViewModelChanged;

        /// <summary>
        /// Setting this property disposes the page it replaces. OnPageChanged writes the field
        /// directly, so that path disposes nothing.
        /// </summary>
        public PageViewModelBase PreviousPageViewModel
        {
            get { return _previousPageViewModel; }
            set
            {
                _previousPageViewModel?.Dispose();
                _previousPageViewModel = value;
            }
        }

        /// <summary>
        /// Both CanGo properties run the lookups below, so they throw if the container's current
        /// page is null or its type name is missing from the order. CanGoNext is false only at the
        /// last page, and CanGoPrevious only at the first.
        /// </summary>
        public bool CanGoNext
        {
            get { return GetNextPage() != null; }
        }

        public bool CanGoPrevious
        {
            get { return GetPreviousePage() != null; }
        }
        
        
        /// <summary>
        /// Filled by NavigationOrder during construction. Field initializers run before the
        /// constructor body, so the dictionary already exists when it is filled.
        /// </summary>
        public Dictionary<Type, Func<PageViewModelBase>> _factoryWrapper = new();


        
        private bool Cycle = true;

        /// <summary>
        /// Replaced in the constructor by the list that NavigationOrder builds.
        /// </summary>
        private LinkedList<Type> _navigationOrder = new LinkedList<Type>();

        public NavigationNextBackService(PageContainer pageRepository, UI_WPF.Interfaces.IPageViewModelFactory pageFactory)
        {

            _pageRepository = pageRepository;
            _pageRepository.CurrentViewModelAboutToChange += OnPageChanged;
            _pageFactory = pageFactory;
            _navigationOrder = NavigationOrder();
        }

        private void OnPageChanged(object sender, UI_WPF.Containers.ViewModelContainer<PageViewModelBase>.CurrentViewModelAboutToChangeArgs args)
        {
            _previousPageViewModel = args.Data;
        }
        
        /// <summary>
        /// Shows a new page of the previous page's type, found by simple name as in the order: the
        /// previous page itself was disposed when it was left. A type with no creator is not
        /// navigated to.
        /// </summary>
        public void NavigateBack()
        {
            // With no previous page the name is null, so no key matches. FirstOrDefault then
            // yields a pair whose Value is null, and nothing happens.
            string name = PreviousPageViewModel?.GetType().Name;
            var viewModelFuncAction = _factoryWrapper.FirstOrDefault(x => x.Key.Name == name).Value;

            if (viewModelFuncAction != null)
            {
                _pageRepository.CurrentViewModel = viewModelFuncAction.Invoke();
            }
        }
        
        //Navigate
        public void NavigateToNextPage()
        {
            // Example: from PageGenerateViewModel the next type is PageSolutionsGalleryViewModel.
            // From PageSolutionBrowserViewModel there is no next node, so with Cycle true it wraps
            // to PageStartViewModel.
            Type type = GetNextPage();

            if (type == null && Cycle)
            {
                type = _navigationOrder.First.Value;
            }

            _factoryWrapper.TryGetValue(type, out var viewModelFuncAction);

            if (viewModelFuncAction != null)
            {
                _pageRepository.CurrentViewModel = viewModelFuncAction.Invoke();    
            }
            
        }

        public void NavigateToPreviousPage()
        {
            Type type = GetPreviousePage();
            
            // From PageStartViewModel there is no previous node, so wrapping picks the last type,
            // PageSolutionBrowserViewModel.
            if (type == null && Cycle)
            {
                type = _navigationOrder.Last.Value;
            }

            _factoryWrapper.TryGetValue(type, out var viewModelFuncAction);

            if (viewModelFuncAction != null)
            {
                _pageRepository.CurrentViewModel = viewModelFuncAction.Invoke();    
            }
            
        }

        private Type GetPreviousePage()
        {
            Type viewModelType = GetCurrentPageType();

            // Matching is by simple Name, so a same-named type from another namespace also
            // matches. First throws InvalidOperationException when no entry matches.
            var current = 
                    _navigationOrder
                    .Where(x => x.Name == viewModelType.Name)
                    .Select(x => x)
                    .First();

            // Find returns the node that holds the matched type; its Previous is null at the head
            // of the list.
            var result = _navigationOrder.Find(current).Previous;

            return result?.Value;
        }

        private Type GetNextPage()
        {
            Type viewModelType = GetCurrentPageType();

            var current = 
                _navigationOrder
                    .Where(x => x.Name == viewModelType.Name)
                    .Select(x => x)
                    .First();
         
            
            var result = _navigationOrder.Find(current).Next;
            
            return result?.Value;
        }

        private Type GetCurrentPageType()
        {
            Type currentViewModelType = _pageRepository.CurrentViewModel.GetType();

            // Only an exact PageLayoutViewModel is unwrapped; a subclass would be looked up by its
            // own type name.
            if (currentViewModelType == typeof(NextDesignerWPF.ViewModel.PageLayoutViewModel))
            {
                currentViewModelType = ((NextDesignerWPF.ViewModel.PageLayoutViewModel)_pageRepository.CurrentViewModel).ContentPageViewModel.GetType();
            }

            return currentViewModelType;
        }

        /// <summary>
        /// The pages in workflow order (start, urban, site, architecture, generate, gallery,
        /// solution), each with its creator from the page factory.
        /// </summary>
        private LinkedList<Type> NavigationOrder()
        {
            var order = new LinkedList<Type>();
            // Appends the type to the order and registers a creator that calls the page factory
            // anew each time it is invoked.
            void Add<T>() where T : PageViewModelBase
            {
                order.AddLast(typeof(T));
                _factoryWrapper[typeof(T)] = () => _pageFactory.CreateViewModel<T>();
            }
            Add<NextDesignerWPF.ViewModel.PageStartViewModel>();
            Add<NextDesignerWPF.ViewModel.PageUrbanInputViewModel>();
            Add<NextDesignerWPF.ViewModel.PageSiteInputViewModel>();
            Add<NextDesignerWPF.ViewModel.PageArchitectureInputViewModel>();
            Add<NextDesignerWPF.ViewModel.PageGenerateViewModel>();
            Add<NextDesignerWPF.ViewModel.PageSolutionsGalleryViewModel>();
            Add<NextDesignerWPF.ViewModel.PageSolutionBrowserViewModel>();
            return order;
        }
    }
}
