/*
 * Drives the architecture input page: a tree of the input model's zone and building-line elements,
 * a 3D viewport showing the site view, and a settings panel for the parameter group of the
 * selected element. The constructor starts data and scene loading without awaiting them, and scene
 * loading fills the tree on a background task. Selection events from the viewport map back onto
 * tree items by Guid. SelectedElement is shared by these paths and is set to the first item
 * whenever the tree fills with nothing selected.
 */
using NextDesignerConnector.DataModels.Enums;
using NextDesignerConnector.DataModels;
using NextDesignerElements.Parameters;
using NextDesignerGeometry.Extensions;
using NextDesignerWPF.Model;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using NextDesignerWPF.Converters;
using System.Linq;
using System.Runtime;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Security.Policy;
using NextDesignerElements.Enums;
using NextDesignerElements;
using NextDesignerWPF.Services;
using NextDesignerElements.Interfaces;

namespace NextDesignerWPF.ViewModel
{
    public class PageArchitectureInputViewModel : PageViewportViewModelBase
    {
        public PageArchitectureInputViewModel(IServiceProvider serviceProvider, IRender render) : base(serviceProvider, render)
        {
            UserModeSwitchVisable = true;
            PageName = "PageArchitectureInput";

            SelectedElement = ElementsTree.FirstOrDefault();
            ViewportViewModel.IsEnabled = true;
            IsExcludedZoneButtonVisible = false;
            IsCheckZoneButtonVisible = false;
            IsBuildingZoneButtonVisible = false;
            IsDeleteButtonVisible = true;
            IsCustomContentVisable = false;
            CanvasViewModel = new Components.CanvasComponentViewModel();
            // Neither call is awaited, so the constructor returns before the hierarchy and scene
            // are loaded.
            LoadData();
            LoadElementScene();
        }


        protected override async Task LoadData()
        {
            // Has no await inside, so it runs to completion before returning its Task; nothing
            // happens while the document manager is not ready.
            if (_documentManager.IsReady)
            {
                if (SelectedElement != null)
                {
                    var element = _documentManager.GetSelectedElement(SelectedElement.Guid);
                    // An element that is not a ParameterGroup gives null here and falls to the
                    // empty settings view below.
                    var paramgroup = element as ParameterGroup;
                    Parameters = paramgroup;
                }
                else
                {
                    Parameters = null;
                }
                // When a parameter group was found it gets its settings view; otherwise an empty
                // settings view model is made with Guid.Empty.
                if (Parameters != null)
                {
                    SelectedElementViewModel = new UI_WPF.Components.SettingsWindowParameterViewModel(Parameters, SelectedElement.Guid);
                    return;
                }
                Parameters = null;
                SelectedElementViewModel = new UI_WPF.Components.SettingsWindowParameterViewModel(Parameters, Guid.Empty);
            }
        }


        protected override async Task LoadElementScene()
        {
            LoadHierarchy();

            // The site view is fetched twice: one result goes to the renderer and a second one
            // becomes the viewport's scene, with the viewport disabled while it is swapped and
            // zoomed to extent afterwards.
            var buildingScene = await _applicationService.GetInputModelView(ViewTypeEnum.Site);
            await _render?.LoadSceneAsync(buildingScene, false, true);
            ViewportViewModel.IsEnabled = false;
            ViewportViewModel.ElementScene = await _applicationService.GetInputModelView(ViewTypeEnum.Site);

            ViewportViewModel.IsEnabled = true;
            ViewportViewModel.ZoomExtent();
        }

        private void LoadHierarchy()
        {
            // The tree is emptied at once; in the non-empty case it is refilled later from the
            // background task, so it can briefly read as empty.
            ElementsTree = new ObservableCollection<ElementBasedItem>();
            if (_documentManager.ActiveProject.InputModel.ToHierarchyElements().Count > 0)
            {
                Task.Run(() =>
                {
                    try
                    {
                        // Keeps only CheckZone, BuildingZone, ExcludedZone and BuildingLine nodes,
                        // then drops items in the Surrounding, Terrain, Symbol and NeighbourSample
                        // categories.
                        var fe = _documentManager.ActiveProject.InputModel.ToHierarchyGraph().Nodes.Where(n => n is CheckZone || n is BuildingZone || n is ExcludedZone || n is BuildingLine).ToList();
                        var list = HierarchyConverter.GetHierarchyRecursive(fe.ToList());

                        var filtered = new List<ElementBasedItem>(list).Where(x => !x.Category.Equals("Surrounding")).Where(x => !x.Category.Equals("Terrain")).Where(x => !x.Category.Equals("Symbol")).Where(x=> !x.Category.Equals("NeighbourSample")).ToList();
                        // ElementsTree and SelectedElement are set on the UI thread through the
                        // dispatcher, not from the worker thread.
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            ElementsTree = new ObservableCollection<ElementBasedItem>(filtered);
                            if (SelectedElement == null)
                            {
                                SelectedElement = ElementsTree.FirstOrDefault();
                            }
                        });
                    }
                    catch (Exception fe)
                    {
                        // A failure here is not rethrown; only its message is read, and the tree
                        // stays the empty collection set above.
                        var message = fe.Message;
                    }
                });
            }
            else
            {
                ElementsTree = new ObservableCollection<ElementBasedItem>();
                if (SelectedElement == null)
                {
                    SelectedElement = ElementsTree.FirstOrDefault();
                }
            }
        }
        protected override void OnSelectionChanged(object sender, Model.ViewPortEvent e)
        {
            // The viewport is disabled while the selection is resolved and enabled again at the
            // end.
            ViewportViewModel.IsEnabled = false;

            if (e == null)
            {
                if (e?.Guid == null)
                {
                    SelectedElement = ElementsTree.FirstOrDefault();
                }
            }

            if (e != null)
            {

            var listelements = ElementsTree.SelectMany(x => x.GetFlatten()).ToList();
            // Searches every level of the tree for the event's Guid; SingleOrDefault throws if two
            // items share that Guid.
            SelectedElement = listelements.Where(x => x.Guid == e.Guid).SingleOrDefault();
                if (SelectedElement == null && e.Guid != null)
                {
                    var select = _documentManager.GetSelectedElement(e.Guid.Value);

                    // An element outside the tree still gets selected through a new item built
                    // from its Guid and the event's string form.
                    SelectedElement = new ElementBasedItem(e.Guid.Value, e.ToString());
                }
            }
            else
            {
                SelectedElement = ElementsTree.FirstOrDefault();
            }

            ViewportViewModel.IsEnabled = true;
        }


        public void Reload()
        {
            // Restarts scene and hierarchy loading without awaiting it.
            LoadElementScene();
        }
    }
}
