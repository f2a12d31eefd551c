/*
 * Validation attribute that checks a TimeSpan against fixed bounds and against the StartTime and
 * EndTime of the object being validated. The context overload rejects spans of 24 hours or more
 * and spans under 15 minutes. It then reads both times by reflection, builds a TimeInterval and
 * compares the span with it. The simple overload applies only the 24-hour bound.
 */
using NextDesignerElements;
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using TimeSpan = System.TimeSpan;

namespace UI_WPF.Validators;

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
public class SettingsPanelValidatorAttribute : ValidationAttribute {
	private string PropertyName { get; set; }

	public SettingsPanelValidatorAttribute() {

	}

	public override bool IsValid(object? value) {
		var timeSpan = ((TimeSpan) value!);
		return timeSpan.TotalHours < 24;
	}

	protected override ValidationResult? IsValid(object? value, ValidationContext validationContext) {

		var timeSpan = ((TimeSpan) value!);
		if (!(timeSpan.TotalHours < 24)) {
			return new ValidationResult($"Time span needs to be lower than 12 hours");
		}

		if (!(timeSpan.TotalMinutes >= 15)) {
			return new ValidationResult($"Time span needs to be higher than 15 minute");
		}

		var instance = validationContext.ObjectInstance;

		// The validated object must have public StartTime and EndTime properties holding DateTime
		// values; otherwise the null-forgiving access or the casts throw.
		var startTime = instance.GetType().GetProperty("StartTime")!.GetValue(instance);
		var endTime = instance.GetType().GetProperty("EndTime")!.GetValue(instance);

		var interval = new TimeInterval((DateTime) startTime!, (DateTime) endTime!);

		if (interval.GetTimeSpan().Milliseconds < timeSpan.TotalMilliseconds) {
			return new ValidationResult($"Time Interval should be >= than Time Span");
		}

		if (interval.GetTimeSpan().Milliseconds <= timeSpan.TotalMilliseconds * 2) {
			return new ValidationResult($"Time Required needs to be at least half of analisys length");
		}

		return ValidationResult.Success;
	}

	public override string FormatErrorMessage(string name) {
		return string.Format(CultureInfo.CurrentCulture, ErrorMessageString, name, "Wrong Span");
	}
}
