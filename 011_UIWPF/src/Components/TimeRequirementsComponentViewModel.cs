using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NextDesignerElements;
using NextDesignerElements.Enums;
using NextDesignerElements.Factories;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using UI_WPF.Extensions;

namespace UI_WPF.Components {
    public partial class TimeRequirementsComponentViewModel : ObservableValidator, IDisposable {
        [ObservableProperty]
        public TimeRequirementPresetType _preset;

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(RemoveItemCommand))]
        public TrulyObservableCollection<TimeRequirementViewModel> _timeRequirements;

        [ObservableProperty]
        public ObservableCollection<TimeRequirementPresetType> _presets;

        [ObservableProperty]
        public ObservableCollection<TimeZoneInfo> _timeZoneInfos;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(TimeZoneInfos))]
        private TimeZoneInfo _timeZoneInfo;

        [ObservableProperty]
        private int _timeZoneInfoIndex;

        [ObservableProperty]
        private bool _showInUTC;

        [ObservableProperty]
        private string _daylightSaving;

        [ObservableProperty]
        private List<NextDesignerElements.TimeRequirement> _value;

        private bool _isUpdatingPreset = false;
        private bool _isUpdatingTimeRequirements = false;

        public event EventHandler ElementChanged;

        public string FullName => "TimeRequirement";

        public TimeRequirementsComponentViewModel()
        {
            Initialize();
            UpdateDisplayValue();
        }

        public TimeRequirementsComponentViewModel(List<NextDesignerElements.TimeRequirement> data)
        {
            // Value must be set before Initialize, which reads it to build the entries and pick
            // the zone.
            Value = data;
            Initialize();
            UpdateDisplayValue();
        }

        public TimeRequirementsComponentViewModel(List<NextDesignerElements.TimeRequirement> data, EventHandler onElementChanged)
        {
            Value = data;
            // The handler is attached before Initialize, so it also receives the events raised
            // during initialization.
            ElementChanged += onElementChanged;
            Initialize();
            UpdateDisplayValue();
        }

        private void Initialize()
        {
            // Initialize TimeZoneInfos collection with all system time zones
            TimeZoneInfos = new ObservableCollection<TimeZoneInfo>(TimeZoneInfo.GetSystemTimeZones());

            // Try to get the time zone from the first TimeRequirement, otherwise use system time zone
            if (Value?.Count > 0 || Value != null)
            {
                try
                {
                    // Get the TimeZoneInfoIdUsedInUIOnly from the model 
                    TimeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(Value.First().TimeZoneInfoIdUsedInUIOnly);
                }
                catch
                {
                    // An unknown or invalid zone id falls back to the local zone.
                    TimeZoneInfo = TimeZoneInfo.Local;
                }

                // Convert model to view model
                TimeRequirements = new TrulyObservableCollection<TimeRequirementViewModel>(
                    Value.Select(x => x.ToModel(TimeZoneInfo)));
            }
            else
            {
                TimeZoneInfo = TimeZoneInfo.Local;
                TimeRequirements = new TrulyObservableCollection<TimeRequirementViewModel>();
            }

            // Subscribe to item property changes
            foreach (var viewModel in TimeRequirements)
            {
                viewModel.PropertyChanged += OnElementChanged;
            }

            Presets = new ObservableCollection<TimeRequirementPresetType>(
                Enum.GetValues(typeof(TimeRequirementPresetType)).Cast<TimeRequirementPresetType>());

            // Set default preset
            if (TimeRequirements.Count() == 0)
            {
                // Custom is set only for an empty list. For other lists, CheckAndUpdatePreset at the
                // end of Initialize picks the preset.
                Preset = TimeRequirementPresetType.Custom;
            }
            // Both handlers are attached to the same event, so ElementChanged is raised twice for
            // one collection change.
            TimeRequirements.CollectionChanged += OnCollectionChanged;
            TimeRequirements.CollectionChanged += OnTimeRequirementsCollectionChanged;

            // Subscribe to time requirements item changes
            foreach (var tr in TimeRequirements)
            {
                tr.PropertyChanged += OnTimeRequirementPropertyChanged;
            }

            // Subscribe to own property changes
            this.PropertyChanged += OnElementChanged;

            // Setting ShowInUTC raises OnElementChanged, because the subscription at the line
            // above it is already in place.
            ShowInUTC = false;

            // Check for preset after initialization
            CheckAndUpdatePreset();
        }

        [RelayCommand]
        public void MoveSelection()
        {
        }

        public void UpdateDisplayValue()
        {
            if (TimeZoneInfo == null)
            {
                TimeZoneInfo = TimeZoneInfo.Local;
            }

            if (TimeRequirements != null && TimeRequirements.Count > 0)
            {
                int uid = 0;
                foreach (var tr in TimeRequirements)
                {
                    // Each entry's zone-dependent values are recomputed from the selected zone.
                    tr.UpdateTimeZoneRelatedProperties(TimeZoneInfo);
                    // Ids are renumbered 1..n in list order after every change. For example,
                    // removing the last of three entries leaves ids 1 and 2.
                    tr.Id = ++uid;
                }
                // Raised so bindings on the list refresh even though the collection instance is
                // the same.
                OnPropertyChanged(nameof(TimeRequirements));
            }
        }

        private void OnTimeRequirementsCollectionChanged(
            object sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // During a preset rebuild this handler returns early, so it does not subscribe the new
            // items. OnPresetChanged subscribes them itself when it adds them.
            if (_isUpdatingTimeRequirements)
                return;

            if (e.NewItems != null)
            {
                foreach (TimeRequirementViewModel item in e.NewItems)
                {
                    item.PropertyChanged += OnTimeRequirementPropertyChanged;
                }
            }
            if (e.OldItems != null)
            {
                foreach (TimeRequirementViewModel item in e.OldItems)
                {
                    item.PropertyChanged -= OnTimeRequirementPropertyChanged;
                }
            }

            RemoveItemCommand.NotifyCanExecuteChanged();
            ElementChanged?.Invoke(this, EventArgs.Empty);
            CheckAndUpdatePreset();
        }

        private void OnCollectionChanged(object sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RemoveItemCommand.NotifyCanExecuteChanged();
            ElementChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnTimeRequirementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (_isUpdatingTimeRequirements)
                return;

            ElementChanged?.Invoke(this, EventArgs.Empty);
            CheckAndUpdatePreset();
        }

        private void OnElementChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ElementChanged?.Invoke(this, new EventArgs());
        }

        private void CheckAndUpdatePreset()
        {
            // Setting Preset below runs OnPresetChanged, which returns early while
            // _isUpdatingPreset is set, so matching a preset never replaces the user's entries.
            // The check on _isUpdatingTimeRequirements skips matching while a preset is being
            // loaded.
            if (_isUpdatingPreset || _isUpdatingTimeRequirements)
                return;

            _isUpdatingPreset = true;
            try
            {
                // Convert current time requirements to model format
                List<NextDesignerElements.TimeRequirement> currentData;
                // GetData throws ArgumentException when an entry cannot be converted. That case is
                // treated as a custom list.
                try
                {
                    currentData = GetData();
                }
                catch
                {
                    // If conversion fails, we have an invalid state, so it's custom
                    if (Preset != TimeRequirementPresetType.Custom)
                    {
                        Preset = TimeRequirementPresetType.Custom;
                    }
                    return;
                }

                // Custom is never matched against. It is the fallback that means a custom list.
                var presetsToCheck = Enum.GetValues(typeof(TimeRequirementPresetType))
                    .Cast<TimeRequirementPresetType>()
                    .Where(p => p != TimeRequirementPresetType.Custom);

                bool foundMatch = false;
                foreach (var presetType in presetsToCheck)
                {
                    var presetData = TimeRequirementFactory.GetByPresetType(presetType);
                    // The first preset whose entries match, in enum order, wins.
                    if (TimeRequirementsAreEqual(currentData, presetData))
                    {
                        // Found matching preset
                        if (Preset != presetType)
                        {
                            Preset = presetType;
                        }
                        foundMatch = true;
                        break;
                    }
                }

                // No matching preset found, mark as custom
                if (!foundMatch && Preset != TimeRequirementPresetType.Custom)
                {
                    Preset = TimeRequirementPresetType.Custom;
                }
            }
            finally
            {
                _isUpdatingPreset = false;
            }
        }

        private bool TimeRequirementsAreEqual(List<NextDesignerElements.TimeRequirement> list1, List<NextDesignerElements.TimeRequirement> list2)
        {
            if (list1 == null || list2 == null)
                return false;

            if (list1.Count != list2.Count)
                return false;

            // The comparison is by position, so the same entries in a different order match no
            // preset.
            for (int i = 0; i < list1.Count; i++)
            {
                if (!TimeRequirementEquals(list1[i], list2[i]))
                    return false;
            }

            return true;
        }

        private bool TimeRequirementEquals(NextDesignerElements.TimeRequirement tr1, NextDesignerElements.TimeRequirement tr2)
        {
            if (tr1 == null || tr2 == null)
                return false;

            if (!tr1.TimeSpanToPass.Equals(tr2.TimeSpanToPass))
                return false;

            if (tr1.TimeIntervalAvailable.Start != tr2.TimeIntervalAvailable.Start)
                return false;

            if (tr1.TimeIntervalAvailable.End != tr2.TimeIntervalAvailable.End)
                return false;

            // The zone id is compared too, so identical times in another zone count as custom.
            if (tr1.TimeZoneInfoIdUsedInUIOnly != tr2.TimeZoneInfoIdUsedInUIOnly)
                return false;

            return true;
        }

        [RelayCommand]
        public void AddItem()
        {
            // Create a new TimeRequirementViewModel with default values
            TimeRequirementViewModel newItem;
            if (TimeRequirements.Count == 0)
            {
                // SingleOrDefault throws if the Custom preset has more than one entry. If it has
                // none, newItem is null and nothing is added.
                newItem = TimeRequirementFactory.GetByPresetType(TimeRequirementPresetType.Custom)
                    .SingleOrDefault()?.ToModel(TimeZoneInfo);
            }
            else
            {
                // A new entry starts as a copy of the last one, so the user edits it from the
                // neighbouring values.
                newItem = TimeRequirements.Last().Clone() as TimeRequirementViewModel;
            }
            if (newItem != null)
            {
                // Subscribe to changes in a new item
                newItem.PropertyChanged += OnTimeRequirementPropertyChanged;

                // Add the new item to the collection
                // The CollectionChanged event will trigger ElementChanged?.Invoke(this, EventArgs.Empty)
                TimeRequirements.Add(newItem);

                // Update any display-related properties
                UpdateDisplayValue();
            }
        }

        [RelayCommand(CanExecute = nameof(CanRemoveItem))]
        public void RemoveItem()
        {
            if (TimeRequirements.Count > 0)
            {
                // Unsubscribe from property changes
                TimeRequirements.Last().PropertyChanged -= OnTimeRequirementPropertyChanged;
                // Only the last entry is ever removed.
                TimeRequirements.RemoveAt(TimeRequirements.Count - 1);

                // Update any display-related properties
                UpdateDisplayValue();
            }
        }

        public bool CanRemoveItem()
        {
            // Disables removal when the list is empty. OnTimeRequirementsCollectionChanged and
            // OnCollectionChanged re-evaluate this after every collection change.
            return TimeRequirements != null && TimeRequirements.Count > 0;
        }

        public List<NextDesignerElements.TimeRequirement> GetData()
        {
            try
            {
                if (TimeZoneInfo == null)
                {
                    TimeZoneInfo = TimeZoneInfo.Local;
                }
                // Entries are converted with the currently selected zone. A null zone is set to
                // Local first.
                return TimeRequirements.Select(x => x.ToNextDesinger(TimeZoneInfo)).ToList();
            }
            catch (Exception ex)
            {
                // Every conversion failure becomes an ArgumentException carrying the inner
                // message. CheckAndUpdatePreset relies on catching it.
                throw new ArgumentException("Wrong Input - can't convert to Property: " + ex.Message);
            }
        }

        public void Dispose()
        {
            // Unsubscribe from events to prevent memory leaks
            if (TimeRequirements != null)
            {
                foreach (var tr in TimeRequirements)
                {
                    tr.PropertyChanged -= OnTimeRequirementPropertyChanged;
                }
                // OnCollectionChanged is not detached here.
                TimeRequirements.CollectionChanged -= OnTimeRequirementsCollectionChanged;
            }

            this.PropertyChanged -= OnElementChanged;
        }

        partial void OnPresetChanged(TimeRequirementPresetType value)
        {
            // If the preset was chosen by CheckAndUpdatePreset to reflect the current entries,
            // keep those entries instead of reloading them from the factory.
            if (_isUpdatingPreset)
                return;

            // Set flag to prevent recursive calls during updates
            _isUpdatingTimeRequirements = true;
            // While this flag is set, the collection and item handlers return early. Clear and
            // each Add therefore never run preset matching part way through the rebuild, and
            // matching could not reset the half-filled list to Custom.
            try
            {
                // Clear existing time requirements
                TimeRequirements.Clear();

                // Get new time requirements based on selected preset
                var presetTimeRequirements = TimeRequirementFactory.GetByPresetType(value);

                // Determine time zone
                TimeZoneInfo presetTimeZone = null;
                string presetZoneId = presetTimeRequirements?.FirstOrDefault()?.TimeZoneInfoIdUsedInUIOnly;

                if (!string.IsNullOrEmpty(presetZoneId))
                {
                    // The zone is taken from TimeZoneInfos, so the selected value is an instance
                    // from that list. An id that is not in the list falls back to Local.
                    presetTimeZone = TimeZoneInfos.FirstOrDefault(tz => tz.Id == presetZoneId)
                                     ?? TimeZoneInfo.Local;
                }
                else
                {
                    presetTimeZone = TimeZoneInfo.Local;
                }

                // Update the time zone directly (will trigger UI refreshes if needed)
                TimeZoneInfo = presetTimeZone;

                // Add the new time requirements
                foreach (var tr in presetTimeRequirements)
                {
                    var viewModel = tr.ToModel(TimeZoneInfo);
                    viewModel.PropertyChanged += OnTimeRequirementPropertyChanged;
                    TimeRequirements.Add(viewModel);
                }

                // Update display once after all changes
                UpdateDisplayValue();
            }
            finally
            {
                _isUpdatingTimeRequirements = false;
            }
        }

        partial void OnTimeZoneInfoChanged(TimeZoneInfo value)
        {
            UpdateDisplayValue();
        }

        partial void OnTimeZoneInfoIndexChanged(int value)
        {
            // An index outside the list, such as -1 for no selection, is ignored.
            if (value >= 0 && value < TimeZoneInfos.Count)
            {
                TimeZoneInfo = TimeZoneInfos[value];
            }
        }

        partial void OnShowInUTCChanged(bool value)
        {
            UpdateDisplayValue();
        }
    }
}
