/*
 * Shows the check zones of the active project's input model. The zones form the element tree, the
 * overlap-zone view is loaded into the viewport, and the selected zone's parameters fill the
 * settings panel. The constructor sets the page state and then starts LoadData and
 * LoadElementScene. Selection changes coming from the viewport are mapped back to tree nodes by
 * Guid.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

using Connector.Interfaces;
using Connector.DataModels;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;

using NextDesignerConnector.DataModels;
using NextDesignerConnector.DataModels.Enums;
using NextDesignerConnector.Interfaces;

using NextDesignerElements;
using NextDesignerElements.Parameters;

using NextDesignerWPF.Components;
using NextDesignerWPF.Commands;
using NextDesignerWPF.Model;
using NextDesignerWPF.Components.HelixWindow;

using UI_WPF.Components;
using NextDesignerGeometry.Extensions;

namespace NextDesignerWPF.ViewModel
{
    public class PageUrbanInputViewModel : PageViewportViewModelBase
    {
        public PageUrbanInputViewModel( IServiceProvider serviceProvider, IRender render) : base(serviceProvider, render)
        {
            base.PageName = "PageUrbanInput";
            // Selection is taken from the tree as it stands before LoadElementScene rebuilds it
            // from the check zones.
            SelectedElement = ElementsTree.FirstOrDefault();
            UserModeSwitchVisable = true;

            // Of the three zone buttons, only the check-zone one is shown on this page.
            IsExcludedZoneButtonVisible = false;
            IsCheckZoneButtonVisible = true;
            IsBuildingZoneButtonVisible = false;
            LoadData();
            LoadElementScene();
        }

        protected override async Task LoadData()
        {
            // Nothing is loaded until the document manager is ready, so the previous Parameters
            // and settings view stay in place.
            if (_documentManager.IsReady)
            {
               if(SelectedElement != null)
                {
                    // The as cast yields null when the element is not a ParameterGroup, which
                    // sends it to the empty settings view below.
                    Parameters = _documentManager.GetSelectedElement(SelectedElement.Guid) as ParameterGroup;
                }
                else
                {
                    Parameters = null;
                }


                // A selected element resolving to a parameter group gets its settings view;
                // otherwise an empty settings view with an empty Guid is shown.
                if (Parameters != null)
                {
                    SelectedElementViewModel = new SettingsWindowParameterViewModel(Parameters, SelectedElement.Guid);
                    return;
                }
                Parameters = null;
                SelectedElementViewModel = new SettingsWindowParameterViewModel(Parameters, Guid.Empty);

            }
        }

        protected override async Task LoadElementScene()
        {
            // The overlap-zone scene is requested whenever this count comparison is not equal to
            // zero.
            if(_documentManager.ActiveProject?.InputModel?.CheckZones.Count() != 0)
            {
                var viewModel = ViewportViewModel;
                viewModel.ElementScene = await _applicationService.GetInputModelView(ViewTypeEnum.OverlapZone);
                viewModel = null;

            }


            // The project and input model are null-checked here.
            var ListZones = _documentManager.ActiveProject?.InputModel?.CheckZones;

            if (ListZones != null)
            {
                // Each check zone becomes one flat node carrying its Guid and Name, in the zones'
                // order, and the tree is replaced with a new collection rather than edited in
                // place.
                var TreeNodes = ListZones.Select(x => new ElementBasedItem(x.Guid, x.Name));
                ElementsTree = new ObservableCollection<ElementBasedItem>(TreeNodes);
            } 
        }

        protected override void OnSelectionChanged(object sender, ViewPortEvent e)
        {
            if(e != null)
            {
                // Flattening each root with GetFlatten lets a viewport pick match nested nodes as
                // well as roots.
                var elementsTree = ElementsTree.SelectMany(x => { return x.GetFlatten(); }).ToList();
                // SingleOrDefault returns null when nothing matches, but throws if two flattened
                // nodes share the Guid.
                SelectedElement = elementsTree.Where(x => x.Guid == e.Guid).SingleOrDefault();
                if (SelectedElement == null)
                {
                    // An unmatched Guid, for example a pick on an element that is not in the tree,
                    // falls back to the first root.
                    SelectedElement = ElementsTree.FirstOrDefault();
                }
                return;
            }

            // A null event selects the first node, or null for an empty tree.
            SelectedElement = ElementsTree.FirstOrDefault();
        }
    }
}
