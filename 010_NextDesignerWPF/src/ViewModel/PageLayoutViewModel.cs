/*
 * Two view models for the main page shell. PageLayoutFlattenViewModel builds on MainPageViewModel
 * and adds a navigation bar, authentication and modal navigation, while the obsolete
 * PageLayoutViewModel tracks the current page and modal itself through repository change events.
 * In both, a change to IsAdvanced runs through OnPropertyChanged into UpdateUserMode, which writes
 * the matching UserMode to VisibilityService.CurrentVisiblityState. Most commands open a fixed web
 * address in the system's default handler. Logout clears the session first and then shows the
 * login modal.
 */
using Authenticator.Components;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Connector.DataModels;
using Connector.Interfaces;
using Microsoft.Extensions.Options;
using NextDesignerElements.Enums;
using NextDesignerWPF.Components;
using NextDesignerWPF.Repositories;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using UI_WPF.Containers;
using UI_WPF.Services;
using UI_WPF.ViewModel;



namespace NextDesignerWPF.ViewModel
{
    public partial class PageLayoutFlattenViewModel : MainPageViewModel
    {
        /// <summary>
        /// The toolkit generates an IsAdvanced property from this field, and that property raises
        /// the change that OnPropertyChanged turns into a visibility update.
        /// </summary>
        [ObservableProperty] public bool _isAdvanced;
        [ObservableProperty] public UserMode _userModeSwitch;
        public NavigationBarViewModel CurrentNavigationBarViewModel { get; set; }

        //This properties are for support navigation and modals
        IAuthenticationService _authenticationService {  get; set; }
        NavigationModalService _navigationModalService { get; set; }

        public PageLayoutFlattenViewModel(NavigationBarViewModel navigationBarViewModel,
            PageContainer pageRepository,
            ModalContainer modalRepository,
            NavigationModalService modalNav,
            IAuthenticationService authenticationService,
            IOptions<AppSettings> appSettings) : base(pageRepository, modalRepository, modalNav, appSettings)
        {
            CurrentNavigationBarViewModel = navigationBarViewModel;
            _authenticationService = authenticationService;
            _navigationModalService = modalNav;
        }

        /// <summary>
        /// Removing the language handler before adding it keeps a single subscription, however many
        /// property changes run. The handler is first attached on the first property change, not in
        /// the constructor.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.PropertyChanged -= OnLanguageChanged;
            WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.PropertyChanged += new PropertyChangedEventHandler(OnLanguageChanged);
            base.OnPropertyChanged(e);
            if (e.PropertyName == nameof(IsAdvanced))
            {
                UpdateUserMode();
            }
        }

        /// <summary>
        /// Runs on every LocalizeDictionary property change, not only on culture changes, and sets
        /// the culture only on the thread that raised the event.
        /// </summary>
        void OnLanguageChanged(object sender, PropertyChangedEventArgs e)
        {
            var engine = sender as WPFLocalizeExtension.Engine.LocalizeDictionary;
            System.Threading.Thread.CurrentThread.CurrentCulture = engine.Culture;
            System.Threading.Thread.CurrentThread.CurrentUICulture = engine.Culture;
        }
        /// <summary>
        /// Raises change notifications for both modal properties so that bindings read their values
        /// again.
        /// </summary>
        private void OnCurrentModalViewModelChanged()
        {
            OnPropertyChanged(nameof(CurrentModalViewModel));
            OnPropertyChanged(nameof(IsModalOpen));
        }

        /// <summary>
        /// Always sets IsAdvanced to true. The generated setter only raises a change when the value
        /// differs, so the Advanced visibility state is only pushed if the flag was false before.
        /// </summary>
        public void GetUserModeFromService()
        {
            IsAdvanced = true;
        }
        /// <summary>
        /// Maps the flag to a mode: true gives Advanced, and false gives Basic.
        /// </summary>
        public void UpdateUserMode()
        {
            if (IsAdvanced)
                VisibilityService.CurrentVisiblityState = UserMode.Advanced;
            else
                VisibilityService.CurrentVisiblityState = UserMode.Basic;
        }

        #region Commands
        /// <summary>
        /// Each [RelayCommand] method gets a generated command, such as OpenProfileCommand, for
        /// XAML binding. UseShellExecute is needed so the address opens in the default handler
        /// instead of being started as an executable.
        /// </summary>
        [RelayCommand]
        public void OpenProfile()
        {
            Process.Start(new ProcessStartInfo("https://account.vendor-suite.example/sign-in") { UseShellExecute = true });
        }
        [RelayCommand]
        public void HomePage()
        {
            Process.Start(new ProcessStartInfo("http://www.product-home.example") { UseShellExecute = true });
        }
        [RelayCommand]
        public void RenviLiaPage()
        {
            Process.Start(new ProcessStartInfo("http://www.vendor-studio.example") { UseShellExecute = true });
        }
        [RelayCommand]
        public void UserGuidePage()
        {
            Process.Start(new ProcessStartInfo("https://www.vendor-suite.example/user-instructions") { UseShellExecute = true });
        }
        [RelayCommand]
        public void ContactPage()
        {
            Process.Start(new ProcessStartInfo("https://www.product-home.example/contact") { UseShellExecute = true });
        }
        [RelayCommand]
        public void BugReportPage()
        {
            Process.Start(new ProcessStartInfo("https://docs.google.com/forms/d/e/BUG_REPORT_FORM_ID/viewform?usp=sharing") { UseShellExecute = true });
        }
        [RelayCommand]
        public void AddSuggestionPage()
        {
            Process.Start(new ProcessStartInfo("https://docs.google.com/forms/d/e/SUGGESTION_FORM_ID/viewform?usp=sharing") { UseShellExecute = true });
        }
        /// <summary>
        /// Awaits logout before navigating, so the login modal appears only once logout has
        /// finished. If Logout throws, navigation does not happen.
        /// </summary>
        [RelayCommand]
        public async Task Logout()
        {
            await _authenticationService.Logout(null);
            _navigationModalService.NavigateTo<ModalLoginViewModel>();
        }
        #endregion
        /// <summary>
        /// The null-conditional call lets disposal go ahead without a navigation bar, and base
        /// cleanup runs last.
        /// </summary>
        public override void Dispose()
        {
            CurrentNavigationBarViewModel?.Dispose();
            base.Dispose();
        }
    }


    [Obsolete]
    public partial class PageLayoutViewModel : PageViewModelBase
    {
        #region Repositories
        PageContainer _pageRepository;
        ModalRepository _modalRepository;

        #endregion

        #region Services

        NavigationModalService _navigationModalService;

        #endregion
        [ObservableProperty] public bool _isAdvanced;
        [ObservableProperty] public UserMode _userModeSwitch;
        [ObservableProperty] public string _appVersion;

        //This properties are for support navigation and modals
        public PageViewModelBase ContentPageViewModel { get; set; }
        public NavigationBarViewModel CurrentNavigationBarViewModel { get; set; }

        /// <summary>
        /// These getters are computed from the repositories and have no setters, so they return
        /// null when a repository is null. Bindings only update when the change handlers below
        /// raise notifications for them.
        /// </summary>
        public PageViewModelBase CurrentPageViewModel => _pageRepository?.CurrentViewModel;
        public ViewModelBase CurrentModalViewModel => _modalRepository?.CurrentViewModel;
        public bool? IsModalOpen => _modalRepository?.IsOpen;

        public bool ControlsEnabled = true;

        /// <summary>
        /// Uses a new empty PageViewModelBase as the content page. GetUserModeFromService runs
        /// last, after the repositories and services are assigned.
        /// </summary>
        public PageLayoutViewModel(NavigationBarViewModel navigationBarViewModel, NavigationModalService navigationModalService, ModalRepository modalRepository)
        {
            ContentPageViewModel = new PageViewModelBase();
            CurrentNavigationBarViewModel = navigationBarViewModel;
            _navigationModalService = navigationModalService;
            _modalRepository = modalRepository;
            _modalRepository.CurrentViewModelChanged += OnCurrentModalViewModelChanged;

            if (_pageRepository != null)
                _pageRepository.CurrentViewModelChanged += OnCurrentViewModelChanged;

            GetUserModeFromService();
        }

        /// <summary>
        /// Same setup as the other constructor, but with a content page supplied by the caller.
        /// </summary>
        public PageLayoutViewModel(PageViewModelBase contentPageViewModel, NavigationBarViewModel navigationBarViewModel, NavigationModalService navigationModalService, ModalRepository modalRepository)
        {
            ContentPageViewModel = contentPageViewModel;
            CurrentNavigationBarViewModel = navigationBarViewModel;
            _navigationModalService = navigationModalService;
            _modalRepository = modalRepository;
            _modalRepository.CurrentViewModelChanged += OnCurrentModalViewModelChanged;

            if (_pageRepository != null)
                _pageRepository.CurrentViewModelChanged += OnCurrentViewModelChanged;

            GetUserModeFromService();
        }

        /// <summary>
        /// Every property change reaches here, and only a change to IsAdvanced updates the
        /// visibility mode.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {

            base.OnPropertyChanged(e);
            if (e.PropertyName == nameof(IsAdvanced))
            {
                UpdateUserMode();
            }
        }





        /// <summary>
        /// Handles the modal repository's CurrentViewModelChanged event and notifies bindings of
        /// both modal properties it depends on.
        /// </summary>
        private void OnCurrentModalViewModelChanged()
        {
            OnPropertyChanged(nameof(CurrentModalViewModel));
            OnPropertyChanged(nameof(IsModalOpen));
        }

        /// <summary>
        /// Handles the page repository's change event by notifying bindings of the computed
        /// CurrentPageViewModel.
        /// </summary>
        private void OnCurrentViewModelChanged()
        {
            OnPropertyChanged(nameof(CurrentPageViewModel));
        }

        /// <summary>
        /// The backing field starts as false, so calling this from the constructor raises a change
        /// and sets the visibility to Advanced.
        /// </summary>
        public void GetUserModeFromService()
        {
            IsAdvanced = true;
        }
        public void UpdateUserMode()
        {
            if (IsAdvanced)
                VisibilityService.CurrentVisiblityState = UserMode.Advanced;
            else
                VisibilityService.CurrentVisiblityState = UserMode.Basic;
        }



        #region Commands

        [RelayCommand]
        public void OpenProfile()
        {
        }
        [RelayCommand]
        public void HomePage()
        {
           Process.Start(new ProcessStartInfo("http://www.product-home.example") { UseShellExecute = true });
        }
        [RelayCommand]
        public void RenviLiaPage()
        {
            Process.Start(new ProcessStartInfo("http://www.vendor-studio.example") { UseShellExecute = true });
        }
        [RelayCommand]
        public void ContactPage()
        {
            Process.Start(new ProcessStartInfo("https://www.product-home.example/contact") { UseShellExecute = true });
        }
        [RelayCommand]
        public void BugReportPage()
        {
            Process.Start(new ProcessStartInfo("https://docs.google.com/forms/d/e/BUG_REPORT_FORM_ID/viewform?usp=sharing") { UseShellExecute = true });
        }
        [RelayCommand]
        public void AddSuggestionPage()
        {
            Process.Start(new ProcessStartInfo("https://docs.google.com/forms/d/e/SUGGESTION_FORM_ID/viewform?usp=sharing") { UseShellExecute = true });
        }

        #endregion

        /// <summary>
        /// Disposes the navigation bar and the content page without null checks before the base
        /// cleanup.
        /// </summary>
        public override void Dispose()
        {
            CurrentNavigationBarViewModel.Dispose();
            ContentPageViewModel.Dispose();
            base.Dispose();
        }
    }
}
