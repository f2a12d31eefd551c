using NextDesignerAnalysis.Daylight;
using NextDesignerAnalysis.Enums;
using NextDesignerAnalysis.Interfaces;
using NextDesignerAnalysis.Obstructing;
using NextDesignerElements;
using NextDesignerElements.Enums;
using NextDesignerGeometry.Enums;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Wrappers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CallaNex.Optimization;

/// <summary>
/// Provides the neccesary functionality to analyze a given solution for analyses involving neighboring buildings.
/// </summary>
public static class NeighborAnalyzer
{
    /// <summary>
    /// Create a single AnalyticModel that contains the surroundings of the building under study.
    /// This will be carried out for the input solution and for the resulting (optimized) solution.
    /// </summary>
    /// <returns>AnalyticModel</returns>
    public static AnalyticModel CreateAnalyticModel(Solution solution, bool includeGeneratedMasses)
    {
        //1. The meshes we will care about will be all the neighboring buildings (as AnalyticElements),
        //   we need to create daylight and obstruction for those.
        //   We also would like a way to distinguish whether this particular analytic model will need to be analyzed both for daylight and obstruction, or
        //   only for one of them. (defined by "NamesOfAnalysesToBeUsed")

        if (solution.Input.InputModel.NeighbourSamples != null && solution.Input.InputModel.NeighbourSamples.Count > 0)
        {
            //1.1 We need to create a sample analytic element for each of the provided samples 

            List<AnalyticElement> sampleAnalyticElements = new List<AnalyticElement>();
            // Each sample becomes one analytic element in the order given, so result element i
            // later lines up with NeighbourSamples[i].
            foreach (var sample in solution.Input.InputModel.NeighbourSamples)
            {
                sampleAnalyticElements.Add(sample.ToAnalyticElement());
            }

            //2. We need to compute the surroundings as meshes.
            List<Mesh> surroundingsMeshes = new List<Mesh>();

            // Terrain and surroundings are cloned so that building the analytic model never shares
            // mesh instances with the input model.
            if (solution.Input.InputModel.Terrain != null)
            {
                surroundingsMeshes.Add(solution.Input.InputModel.Terrain.Mesh.Clone());
            }

            if (solution.Input.InputModel.Surroundings != null)
            {
                foreach (var surrounding in solution.Input.InputModel.Surroundings)
                {
                    surroundingsMeshes.Add(surrounding.Mesh.Clone());
                }
            }

            // Generated masses are added only as obstructing meshes, never as analysed elements,
            // so the before and after models analyse the same samples.
            if (includeGeneratedMasses && solution.PhysicalModel != null && solution.PhysicalModel.BuildingMasses != null)
            {                
                foreach (var mass in solution.PhysicalModel.BuildingMasses)
                {
                    surroundingsMeshes.Add(mass.ToRenderMesh());
                }
            }

            //3. We create the analytic model that includes all the neighboring buildings as AnalyticElements, and also the surroundings as meshes.
            AnalyticModel neighborsModel = new AnalyticModel(sampleAnalyticElements, surroundingsMeshes)
            {
                Name = SolutionAnalyzer.NeighboringBuildingsKey + (includeGeneratedMasses ? " / after generation" : " / initial")
            };

            // Both analyses are always registered, even if one is turned off in ProjectData; the
            // comparison method checks those flags itself.
            neighborsModel.NamesOfAnalysesToBeUsed.Add(typeof(ObstructingPL23).ToString());         //Analyze obstruction
            neighborsModel.NamesOfAnalysesToBeUsed.Add(typeof(DaylightCustom).ToString());          //Analyze daylight

            return neighborsModel;
        }
        else
        {
            // With no neighbour samples there is nothing to analyse, and callers get null instead
            // of an empty model.
            return null;
        }
    }

    /// <summary>
    /// Carry out a comparison of the solution's analysis of neighboring buildings from the input to the final solution.
    /// </summary>
    public static bool TryCompareNeighborConditionsBeforeAndAfter(Solution solution, IAnalysis analysis, out NeighborResults analysisComparisonResults, out string analysisReport)
    {
        System.Text.StringBuilder reportString = new System.Text.StringBuilder();
        analysisComparisonResults = null;

        // These guards run before any model is built, because CreateAnalyticModel returns null
        // when no samples exist.
        if (solution.Input.InputModel.NeighbourSamples == null || solution.Input.InputModel.NeighbourSamples.Count == 0)
        {
            reportString.AppendLine("The current Solution has no NeighborSamples defined. Comparison is not possible.");
            analysisReport = reportString.ToString();
            return false;
        }

        // PhysicalModel and BuildingMasses are dereferenced here without a null check, so both
        // must be set by this point.
        if (solution.PhysicalModel.BuildingMasses.Count == 0)
        {
            reportString.AppendLine("The current Solution has no Buildings. Comparison is not possible.");
            analysisReport = reportString.ToString();
            return false;
        }

        // The analysis type must match an enabled ProjectData flag; any analysis that is neither
        // of these two types passes both checks.
        if (analysis is DaylightCustom && !solution.Input.ProjectData.AnalyzeDaylight)
        {
            reportString.AppendLine("Asked for daylight analysis for neighbors, but daylight analysis is turned off in the Solution's ProjectData.");
            analysisReport = reportString.ToString();
            return false;
        }
        if (analysis is ObstructingPL23 && !solution.Input.ProjectData.AnalyzeObstruction)
        {
            reportString.AppendLine("Asked for obstruction analysis for neighbors, but obstruction analysis is turned off in the Solution's ProjectData.");
            analysisReport = reportString.ToString();
            return false;
        }

        int sampleCount = solution.Input.InputModel.NeighbourSamples.Count;

        //1. Create AnalyticModels and determine analysis for each of them.
        AnalyticModel initialNeighborAnalyticModel = CreateAnalyticModel(solution, false);
        // The same solution is built twice: first without generated masses (initial), then with
        // them, so the only difference is the new buildings.
        AnalyticModel generatedNeighborAnalyticModel = CreateAnalyticModel(solution, true);

        //2. Analayze both the input and the resulting geometry.
        ResultModel analysisInitial = null;
        ResultModel analysisFinal = null;

        // Both runs use the same analysis instance, so the two results are directly comparable.
        analysisInitial = analysis.Analyze(initialNeighborAnalyticModel, AnalysisType.WithRayResults);
        analysisFinal = analysis.Analyze(generatedNeighborAnalyticModel, AnalysisType.WithRayResults);

        reportString.AppendLine($"Successfully analyzed {analysis} for the neighboring buildings.");


        //3. Compare results from pre and post generation:
        analysisComparisonResults = new NeighborResults(sampleCount);

        // Indexing assumes each ResultModel holds at least sampleCount elements in sample order;
        // fewer elements would throw here.
        for (int i = 0; i < sampleCount; i++)
        {
            analysisComparisonResults.ConclusionsInitial[i] = analysisInitial.ResultElements[i].ResultConclusion;
            analysisComparisonResults.ConclusionsFinal[i] = analysisFinal.ResultElements[i].ResultConclusion;
            // Only unblocked rays (state Miss) count; for a sample with 10 rays of which 4 are
            // Miss, the stored value is 4.
            analysisComparisonResults.RaysPassedInitial[i] = analysisInitial.ResultElements[i].RayResults.Count(ray => ray.State == RayResultState.Miss);
            analysisComparisonResults.RaysPassedFinal[i] = analysisFinal.ResultElements[i].RayResults.Count(ray => ray.State == RayResultState.Miss);
        }

        //4. Write report.
        analysisReport = reportString.ToString();
        return true;
    }

}

/// <summary>
/// Stores analysis results for comparison of predefined neighbors by storing number of rays passed and conclusions.
/// </summary>
public class NeighborResults
{
    /// <summary>
    /// All four arrays have length sampleCount and share the sample index, so entry i in every
    /// array refers to the same neighbour.
    /// </summary>
    public ResultConclusion[] ConclusionsInitial { get; private set; }
    public ResultConclusion[] ConclusionsFinal { get; private set; }
    public int[] RaysPassedInitial { get; private set; }
    public int[] RaysPassedFinal { get; private set; }

    public NeighborResults(int sampleCount)
    {
        ConclusionsInitial = new ResultConclusion[sampleCount];
        ConclusionsFinal = new ResultConclusion[sampleCount];
        RaysPassedInitial = new int[sampleCount];
        RaysPassedFinal = new int[sampleCount];
    }
}
