/*
 * Drives an optimization of house layouts over a set of variable parameters. A zone solver built
 * from the base solution, the parameter list and the optimization settings form a prototype
 * chromosome, and a dynamic population made from it is started and stopped on request. The
 * prototype and population are built only in Reset, so changes to VariableParameters or
 * OptimizationSettings take effect after Reset. Results are pulled from the population on demand,
 * tagged with the names and Guids of the variable parameters, and can be filtered against
 * solutions the caller already holds.
 */
using CallaNex.Config;
using CallaNex.Config.Settings;
using CallaNex.Optimization;
using CallaNex.Optimization.Main;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CallaNex.Solvers.Houses
{
    public class SiteSolver_Houses_Dynamic
    {
        #region properties

        public OptimizationSettings OptimizationSettings { get; set; } = new OptimizationSettings();

        public bool IsRunning { get; private set; } = false;

        SolutionChromosome_Houses _prototype;
        public List<Parameter> VariableParameters { get; set; } = new List<Parameter>();
        DynamicPopulationAsync_Houses<SolutionChromosome_Houses> _population;

        public ZoneSolver_Houses BaseSolver;

        /// <summary>
        /// Cached solver report.
        /// </summary>
        public string SolverReport { get; private set; } = string.Empty;

        #endregion

        #region constructors

        public SiteSolver_Houses_Dynamic(
            Solution_Houses baseSolution,
            OptimizationSettings optimizationSettings)
        {
            BaseSolver = new ZoneSolver_Houses(baseSolution);
            // The solver keeps the value returned by CloneOptimizationSettings, not the caller's
            // object.
            OptimizationSettings = optimizationSettings.CloneOptimizationSettings();

            VariableParameters = SelectDefaultVariableParameters();
            Reset();
        }

        public SiteSolver_Houses_Dynamic(
            Solution_Houses baseSolution,
            ParcelSettings parcelSettings,
            HousesSettings singleFamilySettings,
            OptimizationSettings optimizationSettings,
            List<Parameter> variableParameters
            )
        {
            BaseSolver = new ZoneSolver_Houses(baseSolution);
            BaseSolver.OverwriteParcelSettings(parcelSettings);
            BaseSolver.OverwriteSingleFamilySettings(singleFamilySettings);
            OptimizationSettings = optimizationSettings.CloneOptimizationSettings();

            // A null or empty list falls back to the nine default parcel parameters.
            if (variableParameters is null || variableParameters.Count < 1)
                variableParameters = SelectDefaultVariableParameters();
            VariableParameters = variableParameters;

            Reset();
        }

        /// <summary>
        /// Values come from ParcelSettings.GetDefault(), not from BaseSolver.ParcelSettings, so
        /// overwritten parcel settings do not change the Parameter objects listed here.
        /// </summary>
        private List<Parameter> SelectDefaultVariableParameters()
        {
            var defaultValues = ParcelSettings.GetDefault();
            return new List<Parameter>()
            {
                defaultValues.ParcelWidth,
                defaultValues.ParcelLength,
                defaultValues.ParcelAreaMinimum,
                defaultValues.ParcelAreaMaximum,
                defaultValues.ParcelDivisionAngleDeviation,
                defaultValues.ParcelDivisionAngle,
                defaultValues.ParcelGridShiftX,
                defaultValues.ParcelGridShiftY,
                defaultValues.StreetWidth
            };
        }

        #endregion

        #region methods (running solution)

        public void Reset()
        {
            // The old population is stopped before it is replaced, so it does not keep running
            // unreferenced.
            if (!(_population is null))
                _population.Stop();

            IsRunning = false;

            SolverReport = "";

            // The prototype captures the current BaseSolver, VariableParameters and
            // OptimizationSettings, and the new population is built from it.
            _prototype = new SolutionChromosome_Houses(BaseSolver, VariableParameters, OptimizationSettings);
            _population = new DynamicPopulationAsync_Houses<SolutionChromosome_Houses>(_prototype, OptimizationSettings);
        }

        public void StartSolving(
            IProgress<OptimizationProgressHouses> progress,
            int degreeOfParallelism = -1,
            CancellationTokenSource cancellationTokenSource = null)
        {
            // If no population exists, one is made from the current prototype before Run is
            // called.
            if (_population is null)
            {
                _population = new DynamicPopulationAsync_Houses<SolutionChromosome_Houses>(_prototype, OptimizationSettings);
            }

            IsRunning = true;
            _population.Run(progress, degreeOfParallelism, cancellationTokenSource);
        }

        public void StopSolving()
        {
            if (_population is null)
                return;

            // With no population the call returns early and IsRunning keeps its value.
            IsRunning = false;
            _population.Stop();
        }

        public List<Solution_Houses> GetInvalidSolutions()
        {
            var invalidSolutions = _population.GetInvalidSolutions();
            // write the variable names to the solutions,
            // so we can access it later inside grasshopper
            for (int i = 0; i < invalidSolutions.Count; i++)
            {
                var solution = invalidSolutions[i];
                AppendSettingsToSolution(ref solution);
                invalidSolutions[i] = solution;
            }
            return _population.GetInvalidSolutions();
        }

        public List<Solution_Houses> GetResults(
            out List<(bool, string, string, string)> solutionData)
        {
            // An empty list of loaded Guids keeps every ready solution.
            return GetResults(new List<Guid>(), out solutionData);
        }

        public List<Solution_Houses> GetResults(
            List<Guid> alreadyLoadedSolutions,
            out List<(bool, string, string, string)> solutionData)
        {
            if (_population is null)
            {
                solutionData = new List<(bool, string, string, string)>();
                return new List<Solution_Houses>();
            }

            // solutionData lines up with the ready chromosomes by index and is filtered by Guid
            // together with the solutions below.
            var chromosomes = _population.GetReadySolutions();
            // Each tuple holds validity, report, the chromosome's text and its objectives joined
            // by newlines.
            solutionData = chromosomes.Select(
                c => (c.IsValidSolution,
                c.Report,
                c.ToString(),
                string.Join("\n", c.Objectives.Select(o => o.ToString()))
                )).ToList();
            var solutions = chromosomes.Select(c => c.Solution).ToList();
            // write the variable names to the solutions,
            // so we can access it later inside grasshopper
            for (int i = 0; i < solutions.Count; i++)
            {
                var solution = solutions[i];
                AppendSettingsToSolution(ref solution);
                solutions[i] = solution;
            }
            // keep[i] is false when the i-th solution's Guid is already loaded, and the same mask
            // filters both lists so they stay aligned. For example, three ready solutions with the
            // second already loaded leave items 0 and 2 in each.
            var keep = solutions.Select(solution => !alreadyLoadedSolutions.Contains(solution.Guid)).ToList();
            solutionData = solutionData.Where((d, i) => keep[i]).ToList();
            return solutions
                .Where((solution, i) => keep[i])
                .ToList();
        }

        /// <summary>
        /// Both entries are created if missing and then overwritten, so repeated calls replace
        /// rather than append. Line k of the names entry and line k of the Guids entry describe the
        /// same parameter.
        /// </summary>
        private void AppendSettingsToSolution(ref Solution_Houses solution)
        {
            var keyNames = $"VariableParametersNames";
            var keyGuids = $"VariableParametersGuids";
            if (!solution.Data.ContainsKey(keyNames))
                solution.Data.Add(keyNames, "");
            if (!solution.Data.ContainsKey(keyGuids))
                solution.Data.Add(keyGuids, "");

            solution.Data[keyNames] = string.Join(
                "\n", VariableParameters.Select(p => p.ShortName));
            solution.Data[keyGuids] = string.Join(
                "\n", VariableParameters.Select(p => p.Guid));
        }
        #endregion
    }
}
