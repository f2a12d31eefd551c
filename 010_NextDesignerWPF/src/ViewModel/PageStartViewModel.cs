/*
 * Backs the start page, which lets the user open a project file or a bundled example, cancel an
 * open that is in progress, start a new project, or open the help pages in the browser. The
 * constructor takes its services from the service provider and exposes the map viewport's WPF
 * control for the view. Opening a project sets Loading and passes OnProjectOpenedHandler to the
 * application service. That handler either clears Loading on failure or navigates to the site
 * input page on the UI thread.
 */
using System;
using System.Diagnostics;
using System.IO.Compression;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Connector;
using Connector.DataModels;
using Connector.Interfaces;
using Connector.Services;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;

using NextDesignerConnector.DataModels;
using NextDesignerElements;
using NextDesignerConnector.DataModels.Enums;
using NextDesignerConnector.Factories;
using NextDesignerConnector.Interfaces;
using System.ComponentModel.DataAnnotations;
using HelixToolkit.Wpf;
using NextDesignerWPF.Localization;
using System.Windows.Input;
using NextDesignerWPF.Commands;
using NextDesignerWPF.Components;
using NextDesignerGeometry.Extensions;
using System.Windows.Threading;
using UI_WPF.ViewModel;
using UI_WPF.Interfaces;
using NextDesignerGeometry.Graphics;

namespace NextDesignerWPF.ViewModel
{
    public partial class PageStartViewModel : PageViewModelBase
    {
        private IDialogService _dialog { get; set; }
        private IApplicationService _application { get; set; }
        private INavigationService _navigationService { get; set; }
        private RecentProjectService _recentProjects { get; set; }

        /// <summary>
        /// The toolkit generates a TestLocalization property from this field, and with
        /// NotifyDataErrorInfo any value outside 1 to 12 is reported as a validation error when the
        /// property is set.
        /// </summary>
        [ObservableProperty]
        [NotifyDataErrorInfo]
        [Display(Description = "Area")]
        [Required]
        [System.ComponentModel.DataAnnotations.Range(1, 12)]
        [Unit("Area")]
        private int _testLocalization;
        public ICommand NavigateOpenProjectPageCommand { get; }
        public ICommand NavigationCreateProjectCommand { get; }
        public bool ControlsEnabled { get;  }

        private IRender _render { get; set; }
        private MapBoxViewport _map { get; set; }

        public UserControl MapHost { get; set; }

        /// <summary>
        /// Holds the token source of the latest OpenProject call, which CancelButton cancels; it
        /// stays null until the first open.
        /// </summary>
        private CancellationTokenSource _cancelationTokenSource { get; set; }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="serviceProvider"></param>
        public PageStartViewModel(IServiceProvider serviceProvider, IRender render, MapBoxViewport map) : base()
        {
            ResolveServices(serviceProvider);

            UserModeSwitchVisable = false;
            // The navigation parameter is ignored and the command can always execute.
            NavigationCreateProjectCommand = new RouteCommands(navigationParam => 
            {
                _navigationService.NavigateTo<PageNewProjectViewModel>();
            }, (navigationParam) => true);
            _render = render;
            _map = map;


            // The map's render host must be a WpfRenderHost, because its Control is what the view
            // embeds as the map.
            MapHost = (_map.RenderHost as WpfRenderHost).Control;

            // 9 lies inside the 1 to 12 range, so this starting value raises no validation error.
            TestLocalization = 9;
            PageNumber = 1;
            ControlsEnabled = true;
            base.PageName = "StartPage";
            Dispatcher.Yield(DispatcherPriority.Render);
        }

        private void ResolveServices(IServiceProvider serviceProvider)
        {
            _application = serviceProvider.GetRequiredService<IApplicationService>();
            _navigationService = serviceProvider.GetRequiredService<INavigationService>();
            _dialog = serviceProvider.GetRequiredService<IDialogService>();
            _recentProjects = serviceProvider.GetRequiredService<RecentProjectService>();
        }

        /// <summary>
        /// The toolkit generates OpenProjectCommand from this method.
        /// </summary>
        [RelayCommand]
        public async void OpenProject()
        {
            Loading = true;

            // Cancelling the previous source first means a second open request stops the first
            // load before a fresh token is made for the new one.
            _cancelationTokenSource?.Cancel();
            _cancelationTokenSource = new CancellationTokenSource();

            try
            {
                await _application.OpenProjectFile(OnProjectOpenedHandler, _cancelationTokenSource);
            }            
            finally
            {
                // Runs whether the open succeeds, fails or throws, so the busy state cannot stay
                // on; the handler may also clear it.
                Loading = false;
            }
        }

        /// <summary>
        /// Called by the application service with the load result, and both success and failure end
        /// with Loading cleared.
        /// </summary>
        private void OnProjectOpenedHandler(object sender, FileLoadedEventArgs e)
        {
            // error on base loading
            if (!e.Success)
            {
                Loading = false;
                return;
            }

            // Navigation is handed to the UI thread's dispatcher at Background priority, so it
            // runs after pending rendering and input work. The returned operation is not awaited,
            // so the handler returns at once.
            var op = Application.Current.Dispatcher.InvokeAsync(() =>
            {
                _navigationService.NavigateTo<PageSiteInputViewModel>();

                Loading = false;

            }, DispatcherPriority.Background);
        }

        /// <summary>
        /// Opens an example project
        /// </summary>
        /// <param name="exampleProjectEnum"></param>
        [RelayCommand]
        public async void OpenExample(ExampleProjectEnum exampleProjectEnum)
        {
           Loading = true;

            // No token is passed here, so the cancel button has no effect on example loading, and
            // Loading is cleared by the handler, or here if opening throws.
            try
            {
                await _application.OpenExampleFile(exampleProjectEnum, OnProjectOpenedHandler);
            }
            catch (Exception)
            {
                Loading = false;
            }
        }

        [RelayCommand]
        public void CancelButton()
        {
            // Before any OpenProject call there is no source, so the button does nothing. After a
            // load finishes the old source can still be cancelled, and this does not affect later
            // opens because each open creates a new source.
            if(_cancelationTokenSource != null)
            {
                _cancelationTokenSource.Cancel();
            }
        }

        [RelayCommand]
        public void UserGuidePage()
        {
            // UseShellExecute lets the operating system open the address in the default browser;
            // without it Process.Start would try to run the address as an executable.
            Process.Start(
                new ProcessStartInfo
                {
                    FileName = "https://www.designer-vendor.example/user-guide",
                    UseShellExecute = true
                });
        }

        [RelayCommand]
        public void HomePage()
        {
            // Uses the same shell launch as UserGuidePage, here for the home page address.
            Process.Start(
                new ProcessStartInfo
                {
                    FileName = "http://www.designer-vendor.example",
                    UseShellExecute = true
                });
        }
    }
}
