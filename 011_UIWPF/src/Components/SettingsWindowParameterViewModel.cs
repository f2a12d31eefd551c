/*
 * Lets a settings panel edit one ParameterGroup through a bindable collection of its Parameter
 * objects. UpdateData writes each non-geometry parameter back with TrySetParameter. It runs on
 * every read of Data, whenever Parameters is replaced, and in Dispose. Property changes raise
 * ParameterChanged, and a VisibilityService change raises PanelChanged until Dispose unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NextDesignerElements;
using NextDesignerElements.Parameters;
using UI_WPF.Interfaces;
using UI_WPF.Services;
using UI_WPF.Validators;

namespace UI_WPF.Components;

public partial class SettingsWindowParameterViewModel : ObservableValidator, ISettingsPanel, IDisposable
{
    #region CTOR

    public SettingsWindowParameterViewModel(ParameterGroup settings, Guid elementGuid)
    {
        ElementGUID = elementGuid;
        Data = settings;
        Title = settings?.ParameterGroupName;
        // A change of the user mode raises PanelChanged, so the panel shows what the new mode
        // makes visible.
        VisibilityService.VisibilityChanged += OnVisibilityChanged;

        // Without a group, Parameters stays null: UpdateData then writes nothing and
        // GetCurrentData returns null.
        if (settings == null)
        {
            Parameters = null;
            IsEmpty = true;
            return;
        }

        // Reading Data here already calls UpdateData, which returns at once because Parameters is
        // not yet set.
        var parameters = Data?.GetParameters();
        try
        {
            // If building the collection throws, the exception is swallowed and Parameters stays
            // null, yet IsEmpty is still set to false.
            Parameters = new ObservableCollection<Parameter>(parameters!);
        }
        catch (Exception)
        {
        }

        IsEmpty = false;
    }

    #endregion

    #region Fields

    public UserControl Panel;

    public Guid ElementGUID { get; set; }

    private ParameterGroup _data { get; set; }

    public ICommand ChangeDataCommand { get; set; }

    public ParameterGroup Data
    {
        get
        {
            UpdateData();

            return _data;
        }
        private set => _data = value;
    }

    public event EventHandler<EventArgs> ParameterChanged;
    public event EventHandler? PanelChanged;

    [ObservableProperty] private string _title;

    [ObservableProperty] private bool _isTitleVisible;

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(IsCustomContentVisible))]
    private bool _isEmpty;

    [ObservableProperty] private bool _loading;
    private bool updated;

    /// <summary>
    /// With ShowCustomContentOnlyEmpty false the custom content always shows; with it true, it
    /// shows only on an empty panel.
    /// </summary>
    public bool IsCustomContentVisible
    {
        get
        {
            if (ShowCustomContentOnlyEmpty) return IsEmpty;

            return true;
        }
    }

    [ObservableProperty]
    [SettingsPanelValidator]
    public ObservableCollection<Parameter> _parameters;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsCustomContentVisible))]
    private bool _showCustomContentOnlyEmpty;

    [RelayCommand]
    private void CheckLocation()
    {
        // SingleOrDefault throws when more than one parameter is named LocationOnEarth.
        var locationParameter = Parameters.Where(x => x.PropertyName == "LocationOnEarth").Select(x => x).SingleOrDefault() as
            ParameterLocationOnEarth;

        var location = new LocationOnEarth(locationParameter.Value.Latitude, locationParameter.Value.Longitude);
        var link = location.GenerateGoogleMapsLink();
        
        // UseShellExecute lets the operating system open the link with its default handler.
        var processInfo = new ProcessStartInfo(link) 
        {
            UseShellExecute = true
        };
        Process.Start(processInfo);
    }

  
    #endregion



    #region Methods

    /// <summary>
    /// Raises PropertyChanged, and ParameterChanged besides.
    /// </summary>
    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        // Both branches raise ParameterChanged with the event args as sender; only a new
        // Parameters value is first written into the group.
        if (e.PropertyName == "Parameters")
        {
            UpdateData();
            ParameterChanged?.Invoke(e, new EventArgs()); //Parameter Changed force
        }
        else
        {
            ParameterChanged?.Invoke(e, new EventArgs()); //Parameter Changed force
        }
    }

    #endregion

    #region Routed Events

    private void OnParameter(object sender, EventArgs e)
    {
        UpdateData();
    }


    private void OnVisibilityChanged(object sender, EventArgs e)
    {
        PanelChanged?.Invoke(this, null!);
    }

    /// <summary>
    /// Turns any collection change into a Parameters change, so the override above writes back and
    /// raises ParameterChanged.
    /// </summary>
    private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        OnPropertyChanged(nameof(Parameters));
    }

    #endregion


    public void UpdateData()
    {
        Loading = true;
        if (Parameters == null) return;

        // An exception from any TrySetParameter ends the loop and is swallowed, so the parameters
        // after it are not written; finally clears Loading either way.
        try
        {
            foreach (var parameter in Parameters)
            {
                if (parameter is ParameterGeometryElement) continue;

                _data.TrySetParameter(parameter);
            }
        }
        catch (Exception)
        {
           
        }
        finally
        {
            Loading = false;
        }
    }

    public List<Parameter> GetCurrentData()
    {
        return Parameters?.ToList();
    }

    public void Dispose()
    {
        UpdateData();
        // Setting null raises a Parameters change, which calls UpdateData again; that call returns
        // at once.
        Parameters = null;
        VisibilityService.VisibilityChanged -= OnVisibilityChanged;
    }
}
