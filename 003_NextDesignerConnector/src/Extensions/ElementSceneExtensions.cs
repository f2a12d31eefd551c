/*
 * Produces localized copies of scenes and their elements. A property key or value goes to the
 * localizer only when it contains an underscore, so plain text passes through unchanged. The scene
 * version translates each element through the element version, then rebuilds its own property map
 * and builds a new ElementScene from both. Two entries whose translations match make
 * Dictionary.Add throw ArgumentException.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Localization;
using NextDesignerGeometry.Extensions;

namespace NextDesignerConnector.Extensions;

public static class ElementSceneExtensions
{
    public static ElementScene GetTranslated(this ElementScene elementScene, IStringLocalizer stringLocalizer)
    {
        var res = new List<Element>();
        foreach (var el in elementScene.Elements)
        {
            res.Add(el.GetTranslated(stringLocalizer));
        }

        var newDictionary = new Dictionary<string, string>();
        foreach (var pair in elementScene.Properties)
        {
            var newKey = pair.Key;
            var newValue = pair.Value;

            // Only text with an underscore is treated as a resource key: "Wall_Height" is looked
            // up, while "Wall Height" is kept as is.
            if (newKey.Contains("_")) newKey = stringLocalizer.GetString(newKey);

            if (newValue.Contains("_")) newValue = stringLocalizer.GetString(newValue);

            if (newKey == null || newValue == null)
                throw new ArgumentException(
                    $"For some reason newKey: {newKey} / newValue: {newValue} is null during translation. Original key was {pair.Key} and original value was {pair.Value}. Please check the dictionary.");

            // A duplicate translated key here escapes as the raw ArgumentException, for example
            // when keys "a_x" and "b_x" both translate to "Width".
            newDictionary.Add(newKey, newValue);
        }

        return new ElementScene(res, newDictionary);
    }

    public static Element GetTranslated(this Element element, IStringLocalizer stringLocalizer)
    {
        var newElement = element;
        // The element name is always sent to the localizer, unlike property keys and values.
        string translatedElementName = stringLocalizer.GetString(element.Name);
        if (translatedElementName == null)
            throw new ArgumentException($"Cannot take translation for {element.Name}");
        newElement.Name = translatedElementName;

        var newDictionary = new Dictionary<string, string>();
        foreach (var pair in element.Properties)
        {
            var newKey = pair.Key;
            var newValue = pair.Value;

            if (newKey.Contains("_")) newKey = stringLocalizer.GetString(newKey);

            if (newValue.Contains("_")) newValue = stringLocalizer.GetString(newValue);

            if (newKey == null || newValue == null)
                throw new ArgumentException(
                    $"For some reason newKey: {newKey} / newValue: {newValue} is null during translation. Original key was {pair.Key} and original value was {pair.Value}. Please check the dictionary.");

            // Duplicate translated keys are rethrown with the clashing key and value, so the
            // resource entry involved can be found.
            try
            {
                newDictionary.Add(newKey, newValue);
            }
            catch (ArgumentException e)
            {
                throw new ArgumentException(
                    $"For newKey: {newKey} with newValue: {newValue} this error occured: {e.Message}");
            }
        }

        // The property map is replaced as a whole by the newly built one.
        newElement.Properties = newDictionary;
        return newElement;
    }
}
