/*
 * Validation attribute for a collection of flat types that fails unless their Ratio values add up
 * to 1, within a tolerance of 1e-8.
 */
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using UI_WPF.Components;
using UI_WPF.Extensions;

namespace UI_WPF.Validators;

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
public class FlatTypeCollectionValidationAttribute : ValidationAttribute {
	public FlatTypeCollectionValidationAttribute() {
		
	}
	
	protected override ValidationResult? IsValid(object? value, ValidationContext validationContext) {
		var flatTypeCollection = ((TrulyObservableCollection<FlatTypeViewModel>?) value)!.ToList();
		var ratio = flatTypeCollection.Select(x => x.Ratio).Sum();
		
		// For example, ratios 0.5, 0.3 and 0.2 pass, while 0.5 and 0.4 sum to 0.9 and fail.
		if (Math.Abs(ratio - 1) > 0.00000001)
			return new ValidationResult("Structure ratio need to sum up to 100%");
		
		return ValidationResult.Success!;
	}
}
