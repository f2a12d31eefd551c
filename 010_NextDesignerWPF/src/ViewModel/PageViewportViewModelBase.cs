/*
 * Base view model for viewport pages. It ties a shared renderer and a Helix viewport view model to
 * the document manager's active project, and keeps the selected element, its parameter panel and
 * the elements tree in step. Selection events from the renderer and from the viewport both go to
 * OnSelectionChanged, which sets SelectedElement. The generated change hook then stores the
 * previous panel's data, reloads data, builds a new panel and pushes the selection back to the
 * renderer. Derived pages override LoadData and LoadElementScene to fill Parameters, ElementsTree
 * and the scene. Commands add, import or remove elements through the application service and
 * reload when they finish.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NextDesignerConnector.Interfaces;
using CallaNex.Solvers;
using NextDesignerWPF.Components;
using NextDesignerWPF.Model;
using NextDesignerWPF.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using UI_WPF.Components;
using UI_WPF.Interfaces;
using Connector.DataModels;
using Connector.DataModels.EventArgs;
using NextDesignerElements;
using NextDesignerElements.Parameters;
using NextDesignerConnector.DataModels;
using NextDesignerGeometry.Geometry;
using NextDesignerWPF.Extensions;
using Microsoft.Extensions.DependencyInjection;
using UI_WPF.Services;
using System.Windows.Controls;
using UI_WPF.ViewModel;
using System.Diagnostics;
using Connector.Enums;


namespace NextDesignerWPF.ViewModel
{
    public partial class PageViewportViewModelBase : PageViewModelBase
    {
        // Fields
        private IServiceProvider _serviceProvider;


        protected INavigationService _navigationService;
        protected IDocumentManager _documentManager;
        protected IApplicationService _applicationService;
        protected IElementSelectionService _elementSelectionService;
        protected NavigationNextBackService _navigationNextBackService;

#pragma warning disable CS0169 // Das Feld wird nie verwendet.
        private System.Windows.Window _mapWindow;

#pragma warning restore CS0169 // Das Feld wird nie verwendet.
        /// <summary>
        /// Shared renderer: its SelectionChanged event feeds OnSelectionChanged, and this class
        /// drives its SelectObject and ZoomExtents calls.
        /// </summary>
        protected IRender _render;

        // Properties

        public string PageTitle {
            // PageName with a suffix appended, so a PageName of "Site" yields "Site_Title".
            get { return PageName + "_Title"; }
        }

        [ObservableProperty]
        public ProjectInfo _currentProject;

        /// <summary>
        /// The generated setter calls OnSelectedElementChanged, so every assignment here, including
        /// null, runs the full selection pipeline.
        /// </summary>
        [ObservableProperty]
        public ElementBasedItem _selectedElement;

        /// <summary>
        /// Filled by derived LoadData overrides; each new SettingsWindowParameterViewModel is built
        /// from its current value.
        /// </summary>
        [ObservableProperty]
        public ParameterGroup _parameters;
        
        [ObservableProperty]
        private SettingsWindowParameterViewModel _selectedElementViewModel;

        [ObservableProperty]
        public ObservableCollection<ElementBasedItem> _elementsTree;

        /// <summary>
        /// Resolved from the service provider in ResolveServices, not passed in, so it is null
        /// until that call.
        /// </summary>
        [ObservableProperty]
        protected Components.HelixWindow.HelixUserControlViewModel _viewportViewModel;

        [ObservableProperty]
        public CanvasComponentViewModel _canvasViewModel;


        //Visibilities
        public bool IsExcludedZoneButtonVisible { get; protected set; }
        public bool IsCheckZoneButtonVisible { get; protected set; }
        public bool IsBuildingZoneButtonVisible { get; protected set; }
        public bool IsTerrainButtonVisible { get; protected set; }
        public bool IsSurroundingButtonVisible { get; protected set; }
        public bool IsDeleteButtonVisible { get; protected set; }
        public bool IsCustomContentVisable {  get; protected set; }

        /// <summary>
        /// The render host's control when the host is a WpfRenderHost, otherwise null.
        /// </summary>
        public UserControl RenderHost { get; set; }

        // Constructor
        public PageViewportViewModelBase(IServiceProvider serviceProvider, IRender render)
            : base()
        {
            _render = render;
            _render.SelectionChanged += OnSelectionChanged;
            RenderHost = (_render.RenderHost as WpfRenderHost)?.Control;

            ElementsTree = new ObservableCollection<ElementBasedItem>();

         
            _navigationNextBackService = serviceProvider.GetRequiredService<NavigationNextBackService>();
            _serviceProvider = serviceProvider;
            // Must run before the lines below, which dereference ViewportViewModel and
            // _documentManager, both set by this call.
            ResolveServices(_serviceProvider);

           
            // The viewport stays disabled while handlers are attached and is enabled again further
            // down.
            ViewportViewModel.IsEnabled = false;
            ViewportViewModel.SelectionChanged += OnSelectionChanged;
            ViewportViewModel.PropertiesVisable = false;

            VisibilityService.VisibilityChanged += OnVisibilityChanged;

            _documentManager.ActiveDocumentChanged += OnCurrentProjectChange;

            ActiveProjectName = _documentManager?.ActiveProject?.Name;

            // Guid.Empty marks a panel that is not tied to any element.
            if (Parameters is not null)
            { 
                SelectedElementViewModel = new SettingsWindowParameterViewModel(Parameters, Guid.Empty);
            }


            ViewportViewModel.IsEnabled = true;

            IsExcludedZoneButtonVisible = true;
            IsCheckZoneButtonVisible = false;
            IsBuildingZoneButtonVisible = false;
            IsBuildingZoneButtonVisible = true;

            IsCustomContentVisable = false;

            // Starts empty, so the first real selection always differs and is pushed to the
            // renderer.
            currentSelectionInViewport = Guid.Empty;

        }

        //Resolving Services
        private void ResolveServices(IServiceProvider serviceProvider)
        {
            // GetRequiredService throws if a type is not registered, so page construction fails
            // rather than leaving a service null.
            ViewportViewModel = serviceProvider.GetRequiredService<NextDesignerWPF.Components.HelixWindow.HelixUserControlViewModel>();
            _navigationService = serviceProvider.GetRequiredService<UI_WPF.Interfaces.INavigationService>();
            _documentManager = serviceProvider.GetRequiredService<NextDesignerConnector.Interfaces.IDocumentManager>();
            _applicationService  = serviceProvider.GetRequiredService<NextDesignerConnector.Interfaces.IApplicationService>();
            _elementSelectionService = serviceProvider.GetRequiredService<IElementSelectionService>();
        }
        /// <summary>
        /// Default no-op; callers either await the returned task or start it and move on.
        /// </summary>
        protected virtual Task LoadData()
        {
            return Task.CompletedTask;
        }
        protected virtual Task LoadElementScene()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs on a thread-pool thread via Task.Run before a new panel replaces the old one;
        /// null-safe when nothing has been selected yet.
        /// </summary>
        protected virtual void StoreSelectedElementData()
        {
            // The panel being left writes its parameters back into its element or project data.
            SelectedElementViewModel?.UpdateData();
        }
        /// <summary>
        /// LoadData and LoadElementScene are started in that order but not awaited, so they may
        /// overlap and may still be running when the handler returns.
        /// </summary>
        private async void OnCurrentProjectChange(object sender, ActiveDocumentChangedEventArgs e)
        {
            CurrentProject = _documentManager.ActiveProject?.GetProjectInfo();

            LoadData();
            LoadElementScene();
        }
        /// <summary>
        /// Resolves an event to a tree item: first an exact Guid match in ElementsTree; if there is
        /// none and a Guid is present, a new item built from that Guid and the event's text. A null
        /// event or a null Guid selects the first tree item, which is null when the tree is empty.
        /// If ElementsTree holds two items with the same Guid, SingleOrDefault throws.
        /// </summary>
        protected virtual void OnSelectionChanged(object sender, ViewPortEvent e)
        {
            if (e is not null)
            {
                SelectedElement = ElementsTree.Where(x => x.Guid == e.Guid).SingleOrDefault();


                if (SelectedElement == null)
                {
                    if(e.Guid != null)
                    {
                        NextDesignerGeometry.Interfaces.IElementConvertable element = _documentManager.GetSelectedElement((Guid)e.Guid);
                        SelectedElement = new ElementBasedItem((Guid)e.Guid, e.ToString());
                    }
                  
                }

                if (e.Guid == null)
                {
                    SelectedElement = ElementsTree.FirstOrDefault();
                }
            }
            else
                SelectedElement = ElementsTree.FirstOrDefault();
        }
        private void OnVisibilityChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The generated partial hook cannot be async, so it starts the async work without awaiting
        /// it.
        /// </summary>
        partial void OnSelectedElementChanged(ElementBasedItem value)
        {
            OnSelectedElementChangedAsync(value);
        }

        private async Task OnSelectedElementChangedAsync(ElementBasedItem value)
        {

           
            // The viewport is disabled for the whole switch and re-enabled in finally, even if a
            // step throws.
            ViewportViewModel.IsEnabled = false;

            try
            {
                // The SettingsWindow also stov _settingsViewModelre the changes to Element/LayerModel
                // by there own, so we need to store the prevoiusly selected element data
                await Task.Run(() =>
                {
                    StoreSelectedElementData();
                });

                if (value != null)
                {

                    // Awaited so that Parameters holds the newly loaded values before the panel
                    // below is built from them.
                    await Task.Run(() =>
                    {
                        return LoadData();
                    });


                    SelectedElementViewModel = new SettingsWindowParameterViewModel(Parameters, value.Guid);


                    // Skips SelectObject when the renderer was last given this same Guid, so
                    // re-selecting the current element does not select it again.
                    if (currentSelectionInViewport != value.Guid)
                    {
                        await _render.SelectObject(value.Guid);
                        currentSelectionInViewport = value.Guid;
                    }
                }
                // Both CanExecute checks depend on SelectedElement and on the panel, so they are
                // refreshed after every change, including a change to null.
                RemoveElementCommand.NotifyCanExecuteChanged();
                AddBuildingZoneCommand.NotifyCanExecuteChanged();

            }
            finally
            {
                ViewportViewModel.IsEnabled = true;


            }
        }



        //Currently selected
        private Guid currentSelectionInViewport { get; set; }

        /// <summary>
        /// Clears the canvas when nothing is selected. For category "BuildingZone" it redraws the
        /// canvas with the zone's cross-section scheme, placed at the origin. Any other category
        /// leaves the canvas as it is.
        /// </summary>
        public void SetCanvasContent()
        {

            if (SelectedElement == null)
            {
                CanvasViewModel?.Clear();

                return;
            }
            if (SelectedElement.Category == "BuildingZone")
            {
                CanvasViewModel.Clear();
                var BuildingZonesAsPolyLines = BuildingZoneVisualizer.CreateCrossSectionScheme(_documentManager.GetSelectedElement(SelectedElement.Guid) as BuildingZone, new Point(0, 0, 0));
                CanvasViewModel.Draw(BuildingZonesAsPolyLines?.ToElementScene());

                return;
            }

        }

        // Dispose
        public override void Dispose()
        {
            // The panel writes its edits back before it is disposed and before the project is
            // saved below, so those edits are part of the save.
            SelectedElementViewModel?.UpdateData();
            SelectedElementViewModel?.Dispose();
            ViewportViewModel.SelectionChanged -= OnSelectionChanged;
            ViewportViewModel.Dispose();
            // The render is the program's single viewer and outlives the page.
            _render.SelectionChanged -= OnSelectionChanged;

            // The returned task is not awaited, so Dispose carries on while the save runs.
            _documentManager.SaveActiveProject();

            _documentManager.ActiveDocumentChanged -= OnCurrentProjectChange;
            _documentManager.ActiveDocumentModified -= OnCurrentProjectChange;
            VisibilityService.VisibilityChanged -= OnVisibilityChanged;
            

            base.Dispose();
        }


        [RelayCommand]
        public async void AddParcel(Guid value)
        {
            // A null callback means completion is handled here. The new parcel's boundary
            // direction is reversed, so points A, B, C become C, B, A, and the reversed boundary
            // is written to the element given by value.
            Parcel result = await _applicationService.AddNewElement<Parcel>(null);
            if (result != null)
            {
                Polyline boundary = result.Boundary;
                boundary.Reverse();

                await _documentManager.UpdateElement(value, boundary);
                await _documentManager.SaveActiveProject();
                LoadElementScene();
                LoadData();
            }
        }


        [RelayCommand]
        private void CheckLocation(object data)
        {
            // Exact type comparison, so only ParameterLocationOnEarth itself passes, not a derived
            // type.
            if (data.GetType() == typeof(ParameterLocationOnEarth))
            {
                ParameterLocationOnEarth parameter = data as ParameterLocationOnEarth;
                var location = new LocationOnEarth(parameter.Value.Latitude, parameter.Value.Longitude);
                // UseShellExecute hands the formatted place address, with latitude then longitude,
                // to the default browser.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(string.Format("http://www.google.com/maps/place/{0},{1}", parameter.Value.Latitude, parameter.Value.Longitude)) { UseShellExecute = true });
            }
        }

        [RelayCommand]
        public void GoBack()
        {
            // GoBack and GoPrevious both call NavigateBack.
            _navigationNextBackService.NavigateBack();
        }

        [RelayCommand]
        public void GoPrevious()
        {
            _navigationNextBackService.NavigateBack();
        }
        [RelayCommand]
        public void GoNext()
        {
            _navigationNextBackService.NavigateToNextPage();
        }
        [RelayCommand]
        public async void LoadDXF()
        {
            // OnLoaded reloads the scene and data once the import completes.
            await _applicationService.ImportInputModel(OnLoaded);
        }

        [RelayCommand]
        public async void GoToMapPortal()
        {
            Process.Start(new ProcessStartInfo("https://mapviewer.mapportal.example/") { UseShellExecute = true });
        }

        [RelayCommand]
        public async void GoToMapDxfHelp()
        {

            Process.Start(new ProcessStartInfo("https://www.drawinghelp.example/dxf-file-instructions") { UseShellExecute = true });
        }


        [RelayCommand]
        public async void GoToMapWindow()
        {
            MapBoxViewport m = _serviceProvider.GetRequiredService<MapBoxViewport>();

            await m.OpenMapFreeFloat();
        }


        [RelayCommand]
        public async void NextPage()
        {
            _navigationService.NavigateTo<ViewModel.PageGenerateViewModel>();
        }

        [RelayCommand]
        public async void AddTerrain()
        {
            await _applicationService.AddNewElement<Terrain>(OnLoaded);
        }
        [RelayCommand]
        public async void AddSurrounding()
        {
            // Same import as LoadDXF, with the extra flag set to true.
            await _applicationService.ImportInputModel(OnLoaded, true);
        }
        [RelayCommand]
        public async void AddCheckZone()
        {
            await _applicationService.AddNewElement<CheckZone>(OnLoaded);
        }
        /// <summary>
        /// Enabled only while a "CheckZone" is selected; the new building zone is created with that
        /// check zone's Guid.
        /// </summary>
        [RelayCommand(CanExecute = nameof(IsCheckZoneSelected))]
        public async void AddBuildingZone()
        {
            await _applicationService.AddNewElement<BuildingZone>(SelectedElement.Guid, OnLoaded);
        }

        public bool IsCheckZoneSelected => CheckIsCheckZoneSelected();

        bool CheckIsCheckZoneSelected()
        {
            return SelectedElement?.Category == "CheckZone";
        }

        [RelayCommand]
        public async void AddExcludedZone()
        {
            await _applicationService.AddNewElement<ExcludedZone>(OnLoaded);
        }

        /// <summary>
        /// Acts only on Completed. The scene and then the data are reloaded and awaited in that
        /// order. If the result is a Zone, it becomes the selection, with its type name as
        /// category. A new CheckZone therefore gets category "CheckZone", which enables
        /// AddBuildingZone. The view then zooms to fit.
        /// </summary>
        private async void OnLoaded(object sender, TaskStatusEventArgs e)
        {


            if (e.Status == Connector.Enums.TaskStatus.Completed)
            {
                await LoadElementScene();
                await LoadData();

                var result = e.Data as Zone;


                if (result != null)
                {
                    SelectedElement = new ElementBasedItem(result.Guid, result.Name, result.GetType().Name);

                }

                ZoomExtent();
            }
        }


        /// <summary>
        /// Enabled through IsElementSelected; the category is passed along with the Guid so the
        /// application service knows what kind of element to remove.
        /// </summary>
        [RelayCommand(CanExecute = nameof(IsElementSelected))]
        public async void RemoveElement()
        {

            if (SelectedElement != null)
            {
                await _applicationService.RemoveElement(SelectedElement.Guid, SelectedElement.Category, OnRemovedElement);
                return;
            }

        }

        /// <summary>
        /// Selection is cleared whatever the outcome, which also stores the old panel's data.
        /// Parameters and the scene are reset only on success.
        /// </summary>
        private void OnRemovedElement(object sender, TaskCompleteEventArgs e)
        {
            SelectedElement = null;
            if (e.Success)
            {
                Parameters = null;
                LoadElementScene();

                LoadData();
            }

        }

        /// <summary>
        /// False when there is no panel, or when the panel shows ProjectData, meaning project-level
        /// settings rather than a removable element.
        /// </summary>
        public bool IsElementSelected {
            get {
                if ( SelectedElementViewModel?.Data?.GetType() == typeof(ProjectData))
                {
                    return false;
                }
                return SelectedElementViewModel != null;
            }
                
        }

        
        [RelayCommand]
        public void ZoomExtent()
        {
            // Zooms both the Helix viewport and the shared renderer so that the two views match.
            _viewportViewModel.ZoomExtent();
            _render.ZoomExtents();
        }

        [RelayCommand]
        public void CameraSwitch()
        {
            // Delegated entirely to the Helix viewport; the shared renderer is not involved.
            _viewportViewModel.CameraSwitch();
        }
    }
}
