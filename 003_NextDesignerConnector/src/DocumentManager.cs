/*
 * Keeps one active project and works on it: creating, loading and saving it and its generated
 * solutions, building SolutionData cards with bitmap icons, and editing the zones, surroundings
 * and terrain of its InputModel. Files go through IDataService. Solutions are stored as
 * "<guid>.ndsolution" under "Generation_N" folders, and icons as "<guid>.bmp" in the icons folder.
 * Shared state is _activeProject, the SolutionsData card set and ActiveProject.Solutions, which
 * _solutionsLock guards in LoadSolution and UpdateSolutions. Most members read ActiveProject, so
 * SetActiveDocument or CreateNewProject must run first; LoadProject only builds a Project and does
 * not activate it.
 */
using Connector.DataModels.EventArgs;
using Connector.Interfaces;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using NextDesignerConnector.DataModels;
using NextDesignerConnector.DataModels.Enums;
using NextDesignerConnector.Interfaces;
using NextDesignerConnector.Repositories;
using NextDesignerElements;
using NextDesignerElements.Enums;
using NextDesignerElements.Factories;
using NextDesignerElements.Interfaces;
using NextDesignerElements.Parameters;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics.GraphTheory;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Connector;
using NextDesignerConnector.Extensions;
using CallaNex.Config;
using CallaNex.Config.Settings;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry;

namespace NextDesignerConnector
{
    public class DocumentManager : IDocumentManager
    {
        private IDataService _dataService { get; set; }
        private IDialogService _dialogService { get; set; }
        private IServiceProvider _serviceProvider { get; set; }
        private ILogger<DocumentManager> _logger { get; set; }
        private IExceptionHandler _exceptionHandler { get; set; }

        /// <summary>
        /// Solution data repository, cleaned whenever the active document changes; UpdateSolutions
        /// also reads its cards.
        /// </summary>
        private SolutionDataRepository<SolutionData> _solutionDataRepository;
        private SolutionRepository<Solution> _solutionRepository;

        private Project _activeProject;
        /// <summary>
        /// Card cache: cards already built for the active project, so GetSolutionsDataWithCache
        /// builds each Guid at most once until the set is replaced.
        /// </summary>
        private HashSet<SolutionData> _solutionsData;
        /// <summary>
        /// Taken around every lookup in and addition to ActiveProject.Solutions done by
        /// LoadSolution and UpdateSolutions, which can run from parallel loaders.
        /// </summary>
        private readonly object _solutionsLock = new object();

        public Project ActiveProject { get => _activeProject; set { _activeProject = value; } }
        public bool IsActiveProjectChange { get; set; }
        /// <summary>
        /// Both paths end in a directory separator so callers can append a file name directly, as
        /// in IconPaths + guid + ".bmp" giving "&lt;ProjectPath&gt;/icons/&lt;guid&gt;.bmp".
        /// </summary>
        public string IconPaths => Path.Combine(_activeProject.ProjectPath, "icons") + Path.DirectorySeparatorChar;
        public string ExportPath => Path.Combine(_activeProject.ProjectPath, "export") + Path.DirectorySeparatorChar;
        /// <summary>
        /// Replacing the set first starts UpdateSolutions so that changed cards get written; that
        /// task is not awaited, so the setter returns while it may still run.
        /// </summary>
        public HashSet<SolutionData> SolutionsData
        {
            get => _solutionsData;
            set
            {
                UpdateSolutions();
                _solutionsData = value;
            }
        }
            
        public event EventHandler<ActiveDocumentChangedEventArgs> ActiveDocumentChanged;
        public event EventHandler<ActiveDocumentChangedEventArgs> ActiveDocumentModified;
        public bool IsBusy { get; set; }
        public List<SolutionGeneratorSettings> GeneratorSettings { get; set; }

        /// <summary>
        /// True as soon as any project has been made active; nothing else is checked.
        /// </summary>
        public bool IsReady => CheckIfReady();
        public OptimizationSettings OptimalisationSettings { get; set; }
        public SolutionRepository<Solution> _solutionsLoaded;
        public SolutionRepository<Solution> _solutionsGenerated;

        public DocumentManager( IDialogService dialogService,
                                IDataService dataService,
                                SolutionDataRepository<SolutionData> solutionDataRepository,
                                IExceptionHandler exceptionHandler,
                                ILogger<DocumentManager> logger)
        {
            _dataService = dataService;
            _solutionDataRepository = solutionDataRepository;
            _exceptionHandler = exceptionHandler;
            _logger = logger;
            _dialogService = dialogService;
        }

        private bool CheckIfReady()
        {
            if (_activeProject == null)
                return false;

            return true;
        }
        /// <summary>
        /// Fills ProjectData with the defaults on first access, so later callers get the same
        /// instance back.
        /// </summary>
        public ParameterGroup GetActiveProjectData()
        {
            if (ActiveProject.ProjectData == null)
            {
                ActiveProject.ProjectData = ProjectData.GetDefault();
            }
            return ActiveProject.ProjectData;
        }


        /// <summary>
        /// Loads any missing cards for the generation's Guids, merges them with the cached set, and
        /// returns only the cards of this generation.
        /// </summary>
        public async Task<List<SolutionData>> GetSolutionData(GenerationData generation)
        {
            var addedSolutions = new HashSet<SolutionData>(await GetSolutionsDataWithCache(generation.SolutionGuids));
            // The union keeps earlier cards from other generations. Assigning through the property
            // runs the setter, and with it UpdateSolutions, before the merged set replaces the old
            // one.
            addedSolutions.UnionWith(SolutionsData);
            SolutionsData = addedSolutions;
            return SolutionsData.Where(data => generation.SolutionGuids.Any(guid => guid.Equals(data.Guid))).ToList();
        }

        /// <summary>
        /// Builds one SolutionData without using the cache. The solution is loaded or taken from
        /// ActiveProject.Solutions, and its icon is rendered and stored only when no bitmap exists
        /// yet. Starred is read as GetSolutionsDataWithCache reads it. An empty SolutionName falls
        /// back to "Solution " plus Get5DigitId.
        /// </summary>
        public async Task<SolutionData> GetSolutionData(Guid solutionGuid)
        {
            // The icon is looked up before loading, so an existing "<guid>.bmp" is reused and a
            // new one is rendered only when none is found and a scene can be composed.
            var iconPath = await GetExistingSolutionIconPath(solutionGuid);
            var solution = await LoadSolution(solutionGuid);
            var elementScene = ElementSceneComposer.ComposeSolutionIcon(solution, _activeProject.InputModel);
            Bitmap loadedBitmap = null;
            if (iconPath == null && elementScene != null)
            {
                await Task.Run(async () =>
                {
                    // Renders the top face of the composed scene and stores it under the guid name
                    // that GetExistingSolutionIconPath later matches.
                    loadedBitmap = elementScene.ToBitmap(NextDesignerGeometry.Enums.PartOfCube.TopFace);
                    iconPath = IconPaths + solution.Guid.ToString() + ".bmp";
                    await _dataService.StoreDataAsync(loadedBitmap, iconPath);
                });
            }
            var data = new SolutionData(solution, iconPath, "");
            // A missing or non-bool "Starred" value leaves IsStar at whatever SolutionData sets by
            // default.
            if (solution.Data.TryGetValue(SolutionDatasEnum.Starred.ToString(), out var starredValue) && bool.TryParse(starredValue, out bool starred))
                data.IsStar = starred;
            solution.Data.TryGetValue("SolutionName", out string solutionName);
            if (string.IsNullOrEmpty(solutionName))
            {
                solutionName = "Solution " + Get5DigitId(solution.Guid);
            }

            data.Name = solutionName;
            return data;
        }
        /// <summary>
        /// Derives a short, stable label from a Guid: the MD5 of its 16 bytes, the first four hash
        /// bytes read as a uint, modulo 100000, then padded to five digits, so a remainder of 42
        /// gives "00042". The same Guid always gives the same label, but different Guids can share
        /// one.
        /// </summary>
        public static string Get5DigitId(Guid guid)
        {
            byte[] guidBytes = guid.ToByteArray();

            byte[] hash;
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                hash = md5.ComputeHash(guidBytes);
            }

            // Use first 4 bytes of hash for stable uint conversion
            uint number = BitConverter.ToUInt32(hash, 0) % 100000; // 00000 - 99999

            // Format as 5-digit string with leading zeros
            return number.ToString("D5");
        }
        /// <summary>
        /// Returns cards for the requested Guids, building only those not yet cached. Loads that
        /// fail are logged, reported once in a dialog listing their Guids, and left out of the
        /// result instead of aborting the call. Returns an empty list when no project is active.
        /// </summary>
        public async Task<List<SolutionData>> GetSolutionsDataWithCache(List<Guid> solutionsGuids)
        {
            var corruptedSolutions = new ConcurrentBag<Guid>();

            var returnElements = new List<SolutionData>();
            if (_activeProject == null)
                return returnElements.ToList();
            // Only Guids without a cached card are loaded; cached ones are served from
            // SolutionsData below.
            var solutionsToLoad = solutionsGuids.Where(solutionLoaded => !SolutionsData.Any(solutionData => solutionData.Guid == solutionLoaded)).Select(x => x).ToList();
            if (solutionsToLoad.Count != 0)
            {
                //Creating a channel for the producers and consumers
                var elementsChannel = Channel.CreateUnbounded<SolutionData>();

                // Each Guid is handled by its own task, and cards are passed back through an
                // unbounded channel so that no task writes to SolutionsData while others run.
                await TaskManager.ParallelForEachAsyncStreams(solutionsToLoad, async (solutionGuid) =>
                {
                    var iconPath = await GetExistingSolutionIconPath(solutionGuid);
                    try
                    {
                        var solution = await LoadSolution(solutionGuid);
                        var elementScene = ElementSceneComposer.ComposeSolutionIcon(solution, _activeProject.InputModel);
                        Bitmap loadedBitmap = null;
                        // When an icon exists, its bitmap is loaded from disk; otherwise a new one
                        // is rendered and stored.
                        if (iconPath == null && elementScene != null)
                        {
                            await Task.Run(async () =>
                            {
                                loadedBitmap = elementScene.ToBitmap(NextDesignerGeometry.Enums.PartOfCube.TopFace);
                                iconPath = IconPaths + solution.Guid.ToString() + ".bmp";
                                await _dataService.StoreDataAsync(loadedBitmap, iconPath);
                            });
                        }
                        else
                        {
                            loadedBitmap = await GetSolutionBitmap(iconPath);
                        }
                        var data = new SolutionData(solution, iconPath, "");
                        // "Starred" holds a bool as text; a value that does not parse leaves
                        // IsStar unchanged.
                        if (solution.Data.TryGetValue(SolutionDatasEnum.Starred.ToString(), out var value))
                        {

                            if (bool.TryParse(solution.Data[SolutionDatasEnum.Starred.ToString()], out bool starred))
                            {
                                data.IsStar = starred;
                            }
                        }
                        await elementsChannel.Writer.WriteAsync(data);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("GetSolutionsData error on Solution: " + solutionGuid.ToString());
                        corruptedSolutions.Add(solutionGuid);
                        _exceptionHandler.HandleException(ex, false);
                    }
                }, -1);

                // Completing the writer after every task has finished means the Count-based loop
                // below sees every written card and nothing can arrive later.
                elementsChannel.Writer.Complete();

                List<SolutionData> completedElements = new List<SolutionData>();

                while (elementsChannel.Reader.Count != 0)
                {
                    var element = await elementsChannel.Reader.ReadAsync();
                    completedElements.Add(element);
                }

                // Cards are added to the cache on this thread after all tasks are done, not from
                // inside the parallel loop.
                foreach (var element in completedElements)
                {
                    SolutionsData.Add(element);
                }
            }
            // Picks from the whole cache, so a Guid that was cached earlier and one loaded just
            // now come back alike, while a Guid that failed is missing from the result.
            var returned = new HashSet<SolutionData>(SolutionsData.Where(solutionData => solutionsGuids.Any(solutionGuid => solutionGuid.Equals(solutionData.Guid))).Select(x => x).ToList());
            if (!corruptedSolutions.IsEmpty)
            {
                var sb = new System.Text.StringBuilder();
                foreach (Guid id in corruptedSolutions)
                {
                    sb.AppendLine(id.ToString());
                }

                _dialogService.ShowDialog("Solution loading error", "Solutions could not be loaded: " + sb.ToString());
                _logger.LogError("GetSolutionsData error on Solution: " + sb.ToString());
            }
            return returned.ToList();
        }
        /// <summary>
        /// Builds cards for every solution already in ActiveProject.Solutions except the Guids in
        /// solutionsToExclude, without reading or filling the SolutionsData cache and without
        /// reading "Starred". Returns an empty list when no project is active or its Solutions list
        /// is null.
        /// </summary>
        public async Task<List<SolutionData>> GetSolutionsData(List<Guid> solutionsToExclude = null)
        {
            List<SolutionData> returnElements = new List<SolutionData>();
            if (_activeProject == null)
                return returnElements;
            if (_activeProject.Solutions != null)
            {
                var solutions = _activeProject.Solutions;
                if (solutionsToExclude != null)
                {
                    solutions = _activeProject.Solutions.Where(solution => !solutionsToExclude.Any(uiGUID => uiGUID == solution.Guid)).ToList();
                }
                //Creating a channel for the producers and consumers
                var elementsChannel = Channel.CreateUnbounded<SolutionData>();

                await TaskManager.ParallelForEachAsyncStreams(solutions, async (solution) =>
                {
                    var elementScene = ElementSceneComposer.ComposeSolutionIcon(solution, _activeProject.InputModel);
                    SolutionData data;
                    var iconPath = await GetExistingSolutionIconPath(solution.Guid);
                    // A null icon path gives a null bitmap, so a solution without a stored icon
                    // takes the render-and-store branch.
                    var loadedBitmap = await GetSolutionBitmap(iconPath);
                    if (loadedBitmap == null)
                    {
                        await Task.Run(async () =>
                        {
                            loadedBitmap = elementScene.ToBitmap(NextDesignerGeometry.Enums.PartOfCube.TopFace);
                            iconPath = IconPaths + solution.Guid.ToString() + ".bmp";
                            await _dataService.StoreDataAsync(loadedBitmap, iconPath);
                        });
                    }

                    // iconPath is either the path found on disk or the path just written by the
                    // render step.
                    data = new SolutionData(solution, iconPath, "");

                    await elementsChannel.Writer.WriteAsync(data);
                }, -1);

                elementsChannel.Writer.Complete();

                List<SolutionData> completedElements = new List<SolutionData>();

                while (elementsChannel.Reader.Count != 0)
                {
                    var element = await elementsChannel.Reader.ReadAsync();
                    completedElements.Add(element);
                }

                returnElements = completedElements;
            }
            return returnElements;
        }

        /// <summary>
        /// Lists the generation folders of the active project, newest first. Each folder becomes a
        /// GenerationData with a label, its files and the Guids parsed from their names.
        /// </summary>
        public async Task<List<GenerationData>> GetGenerationsData()
        {
            List<GenerationData> generationData = new List<GenerationData>();
            // Matches any container path that contains "Generation", not only the folder name.
            var pathsToFolders = (await _dataService.GetContainers(ActiveProject.ProjectPath)).Where(x => x.Contains("Generation")).ToList();
            foreach (var path in pathsToFolders)
            {
                // The label is the second part after splitting the folder name on '_', so
                // "Generation_3" gives "Generation 3"; names without '_' are skipped.
                var folderNameParts = Path.GetFileName(path).Split('_');
                if (folderNameParts.Length >= 2)
                {
                    string desiredPart = folderNameParts[1];

                    var solutionPaths = await _dataService.GetDataInContainer(path);

                    List<Guid> solutionGuids = new List<Guid>();
                    foreach (var solution in solutionPaths)
                    {
                        string solutionName = Path.GetFileNameWithoutExtension(solution);
                        try
                        {
                            // Every file in a generation folder must be named "<guid>.<ext>"; one
                            // file name that does not parse aborts the whole listing with an
                            // ArgumentException.
                            Guid guid = Guid.Parse(solutionName);
                            solutionGuids.Add(guid);
                        }
                        catch
                        {
                            throw new ArgumentException($"Solution {solutionName} has wrong name");
                        }
                    }

                    var creationDate = await _dataService.GetCreationDate(path);

                    generationData.Add(new GenerationData("Generation " + desiredPart, Guid.Empty, path, solutionPaths.Count, solutionPaths, solutionGuids, creationDate));
                }
            }
            // Sorted by folder creation date, latest first.
            return generationData.OrderByDescending(x => x.CreationDate).ToList();
        }

        /// <summary>
        /// Returns the path of the stored .bmp whose name contains the Guid's default string form,
        /// or null when there is none or the icons folder is empty. SingleOrDefault throws when two
        /// files match.
        /// </summary>
        public async Task<string> GetExistingSolutionIconPath(Guid guid)
        {
            List<string> solutionsIcons = await _dataService.GetDataInContainer(IconPaths);
            if (solutionsIcons.Count == 0)
                return null;
            // The extension comparison is ordinal, so only a lowercase ".bmp" counts.
            var bitmaps = solutionsIcons.Where(path => Path.GetExtension(path) == ".bmp").ToList().Select(x => x).ToList();//not optimized for perfomance
            return bitmaps.Where(x => x.Contains(guid.ToString())).SingleOrDefault();
        }
        /// <summary>
        /// Loads an icon through the data service with Image.FromFile; a null path gives null
        /// without any disk access.
        /// </summary>
        public async Task<Bitmap> GetSolutionBitmap(string iconPath)
        {
            return iconPath != null ? await _dataService.LoadDataAsync<Bitmap>(iconPath, Image.FromFile) : null;
        }
        /// <summary>
        /// Makes the given project active with fresh state: the card cache, Settings and Solutions
        /// all start empty, and solutions are loaded later on demand. A null project leaves the
        /// current one in place and returns false. IsBusy is cleared either way.
        /// </summary>
        public bool SetActiveDocument(Project document)
        {
            Project locatedDocument = document;
            // Replacing the cache goes through the setter, which starts UpdateSolutions for
            // changed cards.
            SolutionsData = new HashSet<SolutionData>();
            if (locatedDocument != null)
            {
                locatedDocument.Settings = new List<SettingsBase>();
                _activeProject = locatedDocument;
                _activeProject.Solutions = new List<Solution>();
                // Called without await, so repository cleanup and the ActiveDocumentChanged event
                // may finish after this method returns.
                OnActiveDocumentChanged();
                IsBusy = false;
                return true;
            }
            IsBusy = false;
            return false;
        }

        /// <summary>
        /// Marks the active project modified and raises ActiveDocumentModified with its current
        /// project info; ActiveProject must not be null.
        /// </summary>
        public void OnModified()
        {

            ActiveProject.OnModified();
            ActiveDocumentModified?.Invoke(this, new ActiveDocumentChangedEventArgs(_activeProject.GetProjectInfo()));
        }
        /// <summary>
        /// Resets per-document state, clearing the card cache, the solution data repository and the
        /// solution repository when it is set, then clears IsActiveProjectChange and raises
        /// ActiveDocumentChanged for the new project.
        /// </summary>
        public async Task OnActiveDocumentChanged()
        {
            SolutionsData = new HashSet<SolutionData>();

            await _solutionDataRepository?.Clean();
            if (_solutionRepository != null)
            {
                await _solutionRepository?.Clean();
            }
            IsActiveProjectChange = false;
            ActiveDocumentChanged?.Invoke(this, new ActiveDocumentChangedEventArgs(_activeProject.GetProjectInfo()));
        }

        /// <summary>
        /// Writes the project as an InitialSolution built from its current ProjectData and
        /// InputModel, then saves changed cards through UpdateSolutions. IsBusy is true while this
        /// runs and the project is marked unmodified at the end. If a step throws, IsBusy stays
        /// true and IsModified is left as it was.
        /// </summary>
        public async Task SaveActiveProject()
        {
            IsBusy = true;

            //Renamning prevention
            var initialSolution = new Solution();
            // A new InitialSolution with a new Guid is built on every save; the project's name is
            // copied into its ProjectData.ProjectName before the JSON write.
            initialSolution.Guid = Guid.NewGuid();
            var input = new Input(_activeProject.ProjectData, _activeProject.InputModel);
            input.ProjectData.ProjectName = _activeProject.Name;
            initialSolution.Input = input;
            _activeProject.InitialSolution = initialSolution;

            // JSON written here is what LoadProject reads back as "InitialSolution.json".
            await _dataService.StoreDataAsync(_activeProject.InitialSolution, _activeProject.GetFilePath("InitialSolution")
                    , obj => JsonConvert.SerializeObject(obj));
            if (_activeProject.Solutions != null)
            {
                await UpdateSolutions();
            }

            IsBusy = false;
            ActiveProject.IsModified = false;
        }

        /// <summary>
        /// Writes every in-memory solution that has no stored file yet into the current generation
        /// folder, for example "&lt;ProjectPath&gt;/Generation_4/&lt;guid&gt;.ndsolution" when
        /// CurrentGenerationID is 4. Solutions already stored in any Generation_ folder are not
        /// rewritten.
        /// </summary>
        public async Task SaveSolutions()
        {
            var containers = await _dataService.GetDataInAllContainers(_activeProject.ProjectPath);
            // File names without extensions are compared, so a Guid counts as stored when any file
            // under a Generation_ path has it in its name.
            var solutionPaths = containers.Where(name => name.Contains("Generation_")).Select(x => Path.GetFileNameWithoutExtension(x)).ToList();
            foreach (var solution in _activeProject.Solutions)
            {
                if (!solutionPaths.Any(x => x.Contains(solution.Guid.ToString())))
                {
                    var generation = "Generation_" + _activeProject.CurrentGenerationID.ToString();
                    var path = Path.Combine(_activeProject.ProjectPath, generation);
                    path = Path.Combine(path, solution.Guid.ToString() + ".ndsolution");

                    await _dataService.StoreDataAsync(solution, path, obj => JsonConvert.SerializeObject(obj));
                }
            }
        }
        /// <summary>
        /// Overwrites the file of a solution that is already stored. It throws when no stored path
        /// under a Generation_ folder contains the Guid, and SingleOrDefault throws when more than
        /// one does.
        /// </summary>
        public async Task SaveSolution(Solution solution)
        {
            var containers = await _dataService.GetDataInAllContainers(_activeProject.ProjectPath);
            var solutionPath = containers.Where(name => name.Contains("Generation_")).Where(x => x.Contains(solution.Guid.ToString())).SingleOrDefault();
            if (solutionPath != null)
            {
                await _dataService.StoreDataAsync(solution, solutionPath, obj => JsonConvert.SerializeObject(obj));
            }
            else
                throw new Exception("Solution dose not exist - can't update");
        }

        /// <summary>
        /// Builds a new project with empty element lists, default ProjectData with
        /// MinimumDistanceBetweenBuildings set to 6, a north arrow symbol and the NorwegianSquare
        /// daylight preset, then activates it.
        /// </summary>
        public void CreateNewProject(DradalioProjectInfo projectInfo)
        {
            var project = new Project(projectInfo);
            project.InputModel = new InputModel();
            project.InputModel.CheckZones = new List<CheckZone>();
            project.InputModel.BuildingZones = new List<BuildingZone>();
            project.InputModel.ExcludedZones = new List<ExcludedZone>();
            project.InputModel.BuildingLines = new List<BuildingLine>();
            project.ProjectData = ProjectData.GetDefault();
            project.ProjectData.MinimumDistanceBetweenBuildings = 6;
            project.InitialSolution = new Solution();
            project.InputModel.Surroundings = new List<Surrounding>();
            project.InputModel.Symbols = new List<Symbol> { new Symbol(MeshTools.GetNorthArrow()) };
            project.ProjectData.DaylightTimeRequirements = TimeRequirementFactory.GetByPresetType(TimeRequirementPresetType.NorwegianSquare);
            project.AnalysisSettings = projectInfo.AnalysisSettings;

            // Must run before the folders are created, because IconPaths and ExportPath read
            // _activeProject.ProjectPath.
            SetActiveDocument(project);
            _dataService.CreateContainer(IconPaths);
            _dataService.CreateContainer(ExportPath);
            // Leaves the new project marked modified and raises ActiveDocumentModified.
            OnModified();
        }

        /// <summary>
        /// Reads a project folder into a new Project without activating it. Only
        /// InitialSolution.json is read; its Input must hold both an InputModel and ProjectData or
        /// the load throws.
        /// </summary>
        public async Task<Project> LoadProject(string path, CancellationTokenSource cancellationTokenSource = null)
        {
            _ = await _dataService.GetDataInContainer(path).ConfigureAwait(false);


            // A folder holding both InputModel.json and ProjectData.json is rejected; a folder
            // with only one of them passes on to the InitialSolution check.
            var hasOldInputModel = _dataService.DataExists(Path.Combine(path, "InputModel.json"));
            var hasOldProjectData = _dataService.DataExists(Path.Combine(path, "ProjectData.json"));

            if (hasOldInputModel && hasOldProjectData)
                throw new InvalidOperationException("Old format not supported.");

            // UNIVERSAL STEP: Load only InitialSolution from current format
            var solutionPath = Path.Combine(path, "InitialSolution.json");
            var solution = await _dataService.LoadDataAsync<Solution>(solutionPath, Solution.FromJson).ConfigureAwait(false);

            if (solution?.Input?.InputModel == null || solution?.Input?.ProjectData == null)
                throw new InvalidOperationException("Invalid or corrupted project.");

            // InputModel and ProjectData are the same objects referenced by InitialSolution.Input,
            // so edits made through the project also change the loaded initial solution.
            var project = new Project
            {
                ProjectPath = path,
                Name = Path.GetFileName(path),
                InitialSolution = solution,

                // Local runtime objects (used everywhere)
                InputModel = solution.Input.InputModel,
                ProjectData = solution.Input.ProjectData,

                Solutions = new List<Solution>()
            };

            // Set to the highest existing Generation_ number, which SaveSolutions uses as the
            // target folder.
            project.CurrentGenerationID = GetCurrentGenerationsID(project.ProjectPath);


            return project;

        }

        /// <summary>
        /// Loads every .ndsolution file below the path whose full path contains "Gen" into the
        /// channel, in parallel, and completes the writer once all loads are done so that readers
        /// can finish. Files that fail to load are skipped without any report.
        /// </summary>
        public async Task LoadSolutions(string path, Channel<Solution> channel)
        {
            var solutionChannel = channel;
            // Reads the file system directly instead of going through the data service, searching
            // all subfolders.
            var files = Directory.GetFiles(path, "*.ndsolution", SearchOption.AllDirectories).Where(x => x.Contains("Gen"));
            await TaskManager.ParallelForEachAsyncStreams(files, async (file) =>
            {
                try
                {
                    Solution solution = await _dataService.LoadDataAsync<Solution>(file, Solution.FromJson).ConfigureAwait(false);
                    if (solution != null)
                    {
                        // A solution stored with an empty Guid gets a new one in memory only; the
                        // file is not rewritten.
                        if (solution.Guid == Guid.Empty)
                            solution.Guid = Guid.NewGuid();

                        await solutionChannel.Writer.WriteAsync(solution).ConfigureAwait(false);

                    }
                }
                catch { }
            }, -1);
            solutionChannel.Writer.Complete();
        }

        /// <summary>
        /// Returns a solution by Guid, taking it from ActiveProject.Solutions or else loading it
        /// from the generation folders and adding it there. Guid.Empty gives null. It throws
        /// ArgumentException when no stored file name contains the Guid.
        /// </summary>
        public async Task<Solution> LoadSolution(Guid guid)
        {
            if (guid == Guid.Empty)
                return null;

            Solution solution;
            // The list is created on demand under the lock, so callers never see a null Solutions
            // list after this.
            lock (_solutionsLock)
            {
                if (ActiveProject.Solutions == null)
                    ActiveProject.Solutions = new List<Solution>();
                solution = ActiveProject.Solutions.Where(x => x.Guid == guid).FirstOrDefault();
            }

            if (solution == null)
            {
                // Lists every generation folder; this also throws if any stored file name is not a
                // Guid.
                var generationsData = await GetGenerationsData();
                var solutions = generationsData.SelectMany(x => x.SolutionPaths).Where(x => x.Contains(guid.ToString())).Select(x => x);
                if (solutions == null || !solutions.Any())
                {
                    throw new ArgumentException($"Couldn't find solution in Project");
                }

                // When more than one path contains the Guid, the first one in the newest-first
                // generation order is loaded.
                solution = await _dataService.LoadDataAsync<Solution>(solutions.First(), Solution.FromJson);
                lock (_solutionsLock)
                {
                    ActiveProject.Solutions.Add(solution);
                }
            }
            return solution;
        }

        /// <summary>
        /// Saves each SolutionData flagged IsChanged, in SolutionsData or in the solution data
        /// repository that the gallery's cards come from, writing its IsStar into the solution's
        /// Data under "Starred". A repository card counts only once its solution is stored in a
        /// Generation_ folder; the cards of a running generation are left to StopGeneration.
        /// IsChanged is cleared before the save. A stored Starred value that is not a bool makes
        /// bool.Parse throw.
        /// </summary>
        public async Task UpdateSolutions()
        {
            // Only repository cards whose Guid appears in a stored Generation_ path are
            // considered, which excludes solutions that are not yet written.
            var storedPaths = (await _dataService.GetDataInAllContainers(_activeProject.ProjectPath)).Where(name => name.Contains("Generation_")).ToList();
            var storedCards = _solutionDataRepository.GetAll().Where(x => storedPaths.Any(path => path.Contains(x.Guid.ToString())));
            var solutionDataUpdated = SolutionsData.Concat(storedCards).Where(x => x.IsChanged);
            foreach (var solutionData in solutionDataUpdated)
            {
                Solution newSolution;
                lock (_solutionsLock)
                {
                    newSolution = _activeProject.Solutions.FirstOrDefault(x => x.Guid.Equals(solutionData.Guid));
                }

                // A solution that is not in memory is loaded from disk, and this throws when it is
                // not stored.
                if (newSolution == null)
                    newSolution = await LoadSolution(solutionData.Guid);

                bool shoudUpdateSolution = false;
                // A missing "Starred" key is added from IsStar.
                if (!newSolution.Data.TryGetValue(SolutionDatasEnum.Starred.ToString(), out var isStarred))
                {
                    newSolution.Data.Add(SolutionDatasEnum.Starred.ToString(), solutionData.IsStar.ToString());
                    shoudUpdateSolution = true;
                }
                else
                {
                    // Example: stored "False" and IsStar true makes the value "True"; the solution
                    // is saved whether or not the value changed.
                    if (bool.Parse(isStarred) != solutionData.IsStar)
                    {
                        newSolution.Data[SolutionDatasEnum.Starred.ToString()] = solutionData.IsStar.ToString();
                    }

                    shoudUpdateSolution = true;
                }
                if (shoudUpdateSolution)
                {
                    solutionData.IsChanged = false;
                    await SaveSolution(newSolution);
                }
            }
        }
        /// <summary>
        /// Returns the highest N among subfolders named "Generation_N", or 0 when there are none.
        /// The comparison is numeric, so Generation_10 beats Generation_2, and a suffix that does
        /// not parse counts as 0.
        /// </summary>
        public int GetCurrentGenerationsID(string path)
        {
            var directory = new DirectoryInfo(path);
            var filesInfo = directory.GetDirectories();
            int newIDNumber = 0;
            foreach (var fileinfo in filesInfo)
            {
                var name = fileinfo.Name;
                if (name.StartsWith("Generation_"))
                {
                    int.TryParse(name.Split('_').Last(), out var number);
                    if (number > newIDNumber)
                    {
                        newIDNumber = number;
                    }

                }
            }

            return newIDNumber;
        }

        /// <summary>
        /// Used for update elements with gizmo - move, rotate
        /// </summary>
        /// <param name="elementGUID"></param>
        /// <param name="geometry"></param>
        /// <returns></returns>
        public async Task UpdateElement(Guid? elementGUID, IGeometryElement geometry)
        {
            // elementGUID must have a value, or Value throws. Only a Polyline applied to a Zone is
            // handled; any other pair is ignored.
            IElementConvertable element = GetSelectedElement(elementGUID.Value);
            if (geometry is Polyline polyline)
            {
                if (element is Zone zone)
                {
                    // The boundary is set on the object found in the InputModel, and the Zone
                    // overload then puts it back in its list slot and runs the size check.
                    zone.Boundary = polyline;
                    await UpdateElement((Zone)element);
                }
            }

        }
        /// <summary>
        /// Used for update settings in sidebar
        /// </summary>
        /// <param name="element"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        [Obsolete]
        public async Task UpdateElement(Guid? element, ParameterGroup parameters)
        {
            // Runs on the thread pool; exceptions reach the caller through the awaited task. Group
            // names other than the three checked do nothing.
            await Task.Run(() =>
            {
                // Group names are compared against type names, so a group is routed by the class
                // it describes.
                if (parameters.ParameterGroupName == typeof(ProjectData).Name)
                {
                    _activeProject.ProjectData.TrySetParameters(parameters);
                    return;
                }

                if (parameters.ParameterGroupName == typeof(BuildingZone).Name)
                {
                    var locatedElement = ActiveProject.InputModel.BuildingZones.Where(x => x.Guid == element).SingleOrDefault();
                    int index = ActiveProject.InputModel.BuildingZones.IndexOf(locatedElement);
                    if (index == -1)
                        throw new Exception("Can't find element");
                    return;
                }

                if (parameters.ParameterGroupName == typeof(CheckZone).Name)
                {
                    var locatedElement = ActiveProject.InputModel.CheckZones.Where(x => x.Guid == element).SingleOrDefault();
                    int index = ActiveProject.InputModel.CheckZones.IndexOf(locatedElement);
                    locatedElement.TrySetParameters(parameters);
                    if (index == -1)
                        throw new Exception("Can't find element");

                    // Removing and reinserting at the same index keeps the zone's position in the
                    // list.
                    ActiveProject.InputModel.CheckZones.RemoveAt(index);
                    ActiveProject.InputModel.CheckZones.Insert(index, locatedElement);
                    return;
                }
            });
        }
        /// <summary>
        /// used for update parameters in memory 
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public async Task UpdateElement(Zone element)
        {
            // Replaces the stored zone with the given instance at the same list index, matched by
            // Guid. A zone whose Guid is missing throws. The result must pass the
            // IsTooLarge(5_000) check, or the old InputModel is restored and the call throws.
            // Zones other than BuildingZone or CheckZone change nothing here but still go through
            // the check and OnModified.
            await Task.Run(() =>
            {
                // A JSON snapshot of the whole InputModel, taken before any change, is what the
                // rollback below restores.
                var oldInputModel = _activeProject.InputModel.ToJson();
                if (element is BuildingZone buildingZone)
                {
                    var locatedElement = ActiveProject.InputModel.BuildingZones.Where(x => x.Guid == element.Guid).SingleOrDefault();
                    int index = ActiveProject.InputModel.BuildingZones.IndexOf(locatedElement);
                    if (index == -1)
                        throw new Exception("Can't find element");
                    ActiveProject.InputModel.BuildingZones.RemoveAt(index);
                    ActiveProject.InputModel.BuildingZones.Insert(index, buildingZone);
                }
                if (element is CheckZone checkZone)
                {
                    var locatedElement = ActiveProject.InputModel.CheckZones.Where(x => x.Guid == element.Guid).SingleOrDefault();
                    int index = ActiveProject.InputModel.CheckZones.IndexOf(locatedElement);
                    if (index == -1)
                        throw new Exception("Can't find element");
                    ActiveProject.InputModel.CheckZones.RemoveAt(index);
                    ActiveProject.InputModel.CheckZones.Insert(index, checkZone);
                }

                if (ActiveProject.InputModel.IsTooLarge(5_000))
                {
                    // Replaces the InputModel with a copy read from the snapshot rather than
                    // undoing single changes.
                    ActiveProject.InputModel = InputModel.FromJson(oldInputModel);
                    throw new Exception("Added element is too large or too far from 0,0");
                }

                // Raised from the worker thread, so ActiveDocumentModified handlers run off the
                // caller's thread.
                OnModified();

            });
        }
        /// <summary>
        /// Finds an element by Guid: first among the hierarchy elements, then in the building,
        /// excluded and check zones, surroundings and building lines, and last the terrain. Returns
        /// null when nothing matches. Lists that are null are skipped, and SingleOrDefault throws
        /// when a Guid appears twice in one source.
        /// </summary>
        public IElementConvertable GetSelectedElement(Guid elementGUID)
        {
            // A hierarchy element that is not IElementConvertable becomes null here, so the search
            // goes on to the typed lists.
            IElementConvertable returnValue = ActiveProject.InputModel.ToHierarchyElements().Where(x => x.Guid == elementGUID).SingleOrDefault() as IElementConvertable;

            if (returnValue != null) return returnValue;

            returnValue = ActiveProject.InputModel.BuildingZones?.Where(x => x.Guid == elementGUID).SingleOrDefault();
            if (returnValue != null) return returnValue;

            returnValue = ActiveProject.InputModel.ExcludedZones?.Where(x => x.Guid == elementGUID).SingleOrDefault();
            if (returnValue != null) return returnValue;

            returnValue = ActiveProject.InputModel.CheckZones?.Where(x => x.Guid == elementGUID).SingleOrDefault();
            if (returnValue != null) return returnValue;

            returnValue = ActiveProject.InputModel.Surroundings?.Where(x => x.Guid == elementGUID).SingleOrDefault();
            if (returnValue != null) return returnValue;

            returnValue = ActiveProject.InputModel.BuildingLines?.Where(x => x.Guid == elementGUID).SingleOrDefault();
            if (returnValue != null) return returnValue;

            if (ActiveProject.InputModel.Terrain != null && ActiveProject.InputModel.Terrain.Guid == elementGUID)
                return _activeProject.InputModel.Terrain;

            return null;
        }

        /// <summary>
        /// Adds a single element or a list of elements to the matching InputModel collection,
        /// creating the collection when it is null; a Terrain replaces the current one. If the
        /// result fails IsTooLarge(5_000), the whole InputModel is restored from the JSON snapshot
        /// and the call throws. OnModified runs only when some branch matched.
        /// </summary>
        public void AddElement(IElementConvertable element)
        {
            bool modified = false;
            // The snapshot is taken before any change so the rollback below can restore the model
            // as it was before this call.
            var oldInputModel = ActiveProject.InputModel.ToJson();
            if (ActiveProject.InputModel == null)
            {
                ActiveProject.InputModel = new InputModel();
            }

            if (element is ExcludedZone)
            {
                //single
                if (_activeProject.InputModel.ExcludedZones == null)
                {
                    _activeProject.InputModel.ExcludedZones = new List<ExcludedZone>();
                }

                ActiveProject.InputModel.ExcludedZones.Add(element as ExcludedZone);
                modified = true;
            }

            if (element is List<ExcludedZone>)
            {
                if (_activeProject.InputModel.ExcludedZones == null)
                {
                    _activeProject.InputModel.ExcludedZones = new List<ExcludedZone>();
                }
                if (element is List<ExcludedZone>)
                {
                    _activeProject.InputModel.ExcludedZones.AddRange(element as List<ExcludedZone>);
                }

                modified = true;
            }

            if (element is BuildingZone)
            {
                if (_activeProject.InputModel.BuildingZones == null)
                {
                    _activeProject.InputModel.BuildingZones = new List<BuildingZone>();
                }
                //single
                ActiveProject.InputModel.BuildingZones.Add(element as BuildingZone);
                modified = true;
            }

            if (element is List<BuildingZone>)
            {
                if (_activeProject.InputModel.BuildingZones == null)
                {
                    _activeProject.InputModel.BuildingZones = new List<BuildingZone>();
                }
                if (element is List<BuildingZone>)
                {
                    _activeProject.InputModel.BuildingZones.AddRange(element as List<BuildingZone>);
                }
                modified = true;
            }

            if (element is CheckZone)
            {
                //single
                if (ActiveProject.InputModel.CheckZones == null)
                {
                    _activeProject.InputModel.CheckZones = new List<CheckZone>();
                }
                ActiveProject.InputModel.CheckZones.Add(element as CheckZone);
                modified = true;
            }

            if (element is List<CheckZone>)
            {
                if (ActiveProject.InputModel.CheckZones == null)
                {
                    _activeProject.InputModel.CheckZones = new List<CheckZone>();
                }
                if (element is List<CheckZone>)
                {
                    _activeProject.InputModel.CheckZones.AddRange(element as List<CheckZone>);
                }

                modified = true;
            }

            if (element is Terrain)
            {
                _activeProject.InputModel.Terrain = element as Terrain;
                modified = true;
            }
            if (element is Surrounding)
            {
                if (ActiveProject.InputModel.Surroundings == null)
                {
                    _activeProject.InputModel.Surroundings = new List<Surrounding>();
                }
                if (element is Surrounding)
                {
                    _activeProject.InputModel.Surroundings.Add(element as Surrounding);
                }
                modified = true;
            }
            if (element is List<Surrounding>)
            {
                if (ActiveProject.InputModel.Surroundings == null)
                {
                    _activeProject.InputModel.Surroundings = new List<Surrounding>();
                }

                ActiveProject.InputModel.Surroundings.AddRange(element as List<Surrounding>);
                modified = true;
            }

            // The size check runs even when nothing matched. A rollback replaces the InputModel
            // object itself, so references held elsewhere to the previous instance no longer point
            // at the project's model.
            if (ActiveProject.InputModel.IsTooLarge(5_000))
            {
                ActiveProject.InputModel = InputModel.FromJson(oldInputModel);
                throw new Exception("Added object is too large or too far from origin");
            }

            if (modified)
                OnModified();
        }

        /// <summary>
        /// Removes an element by Guid. An empty typeName is resolved from the hierarchy graph node
        /// with that Guid. Terrain is cleared whatever the Guid is, and a Surrounding is removed
        /// directly. Any other element is removed from the hierarchy together with all its
        /// children.
        /// </summary>
        public void RemoveElement(Guid? guid, string typeName)
        {
            if (typeName == string.Empty)
            {
                typeName = ActiveProject.InputModel.ToHierarchyGraph().Nodes.Where(x => x.Guid.Equals(guid.Value)).FirstOrDefault().GetType().Name;
            }

            if (typeName == typeof(Terrain).Name)
            {
                ActiveProject.InputModel.Terrain = null;
                OnModified();
                return;
            }

            if (typeName == typeof(Surrounding).Name)
            {
                // Single throws unless exactly one surrounding has the Guid.
                ActiveProject.InputModel.Surroundings.Remove(_activeProject.InputModel.Surroundings.Where(x => x.Guid.Equals(guid.Value)).Single());
                OnModified();
                return;
            }

            // A null guid matches nothing here and leads to the ArgumentException below.
            var element = _activeProject.InputModel.ToHierarchyElements().SingleOrDefault(x => x.Guid == guid);

            if (element == null)
                throw new ArgumentException("Couldn't find element");

            var elementChildren = element.GetAllChildren(_activeProject.InputModel);

            // The element is added after its children, so children are removed first.
            elementChildren.Add(element);

            RemoveHierarchyElements(elementChildren);

            OnModified();
        }

        /// <summary>
        /// Removes each element from the InputModel list of its type, matched by Guid. Single
        /// throws when the element is missing, for example when it is already removed, or when its
        /// Guid is duplicated. Other element types are not removed.
        /// </summary>
        public void RemoveHierarchyElements(List<IHierarchyElement> elements)
        {
            foreach (var element in elements)
            {
                if (element is CheckZone)
                {
                    ActiveProject.InputModel.CheckZones.Remove(_activeProject.InputModel.CheckZones.Where(x => x.Guid.Equals(element.Guid)).Single());
                }
                if (element is BuildingZone)
                {
                    ActiveProject.InputModel.BuildingZones.Remove(_activeProject.InputModel.BuildingZones.Where(x => x.Guid.Equals(element.Guid)).Single());
                }
                if (element is ExcludedZone)
                {
                    ActiveProject.InputModel.ExcludedZones.Remove(_activeProject.InputModel.ExcludedZones.Where(x => x.Guid.Equals(element.Guid)).Single());
                }
                if (element is BuildingLine)
                {
                    ActiveProject.InputModel.BuildingLines.Remove(_activeProject.InputModel.BuildingLines.Where(x => x.Guid.Equals(element.Guid)).Single());
                }

                // Called once per element, so removing a zone with three children raises
                // ActiveDocumentModified four times here and once more in RemoveElement.
                OnModified();
            }
        }

    }
}
