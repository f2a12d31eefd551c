/*
 * Backs the solutions gallery page: it loads the list of generations from the document manager
 * and, whenever the selected generation changes, streams that generation's solutions into
 * SolutionViewerViewModel.ResultsViewModels as card view models. When a stream finishes, the FA
 * and BA slider ranges are taken from the loaded data, the cards are sorted by the chosen option,
 * and each card's visibility is set from the star, daylight, obstructing, FA and BA filters. Every
 * filter property has a change handler that re-runs UpdateVisibility, so toggles and thresholds
 * apply at once. Clicking a card stores its SolutionData as the current element and opens the
 * solution browser page.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Connector.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using NextDesignerConnector;
using NextDesignerConnector.DataModels;
using NextDesignerConnector.Interfaces;
using NextDesignerConnector.Repositories;
using NextDesignerWPF.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using UI_WPF.Extensions;
using UI_WPF.Interfaces;
using UI_WPF.ViewModel;

namespace NextDesignerWPF.ViewModel
{
    public partial class PageSolutionsGalleryViewModel : PageViewModelBase
    {
        private IServiceProvider _serviceProvider;
        private IDialogService _dialogService;
        private INavigationService _navigationService;
        private IDocumentManager _documentManager;
        private IDataService _dataService;
        private IApplicationService _applicationService;
        private IElementSelectionService _elementSelector;
        private ISolutionLoaderService _solutionDataService;
        private IServiceProvider _viewProvider;
        /// <summary>
        /// Source of the most recent LoadSolutionsAsync run; each new run cancels it and replaces
        /// it, so an older run stops adding cards to the list.
        /// </summary>
        private System.Threading.CancellationTokenSource _loadSolutionsCts;


        public NextDesignerWPF.Components.DataGridViewer dataGridViewer;
        [ObservableProperty]
        public NextDesignerWPF.Components.DataGridViewerViewModel _dataGridViewerViewModel;
        public NextDesignerWPF.UserControls.SolutionSelector solutionSelector;
        [ObservableProperty]
        public SolutionSelectorViewModel _solutionSelectorViewModel;
        [ObservableProperty]
        public SolutionViewerViewModel _solutionViewerViewModel;
        [ObservableProperty] 
        public SolutionViewModel _solutionViewerViewModelCards;
        [ObservableProperty]
        private ObservableCollection<GenerationData> _generationDatas;
        [ObservableProperty]
        private GenerationData _selectedGeneration;
        [ObservableProperty]
        private ObservableCollection<SolutionData> _solutionData;
        [ObservableProperty]
        private bool _starOnly;
        [ObservableProperty]
        private bool _maxDaylight;
        /// <summary>
        /// Lower threshold for DayLightScore used by UpdateVisibility while MaxDaylight is on;
        /// ResetScore sets it back to 1.
        /// </summary>
        [ObservableProperty]
        private double _maxDayligthValue;
        [ObservableProperty]
        private bool _maxObstructing;
        [ObservableProperty]
        private double _maxObstructingValue;
        [ObservableProperty]
        private bool _maxFA;
        [ObservableProperty]
        private double _maxFAValue;
        /// <summary>
        /// Smallest FA among the loaded solutions, set by SetScore as the slider's lower bound;
        /// stays unchanged when a load yields nothing.
        /// </summary>
        [ObservableProperty]
        private double _maxFAMinValue;
        [ObservableProperty]
        private bool _maxBA;
        [ObservableProperty]
        private double _maxBAValue;
        [ObservableProperty]
        private double _maxBAMinValue;
        [ObservableProperty]
        private double _maxFAMaxValue;
        [ObservableProperty]
        private double _maxBAMaxValue;
        [ObservableProperty]
        private string _selectedSortingOption;


        /// <summary>
        /// Order matters here: services must be resolved before _documentManager is used by
        /// UpdateSolutions and ActiveProjectName, and SolutionViewerViewModel must exist before
        /// SelectedGeneration is assigned, because that assignment fires
        /// OnSelectedGenerationChanged, which clears ResultsViewModels.
        /// </summary>
        public PageSolutionsGalleryViewModel(IServiceProvider serviceProvider, ISolutionLoaderService solutionDataService)
        {
            _solutionDataService = solutionDataService;

            UserModeSwitchVisable = false;
            PageName = "PageSolutions";
            ResolveServices(serviceProvider);

            _serviceProvider = serviceProvider;

            this.SolutionViewerViewModel = new SolutionViewerViewModel();


            SelectedSortingOption = "RANK";
            SelectedGeneration = new GenerationData();
            UpdateSolutions();
            ActiveProjectName = _documentManager.ActiveProject?.Name;

            // The generated setters only raise their change handlers when the value differs, so
            // resetting flags that are already false does not call UpdateVisibility.
            MaxDaylight = false;
            MaxObstructing = false;
            MaxFA = false;
            MaxBA = false;
            StarOnly = false;
        }

        /// <summary>
        /// Runs LoadData on a thread-pool thread and returns that task, so the command awaits the
        /// whole reload; LoadData's property assignments therefore start off the UI thread.
        /// </summary>
        [RelayCommand]
        public Task UpdateSolutions()
        {
            return System.Threading.Tasks.Task.Run(async () =>
            {
                await LoadData();
            });

        }
        /// <summary>
        /// GetRequiredService throws if a service is not registered, so a missing registration
        /// fails construction; the solution loader is injected separately through the constructor.
        /// </summary>
        public void ResolveServices(IServiceProvider serviceProvider)
        {
            _navigationService = serviceProvider.GetRequiredService<INavigationService>();
            _dataService = serviceProvider.GetRequiredService<IDataService>();
            _navigationService = serviceProvider.GetRequiredService<INavigationService>();
            _applicationService = serviceProvider.GetRequiredService<IApplicationService>();
            _documentManager = serviceProvider.GetRequiredService<IDocumentManager>();
            _dialogService = serviceProvider.GetRequiredService<IDialogService>();
            _elementSelector = serviceProvider.GetRequiredService<IElementSelectionService>();
        }



        /// <summary>
        /// Replaces GenerationDatas with the document manager's generations; if fetching throws,
        /// the message is shown and an empty list is used instead.
        /// </summary>
        public async Task LoadData()
        {

            Loading = true;
            // Snapshot of the selection taken before the await, used below to restore it if
            // SelectedGeneration is cleared while the list is being replaced.
            var selectedGenerations = SelectedGeneration;
            List<GenerationData> generations = new List<GenerationData>();
            try
            {
                generations = await _documentManager.GetGenerationsData();
            }
            catch (Exception e)
            {
                _dialogService.ShowDialog("Error", e.Message);
            }

            GenerationDatas = new ObservableCollection<GenerationData>(generations);
            
            if (GenerationDatas == null)
            {
                _dialogService.ShowDialog("No data", "No solutions generated");
            }
            Loading = false;

            // Restoring or choosing a generation goes through the property setter, so it also
            // starts LoadSolutionsAsync for that generation.
            if (SelectedGeneration ==null)
            {
                if (selectedGenerations != null)
                {
                    SelectedGeneration = selectedGenerations;
                }
                else
                {
                    SelectedGeneration = GenerationDatas?.FirstOrDefault();
                }
            }
        }
        /// <summary>
        /// Streams solutions for SelectedGeneration into the card list, then scores, sorts and
        /// filters once the stream ends.
        /// </summary>
        [RelayCommand]
        public async Task LoadSolutionsAsync()
        {
            // A run that sees its token cancelled returns without clearing Loading; the newer run
            // that cancelled it takes over and sets Loading to false when it finishes.
            _loadSolutionsCts?.Cancel();
            var cts = new System.Threading.CancellationTokenSource();
            _loadSolutionsCts = cts;
            var token = cts.Token;

            // Resetuj zafarbovani
            ResetScore();
            Loading = true;

            // Vycisti existujici reseni
            SolutionViewerViewModel.ResultsViewModels.Clear();

            var solutionGuids = SelectedGeneration?.SolutionGuids;
            if (solutionGuids == null || solutionGuids?.Count == 0)
            {
                Loading = false;
                return;
            }

            // ConfigureAwait(false) lets the loop continue off the UI thread, so each card is
            // added through the dispatcher at Background priority to keep the UI responsive.
            await foreach (var sd in _solutionDataService
                .StreamSolutionsAsync(solutionGuids)
                .ConfigureAwait(false))
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }
                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    // Checked again inside the dispatched callback, because a newer run may have
                    // cleared the list between queuing this callback and running it.
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }
                    SolutionViewerViewModel.ResultsViewModels
                        .Add(new SolutionViewModel(sd, OnSolutionClicked));
                }, System.Windows.Threading.DispatcherPriority.Background);
            }
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }
                // Duplicates are collapsed with SolutionData's own equality, so the score ranges
                // are computed over distinct solutions only.
                var nonDuplicate = new HashSet<SolutionData>(SolutionViewerViewModel.ResultsViewModels.Select(x => x.SolutionData));
                // Spust dalsi metody
                SetScore(nonDuplicate);

                // Usporadat a kontrolovat
                SortSettings(SelectedSortingOption);
                UpdateVisibility();
                Loading = false;
            });
        }

        /// <summary>
        /// Sets slider bounds and starts both thresholds at the maximum; for FA values 3, 7 and 5
        /// this gives MaxFAMinValue 3, MaxFAMaxValue 7 and MaxFAValue 7. Assigning MaxFAValue and
        /// MaxBAValue also triggers UpdateVisibility. An empty set leaves all values as they were.
        /// </summary>
        public void SetScore(HashSet<SolutionData> nonDuplicated)
        {
            // Fill FA and BA values for UI components
            if (nonDuplicated.Count != 0)
            {
                MaxFAMaxValue = nonDuplicated.Max(x => x.FA);
                MaxFAValue = MaxFAMaxValue;
                MaxBAMaxValue = nonDuplicated.Max(x => x.BA);
                MaxBAValue = MaxBAMaxValue;
                MaxFAMinValue = nonDuplicated.Min(x => x.FA);
                MaxBAMinValue = nonDuplicated.Min(x => x.BA);
            }

        }
        /// <summary>
        /// Turns every filter off and sets thresholds to 1; each change re-runs UpdateVisibility
        /// through its handler, and Loading is set to true here so callers start in the loading
        /// state.
        /// </summary>
        public void ResetScore()
        {
            Loading = true;

            MaxDaylight = false;
            MaxDayligthValue = 1;
            MaxObstructing = false;
            MaxObstructingValue = 1;
            MaxFA = false;
            MaxBA = false;
            MaxFAValue = 1;
            MaxBAValue = 1;
        }

        /// <summary>
        /// Non-streaming load: fetches all solutions for the generation at once and replaces the
        /// whole SolutionViewerViewModel, but only when the result is non-empty; otherwise the
        /// previous viewer stays.
        /// </summary>
        public async Task LoadSolutions()
        {

            ResetScore();
            if (SelectedGeneration == null || SelectedGeneration.NumberOfSolutions == 0)
            {
                return;
            }

            var solutions = await _documentManager.GetSolutionData(SelectedGeneration);

            HashSet<SolutionData> nonDuplicate = new HashSet<SolutionData>(solutions);
            if (solutions != null)
            {
                if (nonDuplicate?.Count != 0)
                {
                    SolutionViewerViewModel = new SolutionViewerViewModel(nonDuplicate.ToList(), OnSolutionClicked);
                }
            }
            SortSettings(SelectedSortingOption);
            Loading = false;
            //Fill FA and BA values for UI components
            SetScore(nonDuplicate);
           
        }
        public void OnSolutionDataLoaded()
        {

        }
        /// <summary>
        /// Passed to every SolutionViewModel as its click callback; senders of any other type are
        /// ignored.
        /// </summary>
        public void OnSolutionClicked(object sender, EventArgs args)
        {
            if(sender is SolutionViewModel)
            {
                SolutionViewModel solution = sender as SolutionViewModel;
                _elementSelector.Current = solution.SolutionData;
                _navigationService.NavigateTo<PageSolutionBrowserViewModel>();
            }

        }

        /// <summary>
        /// Each card starts visible, and each enabled filter hides it when its value is below the
        /// threshold: with MaxFA on and MaxFAValue 5, a card with FA 4 is hidden and one with FA 5
        /// stays visible.
        /// </summary>
        public void UpdateVisibility()
        {
            var results = SolutionViewerViewModel.ResultsViewModels;
            foreach (var result in SolutionViewerViewModel.ResultsViewModels)
            {
                result.Visable = true;
                if (StarOnly) { if (!result.SolutionData.IsStar) { result.Visable = false; } }
                if (MaxDaylight) { if (result.SolutionData.DayLightScore < MaxDayligthValue) { result.Visable = false; } }
                if (MaxObstructing) { if (result.SolutionData.ObscuringScore < MaxObstructingValue) { result.Visable = false; } }
                if (MaxFA) { if (result.SolutionData.FA < MaxFAValue) { result.Visable = false; } }
                if (MaxBA) { if (result.SolutionData.BA < MaxBAValue) { result.Visable = false; } }
            }
            SolutionViewerViewModel.ResultsViewModels = results;
        }

        /// <summary>
        /// RANK builds a new collection ordered by ascending Rank, while the other options call
        /// Sort on the existing collection; an unrecognised option changes nothing, not even
        /// SelectedSortingOption.
        /// </summary>
        [RelayCommand]
        public void SortSettings(string sortSettings)
        {
            if (sortSettings == "RANK")
            {
                var sorted = SolutionViewerViewModel.ResultsViewModels.OrderBy(item => item.SolutionData.Rank).ToList();
                SolutionViewerViewModel.ResultsViewModels = new ObservableCollectionSortable<SolutionViewModel>(sorted);
                SelectedSortingOption = sortSettings;
                return;
            }
            if (sortSettings == "BA")
            {
                SolutionViewerViewModel.ResultsViewModels.Sort(item => item.SolutionData.BA, true);
                SelectedSortingOption = sortSettings;
                return;
            }
            if (sortSettings == "FA")
            {
                SolutionViewerViewModel.ResultsViewModels.Sort(item => item.SolutionData.FA, true);
                SelectedSortingOption = sortSettings;
                return;
            }
            if (sortSettings == "DL")
            {
                SolutionViewerViewModel.ResultsViewModels.Sort(item => item.SolutionData.DayLightScore, true);
                SelectedSortingOption = sortSettings;
                return;
            }
            if (sortSettings == "OB")
            {
                SolutionViewerViewModel.ResultsViewModels.Sort(item => item.SolutionData.ObscuringScore, true);
                SelectedSortingOption = sortSettings;
                return;

            }
        }
        /// <summary>
        /// Shows a dialog and returns when the document manager already holds any solution data;
        /// otherwise it checks the runtime type name of the application service, where two known
        /// names do nothing and any other name shows a dialog.
        /// </summary>
        [RelayCommand]
        public async void ShowSolutions()
        {
            if (_documentManager.SolutionsData.Count() != 0)
            {
                _dialogService.ShowDialog("no gen", "no gen");
                return;
            }
            var applicationType = _applicationService.GetType().Name;
            switch (applicationType)
            {
                case "ApplicationConnector":
                    break;
                case "RevitConnector":
                    break;
                default:
                    _dialogService.ShowDialog("Not recognized application conector", "Not implemented");
                    break;
            }
        }
        /// <summary>
        /// Every change of selection, including the one made in the constructor and the one
        /// restored by LoadData, starts a fresh streaming load that cancels the previous one.
        /// </summary>
        async partial void OnSelectedGenerationChanged(GenerationData value)
        {
            await LoadSolutionsAsync();
        }


        /// <summary>
        /// The handlers below re-run UpdateVisibility whenever a filter toggle or threshold
        /// changes, so the card list reflects the controls immediately.
        /// </summary>
        partial void OnStarOnlyChanged(bool value)
        {
            UpdateVisibility();
        }
        partial void OnMaxDaylightChanged(bool value)
        {
            UpdateVisibility();
        }

        partial void OnMaxDayligthValueChanged(double value)
        {
            UpdateVisibility();
        }
        partial void OnMaxObstructingChanged(bool value)
        {
            UpdateVisibility();
        }

        partial void OnMaxObstructingValueChanged(double value)
        {
            UpdateVisibility();
        }
        partial void OnMaxFAChanged(bool value)
        {
            UpdateVisibility();
        }

        partial void OnMaxFAValueChanged(double value)
        {
            UpdateVisibility();
        }
        partial void OnMaxBAChanged(bool value)
        {
            UpdateVisibility();
        }

        partial void OnMaxBAValueChanged(double value)
        {
            UpdateVisibility();
        }




    }
}
