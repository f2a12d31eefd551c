/*
 * Connects user commands to the project services. It opens, creates and saves projects through a
 * document manager, imports input models and elements from files, and starts the generator. It
 * also builds 3D scenes for the solution views and exports a chosen solution to several file
 * formats. Most commands catch their own exceptions, report success or failure through a
 * caller-supplied event handler and pass the exception to the exception handler, so callers get a
 * callback instead of a throw. The shared state is the document manager's active project, which
 * most methods read, replace or extend. File commands ask the dialog service for a path first,
 * choose a loader from the extension, and leave the reading to the data service.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Connector;
using Connector.DataModels;
using Connector.DataModels.EventArgs;
using Connector.Enums;
using Connector.Exceptions;
using Connector.Factories;
using Connector.Interfaces;
using Connector.Services;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using NextDesignerAnalysis.Interfaces;
using NextDesignerConnector.Resources;
using NextDesignerConnector.DataModels;
using NextDesignerConnector.DataModels.Enums;
using NextDesignerConnector.Extensions;
using NextDesignerConnector.Factories;
using NextDesignerConnector.Interfaces;
using NextDesignerConnector.NextDesignerServices;
using NextDesignerElements;
using NextDesignerElements.Parameters;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Interfaces;
using CallaNex.Solvers;
using NextDesignerImportExport;
using NextDesignerMathematics;
using NextDesignerMathematics.Interfaces;

namespace NextDesignerConnector
{
    /// <summary>
    /// Application connector ipmlemenatation (for NET Framework and WPF).
    /// Implements logic for Generative NextDesigner Project
    /// </summary>
    public class ApplicationConnector : IApplicationService
    {
        #region Fields

        /// <summary>
        /// Logger for the startup message, project creation, opened example projects and imported
        /// input models.
        /// </summary>
        private readonly ILogger<IApplicationService> _logger;
        private readonly IHostEnvironment _env;
        /// <summary>
        /// Set only by the first constructor; RunGenerator asks it whether a license is active
        /// before anything is generated.
        /// </summary>
        private IAuthenticationService _authenticationService;
        /// <summary>
        /// Runs work through the dispatcher; OpenExampleFile uses it for activation and handler
        /// calls after it has resumed with ConfigureAwait(false).
        /// </summary>
        private IDispatcherService _dispatcher;
        protected IDialogService _dialogService;
        protected IDataService _dataService;
        protected ISettings _settings;
        protected INextDesignerGeneratorService _nextdesignerGeneratorService;
        /// <summary>
        /// Holds the active project, loads projects and solutions, supplies ExportPath and saves;
        /// nearly every command reads or changes state through it.
        /// </summary>
        protected IDocumentManager _documentManager;
        protected IExceptionHandler _exceptionHandler;
        /// <summary>
        /// Used to localize the Markdown and HTML reports and to translate solution scenes; only
        /// the first constructor sets it, and GetSolutionModel skips translation when it is null.
        /// </summary>
        protected IStringLocalizer<ElementSceneDictionary> _stringLocalization;
        /// <summary>
        /// Gives dialogs their starting folder from the last project container and records the
        /// paths of created and example projects.
        /// </summary>
        protected RecentProjectService _recentProjects;
        protected ExampleProjectService _exampleProjectService;

        #endregion

        #region Events

        public event EventHandler<ActiveDocumentChangedEventArgs> ProjectOpened;

        public delegate void ProjectLoadedEventHandler();
        #endregion

        #region Constructors

        /// <summary>
        /// Stores every injected service, including the authentication service and the localizer
        /// that the second constructor does not take.
        /// </summary>
        public ApplicationConnector(IStringLocalizer<ElementSceneDictionary> stringLocalization,
                                    ILogger<IApplicationService> logger,
                                    IAuthenticationService authenticationService,
                                    IHostEnvironment env,
                                    IDialogService dialogService,
                                    IDataService dataService,
                                    ISettings settings,
                                    INextDesignerGeneratorService nextdesignerGeneratorService,
                                    IDocumentManager documentManager,
                                    IExceptionHandler exceptionHandler,
                                    RecentProjectService recentProjects,
                                    ExampleProjectService exampleProjectService,
                                    IDispatcherService dispatcher)
        {
            this._logger = logger;
            this._env = env;
            this._dialogService = dialogService;
            this._dataService = dataService;
            this._settings = settings;
            this._nextdesignerGeneratorService = nextdesignerGeneratorService;
            this._documentManager = documentManager;
            this._exceptionHandler = exceptionHandler;
            this._recentProjects = recentProjects;
            this._exampleProjectService = exampleProjectService;
            this._authenticationService = authenticationService;
            this._stringLocalization = stringLocalization;
            this._dispatcher = dispatcher;
            _logger.LogInformation("Application Starting");
        }
        /// <summary>
        /// Takes neither a localizer nor an authentication service, so both fields keep their
        /// default null; GetSolutionModel then returns scenes untranslated.
        /// </summary>
        public ApplicationConnector(
                                    ILogger<IApplicationService> logger,
                                    IHostEnvironment env,
                                    IDialogService dialogService,
                                    IDataService dataService,
                                    ISettings settings,
                                    INextDesignerGeneratorService nextdesignerGeneratorService,
                                    IDocumentManager documentManager,
                                    IExceptionHandler exceptionHandler,
                                    RecentProjectService recentProjects,
                                    ExampleProjectService exampleProjectService,
                                    IDispatcherService dispatcher)
        {
            this._logger = logger;
            this._env = env;
            this._dialogService = dialogService;
            this._dataService = dataService;
            this._settings = settings;
            this._nextdesignerGeneratorService = nextdesignerGeneratorService;
            this._documentManager = documentManager;
            this._exceptionHandler = exceptionHandler;
            this._recentProjects = recentProjects;
            this._exampleProjectService = exampleProjectService;
            this._dispatcher = dispatcher;
            _logger.LogInformation("Application Starting");
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Exports one solution. It copies the solution's icon, then writes DXF, .bim, Markdown,
        /// HTML, OBJ and one CSV per output table concurrently. It then shows a dialog and the
        /// export folder and tells handler true, or shows an error dialog and tells handler false
        /// when any step throws.
        /// </summary>
        public virtual async Task BakeSolution(Guid solutionGUID, EventHandler<TaskCompleteEventArgs> handler = null)
        {
            // Base file path without extension, made by plain string concatenation: an ExportPath
            // of "out\" and a GUID g give "out\g", later suffixed with ".dxf", ".bim", ".md",
            // ".html" and ".obj". ExportPath needs a trailing separator for the files to land
            // inside it.
            string path = this._documentManager.ExportPath + solutionGUID.ToString();

            // Relative path "img\<guid>.bmp", used both as the icon copy target under ExportPath
            // and as the image link written into the Markdown and HTML reports, so the reports
            // find the bitmap relative to the export folder.
            string pathIconsExported = Path.Combine("img", solutionGUID.ToString() + ".bmp");
            // Captured from the calling thread and set again inside the report tasks, so localized
            // text and formatting in the Markdown and HTML reports follow the caller's culture
            // rather than the worker thread's.
            var currentLanguage = Thread.CurrentThread.CurrentCulture;
            try
            {
                // The solution and its icon path are loaded before any export task starts; if
                // either fails, the catch runs and no export file is written.
                var solution = await _documentManager.LoadSolution(solutionGUID);
                var pathIcon = await _documentManager.GetExistingSolutionIconPath(solutionGUID);
                await this._dataService.CopyData(pathIcon, this._documentManager.ExportPath + pathIconsExported);
                // Each exporter task builds its own ElementScene from the solution. The tasks
                // start running on the thread pool as soon as they are created, not when they are
                // awaited below.
                Task saveDxf = Task.Run(() => DxfTools.ToDxf2DFile(solution.ToElementScene()).Save(path + ".dxf", true));
                Task saveDotbim = Task.Run(() => DotbimTools.ToDotbim(solution.ToElementScene()).Save(path + ".bim"));
                Task saveMarkdown = Task.Run(async () =>
                {
                    Thread.CurrentThread.CurrentCulture = currentLanguage;
                    Thread.CurrentThread.CurrentUICulture = currentLanguage;
                    string mdString =
                        solution.ToMarkdownReport(_stringLocalization, pathTo2DBitmap: pathIconsExported);
                    await this._dataService.StoreDataAsync(mdString, path + ".md");
                });
                // Renders the same Markdown report a second time and converts it to HTML, styled
                // with the CSS file under Resources\files next to the executable.
                Task saveHtml = Task.Run(async () =>
                {
                    Thread.CurrentThread.CurrentCulture = currentLanguage;
                    Thread.CurrentThread.CurrentUICulture = currentLanguage;
                    string cssPath = Path.Combine(this._settings.GetPathToExcecutingLocation(),
                        "Resources", "files", "github-markdown.css");
                    string html = MarkdownReportTools.ConvertMarkdownToHtml(
                        solution.ToMarkdownReport(_stringLocalization, pathTo2DBitmap: pathIconsExported),
                        new Style(cssPath));
                    await this._dataService.StoreDataAsync(html, path + ".html");
                });
                Task saveOBJ = Task.Run(async () =>
                {
                    string content = ObjTools.ToObjText(solution.ToElementScene());
                    await this._dataService.StoreDataAsync(content, path + ".obj");
                });
                // Writes one file per output table, named "<solution guid>_<table name>.csv", into
                // a "csv" subfolder of ExportPath. Tables are written one after another within
                // this single task.
                Task saveCSV = Task.Run(async () =>
                {
                    List<(string, System.Data.DataTable)> outputs = solution.GetAllOutputTables();

                    foreach (var (nameOfResult, table) in outputs)
                    {
                        string csvContent = CsvTools.ToCsvTable(table);
                        string folder = Path.Combine(this._documentManager.ExportPath, "csv") + Path.DirectorySeparatorChar;
                        await this._dataService.StoreDataAsync(csvContent,
                            folder + solution.Guid.ToString() + "_" + nameOfResult + ".csv");
                    }
                });

                // Waits for the six export tasks. If this throws, the catch reports failure even
                // though files from the tasks that finished may already be on disk.
                await TaskManager.ParallelForEachAsyncStreams(new List<Task>() { saveDxf,
                                                                                        saveDotbim,
                                                                                        saveHtml,
                                                                                        saveMarkdown,
                                                                                        saveOBJ,
                                                                                        saveCSV});

                this._dialogService.ShowDialog("Export", "Exported ");
                this._dialogService.ShowFolderExplorerWindow(path: this._documentManager.ExportPath);
                // The handler is told true only after both dialogs have been shown.
                handler?.Invoke(this, new TaskCompleteEventArgs(true));
            }
            catch (Exception ex)
            {
                this._dialogService.ShowDialog("Export", "Error - not exported");
                handler?.Invoke(this, new TaskCompleteEventArgs(false));
                // The handler learns of the failure before the exception is handed on.
                this._exceptionHandler.HandleException(ex, true);
            }
        }
        #region Open / Save project 

        /// <summary>
        /// Opens user dialog to open file and try to deserialize the TElement
        /// </summary>
        /// <typeparam name="TElemetType">Deserialization Type</typeparam>
        public async Task<TElemetType> OpenFile<TElemetType>(EventHandler<FileLoadedEventArgs> handler, Func<string, object> fileOpener)
        {
            // Lets the user pick a file and loads it with fileOpener through the data service.
            // Only a Project result is activated and returned; any other result type returns
            // default without calling handler.
            try
            {
                // OnFileLoaded is subscribed only for the duration of this call and removed in
                // finally, so every exit path unsubscribes and repeated calls do not stack
                // handlers.
                this._dataService.FileLoaded += this.OnFileLoaded;

                string fileLocation = this._dialogService.ShowFileDialogWindow();
                var loaded = await this._dataService.LoadDataAsync<TElemetType>(fileLocation, fileOpener, true);

                switch (loaded)
                {
                    case Project p:
                        // SetActiveDocument reports whether the project was accepted. When it is
                        // not, handler gets a failure and the loaded value is discarded in favour
                        // of default.
                        if (this._documentManager.SetActiveDocument(p))
                        {
                            handler(this, new FileLoadedEventArgs(true, loaded));
                            return loaded;
                        }
                        else
                        {
                            handler(this, new FileLoadedEventArgs(false, null));
                            return default(TElemetType);
                        }
                    default:
                        return default(TElemetType);
                }

            }
            catch (Exception ex)
            {
                handler(this, new FileLoadedEventArgs(false, null));
                this._exceptionHandler.HandleException(ex, true);
                return default(TElemetType);
            }
            finally
            {
                this._dataService.FileLoaded -= this.OnFileLoaded;
            }
        }
        /// <summary>
        /// Asks for a project folder, starting at the last project container or at C:\ when none is
        /// recorded. It loads the project from that folder, makes it active and reports it to
        /// handler. Anything that throws, including from the loader given the token source, reports
        /// failure and goes to the exception handler.
        /// </summary>
        public async Task OpenProjectFile(EventHandler<FileLoadedEventArgs> handler, CancellationTokenSource cancellationTokenSource = null)
        {
            try
            {
                this._dataService.FileLoaded += this.OnFileLoaded;
                // GetLastProjectContainer returning null falls back to the drive root.
                var folder = this._recentProjects.GetLastProjectContainer() ?? @"C:\";
                string projectPath = this._dialogService.ShowFolderDialogWindow(folder);

                Project project = await this._documentManager.LoadProject(projectPath, cancellationTokenSource);

                // The loaded project is activated and reported whether or not another project was
                // active.
                this._documentManager.SetActiveDocument(project);
                handler(this, new FileLoadedEventArgs(true, project));
            }
            catch (Exception ex)
            {
                handler(this, new FileLoadedEventArgs(false, null));
                this._exceptionHandler.HandleException(ex, true);
            }
            finally
            {
                this._dataService.FileLoaded -= this.OnFileLoaded;
            }
        }
        /// <summary>
        /// Activates a project delivered through the data service's FileLoaded event. Unsuccessful
        /// loads and payloads that are not a Project are ignored. It is virtual so derived
        /// connectors can handle loaded files differently.
        /// </summary>
        protected virtual void OnFileLoaded(object sender, FileLoadedEventArgs e)
        {
            if (e.Success)
            {
                if (e.FileStream is Project project)
                {
                    this._documentManager.SetActiveDocument(project);
                }
            }
        }
        /// <summary>
        /// Opens a bundled example. The project folder is the settings' example path combined with
        /// the enum member name, so member X under path P gives P\X. The method stores the example
        /// solution there, loads the folder as a project, records it in recent projects and
        /// activates it through the dispatcher.
        /// </summary>
        public async Task OpenExampleFile(ExampleProjectEnum exampleProjectEnum, EventHandler<FileLoadedEventArgs> handler)
        {
            try
            {
                this._dataService.FileLoaded += this.OnFileLoaded;
                var errors = new List<string>();
                // The folder name comes from the enum's ToString, so renaming an enum member
                // changes the folder that is looked up.
                string projectPath = Path.Combine(this._settings.GetPathToExampleProject(), exampleProjectEnum.ToString());
                if (projectPath == string.Empty)
                {
                    throw new ArgumentException("Couldn't resolve Example Project Path");
                }
                // When the folder is not ready it is created and the user is asked. Answering no
                // throws UserCancelledDialogException, which the catch turns into a failure
                // callback.
                if (!this._dataService.IsContainerReady(projectPath))
                {
                    await this._dataService.CreateContainer(projectPath);
                    await this._dialogService.ShowDialogYesNo("Couldn't locate ExampleProject", "Couldn't locate ExampleProject. Would you like to create it?",
                     yes: () => this._dataService.CreateContainer(projectPath),
                     no: () => { throw new UserCancelledDialogException("User Canceled"); });
                }
                var solution = await this._exampleProjectService.LoadExampleProject(exampleProjectEnum);
                // The example solution is stored in the folder as InitialSolution.json before the
                // folder is loaded as a project.
                await this._dataService.StoreDataAsync(solution, Path.Combine(projectPath, "InitialSolution.json"));
                // ConfigureAwait(false) lets the rest of the method resume off the UI thread,
                // which is why activation and the handler calls are marshalled through the
                // dispatcher below.
                Project project = await this._documentManager.LoadProject(projectPath).ConfigureAwait(false);
                // Recording the project's file path makes it the last project container, which
                // later folder dialogs start from.
                await this._recentProjects.AddProjectPath(project.GetProjectInfo().FilePath);
                // SetActiveDocument and the handler touch UI-bound state, so they run on the
                // dispatcher; the handler is invoked once here with the project and again
                // afterwards, also on the dispatcher, with its project info.
                await this._dispatcher.InvokeAsync(
                       () =>
                       {
                           this._documentManager.SetActiveDocument(project);
                           handler?.Invoke(this, new FileLoadedEventArgs(true, project));
                       }
                    , DispatcherPriority.Normal);
                // Reads the project info from ActiveProject after the dispatcher call has
                // activated it.
                this._logger.LogInformation("Example project opened: " + this._documentManager.ActiveProject.GetProjectInfo());
                await this._dispatcher.InvokeAsync(() => handler?.Invoke(this, new FileLoadedEventArgs(true, this._documentManager.ActiveProject.GetProjectInfo())));
            }
            catch (Exception ex)
            {
                // The failure callback also goes through the dispatcher, because the catch may run
                // off the UI thread once the ConfigureAwait(false) continuation has been reached.
                await this._dispatcher.InvokeAsync(() => handler?.Invoke(this, new FileLoadedEventArgs(false, null)));
                this._exceptionHandler.HandleException(ex, true);
            }
            finally
            {
                this._dataService.FileLoaded -= this.OnFileLoaded;
            }
        }

        #endregion
        #region ANALYZIS SERVICE /BACKGROUND SERVICE /WPF
        /// <summary>
        /// Saves the active project first, then checks in order: license, generator not already
        /// running, non-empty input, at least one daylight time requirement, and IsGeneratorReady.
        /// The first failing check shows a dialog, sends Canceled and returns. Otherwise the method
        /// sends Started, resets the generator and runs it on the thread pool, passing handler on
        /// so the generator reports further statuses itself.
        /// </summary>
        public async Task RunGenerator(
            EventHandler<TaskStatusEventArgs> handler,
            CancellationTokenSource cancelationTokenSource = null)
        {
            await this._documentManager.SaveActiveProject();

            // The license check comes after the save, so the project is saved even when generation
            // is refused.
            if (!this._authenticationService.GetIsAuthenticated())
            {
                this._dialogService.ShowDialog("No Licence", $"You don't have active license");
                handler(this, new TaskStatusEventArgs(Connector.Enums.TaskStatus.Canceled));
                return;
            }
            if (this._nextdesignerGeneratorService.IsRunning)
            {
                this._dialogService.ShowDialog("Run", $"Generator is still running..");
                handler(this, new TaskStatusEventArgs(Connector.Enums.TaskStatus.Canceled));
                return;
            }
            if (this._documentManager.ActiveProject.IsEmpty())
            {
                this._dialogService.ShowDialog("Input Model Empty", $"Can't Generate when input is empty. Add one CheckZone and BuildingZone");
                handler(this, new TaskStatusEventArgs(Connector.Enums.TaskStatus.Canceled));
                return;
            }
            if (this._documentManager.ActiveProject.ProjectData.DaylightTimeRequirements.Count == 0)
            {
                this._dialogService.ShowDialog("Time Requirements Empty", $"Can't Generate when input is empty. Add one Requirements to Project Data");
                handler(this, new TaskStatusEventArgs(Connector.Enums.TaskStatus.Canceled));
                return;
            }
            // IsGeneratorReady combines "not running" with "an active project exists".
            if (!this.IsGeneratorReady)
            {
                this._dialogService.ShowDialog("Generator Error", $"Generator is not Ready");
                handler(this, new TaskStatusEventArgs(Connector.Enums.TaskStatus.Canceled));
                return;
            }
            // Started is sent only after every check has passed; each refusal above sends Canceled
            // instead.
            handler?.Invoke(this, new TaskStatusEventArgs(Connector.Enums.TaskStatus.Started));

            this._nextdesignerGeneratorService.Reset();
            // Reset runs before each generation, and the generator itself gets handler and the
            // cancellation source.
            await Task.Run(() => this._nextdesignerGeneratorService.GenerateSolutionsRuns(handler, cancelationTokenSource));
        }
        #endregion
        #region Save - Create- Open - Modify Project

        /// <summary>
        /// Saves only when the active project is flagged as changed and the manager is not busy. In
        /// every other case, including a project with no changes, it shows "Couldn't save file" and
        /// reports false.
        /// </summary>
        public async Task SaveProject(EventHandler<TaskCompleteEventArgs> handler)
        {
            if (this._documentManager.IsActiveProjectChange && !this._documentManager.IsBusy)
            {
                await this._documentManager.SaveActiveProject();
                handler?.Invoke(this, new TaskCompleteEventArgs(true));
            }
            else
            {
                this._dialogService.ShowDialog("Couldn't save file", "Couldn't save file");
                handler?.Invoke(this, new TaskCompleteEventArgs(false));
            }
        }
        /// <summary>
        /// Shows a folder dialog starting at the last project container, or at the solutions result
        /// folder when none is recorded. If the dialog throws, handler gets false and the starting
        /// folder is returned; otherwise handler gets true and the dialog's result is returned.
        /// </summary>
        public string GetFolderPath(EventHandler<TaskCompleteEventArgs> handler)
        {
            var folder = this._recentProjects.GetLastProjectContainer() ?? this._settings.GetPathToSolutionsResult();
            string projectPath = null;
            try
            {
                projectPath = this._dialogService.ShowFolderDialogWindow(folder);
            }
            catch
            {
                handler?.Invoke(this, new TaskCompleteEventArgs(false));

                return folder;
            }

            handler?.Invoke(this, new TaskCompleteEventArgs(true));
            return projectPath;
        }
        /// <summary>
        /// Creates a new project. It first offers to save a modified active project, then creates
        /// the project folder, which must not exist beforehand and must be empty after creation. It
        /// supplies default analysis settings when none are given, creates and saves the project
        /// and records its path. Any of the UserInvalidPathException throws ends in the catch,
        /// which reports false.
        /// </summary>
        public async Task CreateProject(DradalioProjectInfo projectInfo, EventHandler<TaskCompleteEventArgs> handler)
        {
            try
            {
                // The save offer is skipped when there is no active project or the manager is
                // busy.
                if (this._documentManager.ActiveProject != null)
                {
                    if (this._documentManager.ActiveProject.IsModified && !this._documentManager.IsBusy)
                    {
                        // save starts as true and the dialog callbacks overwrite it. If the dialog
                        // completes without calling either callback, the old project is still
                        // saved.
                        bool save = true;
                        await this._dialogService.ShowDialogYesNo(
                            "Current Project Is Not Saved",
                            "Would you like to save?",
                            yes: () => save = true,
                            no: () => save = false);
                        if (save)
                            await this._documentManager.SaveActiveProject();
                    }
                }
                // An existing container aborts creation, so an existing project folder is never
                // reused.
                if (this._dataService.IsContainerReady(projectInfo.FilePath))
                    throw new UserInvalidPathException("Project already exists");
                await this._dataService.CreateContainer(projectInfo.FilePath);
                if (!await this._dataService.IsContainerEmpty(projectInfo.FilePath))
                    throw new UserInvalidPathException("Folder is not empty! Please select empty location.");

                // With no analysis settings supplied, the project gets a list holding a single
                // obstructing analysis built from the inline JSON settings literal.
                if (projectInfo.AnalysisSettings == null)
                {
                    List<IAnalysis> defaultAnalyzises = new List<IAnalysis>();
                    var obstructingAnalysis = NextDesignerAnalysis.Obstructing.ObstructingPL23.FromJson(
                        "{\"IsDowntown\":false,\"WindowWidth\":0.4,\"WallThickness\":0.2,\"RayResolution\":15}");
                    defaultAnalyzises.Add(obstructingAnalysis);
                    projectInfo.AnalysisSettings = defaultAnalyzises;
                }

                // The save runs after CreateNewProject and AddProjectPath, so it writes the
                // project that is active after creation; the log line below reads that same
                // ActiveProject.
                this._documentManager.CreateNewProject(projectInfo);
                await this._recentProjects.AddProjectPath(projectInfo.FilePath);
                await this._documentManager.SaveActiveProject();
                handler?.Invoke(this, new TaskCompleteEventArgs(true));
                this._logger.LogInformation("New project created: " + this._documentManager.ActiveProject.GetProjectInfo());
            }
            catch (Exception ex)
            {
                handler?.Invoke(this, new TaskCompleteEventArgs(false));
                this._exceptionHandler.HandleException(ex, true);
            }
        }
        #endregion

        #region Commands

        #region DataLoading
        /// <summary>
        /// Chooses a parser from the file extension. ".json" gives a Json.NET deserializer for T,
        /// ".asc" gives GetTerrainFromEsrii, and any other extension throws ArgumentException.
        /// </summary>
        private Func<string, T> GetConversion<T>(string path) where T : class
        {
            // Path.GetExtension keeps the leading dot and the comparisons below are
            // case-sensitive, so "a.JSON" does not match ".json".
            string extension = Path.GetExtension(path);

            if (extension == ".json")
                return JsonConvert.DeserializeObject<T>;
            if (extension == ".asc")
                return this.GetTerrainFromEsrii<T>;
            throw new ArgumentException("Not supported file type {0}", extension);

        }
        /// <summary>
        /// Reads a terrain from the file only when T is Terrain; any other T throws
        /// ArgumentException.
        /// </summary>
        private T GetTerrainFromEsrii<T>(string path) where T : class
        {
            // A failing Terrain.FromEsri call leaves this default, so a bad file returns null
            // instead of an exception.
            T existingTerrain = default(T);
            Type type = typeof(T);
            if (type == typeof(Terrain))
            {
                try
                {
                    existingTerrain = Terrain.FromEsri(path) as T;

                }
                catch (Exception ex)
                {
                    var x = ex.Message;
                }

                return existingTerrain;
            }
            throw new ArgumentException("Can't make Terrain from {0}", nameof(T));

        }

        #endregion

        #region Load 3Dmodels from solution to WPF 3d view
        /// <summary>
        /// Builds the scene for the input view, or a cross-section scheme of the first building
        /// zone for the section view. It returns null when the input has neither zones nor
        /// surroundings, and for any other view type.
        /// </summary>
        public async Task<ElementScene> GetInputModelView(ViewTypeEnum typeName)
        {
            switch (typeName)
            {
                case ViewTypeEnum.InputView:
                    // Null only when the input model is empty and also has no surroundings, so
                    // surroundings alone still produce a scene.
                    if (this._documentManager.ActiveProject.InputModel.IsEmpty() && this._documentManager.ActiveProject?.InputModel.Surroundings.Count == 0)
                    {
                        return null;
                    }
                    return this._documentManager.ActiveProject.InputModel.ToElementScene();
                case ViewTypeEnum.Section:
                    // The section is drawn for the first building zone only, placed at the origin
                    // point (0, 0, 0), and every polyline of the scheme is turned into a render
                    // mesh.
                    if (!this._documentManager.ActiveProject.InputModel.IsEmpty() || this._documentManager.ActiveProject?.InputModel.Surroundings.Count != 0)
                    {
                        ElementScene elSection = new ElementScene(
                                                    CallaNex.Solvers.BuildingZoneVisualizer.CreateCrossSectionScheme(
                                                                                                               this._documentManager.ActiveProject.InputModel.BuildingZones.First(),
                                                                                                               new Point(0, 0, 0)).Select<Polyline, IGeometryElement>(x => { return x.ToRenderMesh(); }).ToList());
                        return elSection;

                    }
                    return null;
            }
            return null;
        }
        #endregion
        /// <summary>
        /// Opens the solutions result folder in the file explorer through the dialog service.
        /// </summary>
        public void OpenSolutionDirectory()
        {
            this._dialogService.ShowFolderExplorerWindow(this._settings.GetPathToSolutionsResult());
        }
        /// <summary>
        /// Builds the scene for the requested view and translates it with the localizer when one
        /// was injected; null scenes are returned as they are.
        /// </summary>
        public async Task<ElementScene> GetSolutionModel(ViewTypeEnum typeName, Guid solutionGUID)
        {
            var elementScene = await GetSolutionModelFromType(typeName, solutionGUID);
            // Translation is skipped both for a null scene and for a connector created without a
            // localizer.
            if (this._stringLocalization != null && elementScene != null)
            {
                elementScene = elementScene.GetTranslated(_stringLocalization);
            }
            return elementScene;
        }

        /// <summary>
        /// Builds the raw scene for a view. With a non-empty GUID it loads the solution and
        /// prepares two additions: the active project's building zones as light slate gray meshes,
        /// and the solution's terrain and surrounding elements as context. It then picks the scene
        /// by view type. With Guid.Empty no solution is loaded and the context list stays empty.
        /// </summary>
        private async Task<ElementScene> GetSolutionModelFromType(ViewTypeEnum typeName, Guid solutionGUID)
        {
            Solution selectedSolution = null;
            List<Element> surroundingsElementsEditable = null;
            List<Element> context = new List<Element>();
            // selectedSolution and surroundingsElementsEditable stay null when solutionGUID is
            // Guid.Empty.
            if (solutionGUID != Guid.Empty)
            {
                selectedSolution = await this._documentManager.LoadSolution(solutionGUID);
                // These meshes come from the active project's building zones, not from the zones
                // stored in the solution's own input.
                surroundingsElementsEditable = this._documentManager.ActiveProject.InputModel.BuildingZones.Select(
                                                x => new Element(x.ToRenderMesh(),
                                                 color: System.Drawing.Color.LightSlateGray))
                                                 .ToList();
                // Context is collected when the solution has terrain or its surroundings count is
                // not 0. A null Surroundings list also makes the second test true, because null !=
                // 0.
                if (selectedSolution.Input.InputModel.Terrain != null || selectedSolution.Input.InputModel.Surroundings?.Count != 0)
                {
                    var input = selectedSolution.ToElementScene();
                    // Keeps only the "Terrain" and "Surrounding" entries of the solution's full
                    // scene for use as background in the result views.
                    var filter = input.GetFiltered(new HashSet<string>() { "Terrain", "Surrounding" });
                    if (filter != null)
                    {
                        if (filter?.Elements != null)
                        {
                            context.AddRange(filter.Elements);
                        }

                    }
                }
            }

            // A C# switch matches by value, so placing default first does not stop the named cases
            // below from being chosen.
            switch (typeName)
            {
                // Unknown view types show an error dialog and return null.
                default:
                    this._dialogService.ShowDialog("Error", "View not found in selected solution");
                    return null;

                case ViewTypeEnum.InputView:
                    // The input view ignores the loaded solution and always shows the active
                    // project's input model.
                    return this._documentManager.ActiveProject.InputModel.ToElementScene();

                // Only the first analytic model is shown; a null list gives null.
                case ViewTypeEnum.AnalyticalView:
                    if (selectedSolution.AnalyticModels == null)
                        return null;

                    return selectedSolution.AnalyticModels.First().ToElementScene();

                // Keeps the check zones, building zones and building masses of the solution scene,
                // then appends every building mass of the physical model as an element, followed
                // by the context. The result is null when nothing is left to show.
                case ViewTypeEnum.BuildingMassView:
                    var elementSceneBuilding = selectedSolution.ToElementScene().
                        GetFiltered(new HashSet<string>() { "CheckZone", "BuildingZone", "BuildingMass" });
                    var els = selectedSolution.ToElementScene();
                    // This is the filtered scene's own list, so the AddRange calls below extend it
                    // in place before it is wrapped in a new ElementScene with the filtered
                    // properties.
                    var elements = elementSceneBuilding.Elements;
                    var toAdd = selectedSolution.PhysicalModel.BuildingMasses.Select(x => x.ToElement());
                    elements.AddRange(toAdd);
                    elements.AddRange(context);

                    if (elements.Count == 0)
                    {
                        return null;
                    }

                    return new ElementScene(elements, elementSceneBuilding.Properties);

                // Like the building mass view but keeps space masses. It adds only the context and
                // has no emptiness check, so an empty scene can be returned.
                case ViewTypeEnum.FlatMassView:
                    var elementSceneSpaceMass = selectedSolution.ToElementScene()
                        .GetFiltered(new HashSet<string>() { "CheckZone", "BuildingZone", "SpaceMass" });
                    var elsFlat = elementSceneSpaceMass.Elements;
                    elsFlat.AddRange(context);
                    return new ElementScene(elsFlat, elementSceneSpaceMass.Properties);
                case ViewTypeEnum.SunResultsView:
                    // GetElementSceneForAnalizys returns null when the solution has no analytic or
                    // result models, and this case then returns null as well.
                    ElementScene daylightResultList = GetElementSceneForAnalizys(selectedSolution, 
                                                                                nameOfAnalysis: "Daylight");
                    if (daylightResultList == null)
                        return null;
                    daylightResultList.Elements.AddRange(surroundingsElementsEditable);
                    daylightResultList.Elements.AddRange(context);
                    return new ElementScene(daylightResultList.Elements, daylightResultList.Properties);
                // Obstruction results additionally need both analytic and result models here. The
                // scene is then built the same way as for daylight, using "Obstructing" as the
                // analysis name.
                case ViewTypeEnum.ObstructionResultsView:
                    if (selectedSolution.AnalyticModels == null)
                        return null;
                    if (selectedSolution.ResultModels == null)
                        return null;

                    ElementScene obstructingResultList = GetElementSceneForAnalizys(selectedSolution, nameOfAnalysis: "Obstructing");
                    if (obstructingResultList == null)
                        return null;

                    obstructingResultList.Elements.AddRange(surroundingsElementsEditable);
                    obstructingResultList.Elements.AddRange(context);

                    return new ElementScene(obstructingResultList.Elements, obstructingResultList.Properties);

            }
        }

        /// <summary>
        /// Merges into one scene the result models whose analysis name contains nameOfAnalysis, the
        /// "Sample" elements of selected analytic models, and the input's neighbour samples. It
        /// returns null when analytic or result models are missing, or when merging throws.
        /// </summary>
        private ElementScene GetElementSceneForAnalizys(Solution selectedSolution, string nameOfAnalysis)
        {
            if (selectedSolution.AnalyticModels == null)
                return null;
            if (selectedSolution.ResultModels == null)
                return null;

            // Each match contributes its whole result scene; for example, a solution with one
            // "Daylight" and one "Obstructing" result gives a single match for either name.
            var matchingResults = selectedSolution
                .ResultModels.Where(results => results.NameOfAnalysisUsed.Contains(nameOfAnalysis));

            var elementsAggregated = new List<ElementScene>();
            foreach (var solutionResult in matchingResults)
            {
                elementsAggregated.Add(solutionResult.ToElementScene());
            }
            // Analytic models are selected by the full type name of DaylightCustom whatever
            // nameOfAnalysis is, and only their "Sample" elements are kept.
            foreach (var analytic in selectedSolution.AnalyticModels
                            .Where(results => results.NamesOfAnalysesToBeUsed
                            .Contains(typeof(NextDesignerAnalysis.Daylight.DaylightCustom).ToString()))
                            .Select(x => x).ToList())
            {
                var analyticElements = analytic.ToElementScene().GetFiltered(new HashSet<string>() { "Sample" });

                elementsAggregated.Add(analyticElements);
            }
            // Neighbour samples are added after the merge, directly to the merged scene's element
            // list.
            var neighbourSamples = selectedSolution.Input.InputModel.NeighbourSamples
                                               .Select(x => x.ToElement());
            // An exception from Merge or from adding samples ends in returning null, the same
            // value returned for missing models.
            try
            {
                var mergedScene = ElementScene.Merge(elementsAggregated);
                mergedScene.Elements.AddRange(neighbourSamples);
                return mergedScene;

            }
            catch (Exception ex)
            {
                var x = ex.Message;
            }
            return null;

        }
        #endregion

        #region Import Input to InputCommands 

        /// <summary>
        /// Builds a user message that starts with message, or with "Error: " when message is empty.
        /// With report entries it appends " with errors:", a line break and each entry as "- entry"
        /// with no separator between entries. For example, "File imported " with ["a","b"] gives
        /// "File imported  with errors:", a line break, then "- a- b".
        /// </summary>
        private String ComposeMessegeFromReport(List<string> report, string message = "")
        {
            // Only the empty string triggers the default prefix; a caller-supplied message is used
            // unchanged.
            if (message == string.Empty)
                message = "Error: ";
            StringBuilder strb = new StringBuilder(message);

            // With an empty report the message is returned as given, without any error suffix.
            if (report.Count > 0)
            {
                strb.Append(" with errors:");
                strb.AppendLine();

                foreach (var item in report)
                {
                    strb.Append("- " + item);
                }
            }
            return strb.ToString();
        }
        /// <summary>
        /// Imports an input model chosen by the user. Files ending in .json or .ndsolution are read
        /// as a solution and its input model is taken; every other extension is read as DXF. The
        /// model then goes through a size check, a CheckZone check and terrain carry-over before it
        /// replaces or extends the active project's input. With surroundingOnly only its
        /// surroundings are added.
        /// </summary>
        public async Task ImportInputModel(EventHandler<TaskStatusEventArgs> handler = null, bool surroundingOnly = false)
        {
            try
            {
                // The filter limits the dialog to input model file types; the dialog opens at C:\.
                var filter = FileFilterBuilder.BuildFilterString(new List<FileType>() { FileType.InputModel }, inputDialog: true);
                string fileLocation = this._dialogService.ShowFileDialogWindow(filter, @"C:\");
                var extension = Path.GetExtension(fileLocation);
                var errors = new List<string>();

                InputModel inputModel = null;
                try
                {
                    // Only ".json" and ".ndsolution" take the solution path; the comparison is
                    // case-sensitive like the others.
                    if (extension == ".json" || extension == ".ndsolution")
                    {
                        string jsonText = File.ReadAllText(fileLocation);
                        try
                        {
                            // A trial deserialization whose result is discarded. On a
                            // serialization error it prints the JSON path and the innermost
                            // message to the console and rethrows into the outer catch.
                            var obj = JsonConvert.DeserializeObject<Solution>(jsonText);
                        }
                        catch (JsonSerializationException e)
                        {
                            Console.WriteLine("Path   : " + e.Path);
                            Console.WriteLine("Message: " + (e.InnerException?.Message ?? e.Message));
                            throw;
                        }
                        // The file is read again through the data service with Solution.FromJson,
                        // and only the solution's input model is kept.
                        var solution = await this._dataService.LoadDataAsync<Solution>(fileLocation, Solution.FromJson, true);
                        inputModel = solution.Input.InputModel;
                    }

                    else
                    {
                        // GetFromDxf reads from fileLocation directly and ignores the string it is
                        // passed; its problems are collected in errors.
                        inputModel = await this._dataService.LoadDataAsync<InputModel>(fileLocation, str => InputModel.GetFromDxf(fileLocation, out errors), false);
                    }

                }
                catch (Exception ex)
                {
                    // For ".json" a failed load shows a dialog and returns without calling
                    // handler. Every other extension, ".ndsolution" included, is offered a DXF
                    // repair.
                    _ = ex.Message;
                    if (extension == ".json")
                    {
                        this._dialogService.ShowDialog("Import Error", "File is not proper Input model");
                        this._logger.LogInformation("Import Error: File is not proper Input model" + fileLocation);
                        return;
                    }

                    // The repair retries the DXF load with tryClose: true; answering no yields
                    // null, which is reported below as Aborted.
                    try
                    {
                        inputModel = await this._dialogService.ShowDialogYesNo("Import Error", "File has errors. Would you like to fix them?",
   yes: () =>
   {
       // .Result blocks until the retry finishes and wraps any failure in an AggregateException,
       // which is why that type is caught separately and each inner message listed.
       return this._dataService.LoadDataAsync<InputModel>(fileLocation, str => InputModel.GetFromDxf(fileLocation, out errors, tryClose: true), false).Result;
   },
   no: () => null);
                    }
                    catch (AggregateException exAg)
                    {
                        // Two leading blank lines separate the listed messages from "Couldn't fix
                        // file:" in the dialog. Both repair-failure paths return without calling
                        // handler.
                        var sBuilder = new StringBuilder();
                        sBuilder.AppendLine();
                        sBuilder.AppendLine();
                        foreach (Exception e in exAg.InnerExceptions)
                        {
                            sBuilder.AppendLine(e.Message);
                        }
                        this._dialogService.ShowDialog("Import Error", $"Couldn't fix file: {sBuilder.ToString()}");
                        return;
                    }
                    catch (Exception exox)
                    {
                        this._dialogService.ShowDialog("Import Error", $"Couldn't fix file: {exox.Message}");
                        return;
                    }

                }

                this._logger.LogInformation("New Input model Imported: " + fileLocation);
                // Null here means the user declined the repair; handler then gets Aborted instead
                // of Failed.
                if (inputModel == null)
                {
                    handler?.Invoke(this, new TaskStatusEventArgs(Connector.Enums.TaskStatus.Aborted));
                    return;
                }
                // A model over the IsTooLarge limit throws, and the outer catch reports Failed.
                if (inputModel.IsTooLarge(5000d))
                {
                    throw new Exception("Input model is too large");
                }
                inputModel.TryGeometricallyReplaceParentGuids();

                // The CheckZone requirement applies only to full imports; a surroundings-only
                // import may have none.
                if (!surroundingOnly)
                {
                    // Only an empty list is rejected. A null CheckZones list passes, because
                    // null?.Count == 0 is false.
                    if (inputModel.CheckZones?.Count == 0)
                    {
                        this._dialogService.ShowDialog("Couldn't Load DXF", "Dxf need to have at least one CheckZone");
                        handler?.Invoke(this, new TaskStatusEventArgs(Connector.Enums.TaskStatus.Failed));
                        return;
                    }
                }
                // The active project's terrain replaces any terrain in the imported model, and the
                // user may have the imported surroundings placed on it through
                // SetSurroundingsOnTerrain.
                if (this._documentManager.ActiveProject.InputModel.Terrain != null)
                {
                    inputModel.Terrain = this._documentManager.ActiveProject.InputModel.Terrain;
                    await this._dialogService.ShowDialogYesNo("Terrain", "File has Terrain. Would you like to adjust surroundings automatically?",
                    yes: inputModel.SetSurroundingsOnTerrain);
                }


                // Surroundings-only imports append to the existing list. Full imports replace the
                // whole input model but keep the old surroundings, appended after the imported
                // ones: 3 existing and 2 imported give 5, with the imported first.
                if (surroundingOnly)
                {
                    this._documentManager.ActiveProject.InputModel.Surroundings.AddRange(inputModel.Surroundings);
                }
                else
                {
                    // The old surroundings list is captured before the input model is replaced, so
                    // it can be re-added to the new model.
                    if (this._documentManager.ActiveProject.InputModel.Surroundings?.Count != 0)
                    {
                        var surroundings = this._documentManager.ActiveProject.InputModel.Surroundings;

                        this._documentManager.ActiveProject.InputModel = inputModel;
                        this._documentManager.ActiveProject.InputModel.Surroundings.AddRange(surroundings);
                    }
                    else
                    {
                        this._documentManager.ActiveProject.InputModel = inputModel;
                    }
                }

                handler?.Invoke(this, new TaskStatusEventArgs(Connector.Enums.TaskStatus.Completed));
            }
            catch (Exception ex)
            {
                handler?.Invoke(this, new TaskStatusEventArgs(Connector.Enums.TaskStatus.Failed));
                this._exceptionHandler.HandleException(ex, true);
            }
        }
        #endregion

        #region Import Element to nextdesignerElements

        /// <summary>
        /// Lets the user pick a file filtered for T and loads a collection by extension. JSON is
        /// read as a Json.NET sequence of T, DXF as polylines and .bim only when T is Surrounding.
        /// Any other extension leaves the result null and reports false.
        /// </summary>
        public virtual async Task<IEnumerable<T>> ImportElements<T>(EventHandler<TaskCompleteEventArgs> handler = null) where T : class, IElementConvertable
        {
            try
            {
                string filter = FileFilterBuilder.BuildFilterString(typeof(T));
                string fileLocation = this._dialogService.ShowFileDialogWindow(filter, @"C:\");
                string extension = Path.GetExtension(fileLocation);

                IEnumerable<T> converted = null;
                // The extension checks are separate ifs, not else-ifs, but only one of them can
                // match a given extension.
                if (extension == ".json")
                {

                    converted = await this._dataService.LoadDataAsync<IEnumerable<T>>(fileLocation, str => JsonConvert.DeserializeObject<IEnumerable<T>>(str), true);
                }
                if (extension == ".dxf")
                {
                    // A first extraction fills the report, so the import dialog listing DXF
                    // problems appears before the data service loads the geometries again.
                    IxMilia.Dxf.DxfFile dFileOpen = IxMilia.Dxf.DxfFile.Load(fileLocation);
                    var report = new List<string>();
                    DxfTools.TryGetGeometriesFromDxfFile(fileLocation, out report);
                    this._dialogService.ShowDialog("File imported", this.ComposeMessegeFromReport(report, "File imported "));
                    // Only the polylines are kept, with their layer names dropped; the cast
                    // yields null unless T accepts Polyline.
                    converted = (await this._dataService.LoadDataAsync<List<NextDesignerImportExport.Wrappers.DxfGeometryObject>>(fileLocation, str => DxfTools.TryGetGeometriesFromDxfFile(str, out report), false))
                        .Select(x => x.GeometryElement).OfType<Polyline>() as IEnumerable<T>;

                }
                // .bim files are handled only for Surrounding; for any other T the result stays
                // null and handler gets false.
                if (extension == ".bim")
                {
                    if (typeof(T) == typeof(Surrounding))
                    {
                        converted = await this._dataService.LoadDataAsync<IEnumerable<T>>(fileLocation, str => Surrounding.GetFromDotbim(str), false);

                    }
                }

                // A null result returns null after handler gets false; no dialog is shown here.
                if (converted == null)
                {
                    handler?.Invoke(this, new TaskCompleteEventArgs(false));
                    return null;
                }
                handler?.Invoke(this, new TaskCompleteEventArgs(true));
                return converted;
            }

            catch (Exception ex)
            {
                handler?.Invoke(this, new TaskCompleteEventArgs(false));
                this._exceptionHandler.HandleException(ex, true);
                return null;
            }

        }
        /// <summary>
        /// Lets the user pick a file for a single object and loads it by extension. JSON is read as
        /// T, .asc as a Terrain and DXF as its first polyline, while .bmp and .bim throw
        /// NotSupportedException, caught and reported as false. The result is returned only if it
        /// really is a T; asking for Polyline and picking an .asc file yields a Terrain, so handler
        /// gets false and null is returned.
        /// </summary>
        public virtual async Task<T> ImportElement<T>(EventHandler<TaskCompleteEventArgs> handler = null) where T : class, IJsonConvertable
        {

            try
            {
                string filter = FileFilterBuilder.BuildFilterString(typeof(T));
                string fileLocation = this._dialogService.ShowFileDialogWindow(filter, @"C:\");
                string extension = Path.GetExtension(fileLocation);
                // Typed as the interface because the branches produce different concrete types;
                // the final type check decides whether the result fits T.
                IJsonConvertable converted = null;
                if (extension == ".json")
                {
                    converted = await this._dataService.LoadDataAsync<T>(fileLocation, str => JsonConvert.DeserializeObject<T>(str), true);
                }
                if (extension == ".asc")
                {
                    converted = Terrain.FromEsri(fileLocation);
                }
                if (extension == ".dxf")
                {
                    IxMilia.Dxf.DxfFile dFileOpen = IxMilia.Dxf.DxfFile.Load(fileLocation);
                    var report = new List<string>();
                    DxfTools.TryGetGeometriesFromDxfFile(fileLocation, out report);
                    var geometries = await this._dataService.LoadDataAsync<List<NextDesignerImportExport.Wrappers.DxfGeometryObject>>(fileLocation, str => DxfTools.TryGetGeometriesFromDxfFile(str, out report), false);
                    this._dialogService.ShowDialog("File imported", this.ComposeMessegeFromReport(report, "File imported "));
                    // First throws when the DXF holds no polylines, which the catch reports as a
                    // failure.
                    converted = geometries.Select(x => x.GeometryElement).OfType<Polyline>().First();
                }
                if (extension == ".bmp")
                {
                    throw new NotSupportedException();
                }
                if (extension == ".bim")
                {
                    throw new NotSupportedException();
                }
                // Null results and results of the wrong type both report false and return null,
                // without a dialog.
                if (converted != null)
                {
                    if (converted is T)
                    {
                        handler?.Invoke(this, new TaskCompleteEventArgs(true));
                        return converted as T;

                    }
                    else
                    {
                        handler?.Invoke(this, new TaskCompleteEventArgs(false));
                        return null;
                    }
                }
                else
                {
                    handler?.Invoke(this, new TaskCompleteEventArgs(false));
                    return null;
                }
            }
            catch (Exception ex)
            {
                handler?.Invoke(this, new TaskCompleteEventArgs(false));
                this._exceptionHandler.HandleException(ex, true);
                return null;

            }


        }
        /// <summary>
        /// Imports several elements at once; only Surrounding is supported. Every other TElement
        /// leaves the list null and throws, which the catch reports as Failed. Each element is
        /// added to the document manager and the project is marked as changed.
        /// </summary>
        public virtual async Task<IEnumerable<TElement>> AddNewElements<TElement>(Guid parentGuid, EventHandler<TaskStatusEventArgs> handler = null) where TElement : class, IElementConvertable
        {
            try
            {
                IEnumerable<TElement> elements = null;
                // ImportElements runs without a handler here, so only this method's handler
                // reports the outcome.
                if (typeof(TElement) == typeof(Surrounding))
                {
                    elements = await this.ImportElements<TElement>();
                }
                if (elements == null)
                    throw new Exception("Couldn't convert element from file");
                foreach (var item in elements)
                {
                    this._documentManager.AddElement(item);

                }
                // Setting this flag is what lets SaveProject pass its IsActiveProjectChange check
                // afterwards.
                this._documentManager.IsActiveProjectChange = true;
                handler?.Invoke(this, new TaskStatusEventArgs(Connector.Enums.TaskStatus.Completed, elements));
                return elements;
            }
            catch (Exception ex)
            {
                handler?.Invoke(this, new TaskStatusEventArgs(Connector.Enums.TaskStatus.Failed));
                this._exceptionHandler.HandleException(ex, true);
                return null;
            }
        }

        /// <summary>
        /// Adds one element. Terrain and Surrounding are imported as finished elements, while other
        /// types import a polyline through ImportGeometryForElementType and wrap it with
        /// ElementsFactory under parentGuid. The new element is added, the project is marked as
        /// changed and handler gets Completed with the element.
        /// </summary>
        public virtual async Task<TElement> AddNewElement<TElement>(Guid parentGuid, EventHandler<TaskStatusEventArgs> handler = null) where TElement : class, IElementConvertable
        {
            try
            {
                TElement element = null;
                // The as-cast turns a mismatching import into null, which is rejected by the null
                // check below.
                if (typeof(TElement) == typeof(Terrain))
                    element = await this.ImportElement<Terrain>() as TElement;
                else if (typeof(TElement) == typeof(Surrounding))
                {
                    element = await this.ImportElement<Surrounding>() as TElement;
                }
                else
                {
                    // ImportGeometryForElementType returns null for types it does not list, which
                    // ends this path with an exception.
                    var geometry = await this.ImportGeometryForElementType(typeof(TElement));
                    if (geometry == null)
                        throw new Exception("Couldn't load element from file");

                    // ElementsFactory can return null, for example for a CheckZone without a
                    // polyline; that null reaches the check below.
                    element = (TElement)this.ElementsFactory<TElement>(geometry, parentGuid);
                }

                if (element == null)
                    throw new Exception("Couldn't convert element from file");
                this._documentManager.AddElement(element);
                this._documentManager.IsActiveProjectChange = true;
                handler?.Invoke(this, new TaskStatusEventArgs(Connector.Enums.TaskStatus.Completed, element));
                return element;
            }
            catch (Exception ex)
            {
                handler?.Invoke(this, new TaskStatusEventArgs(Connector.Enums.TaskStatus.Failed));
                this._exceptionHandler.HandleException(ex, true);
            }

            // Reached only after the catch has handled a failure.
            return null;
        }

        /// <summary>
        /// Adds an element without a parent by passing Guid.Empty as the parent GUID.
        /// </summary>
        public virtual async Task<TElement> AddNewElement<TElement>(EventHandler<TaskStatusEventArgs> handler = null) where TElement : class, IElementConvertable
        {
            return await this.AddNewElement<TElement>(Guid.Empty, handler);
        }

        /// <summary>
        /// Imports a single polyline for each of the six listed zone, line and parcel types, using
        /// ImportElement without a handler. Any other type returns null.
        /// </summary>
        public async Task<IGeometryElement> ImportGeometryForElementType(Type type)
        {
            if (type == typeof(Zone))
            {
                return await this.ImportElement<Polyline>();
            }
            else if (type == typeof(BuildingZone))
            {
                return await this.ImportElement<Polyline>();
            }
            else if (type == typeof(CheckZone))
            {
                return await this.ImportElement<Polyline>();
            }
            else if (type == typeof(ExcludedZone))
            {
                return await this.ImportElement<Polyline>();
            }
            else if (type == typeof(BuildingLine))
            {
                return await this.ImportElement<Polyline>();
            }
            else if (type == typeof(Parcel))
            {
                return await this.ImportElement<Polyline>();
            }
            return null;
        }

        /// <summary>
        /// Wraps imported geometry in a new element of type TElement. Zone types start from their
        /// type's default and are named with that default plus one more than the number of zones of
        /// that type already in the active input. A Parcel gets a fresh GUID, a Surrounding expects
        /// a Mesh, and a Terrain is the geometry itself. Unlisted types throw.
        /// </summary>
        public IElementConvertable ElementsFactory<TElement>(IGeometryElement geometry, Guid parentGuid)
        {
            if (typeof(TElement) != null)
            {
                if (typeof(TElement) == typeof(Parcel))
                {
                    return new Parcel(geometry as Polyline, Guid.NewGuid(), parentGuid);
                }
                if (typeof(TElement) == typeof(BuildingZone))
                {
                    // Two existing building zones make the new zone's name the default name
                    // followed by "3"; the count is read from the active project, so deleted zones
                    // can lead to repeated names.
                    var buildingZone = BuildingZone.GetDefault(geometry as Polyline);
                    buildingZone.Name = $"{buildingZone.Name}{_documentManager.ActiveProject.InputModel.BuildingZones.Count() + 1}";
                    buildingZone.ParentGuid = parentGuid;
                    return buildingZone;
                }
                else if (typeof(TElement) == typeof(CheckZone))
                {
                    if (geometry is Polyline polyline)
                    {
                        var checkZone = CheckZone.GetDefault(polyline);
                        checkZone.Name = $"{checkZone.Name}{_documentManager.ActiveProject.InputModel.CheckZones.Count() + 1}";
                        checkZone.ParentGuid = parentGuid;
                        return checkZone;
                    }
                    return null;
                }
                else if (typeof(TElement) == typeof(ExcludedZone))
                {
                    // The ExcludedZones list is created on first use, so the count below starts at
                    // 0 and the first excluded zone gets the suffix "1".
                    var excludedZone = ExcludedZone.GetDefault(geometry as Polyline);
                    if (_documentManager.ActiveProject.InputModel.ExcludedZones == null)
                    {
                        _documentManager.ActiveProject.InputModel.ExcludedZones = new List<ExcludedZone>();
                    }
                    excludedZone.Name = $"{excludedZone.Name}{_documentManager.ActiveProject.InputModel.ExcludedZones.Count() + 1}";
                    excludedZone.ParentGuid = parentGuid;
                    return excludedZone;
                }
                else if (typeof(TElement) == typeof(Surrounding))
                {
                    // A geometry that is not a Mesh reaches the Surrounding constructor as null.
                    return new Surrounding(geometry as Mesh);
                }
                else if (typeof(TElement) == typeof(Terrain))
                {
                    return geometry as Terrain;
                }
            }
            throw new Exception("not supported element");
        }

        /// <summary>
        /// Removes an element by GUID and type name through the document manager. A null type name
        /// means nothing is selected: a dialog asks for a selection and handler gets false. A null
        /// GUID is passed on as it is.
        /// </summary>
        public async Task RemoveElement(Guid? guid, string typeName, EventHandler<TaskCompleteEventArgs> handler = null)
        {
            // Only the type name is checked here; a null GUID with a type name still goes to the
            // document manager.
            if (typeName == null)
            {
                this._dialogService.ShowDialog("Select element", "Select element");
                handler?.Invoke(this, new TaskCompleteEventArgs(false));
                return;
            }
            try
            {
                this._documentManager.RemoveElement(guid, typeName);
                handler?.Invoke(this, new TaskCompleteEventArgs(true));
            }
            catch (Exception ex)
            {
                handler?.Invoke(this, new TaskCompleteEventArgs(false));
                this._exceptionHandler.HandleException(ex, true);
            }
        }

        /// <summary>
        /// Sends a parameter group or a geometry to the document manager's matching update
        /// overload.
        /// </summary>
        public async Task UpdateElement(Guid? elementGuid, object parameterToUpdate, EventHandler<TaskCompleteEventArgs> handler = null)
        {
            try
            {
                // The two type checks are independent, and the manager's update is awaited before
                // handler is told true.
                if (parameterToUpdate is ParameterGroup)
                {
                    await this._documentManager.UpdateElement(elementGuid, parameterToUpdate as ParameterGroup);
                }
                if (parameterToUpdate is IGeometryElement)
                {
                    await this._documentManager.UpdateElement(elementGuid, parameterToUpdate as IGeometryElement);

                }
                // A value that is neither type causes no update but still reports true.
                handler?.Invoke(this, new TaskCompleteEventArgs(true));
            }
            catch (Exception ex)
            {
                handler?.Invoke(this, new TaskCompleteEventArgs(false));
                this._exceptionHandler.HandleException(ex, true);
            }
        }

        /// <summary>
        /// Updates a whole zone, but only when the document manager reports ready; otherwise a
        /// dialog is shown and handler gets false.
        /// </summary>
        public async Task UpdateElement(Zone zone, EventHandler<TaskCompleteEventArgs> handler = null)
        {
            // Readiness is checked only in this overload; the GUID-based overload calls the
            // manager without it.
            if (!this._documentManager.IsReady)
            {
                this._dialogService.ShowDialog("Document Manger is not ready", "Not Ready");
                handler?.Invoke(this, new TaskCompleteEventArgs(false));
                return;
            }
            try
            {
                await this._documentManager.UpdateElement(zone);
                handler?.Invoke(this, new TaskCompleteEventArgs(true));
            }
            catch (Exception ex)
            {
                handler?.Invoke(this, new TaskCompleteEventArgs(false));
                this._exceptionHandler.HandleException(ex, true);
            }
        }
        #endregion

        #endregion

        #region States
        /// <summary>
        /// Recomputed on each read from the generator's running flag and whether a project is
        /// active.
        /// </summary>
        public bool IsGeneratorReady => this.CanGeneratorRun();
        /// <summary>
        /// True only when the generator is idle and an active project exists; RunGenerator uses it
        /// as its last check.
        /// </summary>
        private bool CanGeneratorRun()
        {
            return !this._nextdesignerGeneratorService.IsRunning && this._documentManager.ActiveProject != null;
        }
        #endregion
    }
}
