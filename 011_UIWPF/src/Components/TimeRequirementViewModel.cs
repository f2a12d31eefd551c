/*
 * Presents one TimeRequirement for editing: its analysis date, its start and end times and the
 * span that must pass, plus display fields for a time zone. The two-argument constructor converts
 * the times into the given zone and fills the offset, daylight flag, zone name and display text
 * through UpdateTimeZoneRelatedProperties. The other constructor keeps the model times and sets
 * UTC to 0 without those display fields. Changing AnalisysDate moves both times onto the new day.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using NextDesignerElements;
using UI_WPF.Extensions;
using UI_WPF.Interfaces;
using UI_WPF.Validators;
using TimeSpan = System.TimeSpan;

namespace UI_WPF.Components
{
    public partial class TimeRequirementViewModel : ObservableValidator , ICloneable, IDisposable
    {
        #region ObservableProperties
        [ObservableProperty]
        private int id;

        [ObservableProperty]
        private DateTime analisysDate;

        [ObservableProperty]
        private DateTime startTime;

        [ObservableProperty]
        private DateTime endTime;
        
        private TimeSpan? _timeSpanToPass;
        
        [ObservableProperty]
        private double uTC;
        
        [ObservableProperty]
        private bool isEnergySaving;
        
        [ObservableProperty]
        private string _timeName;
        
        [ObservableProperty]
        private string _timeRequirementDisplay;
        
        [ObservableProperty]
        private string _timeZoneId;
        #endregion ObservableProperties

        [TimeSpanValidator]
        public TimeSpan? TimeSpanToPass
        {
            get => _timeSpanToPass;
            // Passing true validates the value against TimeSpanValidator on every set.
            set => SetProperty(ref _timeSpanToPass, value, true);
        }

        public event EventHandler<EventArgs> ParameterChanged;

        public TimeRequirementViewModel(TimeRequirement data)
        {
            // Setting AnalisysDate first runs OnAnalisysDateChanged against the default start and
            // end times; the next two lines then overwrite both.
            AnalisysDate = data.TimeIntervalAvailable.Start.Date;
            StartTime = data.TimeIntervalAvailable.Start;
            EndTime = data.TimeIntervalAvailable.End;

            TimeSpanToPass = data.TimeSpanToPass.ToSystem();
            TimeZoneId = data.TimeZoneInfoIdUsedInUIOnly;

            UTC = 0.0;
        }

        public TimeRequirementViewModel(TimeRequirement data, TimeZoneInfo timeZoneInfo)
        {
            AnalisysDate = data.TimeIntervalAvailable.Start.ToLocal(timeZoneInfo);
            StartTime = data.TimeIntervalAvailable.Start.ToLocal(timeZoneInfo);
            EndTime = data.TimeIntervalAvailable.End.ToLocal(timeZoneInfo);

            TimeSpanToPass = data.TimeSpanToPass.ToSystem();
            TimeZoneId = timeZoneInfo.Id;

            UTC = 0.0;

            UpdateTimeZoneRelatedProperties(timeZoneInfo);
        }

        #region Functions
        /// <summary>
        /// MemberwiseClone is shallow: the copy shares reference fields with the original,
        /// including its current event subscribers.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public void UpdateTimeZoneRelatedProperties(TimeZoneInfo timeZoneInfo)
        {
            // The int cast drops any fraction before the value is stored; with UTC 2 during saving
            // time, the first display line reads "Utc offset: 2:00/Energy Saving".
            UTC = (int)StartTime.GetOffset(timeZoneInfo);
            IsEnergySaving = StartTime.GetEnergySaving(timeZoneInfo);

            var isDST = timeZoneInfo.IsDaylightSavingTime(this.StartTime);
            this.TimeName = isDST ? timeZoneInfo.DaylightName : timeZoneInfo.StandardName;
            this.TimeZoneId = timeZoneInfo.Id;

            var builder = new StringBuilder();
            builder.Append("Utc offset: ")
                .Append(UTC.ToString())
                .Append(":00")
                .Append(IsEnergySaving ? "/Energy Saving" : "")
                .AppendLine()
                .AppendLine(TimeName.ToString());

            TimeRequirementDisplay = builder.ToString();
        }

        public void Dispose()
        {
        }

        partial void OnAnalisysDateChanged(DateTime value)
        {
            // Only the new value's year, month and day are used; each rebuilt time keeps its own
            // old Kind, hour, minute and second, and loses its milliseconds.
            if (value.Kind == DateTimeKind.Unspecified)
            {
                value = DateTime.SpecifyKind(value, DateTimeKind.Local);
            }

            // When the new day is after the start's day the end is rebuilt first, otherwise the
            // start is; both land on the new day either way.
            if (AnalisysDate.Date > StartTime.Date)
            {
                EndTime = new DateTime(value.Year, value.Month, value.Day, EndTime.Hour, EndTime.Minute, EndTime.Second, EndTime.Kind);
                StartTime = new DateTime(value.Year, value.Month, value.Day, StartTime.Hour, StartTime.Minute, StartTime.Second, StartTime.Kind);
                return;
            }

            StartTime = new DateTime(value.Year, value.Month, value.Day, StartTime.Hour, StartTime.Minute, StartTime.Second, StartTime.Kind);
            EndTime = new DateTime(value.Year, value.Month, value.Day, EndTime.Hour, EndTime.Minute, EndTime.Second, EndTime.Kind);
        }
        #endregion Functions
    }
}
