/*
 * Runs the site input page: a 3D viewport of the active project's site, a tree of its input
 * elements, and a settings panel for the selected element. The constructor sets which toolbar
 * buttons show and loads the project-level parameters. It then starts LoadData and
 * LoadElementScene without awaiting them. LoadElementScene gets the Site3D view, passes it to the
 * renderer and the viewport, and rebuilds the hierarchy. LoadHierarchy fills the tree on a
 * background task, leaves out zone, line, symbol, surrounding and sample elements, and then clears
 * the selection. OnSelectionChanged turns a viewport GUID into the matching tree item, and that
 * item drives which parameters LoadData shows.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using NextDesignerElements;
using NextDesignerElements.Interfaces;
using NextDesignerElements.Parameters;
using NextDesignerGeometry.Extensions;
using NextDesignerWPF.Components;
using NextDesignerWPF.Converters;
using NextDesignerWPF.Interfaces;
using NextDesignerWPF.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UI_WPF.Components;
using ElementScene = NextDesignerGeometry.Extensions.ElementScene;

namespace NextDesignerWPF.ViewModel
{
    public partial class PageSiteInputViewModel : PageViewportViewModelBase
    {
        [ObservableProperty]
        public Guid? _selectedObjectGUID;

        public PageSiteInputViewModel(IServiceProvider serviceProvider, IRender render) : base(serviceProvider, render)
        {

            var currentCulture = Thread.CurrentThread.CurrentUICulture.Name;
            UserModeSwitchVisable = true;

            PageName = "PageSiteInput";

            // The panel starts on project-level parameters before anything is selected.
            Parameters = _documentManager.GetActiveProjectData();

            SelectedElementViewModel = new SettingsWindowParameterViewModel(Parameters, Guid.Empty);

            IsExcludedZoneButtonVisible = false;
            IsCheckZoneButtonVisible = false;
            IsBuildingZoneButtonVisible = false;
            IsCustomContentVisable = true;
            IsTerrainButtonVisible = false;
            IsSurroundingButtonVisible = false;
            IsDeleteButtonVisible = true;
            ActiveProjectName = _documentManager.ActiveProject.Name;


            // LoadData and LoadElementScene are not awaited here, so Loading = false runs once
            // each has reached its first await or finished. LoadElementScene sets Loading on its
            // own as well.
            Loading = true;

            LoadData();
            LoadElementScene();

            Loading = false;
        }


        /// <summary>
        /// With a selection, LoadData loads that element's ParameterGroup. The early return then
        /// keeps it. If the cast yields null, or nothing is selected, it falls back to the active
        /// project data.
        /// </summary>
        protected override async Task LoadData()
        {

            // Nothing is loaded until the document manager reports it is ready.
            if (!_documentManager.IsReady) return;

            if (SelectedElement != null)
            {
                Parameters = _documentManager.GetSelectedElement(SelectedElement.Guid) as ParameterGroup;
                SelectedElementViewModel = new SettingsWindowParameterViewModel(Parameters, Guid.Empty);
            }


            if (Parameters != null) return;


            Parameters = _documentManager.GetActiveProjectData();
            SelectedElementViewModel = new SettingsWindowParameterViewModel(Parameters, Guid.Empty);
        }

        protected override async Task LoadElementScene()
        {
            Loading = true;
            var scene = await _applicationService.GetInputModelView(NextDesignerConnector.DataModels.Enums.ViewTypeEnum.Site3D);

            // Without a renderer the method returns before updating the viewport or the tree, and
            // Loading stays true.
            if (_render == null) return;
            await _render?.LoadSceneAsync(scene, false, true);
            // The viewport is disabled while its scene is replaced and the tree is rebuilt. It is
            // enabled again before Loading is cleared.
            ViewportViewModel.IsEnabled = false;
            // The Site3D view is requested a second time here instead of reusing the scene fetched
            // above.
            ViewportViewModel.ElementScene = await _applicationService.GetInputModelView(NextDesignerConnector.DataModels.Enums.ViewTypeEnum.Site3D);
            LoadHierarchy();
            ViewportViewModel.IsEnabled = true;
            Loading = false;
        }

        public void LoadHierarchy()
        {
            // The tree is emptied right away. The background task below fills it in later.
            ElementsTree = new ObservableCollection<ElementBasedItem>();

            // The conversion runs only when the input model has hierarchy elements. Otherwise the
            // tree stays empty.
            if (_documentManager.ActiveProject.InputModel.ToHierarchyElements().Count > 0)
            {
                Task.Run(() =>
                {
                    List<IHierarchyElement> elements = _documentManager.ActiveProject.InputModel.ToHierarchyElements();

                    var newElements = new List<IHierarchyElement>();

                    // Building zones, check zones, building lines, symbols, surroundings and
                    // neighbour samples are left out of the tree. Every other element type is
                    // kept.
                    newElements.AddRange(elements
                        .Where(element =>
                            !(element is NextDesignerElements.BuildingZone) &&
                            !(element is NextDesignerElements.CheckZone) &&
                            !(element is NextDesignerElements.BuildingLine) &&
                            !(element is NextDesignerElements.Symbol) &&
                            !(element is NextDesignerElements.Surrounding) &&
                            !(element is NextDesignerElements.NeighbourSample))
                        .Select(element => element)
                        .ToList());

                    List<ElementBasedItem> items = new();

                    if (_documentManager.ActiveProject.InputModel.ExcludedZones?.Count() > 0)
                    {
                        items = _documentManager.ActiveProject.InputModel.ExcludedZones.Select(x => new ElementBasedItem(x.Guid, x.Name)).ToList();
                    }

                    if (newElements.Count() > 0)
                    {
                        try
                        {
                            // If the conversion throws, items keeps its earlier value: the
                            // excluded-zone list, or an empty list.
                            items = new List<ElementBasedItem>(HierarchyConverter.GetHierarchyRecursive(newElements));
                        }
                        catch
                        {

                        }

                        ElementsTree = new ObservableCollection<ElementBasedItem>(items);
                    }
                    else
                    {
                        ElementsTree = new ObservableCollection<ElementBasedItem>();
                    }

                    // Clearing the selection and the parameters makes the next LoadData fall back
                    // to the project data.
                    SelectedElement = null;
                    Parameters = null;
                });
            }

            // This call does not wait for the background task, so it may run before the selection
            // is cleared.
            LoadData();
        }

        protected override void StoreSelectedElementData()
        {
            base.StoreSelectedElementData();
        }

        /// <summary>
        /// When the event has no GUID, the first tree item is chosen. The lookup that follows then
        /// replaces it.
        /// </summary>
        protected override void OnSelectionChanged(object sender, ViewPortEvent e)
        {
            if (!e.Guid.HasValue)
            {
                SelectedElement = ElementsTree.FirstOrDefault();
            }

            if (e != null)
            {
                // SingleOrDefault returns null when no item has the GUID, and throws when more
                // than one does.
                SelectedElement = ElementsTree
                    .Where(x => x.Guid == e.Guid)
                    .SingleOrDefault();
            }
        }

        public void Reload()
        {
            // The returned Task is discarded, so Reload returns before the scene has finished
            // loading.
            LoadElementScene();
        }

    }
}
