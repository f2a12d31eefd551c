/*
 * Builds the application's main window from the dependency-injection container and reports when
 * the window has initialized. CreateMainWindow resolves the window, a main page (a new MainPage
 * when none is registered) and MainPageViewModel. It puts the page and view model into the window
 * and hooks Initialized, after which OnWindowInitilized raises WindowCreated with a success status
 * and the stored window. Errors during building go to the exception handler and the logger, and
 * the method still returns whatever window it had by then, possibly null.
 */
using System;
using System.Reflection;
using System.Windows;
using Connector.DataModels;
using Connector.DataModels.EventArgs;
using Connector.Enums;
using Connector.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using UI_WPF.Interfaces;
using UI_WPF.View;
using UI_WPF.ViewModel;

namespace UI_WPF.Services
{
    public class WindowService
    {
        private readonly IServiceProvider _serviceProvider;
        private ILogger<WindowService> _logger;
        private IExceptionHandler _exceptionHandler;
        private IOptions<AppSettings> _settings;

        private IMainWindow _mainWindow;

        /// <summary>
        /// This is a public field rather than an event, so assigning with = replaces all handlers
        /// already attached.
        /// </summary>
        public EventHandler<TaskStatusEventArgs> WindowCreated;

        public WindowService(IServiceProvider serviceProvider,
                             IOptions<AppSettings> settings,
                             IExceptionHandler exceptionHandler,
                             ILogger<WindowService> logger)
        {
            _serviceProvider = serviceProvider;
            _settings = settings;
            _logger = logger;
            _exceptionHandler = exceptionHandler;
        }

        public IMainWindow CreateMainWindow()
        {
            IMainWindow mainWindow = null;

            try
            {
                // GetService returns null for unregistered types, which leads to the fallback
                // branch below.
                mainWindow = _serviceProvider.GetService<IMainWindow>();

                //get the mainpage and the mainpageviewmodel
                IMainPage mainPage = _serviceProvider.GetService<IMainPage>() ?? new MainPage();
                MainPageViewModel dataContext = _serviceProvider.GetService<MainPageViewModel>();

                // add to the content and the datacontext, use the correct control
                if (mainWindow is System.Windows.Controls.ContentControl window)
                {
                    window.Content = mainPage;
                    window.DataContext = dataContext;
                    window.Initialized += OnWindowInitilized;
                }
                else if (mainWindow is System.Windows.Controls.Page pageWindow)
                {
                    // Page is not a ContentControl, so it needs its own branch.
                    pageWindow.Content = mainPage;
                    pageWindow.DataContext = dataContext;
                    pageWindow.Initialized += OnWindowInitilized;
                }
                else
                {
                    // The fallback uses a new MainPage and no view model, ignoring the ones
                    // resolved above.
                    MainWindow tempMainWindow = new MainWindow() { Content = new MainPage(), DataContext = null };
                    tempMainWindow.Initialized += OnWindowInitilized;
                    mainWindow = tempMainWindow;
                }
                
                
            }
            catch (Exception e)
            {
                _exceptionHandler?.HandleException(e, true);
                _logger?.LogError(e, MethodBase.GetCurrentMethod().Name + ": Error while creating main window");
            }

            // OnWindowInitilized reads this field to put the window into WindowCreated's
            // arguments.
            _mainWindow = mainWindow;
            return mainWindow;
        }

        private void OnWindowInitilized(object sender, System.EventArgs e)
        {
            TaskStatusEventArgs status = new TaskStatusEventArgs(TaskStatus.Success, _mainWindow);
            WindowCreated?.Invoke(this, status);
        }
    }
}
