/*
 * Runs a dynamic, asynchronous population optimization on top of one SiteSolver and returns the
 * solutions it finds. The constructors set up the base solver's settings, clone the optimization
 * settings and pick the varied parameters. They then call Reset, which builds a prototype
 * chromosome from that state and a new population around it. StartSolving and StopSolving drive
 * that population. GetResults and GetInvalidSolutions read its solutions and tag each with the
 * names and Guids of the varied parameters. Changes to BaseSolver, OptimizationSettings or
 * VariableParameters only reach the optimization after Reset runs again.
 */
using NextDesignerElements;
using CallaNex.Config;
using CallaNex.Config.Settings;
using CallaNex.Optimization.Elements;
using CallaNex.Optimization.Main;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IProgress = System.IProgress<CallaNex.Optimization.Elements.OptimizationProgress>;

namespace CallaNex.Solvers
{
    public class SiteSolver_Dynamic
    {
        #region FIELDS

        /// <summary>
        /// Captures BaseSolver, VariableParameters and OptimizationSettings as they were at the
        /// last Reset; it is the template the population is built from.
        /// </summary>
        private SolutionChromosome_SiteSolver_Async _prototype;
        /// <summary>
        /// Replaced on every Reset; StartSolving only creates one when this is null.
        /// </summary>
        private DynamicPopulationAsync<SolutionChromosome_SiteSolver_Async> _population;

        #endregion

        #region PROPERTIES

        public bool IsRunning { get; private set; }
        public string SolverReport { get; private set; } = string.Empty;

        /// <summary>
        /// The variant SiteSolver that is used.
        /// </summary>
        public SiteSolver BaseSolver;

        /// <summary>
        /// The optimization settings, such as the number of iteration, convergence criteria, fitness functions, etc.
        /// </summary>
        public OptimizationSettings OptimizationSettings { get; set; } = new OptimizationSettings();

        /// <summary>
        /// The list of parameters that are varied in the optimization.
        /// </summary>
        public List<Parameter> VariableParameters { get; set; } = new List<Parameter>();

        #endregion

        #region CONSTRUCTOR (Default)

        public SiteSolver_Dynamic(Solution baseSolution, OptimizationSettings optimizationSettings, bool trimTerrain = true, bool moveToOrigin = false)
        {
            BaseSolver = new SiteSolver(baseSolution, trimTerrain, moveToOrigin);
            BaseSolver.SetDefaultParametersFromProjectInput();
            // Cloned, so later edits to the caller's settings object do not change this solver's
            // run.
            OptimizationSettings = optimizationSettings.CloneOptimizationSettings();
            VariableParameters = SelectDefaultVariableParameters();
            Reset();
        }

        /// <summary>
        /// Overwrites the base solver's settings first, then derives default parameters, so those
        /// defaults reflect the supplied settings.
        /// </summary>
        public SiteSolver_Dynamic(Solution baseSolution, ProjectSettings projectSettings, ParcelSettings parcelSettings, RailSettings railSettings, BuildingSettings buildingSettings, ApartmentSettings apartmentSettings, OptimizationSettings optimizationSettings, List<Parameter> variableParameters, bool trimTerrain = true, bool moveToOrigin = false)
        {
            BaseSolver = new SiteSolver(baseSolution, trimTerrain, moveToOrigin);
            BaseSolver.OverwriteApartmentSettings(apartmentSettings);
            BaseSolver.OverwriteProjectSettings(projectSettings);
            BaseSolver.OverwriteRailSettings(railSettings);
            BaseSolver.OverwriteParcelSettings(parcelSettings);
            BaseSolver.OverwriteBuildingSettings(buildingSettings);
            BaseSolver.SetDefaultParametersFromProjectInput();
            OptimizationSettings = optimizationSettings.CloneOptimizationSettings();
            // A null or empty list falls back to the built-in default parameter set.
            if (variableParameters == null || variableParameters.Count < 1) variableParameters = SelectDefaultVariableParameters();
            VariableParameters = variableParameters;
            Reset();
        }

        #endregion

        #region METHODS

        /// <summary>
        /// Returns eight parameters taken from fresh default settings objects, not from the
        /// settings currently held by BaseSolver.
        /// </summary>
        private List<Parameter> SelectDefaultVariableParameters()
        {
            var defaultParcel = ParcelSettings.GetDefault();
            var defaultBuilding = BuildingSettings.GetDefault();

            return new List<Parameter>()
            {
                defaultParcel.ParcelWidth,
                defaultParcel.ParcelLength,
                defaultParcel.ParcelDivisionAngle,
                defaultParcel.ParcelGridShiftX,
                defaultParcel.ParcelGridShiftY,
                defaultParcel.StreetWidth,
                defaultBuilding.BuildingFloorCount,
                defaultBuilding.BuildingGapWidth,
            };
        }

        public void Reset()
        {
            // Halts any running population before its reference is replaced below.
            if (_population != null) _population.Stop();

            IsRunning = false;
            SolverReport = "";
            _prototype = new SolutionChromosome_SiteSolver_Async(BaseSolver, VariableParameters, OptimizationSettings);

            // Fitness function values below 4 are cast straight onto the preset enum, so a value
            // of 2 picks the preset whose underlying value is 2. A value of 4 or more, such as 7,
            // falls back to preset D.
            if (OptimizationSettings.FitnessFunction.Value < 4) _prototype.Preset = (SolutionChromosome_SiteSolver_Async.OptimizationPreset)OptimizationSettings.FitnessFunction.Value;
            else _prototype.Preset = SolutionChromosome_SiteSolver_Async.OptimizationPreset.D;
            _prototype.PenalizeOutsideBuildings = OptimizationSettings.PenalizeBuildingsOutsideBuildingZone;
            _prototype.SimilaritySamplingSpacing = OptimizationSettings.SimilaritySamplingSpacing;

            _population = new DynamicPopulationAsync<SolutionChromosome_SiteSolver_Async>(_prototype, OptimizationSettings);
        }

        public void StartSolving(IProgress progress, int degreeOfParallelism = -1, CancellationTokenSource cancellationTokenSource = null)
        {
            // Normally Reset has already created the population; this covers the case where none
            // exists.
            if (_population == null) _population = new DynamicPopulationAsync<SolutionChromosome_SiteSolver_Async>(_prototype, OptimizationSettings);
            IsRunning = true;
            // The parallelism degree and the optional cancellation source are passed through
            // unchanged, and the default of -1 is forwarded as is.
            _population.Run(progress, degreeOfParallelism, cancellationTokenSource);
        }

        public void StopSolving()
        {
            // Does nothing when no population exists.
            if (_population == null) return;
            IsRunning = false;
            _population.Stop();
        }

        /// <summary>
        /// Returns every invalid solution tagged with the parameter metadata, without the Guid
        /// filtering that GetResults applies.
        /// </summary>
        public List<Solution> GetInvalidSolutions()
        {
            var result = _population.GetInvalidSolutions();
            for (int k = 0; k < result.Count; k++)
            {
                var sol = result[k];
                // The slot is written back after the by-ref call, so any reassignment made through
                // ref ends up in the list.
                AppendSettingsToSolution(ref sol);
                result[k] = sol;
            }
            return result;
        }

        /// <summary>
        /// Passes an empty exclusion list, so nothing is filtered out.
        /// </summary>
        public List<Solution> GetResults(out List<(bool isValid, string report, string toString, string funcVals)> solutionData)
        {
            return GetResults(new List<System.Guid>(), out solutionData);
        }
        public List<Solution> GetResults(List<System.Guid> alreadyLoadedSolutions, out List<(bool isValid, string report, string toString, string funcVals)> solutionData)
        {
            if (_population == null)
            {
                solutionData = new List<(bool isValid, string report, string toString, string funcVals)>();
                return new List<Solution>();
            }
            var chromosomes = _population.GetReadySolutions();

            // Each entry lines up by index with the chromosome list before filtering, and is
            // filtered below together with the solutions.
            solutionData = chromosomes.Select(c => (c.IsValidSolution, c.Report, c.ToString(), string.Join("\n", c.Objectives.Select(o => o.ToString())))).ToList();

            // Takes one merged solution per chromosome, in the same order as solutionData.
            var results = chromosomes.Select(c => c.MergedSolution).ToList();
            for (int k = 0; k < results.Count; k++)
            {
                var sol = results[k];
                AppendSettingsToSolution(ref sol);
                results[k] = sol;
            }
            // Filtering by Guid happens after settings are appended, so already-loaded solutions
            // are still labelled but dropped here; solutionData is filtered the same way so it
            // stays aligned with the returned list.
            var keep = results.Select(solution => !alreadyLoadedSolutions.Contains(solution.Guid)).ToList();
            // The keep mask filters both lists by index. For example, with three results where
            // only the second Guid is already loaded, keep is [true, false, true], and both lists
            // return entries 0 and 2.
            solutionData = solutionData.Where((d, i) => keep[i]).ToList();
            return results.Where((solution, i) => keep[i]).ToList();
        }

        private void AppendSettingsToSolution(ref Solution solution)
        {
            // Fixed keys under which the parameter metadata is stored in the solution's Data
            // dictionary.
            string parNamesKey = "VariableParametersNames";
            string parGuidsKey = "VariableParametersGuids";

            //Set keys if not available
            if (!solution.Data.ContainsKey(parNamesKey)) solution.Data.Add(parNamesKey, "");
            if (!solution.Data.ContainsKey(parGuidsKey)) solution.Data.Add(parGuidsKey, "");

            // Values are newline-joined, so parameters with short names A and B give "A\nB". Each
            // call overwrites the old value, so repeated calls do not add to it.
            solution.Data[parNamesKey] = string.Join("\n", VariableParameters.Select(p => p.ShortName));
            solution.Data[parGuidsKey] = string.Join("\n", VariableParameters.Select(p => p.Guid));
        }

        #endregion

    }
}
