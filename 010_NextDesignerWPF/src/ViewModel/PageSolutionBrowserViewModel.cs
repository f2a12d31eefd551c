/*
 * A view model for a solution page that shows the currently selected solution as a rendered scene,
 * an element tree and a properties panel. Reload does the loading one run at a time on a
 * background task. It first clears and reloads the scene for the active viewport type, then
 * rebuilds the tree from the solution's input model, then fills the properties panel from the
 * selected element or from the scene. The generated view commands set the viewport type and
 * reload, and so does any property change of the localization dictionary. That handler is attached
 * in the constructor and detached in Dispose.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Localization;
using Microsoft.Win32;
using NextDesignerConnector.DataModels;
using NextDesignerConnector.DataModels.Enums;
using NextDesignerElements;
using NextDesignerElements.Extensions;
using NextDesignerElements.Interfaces;
using NextDesignerGeometry.Extensions;
using NextDesignerMathematics.GraphTheory;
using NextDesignerWPF.Components;
using NextDesignerWPF.Converters;
using NextDesignerWPF.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using WPFLocalizeExtension.Engine;

namespace NextDesignerWPF.ViewModel
{
    public partial class PageSolutionBrowserViewModel : PageViewportViewModelBase
    {

        public Guid SolutionGuid {
            get; set;
        }

        public string SolutionName
        {
            get; set;
        }
        /// <summary>
        /// The generated ActiveViewportType chooses which model GetSolutionModel returns and
        /// whether the tree root gets child items.
        /// </summary>
        [ObservableProperty]
        public ViewTypeEnum _activeViewportType;

        [ObservableProperty]
        private ProprtiesPanelViewModel _selectedSceneViewModel;

        [ObservableProperty]
        private SolutionData _solutionData;
        private bool _wireframe;

        private IStringLocalizer _localizer;

        /// <summary>
        /// A capacity of one means a second Reload waits in WaitAsync until the running one reaches
        /// Release.
        /// </summary>
        private readonly SemaphoreSlim _reloadLock = new SemaphoreSlim(1, 1);

        public PageSolutionBrowserViewModel(IServiceProvider serviceProvider, IRender render) : base(serviceProvider, render)
        {
            UserModeSwitchVisable = false;
            PageName = "PageSolution";
            _wireframe = false;
            _viewportViewModel.PropertiesVisable = false;
            // The constructor starts a reload without awaiting it, so the page can appear before
            // its scene and tree are filled.
            Reload();
            LocalizeDictionary.Instance.PropertyChanged += OnLanguageChanged;

        }

        /// <summary>
        /// Any property change on the shared localization dictionary triggers a full reload, which
        /// picks up the new culture.
        /// </summary>
        private async void OnLanguageChanged(object sender, PropertyChangedEventArgs e)
        {
            await Reload();
        }

        protected override async Task LoadData()
        {
            try
            {
                // SolutionGuid stays empty until LoadElementScene has found a solution, and until
                // then the panel is left as it is.
                if (SolutionGuid != Guid.Empty)
                {
                    Dictionary<string, string> properties = null;
                    Guid? currentGuid = SelectedElement?.Guid;
                    // The tree root built in LoadHierarchy carries SolutionGuid, so selecting the
                    // root shows the scene-level properties.
                    if (currentGuid == SolutionGuid)
                    {
                        properties = _viewportViewModel.ElementScene?.Properties;
                    }
                    else
                    {
                        // Looks up the scene element with the selected Guid. If there is none, or
                        // its dictionary is empty, the scene's own properties are shown instead.
                        properties = _viewportViewModel.ElementScene?.Elements.Where(x => x.Guid == SelectedElement?.Guid).ToList().FirstOrDefault()?.Properties;
                        if (properties == null || properties?.Count == 0)
                        {
                            properties = _viewportViewModel.ElementScene.Properties;

                        }
                    }

                    // A new panel view model replaces the previous one on each load.
                    SelectedSceneViewModel = new ProprtiesPanelViewModel(properties, "Properties");
                }
            }
            catch (Exception e)
            {

            }
        }

        protected override async Task LoadElementScene()
        {
            // The scene is cleared first, so the viewport stays empty when no solution is selected
            // or loading fails.
            _render?.ClearScene();
            // Only a SolutionData selection loads anything; any other type sets SolutionData to
            // null and leaves SolutionGuid unchanged.
            SolutionData = _elementSelectionService.Current as SolutionData;

            if (SolutionData != null)
            {
                SolutionGuid = SolutionData.Guid;
                try
                {
                    ElementScene scene = await _applicationService.GetSolutionModel(ActiveViewportType, SolutionGuid);
                    if (scene != null)
                    {
                        // Stored on the viewport view model before rendering, because LoadData
                        // later reads its Elements and Properties.
                        _viewportViewModel.ElementScene = scene;
                        await _render?.LoadSceneAsync(scene, false, true);
                    }
                }
                catch (Exception e)
                {
                    var message = e.Message;
                }

            }
        }





        private async Task LoadHierarchy()
        {
            var loadSolution = await _documentManager.LoadSolution(SolutionGuid);
            if (loadSolution == null) return;
            // The solution's input model is turned into hierarchy elements and then a graph whose
            // nodes feed the tree.
            Graph<IHierarchyElement, object> graph =
                 NextDesignerElements.HierarchyTools.ToGraph(loadSolution.Input.InputModel.ToHierarchyElements());


            // An empty graph gives an empty tree, and no root is selected.
            if (graph.Nodes.Count > 0)
                {
                    try
                    {
                        // A single root item stands for the whole solution and carries
                        // SolutionGuid, which LoadData compares against.
                        var item = new ElementBasedItem(SolutionGuid, "Solution");
                        item.Category = "Solution";
                        item.Guid = SolutionGuid;
                        // Only these three viewport types list child items; for the analytical and
                        // result views the tree holds only the root.
                        if (ActiveViewportType == ViewTypeEnum.TotalModel ||
                             ActiveViewportType == ViewTypeEnum.BuildingMass ||
                             ActiveViewportType == ViewTypeEnum.FlatMass)
                        {
                            // Surrounding nodes are dropped before the conversion, and items in
                            // the ExcludedZone category are dropped after it.
                            var childrens = new List<ElementBasedItem>(HierarchyConverter.GetHierarchyRecursive(graph.Nodes.Where(n => !(n is Surrounding)).ToList()))
                                         .Where(x => !x.Category.Equals("ExcludedZone")).Select(x => x).ToList();
                            item.Childrens.AddRange(childrens);
                        }
                        ElementsTree = new ObservableCollection<ElementBasedItem>(new List<ElementBasedItem>() { item });
                        // An existing selection is kept across reloads; the root is selected only
                        // when nothing is selected yet.
                        if (SelectedElement == null)
                        {
                            SelectedElement = ElementsTree.FirstOrDefault();
                        }
                    }
                    catch (Exception e)
                    {
                        var message = e.Message;
                    }
                }
            else
            {
                ElementsTree = new ObservableCollection<ElementBasedItem>();
            }



        }

        public async Task Reload()
        {
            await _reloadLock.WaitAsync();
            try
            {
            // The load runs on a pool thread, so the current culture is copied onto that thread
            // first to keep localized text in the chosen language.
            await Task.Run(async () =>
            {
                var culture = LocalizeDictionary.CurrentCulture;

                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = culture;
                // Reloads run one at a time, and the scene and tree (with its first selection)
                // are loaded before LoadData reads them.
                await LoadElementScene();
                await LoadHierarchy();
                await LoadData();
            });
            }
            finally
            {
                // Releasing in finally keeps the semaphore usable even if a load throws.
                _reloadLock.Release();
            }

        }

        /// <summary>
        /// Each view command sets the viewport type before reloading, so LoadElementScene requests
        /// the matching model.
        /// </summary>
        [RelayCommand]
        public async Task InputModel()
        {
            ActiveViewportType = ViewTypeEnum.TotalModel;
            await Reload();

        }

        [RelayCommand]
        public async Task AnayticalModel()
        {
            ActiveViewportType = ViewTypeEnum.AnalyticalModel;
            await Reload();
        }

        [RelayCommand]
        public async Task SunResultModel()
        {
            ActiveViewportType = ViewTypeEnum.SunResult;
            await Reload();
        }

        [RelayCommand]
        public async Task ObstructionResultModel()
        {
            ActiveViewportType = ViewTypeEnum.ObstructionResult;
            await Reload();
        }

        [RelayCommand]
        public async Task BuildingMassModel()
        {
            ActiveViewportType = ViewTypeEnum.BuildingMass;
            await Reload();
        }

        [RelayCommand]
        public async Task FlatMassModel()
        {
            ActiveViewportType = ViewTypeEnum.FlatMass;
            await Reload();
        }



        /// <summary>
        /// Flips the viewport's wireframe flag on each call.
        /// </summary>
        [RelayCommand]
        public void Wireframe()
        {
            if (ViewportViewModel.Wireframe)
            {
                ViewportViewModel.Wireframe = false;
            }
            else
            {
                ViewportViewModel.Wireframe = true;
            }

        }
        /// <summary>
        /// Bakes the solution whose Guid is current in the selection service and reports completion
        /// through OnBaked.
        /// </summary>
        [RelayCommand]
        public async void BakeSolution(EventHandler<TaskCompleteEventArgs> handler = null)
        {
            await _applicationService.BakeSolution(_elementSelectionService.CurrentGuid, OnBaked);
        }

        /// <summary>
        /// Only the success flag of the completion is read.
        /// </summary>
        public void OnBaked(object sender, TaskCompleteEventArgs e)
        {
            var ping = e.Success;
        }
        public override void Dispose()
        {

            // Detaching from the shared dictionary stops language changes from reloading this view
            // model after it is disposed.
            LocalizeDictionary.Instance.PropertyChanged -= OnLanguageChanged;
            base.Dispose();
        }
    }
}
