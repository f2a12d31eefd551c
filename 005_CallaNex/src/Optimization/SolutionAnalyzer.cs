using NextDesignerAnalysis.Daylight;
using NextDesignerAnalysis.Enums;
using NextDesignerAnalysis.Interfaces;
using NextDesignerAnalysis.Obstructing;
using NextDesignerElements;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CallaNex.Optimization;

/// <summary>
/// Provides the neccesary functionality to perform analysis using the nextdesigner framework to a solution.
/// </summary>
public static class SolutionAnalyzer
{
    /// <summary>
    /// Models are classified by whether their Name contains these keys, so a model name must
    /// include one of them to be found.
    /// </summary>
    public static readonly string GeneratedBuildingsKey = "Generated";
    public static readonly string NeighboringBuildingsKey = "Neighbors";

    /// <summary>
    /// Perform analysis of daylight and obstruction for both the generated buildings and the neighboring buildings
    /// and store the analysis as a ResultModel in the solution.
    /// </summary>
    public static bool TryAnalyze(ref Solution solution, List<IAnalysis> analyses, out string analysisReport)
    {
        System.Text.StringBuilder reportString = new StringBuilder();

        // Analysis is refused unless there are masses, spaces and at least one analytic element,
        // because the empty placeholders below are cloned from that first element.
        if (solution.PhysicalModel.BuildingMasses.Count == 0 ||
            solution.PhysicalModel.SpaceMasses.Count == 0 ||
            solution.AnalyticModels == null ||
            solution.AnalyticModels.Count == 0 ||
            solution.AnalyticModels[0].AnalyticElements == null ||
            solution.AnalyticModels[0].AnalyticElements.Count == 0)
        {
            reportString.AppendLine("The current Solution has no Buildings or Spaces or AnalyticModels or AnalyticElements. Analysis is not possible.");
            analysisReport = reportString.ToString();
            return false;
        }

        // Define an empty daylight analysis and an empty obstruction analysis for the generated buildings.
        // We prefill each type of analysis for generated and neighboring buildings with an empty result, that will be potentially
        // overwritten in the upcoming foreach, if we find an analytic model for a daylight or obstruction analysis for generated or neighbor buildings.
        ResultModel[] analytics = new ResultModel[4];

        // Any element serves as a template for the placeholders; only its clone is used, never the
        // element itself.
        AnalyticElement anyAnalyticElement = solution.AnalyticModels[0].AnalyticElements[0];

        // The slot order is fixed (0 daylight generated, 1 obstruction generated, 2 daylight
        // neighbours, 3 obstruction neighbours), and ResultModels keeps this order.
        analytics[0] = CreateEmptyResultModel(anyAnalyticElement, "daylight for generated buildings");
        analytics[1] = CreateEmptyResultModel(anyAnalyticElement, "obstruction for generated buildings");
        analytics[2] = CreateEmptyResultModel(anyAnalyticElement, "daylight for neighboring buildings");
        analytics[3] = CreateEmptyResultModel(anyAnalyticElement, "obstruction for neighboring buildings");

        // Iterate trough the AnalyticModels, and replace the Empty results as needed.
        foreach (AnalyticModel model in solution.AnalyticModels)
        {
            // These checks are not exclusive; a model registered for both analyses fills both
            // slots of its group.
            if (IsAnalyticModelForDaylightGenerated(model))
            {
                if (TryGetDaylightCustomAnalysis(analyses, out var daylightAnalysis))
                {
                    // When several models match the same slot, the last one in AnalyticModels
                    // wins.
                    analytics[0] = daylightAnalysis.Analyze(model, AnalysisType.Rapid);
                    reportString.AppendLine("Successfully analyzed daylight conditions for the generated buildings.");
                }
                else
                {
                    // If the matching analysis is missing from the list, the placeholder is kept
                    // and TryAnalyze still returns true.
                    reportString.AppendLine("Unable to analyze daylight conditions for the generated buildings.");
                }
            }
            if (IsAnalyticModelForObstructionGenerated(model))
            {
                if (TryGetObstructingPL23Analysis(analyses, out var obstructionAnalysis))
                {
                    analytics[1] = obstructionAnalysis.Analyze(model, AnalysisType.Rapid);
                    reportString.AppendLine("Successfully analyzed obstruction conditions for the generated buildings.");
                }
                else
                {
                    reportString.AppendLine("Unable to analyze obstruction conditions for the generated buildings.");
                }
            }
            if (IsAnalyticModelForDaylightNeighbors(model))
            {
                if (TryGetDaylightCustomAnalysis(analyses, out var daylightAnalysis))
                {
                    analytics[2] = daylightAnalysis.Analyze(model, AnalysisType.Rapid);
                    reportString.AppendLine("Successfully analyzed daylight conditions for the neighboring buildings.");
                }
                else
                {
                    reportString.AppendLine("Unable to analyze daylight conditions for the neighboring buildings.");
                }
            }
            if (IsAnalyticModelForObstructionNeighbors(model))
            {
                if (TryGetObstructingPL23Analysis(analyses, out var obstructionAnalysis))
                {
                    analytics[3] = obstructionAnalysis.Analyze(model, AnalysisType.Rapid);
                    reportString.AppendLine("Successfully analyzed obstruction conditions for the neighboring buildings.");
                }
                else
                {
                    reportString.AppendLine("Unable to analyze obstruction conditions for the neighboring buildings.");
                }
            }
        }

        // Existing ResultModels are replaced in full, always by exactly four entries.
        solution.ResultModels = analytics.ToList();
        analysisReport = reportString.ToString();
        return true;
    }

    /// <summary>
    /// Returns the first matching instance, so later duplicates of the same type are ignored.
    /// </summary>
    private static bool TryGetDaylightCustomAnalysis(List<IAnalysis> analyses, out DaylightCustom daylightAnalysis)
    {
        foreach (IAnalysis analysis in analyses)
        {
            if (analysis is DaylightCustom)
            {
                daylightAnalysis = (DaylightCustom)analysis;
                return true;
            }
        }
        daylightAnalysis = null;
        return false;
    }

    private static bool TryGetObstructingPL23Analysis(List<IAnalysis> analyses, out ObstructingPL23 obstructionAnalysis)
    {
        foreach (IAnalysis analysis in analyses)
        {
            if (analysis is ObstructingPL23)
            {
                obstructionAnalysis = (ObstructingPL23)analysis;
                return true;
            }
        }
        obstructionAnalysis = null;
        return false;
    }

    /// <summary>
    /// Determines whether the specified AnalyticModel is of a Generated Analysis Type (and Daylight application).
    /// </summary>
    /// <param name="model">The analytic model to inspect.</param>
    /// <returns>True for daylight on generated buildings</returns>
    public static bool IsAnalyticModelForDaylightGenerated(AnalyticModel model)
    {
        if (model == null)
        {
            return false;
        }

        // The match is a substring test on the name and on the type names, so a name holding both
        // keys counts as both generated and neighbouring.
        if (model.Name.Contains(GeneratedBuildingsKey))
        {
            if (model.NamesOfAnalysesToBeUsed.Any(x => x.Contains(typeof(DaylightCustom).ToString())))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Determines whether the specified AnalyticModel is of a Generated Analysis Type (and obstruction application).
    /// </summary>
    /// <param name="model">The analytic model to inspect.</param>
    /// <returns>True for obstruction on generated buildings</returns>
    public static bool IsAnalyticModelForObstructionGenerated(AnalyticModel model)
    {
        if (model == null)
        {
            return false;
        }

        if (model.Name.Contains(GeneratedBuildingsKey))
        {
            if (model.NamesOfAnalysesToBeUsed.Any(x => x.Contains(typeof(ObstructingPL23).ToString())))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Determines whether the specified AnalyticModel is of a Neighbors Analysis Type (and Daylight application).
    /// </summary>
    /// <param name="model">The analytic model to inspect.</param>
    /// <returns>True for daylight on neighboring buildings</returns>
    public static bool IsAnalyticModelForDaylightNeighbors(AnalyticModel model)
    {
        if (model == null)
        {
            return false;
        }

        if (model.Name.Contains(NeighboringBuildingsKey))
        {
            if (model.NamesOfAnalysesToBeUsed.Any(x => x.Contains(typeof(DaylightCustom).ToString())))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Determines whether the specified AnalyticModel is of a Neighbors Analysis Type (and obstruction application).
    /// </summary>
    /// <param name="model">The analytic model to inspect.</param>
    /// <returns>True for obstruction on neighboring buildings</returns>
    public static bool IsAnalyticModelForObstructionNeighbors(AnalyticModel model)
    {
        if (model == null)
        {
            return false;
        }

        if (model.Name.Contains(NeighboringBuildingsKey))
        {
            if (model.NamesOfAnalysesToBeUsed.Any(x => x.Contains(typeof(ObstructingPL23).ToString())))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Creates an empty result model for a given analytic element, to be used for analyses that are turned off (don't exist)
    /// </summary>
    private static ResultModel CreateEmptyResultModel(AnalyticElement anyAnalyticElement, string description)
    {
        // The clone decouples the placeholder from the live analytic element.
        var localElement = anyAnalyticElement.Clone(false);

        // Create the Result class with a single placeholder entry
        var emptyAnalysisResult = new NextDesignerMathematics.Optimization.Result(
            new SortedDictionary<string, double> { { "Empty - " + description, 1 } });

        var emptyResultConclusion = new NextDesignerElements.Enums.ResultConclusion();

        var emptyResultElement = new ResultElement(localElement, emptyAnalysisResult, emptyResultConclusion, null);

        // Empty GUIDs tell placeholder models apart from models produced by an analysis.
        return new ResultModel("Empty - " + description, new List<ResultElement>() { emptyResultElement }, Guid.Empty, Guid.Empty);
    }
}
