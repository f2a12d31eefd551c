/*
 * Checks that a value is a non-blank string that Path.GetFullPath accepts, returning Success or a
 * "Path is not valid" result.
 */
using System;
using System.IO;
using System.ComponentModel.DataAnnotations;
using UI_WPF.Factories;
using UI_WPF.Extensions;
using UI_WPF.Services;

namespace UI_WPF.Validators;

public class Validation
{
    public static ValidationResult? PathValidation(object? value) {
        var stringValue = value as string;
        if (string.IsNullOrWhiteSpace(stringValue)) {
            return new ValidationResult("Path is not valid");
        }

        try {
            // Only whether GetFullPath throws matters; the full path is discarded, and the path
            // need not exist.
            Path.GetFullPath(stringValue);

            return ValidationResult.Success;
        }
        catch (Exception) {
            return new ValidationResult("Path is not valid");
        }
    }
}
