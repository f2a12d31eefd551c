/*
 * Collects a name, location and description for a new project, checks them, and passes them to the
 * application service to create the project. On success it moves to the site input page. The
 * constructor fills Location from the last project folder that the recent-project service knows,
 * so the user starts where they last worked. The Name field starts with placeholder text, and the
 * Create command stays disabled until the user changes it. The full path is built and checked only
 * when Create is run.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Connector.Interfaces;
using Connector.Services;
using NextDesignerConnector.DataModels;
using NextDesignerConnector.Interfaces;
using NextDesignerWPF.Commands;
using NextDesignerWPF.Interfaces;
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Windows.Input;
using UI_WPF.Interfaces;
using UI_WPF.Validators;
using UI_WPF.ViewModel;

namespace NextDesignerWPF.ViewModel
{
    public partial class PageNewProjectViewModel : PageViewModelBase
    {
        private INavigationService _navigationService;
        private IApplicationService _aplicationService;
        private IRender _render;
        private IExceptionHandler _exceptionHandler;
        private RecentProjectService _recentProjectService;

        /// <summary>
        /// Name must be 3 to 128 characters long. Each change rechecks whether CreateProjectCommand
        /// can run and reports validation errors through INotifyDataErrorInfo.
        /// </summary>
        [ObservableProperty, Required, StringLength(128, MinimumLength = 3), NotifyCanExecuteChangedFor(nameof(CreateProjectCommand)), NotifyDataErrorInfo]
        private string _name;

        [ObservableProperty]
        private string _location;

        [ObservableProperty]
        private string _description;

        /// <summary>
        /// FullPath is checked by Validation.PathValidation. It is only set inside CreateProject,
        /// so a path error can only appear after a Create attempt.
        /// </summary>
        [ObservableProperty, CustomValidation(typeof(Validation), nameof(Validation.PathValidation))]
        private string _fullPath;


        public ICommand CancelPageCommand { get; }


        public PageNewProjectViewModel(IApplicationService aplicationService, INavigationService navigationService, RecentProjectService recentProjects, IRender render, IExceptionHandler exceptionHandler)
        {
            _navigationService = navigationService;
            _aplicationService = aplicationService;
            _recentProjectService = recentProjects;
            _render = render;
            _exceptionHandler = exceptionHandler;

            // SetLastPath must run after the fields are assigned, because it reads
            // _recentProjectService and _exceptionHandler.
            SetLastPath();
            UserModeSwitchVisable = false;

            // This text is the exact string that CanCreateNewProject compares against, so Create
            // stays disabled until the name is edited.
            Name = "Add project name";
            Description = "Add optional description";
                        
            CancelPageCommand = new RouteCommands((o) => _navigationService.NavigateTo<PageStartViewModel>(), (predicate) => true);
        }

        private void SetLastPath()
        {
            try
            {
                // A null service or a null result gives placeholder text. Trailing separators are
                // trimmed, so "D:\Projects\" becomes "D:\Projects". If the result is empty, as "/"
                // would be after trimming, Location falls back to "C:/".
                string newPath = _recentProjectService?.GetLastProjectContainer() ?? "Add project location";

                newPath = newPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

                Location = string.IsNullOrEmpty(newPath) ? "C:/" : newPath;
            }
            catch (Exception ex)
            {
                _exceptionHandler.HandleException(ex, true);
            }
        }

        [RelayCommand(CanExecute = nameof(CanCreateNewProject))]
        public void CreateProject()
        {
            // For example, Location "D:\Projects" and Name "House" give "D:\Projects\House", the
            // folder the project gets.
            FullPath = Path.Combine(Location, Name);

            // Validation runs after FullPath is assigned, so the path validator sees the combined
            // value.
            ValidateAllProperties();


            if (_render.IsInitialized)
            {
                _render.ClearScene();
            }


            // The scene has already been cleared at this point, even when validation fails and
            // nothing is created.
            if (HasErrors)
            {
                return;
            }

            // The project is created in its own folder, FullPath, inside Location.
            var projectInfo = new DradalioProjectInfo(Name, Description, FullPath, null);

            // OnCreated is the completion callback, and it navigates only when creation succeeded.
            _aplicationService.CreateProject(projectInfo, OnCreated);
            _render?.ClearScene();
        }

        public bool CanCreateNewProject()
        {
            // Only the exact placeholder disables Create. Any other value, including an empty
            // string, enables it, and the Required and length rules then reject such names.
            return Name != "Add project name" ? true : false;
        }

        [RelayCommand]
        public void GetFolder()
        {
            var folder = _aplicationService.GetFolderPath();
            // A null result means no folder was chosen, so the current Location is kept.
            if (folder == null) return;
            Location = folder;
        }

        public void OnCreated(object sender, TaskCompleteEventArgs e)
        {
            if (e.Success)
            {
                _navigationService.NavigateTo<PageSiteInputViewModel>();
            }
        }

    }
}
