/*
 * Keeps an editable list of solution generator settings for a WPF data grid and copies it into the
 * document manager whenever it changes. The constructor resolves the application and document
 * services, creates the collection, adds one sample entry and fills the solver-type name lists the
 * grid offers as choices. The add and remove commands edit the collection and then call OnUpdated,
 * which pushes a fresh copy of the list to the document manager.
 */
#region ========================================================================= USING =================================================================================

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Connector.DataModels;
using NextDesignerConnector.DataModels;
using NextDesignerConnector.Interfaces;
using CallaNex.SolverSettings.Enums;
using NextDesignerWPF.Converters;
using EnumConverter = NextDesignerWPF.Converters.EnumConverter;
using NextDesignerWPF.Commands;

#endregion

namespace NextDesignerWPF.Components
{

  [ObservableObject]
  public partial class DataGridViewerViewModel : IDisposable
  {

    #region ============================================================== PROPERTIES ===============================================================================

    private IApplicationService _nextDesinger;
    private IDocumentManager _documentManager;

    public ICommand UpdateGrid { get; set; }

    /// <summary>
    /// Gives true when every entry is selected, false when none is, and null when they are mixed or
    /// the list is empty. For example, flags true, false, true give the distinct values true and
    /// false, so the count is 2 and the result is null.
    /// </summary>
    public bool? IsAllSelected
    {
      get
      {
        List<bool> selectedList = GeneratorSettings.Select(item => item.IsSelected).Distinct().ToList();

        if (selectedList.Count() != 1)
          return null;

        return selectedList.Single();
      }
      // The value is not applied to the entries; a non-null value only raises the change
      // notification so the binding reads the getter again.
      set
      {
        if (value != null)
          OnPropertyChanged();
      }
    }

    #endregion

    #region ============================================================= VARIABLES =================================================================================

    public ObservableCollection<BasicDataModel> _dataListObservable;
    private ObservableCollection<SolutionGeneratorSettings> _generatorSettings;
    private ObservableCollection<string> _generatorPossibleMethods;
    [ObservableProperty]
    private List<string> _buildingAxisSolverTypes;
    [ObservableProperty]
    private List<string> _buildingMassSolverTypes;
    [ObservableProperty]
    private List<string> _parcelSolverTypes;
    [ObservableProperty]
    private List<string> _buildingRailSolverTypes;

    private ParcelSolverType SelectedParcelSolverType;

    public ObservableCollection<BasicDataModel> DataListObservable
    {
      get { return _dataListObservable; }
      set { SetProperty(ref _dataListObservable, value); }
    }

    public ObservableCollection<SolutionGeneratorSettings> GeneratorSettings
    {
      get { return _generatorSettings; }
      set
      {
        // Assigning here also pushes the new collection to the document manager, so
        // _documentManager must already be set before this setter first runs.
        SetProperty(ref _generatorSettings, value);
        OnUpdated(value);
      }
    }

    public ObservableCollection<string> GeneratorPossibleMethods
    {
      get { return _generatorPossibleMethods; }
      set
      {
        SetProperty(ref _generatorPossibleMethods, value);
      }
    }

    #endregion

    #region ========================================================== PUBLIC METHODS ===============================================================================

    public DataGridViewerViewModel(IServiceProvider serviceProvider)
    {
      _nextDesinger = serviceProvider.GetRequiredService<IApplicationService>();
      _documentManager = serviceProvider.GetRequiredService<IDocumentManager>();
      // The grid's update command always runs and forwards its parameter to OnUpdated, which
      // ignores it.
      UpdateGrid = new RouteCommands(OnUpdated, (parameter) => { return true; });
      // The setter copies the still-empty list to the document manager, so the sample entry added
      // next reaches it only on the next OnUpdated call.
      GeneratorSettings = new ObservableCollection<SolutionGeneratorSettings>();
      DesignAddDummyGeneratorSettigns();
      GetSettings();
    }

    /// <summary>
    /// Each assignment goes through a generated property, so the bound lists are replaced and the
    /// view is notified.
    /// </summary>
    public async void GetSettings()
    {
      ParcelSolverTypes = EnumConverter.GetValues<ParcelSolverType>().ToList();
      BuildingAxisSolverTypes = EnumConverter.GetValues<BuildingAxisSolverType>().ToList();
      BuildingRailSolverTypes = EnumConverter.GetValues<BuildingRailSolverType>().ToList();
      BuildingMassSolverTypes = EnumConverter.GetValues<BuildingMassSolverType>().ToList();
    }

    public void DesignAddDummyGeneratorSettigns()
    {
      GeneratorSettings.Add(new SolutionGeneratorSettings()
      {
        Name = "Test1",
        Id = 1,
        ParcelSolverType = ParcelSolverType.Orientaion,
        BuildingRailSolverType = BuildingRailSolverType.LShape,
        NumberOfSolution = 5,
      });

    }

    #endregion

    #region =========================================================== EVENT HANDLERS ==============================================================================

    [RelayCommand]
    public void LoadSettings()
    {
      GetSettings();
    }

    [RelayCommand]
    public void AddItem()
    {

      // Name and Id both read the count before the add, so with one entry present the new one is
      // named with 1 and given Id 1.
      GeneratorSettings.Add(new SolutionGeneratorSettings()
      {
        Name = "BuildingMassGeneratorSettings " + GeneratorSettings.Count.ToString(),
        Id = GeneratorSettings.Count(),
        ParcelSolverType = ParcelSolverType.Orientaion,
        BuildingMassSolverType = BuildingMassSolverType.LoadBalanced,
        NumberOfSolution = 100,
      });



      OnUpdated(null);
    }

    [RelayCommand]
    public void RemoveItem()
    {
      // An empty list is left as is and nothing is pushed to the document.
      if (GeneratorSettings.Count() == 0)
        return;

      GeneratorSettings.RemoveAt(GeneratorSettings.Count() - 1);

      // Pushes the shrunk list to the document.
      OnUpdated(null);
    }


    public void OnUpdated(object val)
    {
      // ToList hands over a new list, so later edits to the collection reach the document manager
      // only through another call here.
      _documentManager.GeneratorSettings = GeneratorSettings.ToList();
    }


    /// <summary>
    ///   When the grid is unloaded, commit the pending row edit.
    /// </summary>
    private void DataGrid_Unloaded(object sender, RoutedEventArgs e)
    {
      var dataGrid = sender as DataGrid;
      // Passing true also ends editing mode once the row is committed.
      dataGrid.CommitEdit(DataGridEditingUnit.Row, true);
    }



    #endregion

    #region ========================================================== IDISPOSABLE IMPL M ===========================================================================

    /// <summary>
    /// Nothing is held that needs releasing, so disposal does no work.
    /// </summary>
    public void Dispose() { }


    #endregion
  }
}
