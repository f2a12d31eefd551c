/*
 * Extension methods that convert between TimeRequirementViewModel and
 * NextDesignerElements.TimeRequirement. The overloads taking a TimeZoneInfo convert the start and
 * end times to UTC with ToUtc and record that zone's Id. The other overloads pass the times and
 * the model's TimeZoneId through as they are. ToModel hands the work to the view model
 * constructors.
 */
using NextDesignerElements;
using System;
using TimeRequirement = NextDesignerElements.TimeRequirement;

namespace UI_WPF.Extensions
{
    public static class TimeRequirementExtentions
    {
        public static TimeRequirement ToNextDesinger(this Components.TimeRequirementViewModel model, TimeZoneInfo timeZoneInfo)
        {
            // The cast to long drops any fractional milliseconds of the duration.
            NextDesignerElements.TimeSpan timeSpanToPass = new NextDesignerElements.TimeSpan((long)model.TimeSpanToPass.Value.TotalMilliseconds);
            DateTime startTimeUtc = model.StartTime.ToUtc(timeZoneInfo);
            DateTime endTimeUtc = model.EndTime.ToUtc(timeZoneInfo);
            TimeInterval advancedTimeWindow = new TimeInterval(startTimeUtc, endTimeUtc);

            return new TimeRequirement(advancedTimeWindow, timeSpanToPass, timeZoneInfo.Id);
        }

        public static TimeRequirement ToNextDesinger(this Components.TimeRequirementViewModel model)
        {
            NextDesignerElements.TimeSpan timeSpanToPass = new NextDesignerElements.TimeSpan((long)model.TimeSpanToPass.Value.TotalMilliseconds);
            TimeInterval advancedTimeWindow = new TimeInterval(model.StartTime, model.EndTime);
            return new TimeRequirement(advancedTimeWindow, timeSpanToPass, model.TimeZoneId);
        }

        public static Components.TimeRequirementViewModel ToModel(this TimeRequirement model)
        {
            return new Components.TimeRequirementViewModel(model);
        }

        public static Components.TimeRequirementViewModel ToModel(this TimeRequirement model, TimeZoneInfo timeZoneInfo)
        {
            return new Components.TimeRequirementViewModel(model, timeZoneInfo);
        }
    }
}
