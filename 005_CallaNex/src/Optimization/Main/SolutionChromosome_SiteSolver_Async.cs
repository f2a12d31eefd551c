/*
 * Wraps a multi-zone site solver as a chromosome for a genetic optimizer. For each partial solver
 * it picks the variable building, parcel and rail parameters whose Guid is in the given list.
 * Genes are built per solver with the suffix /Solver_i or, when gene sharing is on and bounds
 * match across every solver, once with the suffix /Common. Evaluate reads the genes back into
 * every partial solver, solves from parcels at the chosen fine-tuning stage and lets
 * SolutionEvaluator compute the objectives and validity. Reports collect in a builder and are
 * copied into the merged solution's Data, and a building bitmask is taken from each successful
 * solve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using NextDesignerElements;
using CallaNex.Config;
using CallaNex.Config.Settings;
using CallaNex.Extensions;
using CallaNex.Optimization.Elements;
using CallaNex.Optimization.Enums;
using CallaNex.Solvers;
using static CallaNex.Solvers.BuildingZoneSolver;
using CallaNex.Solvers.Experimental;
using CallaNex.Solvers.Houses;
using NextDesignerGeometry;
using NextDesignerGeometry.Geometry;

namespace CallaNex.Optimization.Main
{
    public class SolutionChromosome_SiteSolver_Async : ChromosomeBase
    {
        public enum OptimizationPreset { A = 0, B = 1, C = 2, D = 3 }
        #region Private

        private int _initializationSeed;
        /// <summary>
        /// Replaced with an empty builder at the start of each Evaluate; RecalculateObjectives
        /// appends to it.
        /// </summary>
        private StringBuilder _reportBuilder = new StringBuilder();
        /// <summary>
        /// Copy of the constructor's list; only the Guids are read, to pick matching parameters
        /// from each partial solver's settings.
        /// </summary>
        private List<Parameter> _variableParameterList = new List<Parameter>();

        #endregion

        #region Public

        public SiteSolver Solver { get; private set; }
        public Solution MergedSolution { get; private set; } = new Solution();

        public string Report
        {
            get => _reportBuilder.ToString();
        }

        public override bool IsValidSolution { get; set; }
        public override bool IsEvaluated { get; set; }
        public OptimizationPreset Preset { get; set; }
        public FineTuningStage FineTuningStage { get; set; }
        /// <summary>
        /// Set once in the constructor, true when GeneSharingStrategy is above zero; CreateGenes
        /// makes /Common genes only when it is true.
        /// </summary>
        public bool GeneSharing { get; }
        public bool PenalizeOutsideBuildings { get; set; }

        /// <summary>
        /// Replaced after each successful solve; Clone copies the array so clones never share it
        /// with the original.
        /// </summary>
        public bool[] SolutionBitMask { get; set; } = new bool[1];
        /// <summary>
        /// Spacing passed to Prototypes.GenerateBuildingBitmask when the bitmask is rebuilt after a
        /// solve.
        /// </summary>
        public double SimilaritySamplingSpacing { get; set; } = 1;
        public int ClusterIndex { get; set; } = -1;

        /// <summary>
        /// Keys for entries in MergedSolution.Data; the validity entry holds "True" or "False".
        /// </summary>
        public string ChromosomeEvaluationReportKey { get => "Evaluation_report"; }
        public string OtherExceptionsReportKey { get => "Exceptions_report"; }
        public string ChromosomeSolutionValidationKey { get => "Evaluation_isValid"; }

        public OptimizationSettings OptimizationSettings { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Throws ArgumentNullException for a null solver or a null or empty parameter list, and
        /// keeps solver.GetClonedEmpty(true) instead of the passed instance.
        /// </summary>
        public SolutionChromosome_SiteSolver_Async(SiteSolver solver, List<Parameter> variableParameters, OptimizationSettings optimizationSettings) : base((int)optimizationSettings.Seed)
        {
            if (solver == null)
            {
                throw new ArgumentNullException("solver", "SiteSolver cannot be null.");
            }
            else
            {
                Solver = solver.GetClonedEmpty(true);
            }

            if (variableParameters == null || variableParameters.Count < 1)
            {
                throw new ArgumentNullException("variableParameters", "Variable parameter list cannot be null nor empty.");
            }

            OptimizationSettings = optimizationSettings;
            _initializationSeed = (int)optimizationSettings.Seed;
            // The fine-tuning stage is read from the settings once here and passed to every later
            // solve.
            FineTuningStage = (FineTuningStage)optimizationSettings.FineTuningStage.Value;
            GeneSharing = (int)optimizationSettings.GeneSharingStrategy > 0;
            _variableParameterList = new List<Parameter>(variableParameters);
            SolutionBitMask = new bool[1];
        }

        #endregion

        #region Overriden

        public override ChromosomeBase Clone(bool cloneSolution = true)
        {
            // base.Clone is always asked for the full copy; the branches then decide whether
            // solver, solution, flags, report and bitmask are copied or reset.
            var clone = (SolutionChromosome_SiteSolver_Async)base.Clone(true);

            if (cloneSolution)
            {
                clone.Solver = Solver.GetCloned(true);
                clone.MergedSolution = MergedSolution.GetCloned(false);
                clone.IsEvaluated = IsEvaluated;
                clone.IsValidSolution = IsValidSolution;
                clone._reportBuilder = new StringBuilder(Report);

                // The bitmask is copied element by element so that later changes to either
                // chromosome's array do not reach the other.
                var bitmask = new bool[SolutionBitMask.Length];
                Array.Copy(SolutionBitMask, bitmask, SolutionBitMask.Length);
                clone.SolutionBitMask = bitmask;
            }
            else
            {
                // Without the solution the clone gets an empty solver, an empty merged Solution,
                // cleared flags and a one-element bitmask, and must be evaluated again.
                clone.Solver = Solver.GetClonedEmpty(true);
                clone.MergedSolution = new NextDesignerElements.Solution();
                clone.IsEvaluated = false;
                clone.IsValidSolution = false;
                clone._reportBuilder = new StringBuilder();
                clone.SolutionBitMask = new bool[1];
            }

            return clone;
        }

        /// <summary>
        /// Collects the building settings first, then parcel, then rail, for the partial solver at
        /// solverIndex, and keeps those whose Guid is in selectedParameters. The order follows the
        /// settings, which CreateGenes relies on to line parameters up by index across solvers.
        /// </summary>
        private List<Parameter> SelectSolverVariableParameters(List<Parameter> selectedParameters, int solverIndex = 0)
        {
            List<Parameter> parameters = new List<Parameter>();

            //Collect only parameters that are actually variable
            parameters.AddRange(Solver.PartialSolvers[solverIndex].BuildingSettings.GetParameters().Where(p => p is ParameterContinuousVariable || p is ParameterDiscreteVariable));
            parameters.AddRange(Solver.PartialSolvers[solverIndex].ParcelSettings.GetParameters().Where(p => p is ParameterContinuousVariable || p is ParameterDiscreteVariable));
            parameters.AddRange(Solver.PartialSolvers[solverIndex].RailSettings.GetParameters().Where(p => p is ParameterContinuousVariable || p is ParameterDiscreteVariable));
            return parameters.Where(p => selectedParameters.Any(sP => sP.Guid == p.Guid)).ToList();
        }

        /// <summary>
        /// Index 2 gives "/Solver_2"; the suffix keeps gene names distinct between partial solvers.
        /// </summary>
        private string SolverSuffix(int index) => $"/Solver_{index}";

        private string CommonSuffix() => $"/Common";

        /// <summary>
        /// A solver-specific gene is tried before a common one; a parameter with neither keeps its
        /// current Value, and discrete values are truncated by the int cast.
        /// </summary>
        private List<Parameter> GetParametersFromGenes(int partialSolverIndex)
        {
            List<Parameter> parameters = SelectSolverVariableParameters(_variableParameterList, partialSolverIndex);

            for (int i = 0; i < parameters.Count; i++)
            {
                //In the soultion, suffix identifies the partial solver, while "/Common" indicates shared ones
                if (TryGetGeneByName(parameters[i].ShortName + SolverSuffix(partialSolverIndex), out Gene gene) ||
                    TryGetGeneByName(parameters[i].ShortName + CommonSuffix(), out gene))
                {
                    if (parameters[i] is ParameterContinuousVariable pV)
                    {
                        pV.Value = gene.RealValue;
                        parameters[i] = pV;
                    }
                    else if (parameters[i] is ParameterDiscreteVariable pI)
                    {
                        pI.Value = (int)gene.RealValue;
                        parameters[i] = pI;
                    }
                }
            }


            return parameters;
        }

        protected override Gene[] CreateGenes()
        {
            var rand = new OptimizationUtility(InitializationSeed);
            var genes = new List<Gene>();

            // One filtered parameter list per partial solver, all taken from the same
            // variable-parameter selection.
            var selectedParameters = new List<Parameter>[Solver.PartialSolvers.Count];

            for (int i = 0; i < Solver.PartialSolvers.Count; i++)
            {
                selectedParameters[i] = SelectSolverVariableParameters(_variableParameterList, i);
            }

            // Only parameters found in the solvers' settings are walked; a Guid with no match
            // there gets no gene.
            var parameterCount = selectedParameters.Length == 0 ? 0 : selectedParameters.Min(s => s.Count);
            // Only the first parameterCount entries of each solver's list are used, the length of
            // the shortest list: lists of 5, 5 and 4 use indices 0 to 3. With no partial solvers
            // the count is 0 and the empty-genes check below throws.
            var parameterMatches = new List<Parameter>[parameterCount];

            //Gather possible matches for each parameter
            //If they are the same, assume a common parameter
            for (int i = 0; i < parameterCount; i++)
            {
                parameterMatches[i] = new List<Parameter>();

                for (int j = 0; j < Solver.PartialSolvers.Count; j++)
                {
                    // Assumes every partial solver returns its selected parameters in the same
                    // order, so index i names the same parameter in each solver.
                    parameterMatches[i].Add(selectedParameters[j][i]);
                }
            }

            for (int i = 0; i < parameterCount; i++)
            {
                //Flags if all parameters across solver configurations are the same (indicates a "common" parameter)
                bool isSameAcrossConfigurations = true;
                // Bounds are compared with exact double equality through Distinct: lower bounds
                // 0,0,0 with upper bounds 10,10,10 mark the parameter common, while upper bounds
                // 10,10,12 do not. The casts hold because the selection keeps only the two
                // variable types.
                isSameAcrossConfigurations &= parameterMatches[i].Select(p => p is ParameterContinuousVariable
                    ? ((ParameterContinuousVariable)p).LowerBound
                    : ((ParameterDiscreteVariable)p).LowerBound).Distinct().Count() == 1;
                isSameAcrossConfigurations &= parameterMatches[i].Select(p => p is ParameterContinuousVariable
                ? ((ParameterContinuousVariable)p).UpperBound
                : ((ParameterDiscreteVariable)p).UpperBound).Distinct().Count() == 1;

                // Without sharing, or when bounds differ, each solver gets its own gene: three
                // solvers give Name/Solver_0, Name/Solver_1 and Name/Solver_2. Each is skipped on
                // its own if its bounds are equal.
                if (!GeneSharing || !isSameAcrossConfigurations)
                {
                    for (int j = 0; j < Solver.PartialSolvers.Count; j++)
                    {
                        var p = parameterMatches[i][j];

                        if (p is ParameterContinuousVariable cP)
                        {
                            if (Math.Abs(cP.LowerBound - cP.UpperBound) <= double.Epsilon)
                            {
                                continue;
                            }

                            genes.Add(new Gene(cP.ShortName + SolverSuffix(j), cP.LowerBound, cP.UpperBound, GeneType.Continuous, rand.NextRandomInteger()));
                        }

                        if (p is ParameterDiscreteVariable dP)
                        {
                            if (Math.Abs(dP.LowerBound - dP.UpperBound) <= double.Epsilon)
                            {
                                continue;
                            }

                            genes.Add(new Gene(dP.ShortName + SolverSuffix(j), dP.LowerBound, dP.UpperBound, GeneType.Discrete, rand.NextRandomInteger()));
                        }
                    }
                }
                else
                {
                    // In the shared case the first solver's parameter stands for all of them and a
                    // single Name/Common gene is made; equal bounds skip it, so no solver gets a
                    // gene for it.
                    var p = parameterMatches[i][0];

                    if (p is ParameterContinuousVariable cP)
                    {
                        if (Math.Abs(cP.LowerBound - cP.UpperBound) <= double.Epsilon)
                        {
                            continue;
                        }

                        genes.Add(new Gene(cP.ShortName + CommonSuffix(), cP.LowerBound, cP.UpperBound, GeneType.Continuous, rand.NextRandomInteger()));
                    }

                    if (p is ParameterDiscreteVariable dP)
                    {
                        if (Math.Abs(dP.LowerBound - dP.UpperBound) <= double.Epsilon)
                        {
                            continue;
                        }

                        genes.Add(new Gene(dP.ShortName + CommonSuffix(), dP.LowerBound, dP.UpperBound, GeneType.Discrete, rand.NextRandomInteger()));
                    }
                }
            }

            if (genes.Count < 1)
            {
                throw new InvalidOperationException("No variable parameters selected for optimization / random generation");
            }

            return genes.ToArray();
        }

        protected override Objective[] CreateObjectives()
        {
            return SolutionEvaluator.CreateObjectives(OptimizationSettings);
        }

        public override void Evaluate()
        {
            {
                Objectives[0].Value = double.MaxValue;

                // Objectives 1 and 2 are reset only when FitnessFunction's value is not 3; in that
                // case Objectives must hold at least three entries, or the indexing throws.
                if (OptimizationSettings.FitnessFunction.Value != 3)
                {
                    Objectives[1].Value = double.MaxValue;
                    Objectives[2].Value = double.MaxValue;
                }

                IsValidSolution = true;
                IsEvaluated = true;
                _reportBuilder = new StringBuilder();

                //Update the parameters for every partial solver
                for (int i = 0; i < Solver.PartialSolvers.Count; i++)
                {
                    var parameters = GetParametersFromGenes(i);

                    foreach (var p in parameters)
                    {
                        // A rejected parameter aborts the evaluation before solving and names the
                        // partial solver index in the message.
                        if (!Solver.TrySetParameter(p, i))
                        {
                            throw new InvalidOperationException($"Unable to set parameter: \"{p}\" in BuildZone [{i}].");
                        }
                    }
                }

                // Solves from the parcel stage at the chromosome's FineTuningStage. On failure the
                // method returns early, so MergedSolution, SolutionBitMask and the Data entries
                // keep their earlier values and only Report records the failure.
                if (!Solver.TrySolveFrom(SolutionStartingPoint.Parcels, FineTuningStage, out var solution, out var report, true))
                {
                    IsValidSolution = false;

                    _reportBuilder.Append(report);
                    _reportBuilder.AppendLine("Solution failed.");
                    return;
                }
                else
                {
                    _reportBuilder.Append(report);
                    MergedSolution = solution;
                    // The bitmask is rebuilt from the new merged solution at
                    // SimilaritySamplingSpacing; the extra out value is discarded.
                    SolutionBitMask = Prototypes.GenerateBuildingBitmask(MergedSolution, SimilaritySamplingSpacing, out _);

                    //Evaluate objectives and save instance
                    RecalculateObjectives();

                }

                //Copy solution's report to a chromosome specific key-value pair inside the solution itself
                //This is to access the report afterwards, when all chromosomes have finished evaluation
                if (!MergedSolution.Data.ContainsKey(ChromosomeEvaluationReportKey))
                    MergedSolution.Data.Add(ChromosomeEvaluationReportKey, "");
                // Written after RecalculateObjectives, so the entry also holds the evaluator's
                // report text.
                MergedSolution.Data[ChromosomeEvaluationReportKey] = _reportBuilder.ToString();

                if (!MergedSolution.Data.ContainsKey(ChromosomeSolutionValidationKey))
                {
                    MergedSolution.Data.Add(ChromosomeSolutionValidationKey, "");
                }

                MergedSolution.Data[ChromosomeSolutionValidationKey] = IsValidSolution.ToString();
            }
        }

        #endregion

        #region Public

        /// <summary>
        /// Runs BuildingHeightOptimizer on the current merged solution with a fixed budget of 9 * 3
        /// * 3 and discards the amount it used. The cancellation token is passed through, the
        /// returned solution replaces MergedSolution, and the objectives are scored again. Report
        /// grows, but the Data report entry written by Evaluate is not refreshed here.
        /// </summary>
        public void OptimizeBuildingFloorCount(CancellationToken cancellationToken)
        {
            var wallet = 9 * 3 * 3;
            var optimizer = new BuildingHeightOptimizer(MergedSolution);

            MergedSolution = optimizer.Solve(wallet, out int usedWallet, cancellationToken);
            RecalculateObjectives();
        }

        public void AppendExternalExceptionsToReport(string exceptionDescription)
        {
            // Does nothing unless MergedSolution, its Input, PhysicalModel and Data are all
            // present; otherwise each call appends a new prefixed line to the same entry.
            if (MergedSolution == null || MergedSolution.Input == null || MergedSolution.PhysicalModel == null || MergedSolution.Data == null)
            {
                return;
            }

            if (!MergedSolution.Data.ContainsKey(OtherExceptionsReportKey))
            {
                MergedSolution.Data.Add(OtherExceptionsReportKey, "");
            }

            MergedSolution.Data[OtherExceptionsReportKey] += $"\nEXTERNAL EXCEPTION: " + exceptionDescription;
        }

        public void RecalculateObjectives()
        {
            var solution = MergedSolution;

            // The solution is passed by ref, and the instance the evaluator leaves there is stored
            // back into MergedSolution at the end.
            var objectives = SolutionEvaluator.EvaluateSolution(ref solution, OptimizationSettings, out bool isValid, out string report);

            // Walks the returned objectives by index and requires each name to match the one
            // already in place. The evaluator must therefore return them in the same order as
            // Objectives and no more of them; a name mismatch throws.
            for (int i = 0; i < objectives.Length; i++)
            {
                if (Objectives[i].Name != objectives[i].Name)
                {
                    throw new InvalidOperationException("Original and recalculated objectives don't match.");
                }

                Objectives[i] = objectives[i];
            }

            IsValidSolution = isValid;

            // Appends rather than resets, so after Evaluate the Report holds the solve report
            // followed by the evaluator's report.
            _reportBuilder.Append(report);
            MergedSolution = solution;
        }
        #endregion
    }
}
