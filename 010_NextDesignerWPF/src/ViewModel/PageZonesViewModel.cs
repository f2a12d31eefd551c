/*
 * Drives a zones page: it takes services from the DI container, shows the active project's model
 * in a 3D viewport and keeps a parameter panel for the selected zone. Picking an element in the
 * viewport selects the zone with the same Guid. Each new selection first writes the previous
 * panel's parameters back into its zone and sends that zone to the application service. The
 * service's completion callback reloads the objects on success, while visibility and panel change
 * events replay the current selection to flush edits and rebuild the panel.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using NextDesignerConnector.Interfaces;
using NextDesignerElements;
using NextDesignerElements.Parameters;
using NextDesignerGeometry.Geometry;
using NextDesignerWPF.Components.HelixWindow;
using NextDesignerWPF.Model;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using UI_WPF.Components;
using UI_WPF.Interfaces;
using UI_WPF.ViewModel;
using UI_WPF.Services;
using NextDesignerElements.Interfaces;
using NextDesignerConnector.DataModels;

namespace NextDesignerWPF.ViewModel
{
    public partial class PageZonesViewModel : PageViewModelBase
    {
        /// <summary>
        /// Set once by ResolveServices, which the constructor calls before anything reads these
        /// fields.
        /// </summary>
        protected IApplicationService _aplicationService;
        protected INavigationService _navigationService;
        protected IDocumentManager _documentManager;

        [ObservableProperty]
        private ObservableCollection<Zone> _zones;

        [ObservableProperty]
        private HelixUserControlViewModel _viewportViewModel;

        /// <summary>
        /// The generated SelectedZone setter calls OnSelectedZoneChanged, so every assignment of a
        /// new value flushes the open panel before a new one is built.
        /// </summary>
        [ObservableProperty]
        public Zone _selectedZone;

        /// <summary>
        /// The panel for the current zone; OnSelectedZoneChanged reads the old panel before
        /// replacing it.
        /// </summary>
        [ObservableProperty]
        private SettingsWindowParameterViewModel _selectedZoneViewModel;

        [ObservableProperty]
        public ObservableCollection<SettingsWindowParameterViewModel> _parameterGroupsPanelViewModels;







        public bool ControlsEnabled { get; }

        public PageZonesViewModel(IServiceProvider serviceProvider)
        {
            // Runs first because the lines below read _documentManager.
            ResolveServices(serviceProvider);
            UserModeSwitchVisable = true;

            Zones = new ObservableCollection<Zone>();

            ViewportViewModel = serviceProvider.GetRequiredService<HelixUserControlViewModel>();


            if (_documentManager.ActiveProject != null)
            {
                // A project with no input model leaves the viewport scene null.
                ViewportViewModel.ElementScene = _documentManager.ActiveProject.InputModel?.ToElementScene();
            }

            // The project name is only read when the manager reports ready.
            if (_documentManager.IsReady)
                ActiveProjectName = _documentManager.ActiveProject.Name;
            ControlsEnabled = true;
            _viewportViewModel.SelectionChanged += OnSelectionChanged;
            _viewportViewModel.PropertiesVisable = false;
            // subscribe to global changes & update
            VisibilityService.VisibilityChanged += OnChanged;
            LoadObjectsFromActiveProject();
            SelectedZone = null;
        }

        private void OnSelectionChanged(object sender, ViewPortEvent e)
        {
            if (e != null)
            {
                // SingleOrDefault gives null when no zone has the event's Guid and throws if two
                // zones share it.
                SelectedZone = Zones.Where(x => x.Guid == e?.Guid).SingleOrDefault();
            }
            else
            {
                SelectedZone = null;
            }
        }

        public virtual void LoadObjectsFromActiveProject()
        {
            var zones = Zones;
          
        }

        private void OnChanged(object sender, EventArgs e)
        {
            // Passing the unchanged selection back in writes the panel's edits to the zone, sends
            // it for update and builds a fresh panel.
            OnSelectedZoneChanged(SelectedZone);
        }
        public void OnUpdatedElement(object sender, TaskCompleteEventArgs e)
        {
            if (e.Success)
            {
                // Only a successful update reloads; a failed one leaves Zones as it is.
                LoadObjectsFromActiveProject();
            }
        }
        public void UpdateSelectedObjectParameters(Guid objectGuid, Parameter changedParameter)
        {
            // The matching Zone is used directly as a ParameterGroup; SingleOrDefault throws if
            // more than one zone has objectGuid.
            ParameterGroup parameterGroup = _zones.Where(x => x.Guid == objectGuid).SingleOrDefault();
            parameterGroup.TrySetParameter(changedParameter);
        }



        private void ResolveServices(IServiceProvider serviceProvider)
        {
            _navigationService = serviceProvider.GetRequiredService<INavigationService>();
            _documentManager = serviceProvider.GetRequiredService<IDocumentManager>();
            _aplicationService = serviceProvider.GetRequiredService<IApplicationService>();
        }

        /// <summary>
        /// Runs when SelectedZone changes and again on visibility or panel change events. Before a
        /// new panel is built, every parameter in the old panel is written back to the zone under
        /// that panel's ElementGUID, and then that zone is passed to UpdateElement.
        /// </summary>
        partial void OnSelectedZoneChanged(Zone value)
        {
            if (value != null)
            {
                if (SelectedZoneViewModel!=null)
                {
                    foreach (var param in SelectedZoneViewModel.Parameters)
                    {
                        UpdateSelectedObjectParameters(SelectedZoneViewModel.ElementGUID, param);
                    }
                    // The lookup uses the panel's own ElementGUID rather than value, because the
                    // panel still belongs to the previous selection.
                    Zone editedZone = Zones.Where(x => x.Guid == SelectedZoneViewModel.ElementGUID).SingleOrDefault();
                    _aplicationService.UpdateElement(editedZone, OnUpdatedElement);

                }


                SelectedZoneViewModel = new SettingsWindowParameterViewModel(value, value.Guid);
                // Each new panel routes its changes back through OnChanged, which replays the
                // current selection.
                SelectedZoneViewModel.PanelChanged += OnChanged;

            }
            else
            {
                SelectedZone = null;
            }
        }
    }
}
