/*
 * Runs the generation page: the user picks a settings preset, starts the generator on a background
 * task, and gets status callbacks that drive progress fields, a solution list and a 3D viewport.
 * GenerateButton hands OnGenerated to the application service. Each Running update goes through
 * HandleProgressAsync, which merges the incoming solutions into
 * SolutionViewerViewModel.ResultsViewModels on the UI dispatcher, keeping starred entries and one
 * entry per Guid, ordered by Rank. The pause, stop and restart commands share one
 * CancellationTokenSource, pause or restart the timer, and clear results through ResetProgress.
 * Clicking a solution loads its model into the renderer.
 */
#nullable disable warnings
#region Using Directives
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Connector.Containers;
using Connector.DataModels.EventArgs;
using Connector.Enums;
using Connector.Interfaces;
using Connector.Services;
using Microsoft.Extensions.DependencyInjection;
using NextDesignerConnector.DataModels;
using NextDesignerConnector.DataModels.Enums;
using NextDesignerConnector.Factories;
using NextDesignerConnector.Interfaces;
using NextDesignerConnector.NextDesignerServices;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using UI_WPF.Extensions;
using UI_WPF.Interfaces;
using UI_WPF.ViewModel;
using TaskStatus = Connector.Enums.TaskStatus;

#endregion Using Directives

namespace NextDesignerWPF.ViewModel
{
    public partial class PageGenerateViewModel : PageViewModelBase
    {
        #region Fields


        /// <summary>
        /// Renderer whose host supplies RenderHost and which shows clicked solutions; the
        /// constructor expects its RenderHost to be a WpfRenderHost, because the `as` cast yields
        /// null for any other type and reading Control then throws.
        /// </summary>
        public IRender _render;
        private IDialogService _dialogService;
        private INavigationService _navigationService;
        private IDocumentManager _documentManager;
        private IDataService _dataService;
        private IApplicationService _applicationService;
        private INextDesignerGeneratorService _nextdesignerGeneratorService;
        private INextDesignerAnalizerServices _nextDesignerAnalizerServices;
        private Services.IElementSelectionService _elementSelectionService;
        private IServiceProvider _viewProvider;
        private IDispatcherService _dispatcher;
        /// <summary>
        /// Elapsed-time source for a run: its TimeChanged events feed OnTimeChanged, Started starts
        /// it, pause, stop, cancel and fault pause it, and ResetProgress restarts it.
        /// </summary>
        private TimerService _timer;
        private readonly ChannelContainer<SolutionData> _solutionChannel;
        #endregion Fields

        #region Properties

        [ObservableProperty]
        private Components.HelixWindow.HelixUserControlViewModel? _viewportViewModel;

        [ObservableProperty]
        private Components.DataGridViewerViewModel? _dataGridViewerViewModel;
        /// <summary>
        /// Besides hosting the viewport, its Dispatcher is what HandleProgressAsync uses to move
        /// updates onto the UI thread.
        /// </summary>
        public System.Windows.Controls.UserControl? RenderHost { get; set; }
        #region Commands

        #region Page Navigation Commands

        public ICommand MainMenuPageCommand { get; }

        #endregion Page Navigation Commands

        #region Project Menu Commands

        public ICommand CloseProjectCommand { get; }

        #endregion Project Menu Commands

        #endregion Commands

        #region Components

        public NextDesignerWPF.Components.NavigationBarViewModel? NavigationBarViewModel { get; set; }

        /// <summary>
        /// Read from the application service on every get, so it reflects the generator's current
        /// readiness.
        /// </summary>
        public bool CanGenerate => _applicationService.IsGeneratorReady;
        [ObservableProperty]
        private double _progress;
        [ObservableProperty]
        private bool _isProgress;
        [ObservableProperty]
        private int _generationTime;
        [ObservableProperty]
        private ObservableCollection<string> _settingsPresets;
        [ObservableProperty]
        private SettingsPresetsEnum _settingsPreset;
        [ObservableProperty]
        private string _settingsPreview;

        /// <summary>
        /// Upper bound for a run, taken from the solutions limit in GenerateButton; the constructor
        /// holds 10000 until the first run.
        /// </summary>
        private double _progressMax;
        private double _progressCurrent;
        /// <summary>
        /// Null until the first GenerateButton call, which makes a fresh source for each run and
        /// passes it to RunGenerator; CancelButton and StopButtonAsync cancel it.
        /// </summary>
        private CancellationTokenSource? CancelationTokenSource;

        [ObservableProperty]
        private CallaNex.Config.Settings.OptimizationSettings _settings;



        [ObservableProperty]
        private ObservableCollection<SolutionData> _solutionBuffer;
        [ObservableProperty]
        private SolutionViewerViewModel? _solutionViewerViewModel;

        [ObservableProperty]
        private string _dradalioChat;
        [ObservableProperty]
        private string _generatorRaport;

        [ObservableProperty]
        private int _solutionsInPool;
        [ObservableProperty]
        private int _totalSolutionsGenerated;
        [ObservableProperty]
        private int _solutionDataLoaded;
        [ObservableProperty]
        private string _timeElapsed;
        [ObservableProperty]
        private string _timePerSolution;
        [ObservableProperty]
        private bool _isPaused;
        [ObservableProperty]
        private bool _isIdle;

        /// <summary>
        /// Lock given to BindingOperations.EnableCollectionSynchronization, so WPF bindings take it
        /// while reading the results collection that was registered with it.
        /// </summary>
        private  object resultsLock = new object();
        /// <summary>
        /// False while a run is active and set back to true on stop, pause, restart, success,
        /// cancel and fault.
        /// </summary>
        public bool CanNavigateFrom;

        public string? CanNavigateMessage;
        /// <summary>
        /// Guards _mergeRunning so only one HandleProgressAsync merge runs at a time; Running
        /// updates that arrive while a merge is in progress are dropped, not queued.
        /// </summary>
        private readonly object _progressLock = new();
        private bool _mergeRunning;
        #endregion Components
        #endregion Properties

        #region Public & Internal Functions

        #region Constructors

        /// <summary>
        /// Order matters here: ResolveServices must run before _documentManager is read,
        /// SolutionViewerViewModel must exist before collection synchronization is enabled, and
        /// _timer must be resolved before ResetProgress, which calls RestartTimer and replaces
        /// ResultsViewModels.
        /// </summary>
        public PageGenerateViewModel(IServiceProvider serviceProvider, ChannelContainer<SolutionData> solutionChannel, IRender render, IDispatcherService dispatcher)
        {
            _render = render;
            _dispatcher = dispatcher;
            RenderHost = (_render.RenderHost as WpfRenderHost).Control;
            CanNavigateFrom = true;
            this.PageName = "PageGenerate";
            this.UserModeSwitchVisable = false;
            DataGridViewerViewModel = serviceProvider.GetRequiredService<NextDesignerWPF.Components.DataGridViewerViewModel>();

            GenerationTime = 5;


            // Resolve Services
            ResolveServices(serviceProvider);
            IsProgress = false;
            Progress = 0;
            _progressMax = 10000; // fallback
            _progressCurrent = 0;
            ViewportViewModel = serviceProvider.GetRequiredService<Components.HelixWindow.HelixUserControlViewModel>();
            ViewportViewModel.PropertiesVisable = false; // Default to hidden properties
            // A scene is built only for a project with at least one check zone; otherwise the
            // viewport keeps whatever scene it had.
            if (_documentManager.ActiveProject is not null && _documentManager.ActiveProject.InputModel.CheckZones.Count > 0)
            {
                ViewportViewModel.ElementScene = _documentManager.ActiveProject.InputModel.ToElementScene();

            }

            // Keeps the viewport in step with project switches through OnCurrentProjectChange.
            _documentManager.ActiveDocumentChanged += OnCurrentProjectChange;
            ActiveProjectName = _documentManager.ActiveProject?.Name;
            SolutionViewerViewModel = new SolutionViewerViewModel(new List<SolutionData>(),
                OnSolutionClicked);
            _solutionBuffer = [];

            // Default values for the settings page

            _solutionChannel = solutionChannel;
            // The preset list holds the enum's names as strings, and the first name is parsed back
            // to pick the default preset; a failed parse leaves the enum's default value.
            SettingsPresets = new ObservableCollection<string>(NextDesignerWPF.Converters.EnumConverter.GetValues<SettingsPresetsEnum>().ToList());
            Enum.TryParse(SettingsPresets.First(), out SettingsPresetsEnum preset);
            SettingsPreset = preset;
            // Needed even though OnSettingsPresetChanged also builds Settings: the generated
            // setter only calls that hook when the value differs, so a first preset equal to the
            // enum's default value would leave Settings unset.
            Settings = OptimalizationSettingsFactory.Create(SettingsPreset);
            BindingOperations.EnableCollectionSynchronization(SolutionViewerViewModel.ResultsViewModels, resultsLock);
            _timer = serviceProvider.GetRequiredService<TimerService>();
            _timer.TimeChanged += OnTimeChanged;
            ResetProgress();

        }

        /// <summary>
        /// Elapsed ticks are formatted as a time of day, so 90 seconds shows as 00:01:30.00; whole
        /// days are not shown. The per-solution time divides the ticks by the count, so 60 seconds
        /// over 4 solutions gives 00:00:15.0000, and the check skips the division while the count
        /// is zero.
        /// </summary>
        private void OnTimeChanged(object caller, TimerEventArgs timerArgs)
        {
            var ticks = timerArgs.ElapsedTime.Ticks;
            TimeElapsed = new DateTime(ticks).ToString("HH:mm:ss.ff");
            if (TotalSolutionsGenerated != 0)
            {
                TimePerSolution = new DateTime(ticks / TotalSolutionsGenerated).ToString("HH:mm:ss.ffff");
            }
        }

        private async void OnSolutionGenerated(object? sender, DataEventArgs<SolutionData> e)
        {
        }

        /// <summary>
        /// Uses the same check-zone test as the constructor, so switching to a project without
        /// check zones leaves the previous scene shown.
        /// </summary>
        private async void OnCurrentProjectChange(object? sender, ActiveDocumentChangedEventArgs e)
        {
            if (_documentManager.ActiveProject is not null && _documentManager.ActiveProject.InputModel.CheckZones.Count > 0)
            {
                ViewportViewModel.ElementScene = _documentManager.ActiveProject.InputModel.ToElementScene();

            }
        }

        /// <summary>
        /// GetRequiredService throws InvalidOperationException when a service is not registered, so
        /// a missing registration fails construction.
        /// </summary>
        public void ResolveServices(IServiceProvider serviceProvider)
        {
            _dialogService = serviceProvider.GetRequiredService<IDialogService>();
            _navigationService = serviceProvider.GetRequiredService<INavigationService>();
            _documentManager = serviceProvider.GetRequiredService<IDocumentManager>();
            _dataService = serviceProvider.GetRequiredService<IDataService>();
            _navigationService = serviceProvider.GetRequiredService<INavigationService>();
            _applicationService = serviceProvider.GetRequiredService<IApplicationService>();
            _documentManager = serviceProvider.GetRequiredService<IDocumentManager>();
            _nextdesignerGeneratorService = serviceProvider.GetRequiredService<INextDesignerGeneratorService>();
            _elementSelectionService = serviceProvider.GetRequiredService<Services.IElementSelectionService>();
        }

        #endregion Constructors

        #region Evnet processing

        #endregion Eventy processing

        #region Commands

        #region Page Navigation Commands

        [RelayCommand]
        public async void GenerateButton()
        {
            // Copies the page settings to the document manager; the Started handler in OnGenerated
            // reads them back from there.
            _documentManager.OptimalisationSettings = _settings;
            // The cast expects SolutionsLimit to be a ParameterDiscrete; any other parameter type
            // throws InvalidCastException before the run starts.
            _progressMax = ((CallaNex.Config.ParameterDiscrete)_settings.SolutionsLimit).Value; // asetetaan progressMax ratkaisuiden maksimimäärän mukaan
            CancelationTokenSource = new();
            CanNavigateFrom = false;
            // When resuming after CancelButton, IsPaused is still true, so progress and the shown
            // results are kept; only a fresh start clears them.
            if (!_isPaused)
                ResetProgress();
            IsProgress = true;
            IsPaused = false;
            IsIdle = false;
            // RunGenerator runs on a thread-pool task and reports through OnGenerated; the message
            // below is assigned once that call returns.
            await Task.Run(
                 () =>
                 _applicationService.RunGenerator(OnGenerated, CancelationTokenSource)
                 );
            CanNavigateMessage = "Generator is running you need to stop it before navigating to other Pages";
        }

        [RelayCommand]
        public async Task RestartButton()
        {
            DradalioChat = "Dradalio is ready.. ";
            IsProgress = false;
            IsPaused = false;
            IsIdle = true;
            CanNavigateFrom = true;
            _nextdesignerGeneratorService.Reset();
            ResetProgress();
        }

        [RelayCommand]
        public async Task CancelButton()
        {
            DradalioChat = "Dradalio is pausing.. ";
            IsProgress = false;
            IsPaused = true;
            _timer.Pause();
            CanNavigateFrom = true;
            await Task.Run(() => CancelationTokenSource.Cancel());
        }
        [RelayCommand]
        public async Task StopButtonAsync()
        {
            DradalioChat = "Dradalio is stopping…";
            // UI: lukkaa spinner/aktiiviset napit jne.
            IsProgress = false;
            CanNavigateFrom = true;
            IsPaused = false;
            IsIdle = true;
            _timer.Pause();
            CancelationTokenSource?.Cancel();

            // With three results of which one is starred, this list holds one Guid.
            var guids = SolutionViewerViewModel.ResultsViewModels
                     .Where(vm => vm.Starred)               // filtteröi aktiiviset
                     .Select(vm => vm.SolutionData.Guid)    // mapataan SolutionData:n Guidiksi
                     .ToList();
            // Pysäytä generointi pehmeästi
            await _nextdesignerGeneratorService.StopGeneration(guids).ConfigureAwait(false);

            // Nollataan progress ja tyhjennetään bufferi
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
               
                // Needed because ConfigureAwait(false) above may resume off the UI thread, and
                // ResetProgress sets bound properties and replaces the results collection.
                ResetProgress();
                DradalioChat = "Dradalio has stopped.";

            }, System.Windows.Threading.DispatcherPriority.Background);

        }
        #endregion Page Navigation Commands

        #endregion Commands
        #endregion

        #region Private & Protected Functions

        /// <summary>
        /// Called from the generator's side, not the UI thread, so the Success, Canceled and
        /// Faulted branches move their UI resets onto the dispatcher.
        /// </summary>
        private async void OnGenerated(object? sender, TaskStatusEventArgs e)
        {

            var status = e.Status;
            switch (status)
            {
                case TaskStatus.Started:
                    _timer.Start();
                    CanNavigateFrom = false;
                    // Reads back the settings GenerateButton stored, and shows their text as the
                    // preview.
                    Settings = _documentManager.OptimalisationSettings;
                    SettingsPreview = Settings.ToString();
                    DradalioChat = "Dradalio has started generating…";
                    break;
                case TaskStatus.Stopping:
                    // Loading stays true until Success or any ResetProgress call clears it.
                    Loading = true;
                    break;
                case TaskStatus.Running:
                    // Running events carry data only when it is GeneratorData; other payloads
                    // leave the page unchanged.
                    if (e.Data is GeneratorData data)
                    {
                        await HandleProgressAsync(data).ConfigureAwait(false);
                    }


                    break;
                case TaskStatus.Success:
                    // The timer is stopped before the dispatcher work, so the final elapsed time
                    // is fixed before the page navigates to the gallery.
                    await _timer.StopAsync();
                    await _dispatcher.InvokeAsync(() =>
                    {
                        CanNavigateFrom = true;
                        IsProgress = false;
                        SolutionBuffer = [];
                        ResetProgress();
                        DradalioChat = "Dradalio has finished work";
                        Loading = false;
                        _navigationService.NavigateTo<PageSolutionsGalleryViewModel>();
                    }, DispatcherPriority.Normal);
                    break;
                case TaskStatus.Canceled:
                    CanNavigateFrom = true;
                    DradalioChat = "Dradalio is ready…";
                    IsProgress = false;
                    IsPaused = false;
                    IsIdle = true;
                    // Clears the generator service state, so the next GenerateButton starts a new
                    // run.
                    _nextdesignerGeneratorService.Reset();
                    await _dispatcher.InvokeAsync(ResetProgress, DispatcherPriority.Normal);
                    _timer.Pause();
                    break;
                case TaskStatus.Faulted:
                    _timer.Pause();
                    CanNavigateFrom = true;
                    var msg = new StringBuilder();
                    // Append and AppendLine join the log right after the ellipsis with a newline
                    // at the end, so a log "x" gives "Dradalio failed to generate…x" plus a line
                    // break.
                    msg.Append("Dradalio failed to generate…");
                    if (e.Data is not null && e.Data is string log)
                        msg.AppendLine(log);
                    await _dispatcher.InvokeAsync(() =>
                     {
                         ResetProgress();
                         // Set after ResetProgress in the same callback, so the failure text
                         // replaces the "Ready" message that ResetProgress writes.
                         DradalioChat = msg.ToString();

                     }, DispatcherPriority.Normal);

                    break;
                default:
                    break;
            }

        }



        /// <summary>
        /// Merges one GeneratorData snapshot into the results list. Counters are copied first, then
        /// the incoming solutions are reduced to one per Guid and applied on the UI thread.
        /// </summary>
        private async Task HandleProgressAsync(GeneratorData data)
        {
            // 1) Ei pääsyä UI:hin
            // 2) Estä päällekkäinen merge
            lock (_progressLock)
            {
                if (_mergeRunning)
                    return;
                _mergeRunning = true;
            }

            try
            {
                // 3) Päivitetään nopeat UI-kentät kerralla
                await RenderHost.Dispatcher.InvokeAsync(() =>
                {
                    GeneratorRaport = data.GeneratorReport;
                    SolutionsInPool = data.SolutionsInPool;
                    TotalSolutionsGenerated = data.TotalSolutionsGenerated;
                    // The progress value is scaled by 100, so a value of 0.25 shows as 25.
                    Progress = data.TotalSolutionsProgress * 100;
                    DradalioChat = "Dradalio is working… Generated: " + TotalSolutionsGenerated;
                });

                // 4) Kootaan listaan vain olemassa olevat, yksi per Guid
                var incomingList = (data.data ?? Enumerable.Empty<SolutionData>())
                     .Where(sd => sd != null)
                     .GroupBy(sd => sd.Guid)
                     .Select(g => g.First())
                     .ToList();
                // Example: with [A (starred), B] shown and incoming [B', C], B's view model takes
                // B' and C is added; A is kept because it is starred, and the list is then ordered
                // by Rank.
                await RenderHost.Dispatcher.InvokeAsync(() =>
                {
                    // 5) Päivitä tai lisää viewmodelit
                    var vmCollection = SolutionViewerViewModel.ResultsViewModels;
                    // Maps each Guid to its first view model, so an update replaces SolutionData
                    // in place and keeps the existing view model, along with its Starred flag.
                    var existing = vmCollection
                      .GroupBy(vm => vm.SolutionData.Guid)
                      .ToDictionary(g => g.Key, g => g.First());

                    var newGuids = new HashSet<Guid>(incomingList.Select(x => x.Guid));
                    foreach (var solData in incomingList)
                    {
                        if (existing.TryGetValue(solData.Guid, out var vm))
                            vm.SolutionData = solData;
                        else
                            vmCollection.Add(
                              new SolutionViewModel(solData, OnSolutionClicked)
                            );
                    }

                    // 7) Poista ylimääräiset ViewModelit
                    for (int i = vmCollection.Count - 1; i >= 0; i--)
                    {
                        // Walking backwards keeps RemoveAt from shifting entries that are still to
                        // be visited.
                        var vm = vmCollection[i];
                        if (!newGuids.Contains(vm.SolutionData.Guid) && !vm.Starred)
                            vmCollection.RemoveAt(i);
                    }
                    // Second backwards pass drops repeated Guids, keeping the entry with the
                    // highest index for each Guid.
                    var seen = new HashSet<Guid>();
                    for (int i = vmCollection.Count - 1; i >= 0; i--)
                    {
                        var guid = vmCollection[i].SolutionData.Guid;
                        if (!seen.Add(guid))
                            vmCollection.RemoveAt(i);
                    }
                    // 8) Järjestä uudelleen rankin mukaan
                    var sorted = vmCollection
                      .OrderBy(vm => vm.SolutionData.Rank)
                      .ToList();
                    // The collection is cleared and refilled because ObservableCollection has no
                    // in-place sort; OrderBy is stable, so equal ranks keep their current order.
                    vmCollection.Clear();
                    foreach (var vm in sorted)
                        vmCollection.Add(vm);

                    // 9) Päivitä laskuri
                    SolutionDataLoaded = vmCollection.Count;

                });
            }
            finally
            {
                // The flag is cleared in finally, so a dispatcher exception does not make every
                // later update be dropped.
                lock (_progressLock)
                    _mergeRunning = false;
            }
        }


        /// <summary>
        /// The viewport's IsLoading flag works as a busy guard: clicks while a model is loading are
        /// ignored.
        /// </summary>
        public async void OnSolutionClicked(object sender, EventArgs args)
        {
            if (_viewportViewModel.IsLoading)
                return;
            _viewportViewModel.IsLoading = true;
            if (sender is SolutionViewModel)
            {
                var svm = sender as SolutionViewModel;
                _elementSelectionService.Current = svm.SolutionData;
                // The model is fetched off the UI thread as a FlattenSection view for the selected
                // solution's Guid; a null scene leaves the viewport unchanged.
                var scene = await Task.Run(() =>
                 _applicationService.GetSolutionModel(ViewTypeEnum.FlattenSection, _elementSelectionService.Current.Guid)
                 );
                if (scene != null)
                    await _render.LoadSceneAsync(scene, false, true);
               
            }

            _viewportViewModel.IsLoading = false;
        }

        public void ChangeViewPortToCurrentSolution()
        {
        }
        /// <summary>
        /// Sets bound properties and replaces ResultsViewModels with a new empty collection, so
        /// callers on other threads run it through a dispatcher.
        /// </summary>
        private void ResetProgress()
        {
            // Reset the progress name, visibility and progress bar value
            IsIdle = true;
            Loading = false;
            IsProgress = false;
            Progress = 0;
            _progress = 0;
            _timer.RestartTimer();
            DradalioChat = "Dradalio is Ready";
            GeneratorRaport = "Not Started";
            SolutionsInPool = 0;
            TotalSolutionsGenerated = 0;
            SolutionDataLoaded = 0;
            TimePerSolution = "";
            SolutionViewerViewModel.ResultsViewModels = [];
        }

        #endregion Private & Protected Functions

        #region Dispose

        /// <summary>
        /// Pauses the timer and, if the generator is running, stops it with null where
        /// StopButtonAsync passes starred Guids; the returned task is not awaited before
        /// base.Dispose.
        /// </summary>
        public override void Dispose()
        {
            _timer.Pause();
            if (_nextdesignerGeneratorService.IsRunning)
                _nextdesignerGeneratorService.StopGeneration(null);
            base.Dispose();

        }

        #endregion Dispose


        /// <summary>
        /// Hook generated for the SettingsPreset observable property; it builds a new settings
        /// object for the chosen preset, so edits made to the previous Settings object are lost.
        /// </summary>
        partial void OnSettingsPresetChanged(SettingsPresetsEnum value)
        {
            Settings = OptimalizationSettingsFactory.Create(value);
            SettingsPreview = Settings.ToString();
        }
    }
}
