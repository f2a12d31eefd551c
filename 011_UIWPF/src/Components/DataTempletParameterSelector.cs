/*
 * Chooses the row template for each item of a parameter list by the item's runtime type, with
 * every template supplied through a settable property before use. Items that are not a Parameter,
 * and parameters hidden by VisibilityService for their Exposure, get ParameterEmpty. A visible
 * Parameter whose type matches none of the checks falls through to the base DataTemplateSelector.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NextDesignerElements.Parameters;
using UI_WPF.Services;

namespace UI_WPF.Components;

public class DataTempletParameterSelector : DataTemplateSelector
{
    /// <summary>
    /// Each template starts as null with the nullable warning suppressed, so each one must be
    /// assigned (typically in XAML); an unassigned one is returned as null for its parameter kind.
    /// </summary>
    public DataTemplate ParameterContinuousTemplate { get; set; } = null!;
    public DataTemplate ParameterDiscreteTemplate { get; set; } = null!;
    public DataTemplate ParameterSwitchTemplate { get; set; } = null!;
    public DataTemplate ParameterLabelTemplate { get; set; } = null!;
    public DataTemplate ParameterDoubleTemplate { get; set; } = null!;
    public DataTemplate ParameterDoubleToggleTemplate { get; set; } = null!;
    public DataTemplate ParameterStringTemplate { get; set; } = null!;
    public DataTemplate ParameterIntegerTemplate { get; set; } = null!;
    public DataTemplate ParameterIntervalTemplate { get; set; } = null!;
    public DataTemplate ParameterIntegerIntervalTemplate { get; set; } = null!;
    public DataTemplate ParameterTrueNorthTemplate { get; set; } = null!;
    public DataTemplate ParameterLocationOnEarthTemplate { get; set; } = null!;
    public DataTemplate ParameterStructureRatioTemplate { get; set; } = null!;
    public DataTemplate ParameterGeometryElementTemplate { get; set; } = null!;
    public DataTemplate ParameterEmpty { get; set; } = null!;
    public DataTemplate ParameterTimeRequirementTemplate { get; set; } = null!;
    public DataTemplate ParameterEnumTemplate { get; set; } = null!;

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        var parent = VisualTreeHelper.GetParent(container) as FrameworkElement;
        var cont = parent.DataContext;
        if (item is Parameter parameter)
        {
            // A parameter the current user mode does not show gets the empty template.
            if (!VisibilityService.IsParameterVisable(parameter.Exposure)) return ParameterEmpty;

            // Checks run top to bottom and the first match wins, so if one parameter class here
            // derives from another, its position decides which template it gets.
            if (parameter is ParameterInteger) return ParameterIntegerTemplate;

            if (parameter is ParameterDouble parameterDouble)
            {
                // An optional double gets the toggle variant: a ParameterDouble with Optional true
                // yields ParameterDoubleToggleTemplate rather than ParameterDoubleTemplate.
                if (parameterDouble.Optional)
                    return ParameterDoubleToggleTemplate;
                return ParameterDoubleTemplate;
            }

            if (parameter is ParameterString) return ParameterStringTemplate;

            if (parameter is ParameterLabel) return ParameterLabelTemplate;

            if (parameter is ParameterBool) return ParameterSwitchTemplate;

            if (parameter is ParameterInterval) return ParameterIntervalTemplate;

            if (parameter is ParameterIntegerInterval) return ParameterIntegerIntervalTemplate;

            if (parameter is ParameterTrueNorth) return ParameterTrueNorthTemplate;

            if (parameter is ParameterLocationOnEarth) return ParameterLocationOnEarthTemplate;

            if (parameter is ParameterStructure) return ParameterStructureRatioTemplate;

            if (parameter is ParameterGeometryElement) return ParameterGeometryElementTemplate;

            if (parameter is ParameterTimeRequirement) return ParameterTimeRequirementTemplate;
            if (parameter is ParameterEnum) return ParameterEnumTemplate;
        }

        // Null and any non-Parameter item both end here, since the is-pattern is false for null.
        if (item is not Parameter) return ParameterEmpty;


        // Reached only by a visible Parameter of a type that none of the checks above covers.
        return base.SelectTemplate(item, container);
    }

   
}
