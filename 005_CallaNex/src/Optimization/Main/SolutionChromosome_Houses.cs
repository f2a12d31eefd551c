/*
 * Wraps a houses zone solver as a chromosome for a genetic optimizer. Each variable
 * parcel-settings parameter whose Guid appears in the given list becomes a gene named by its
 * ShortName. Evaluate writes the gene values back into the chromosome's own solver copy, solves it
 * and scores the result by total house area. CreateGenes and GetParametersFromGenes both rebuild
 * the same filtered list through SelectSolverVariableParameters, so genes and parameters meet only
 * by ShortName. The solve report is kept in a builder, then copied with the validity flag into the
 * solution's Data dictionary so it can be read after evaluation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CallaNex.Config;
using CallaNex.Config.Settings;
using CallaNex.Optimization.Elements;
using CallaNex.Optimization.Enums;
using CallaNex.Solvers.Houses;
using NextDesignerGeometry;
using NextDesignerGeometry.Geometry;

namespace CallaNex.Optimization.Main
{
    public class SolutionChromosome_Houses : ChromosomeBase
    {
        public enum OptimizationPreset { A = 0, B = 1, C = 2, D = 3 }
        #region Private

        private int _initializationSeed;
        /// <summary>
        /// Replaced with an empty builder at the start of each Evaluate, so Report holds only the
        /// text of the latest evaluation.
        /// </summary>
        private StringBuilder _reportBuilder = new StringBuilder();
        /// <summary>
        /// Copy of the constructor's list; only each entry's Guid is read, to pick the matching
        /// parameters from the solver's parcel settings.
        /// </summary>
        private List<Parameter> _variableParameterList = new List<Parameter>();

        #endregion

        #region Public

        public ZoneSolver_Houses Solver { get; private set; }
        public Solution_Houses Solution { get; private set; } = new Solution_Houses();

        public string Report
        {
            get => _reportBuilder.ToString();
        }

        public override bool IsValidSolution { get; set; }
        public override bool IsEvaluated { get; set; }

        /// <summary>
        /// Keys under which Evaluate and AppendExternalExceptionsToReport store text in
        /// Solution.Data; the validity entry holds bool.ToString(), that is "True" or "False".
        /// </summary>
        public string ChromosomeEvaluationReportKey { get => "Evaluation_report"; }
        public string OtherExceptionsReportKey { get => "Exceptions_report"; }
        public string ChromosomeSolutionValidationKey { get => "Evaluation_isValid"; }

        public OptimizationSettings OptimizationSettings { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Throws ArgumentNullException for a null solver or a null or empty parameter list, and
        /// stores solver.CloneEmpty(false) rather than the solver that was passed in.
        /// </summary>
        public SolutionChromosome_Houses(ZoneSolver_Houses solver, List<Parameter> variableParameters, OptimizationSettings optimizationSettings) : base((int)optimizationSettings.Seed)
        {
            if (solver == null)
            {
                throw new ArgumentNullException("solver", "SiteSolver cannot be null.");
            }
            else
            {
                Solver = solver.CloneEmpty(false);
            }

            if (variableParameters == null || variableParameters.Count < 1)
            {
                throw new ArgumentNullException("variableParameters", "Variable parameter list cannot be null nor empty.");
            }

            OptimizationSettings = optimizationSettings;
            _initializationSeed = (int)optimizationSettings.Seed;
            _variableParameterList = new List<Parameter>(variableParameters);
        }

        #endregion

        #region Overriden

        public override ChromosomeBase Clone(bool cloneSolution = true)
        {
            // base.Clone is always asked for the full copy; the branches below then replace the
            // solver, solution, flags and report according to cloneSolution.
            var clone = (SolutionChromosome_Houses)base.Clone(true);

            if (cloneSolution)
            {
                clone.Solver = Solver.Clone(false);
                clone.Solution = Solution?.Clone();
                clone.IsEvaluated = IsEvaluated;
                clone.IsValidSolution = IsValidSolution;
                clone._reportBuilder = new StringBuilder(Report);
            }
            else
            {
                // Without the solution the clone gets an empty solver copy, a null Solution and
                // cleared flags, so it reads as not evaluated until Evaluate runs on it.
                clone.Solver = Solver.CloneEmpty(false);
                clone.Solution = null;
                clone.IsEvaluated = false;
                clone.IsValidSolution = false;
                clone._reportBuilder = new StringBuilder();
            }

            return clone;
        }

        /// <summary>
        /// The result keeps the order of the parcel settings, not of selectedParameters, and holds
        /// each matching setting once however often its Guid repeats: settings [a,b,c] and
        /// selection [c,a] give [a,c].
        /// </summary>
        private List<Parameter> SelectSolverVariableParameters(List<Parameter> selectedParameters)
        {
            List<Parameter> parameters = new List<Parameter>();

            //Collect only parameters that are actually variable
            parameters.AddRange(Solver.ParcelSettings.GetParameters().Where(p => p is ParameterContinuousVariable || p is ParameterDiscreteVariable));
            return parameters.Where(p => selectedParameters.Any(sP => sP.Guid == p.Guid)).ToList();
        }

        private List<Parameter> GetParametersFromGenes()
        {
            List<Parameter> parameters = SelectSolverVariableParameters(_variableParameterList);

            for (int i = 0; i < parameters.Count; i++)
            {
                // Genes carry the parameter's ShortName; a parameter with no gene, such as one
                // skipped in CreateGenes for equal bounds, is returned with the Value it already
                // has.
                if (TryGetGeneByName(parameters[i].ShortName, out Gene gene) ||
                    TryGetGeneByName(parameters[i].ShortName, out gene))
                {
                    if (parameters[i] is ParameterContinuousVariable pV)
                    {
                        pV.Value = gene.RealValue;
                        parameters[i] = pV;
                    }
                    else if (parameters[i] is ParameterDiscreteVariable pI)
                    {
                        // The int cast truncates toward zero, so a gene value of 3.9 sets the
                        // discrete parameter to 3.
                        pI.Value = (int)gene.RealValue;
                        parameters[i] = pI;
                    }
                }
            }

            return parameters;
        }

        protected override Gene[] CreateGenes()
        {
            // One integer is drawn per gene from a generator built on InitializationSeed and
            // handed to the Gene constructor.
            var rand = new OptimizationUtility(InitializationSeed);
            var genes = new List<Gene>();

            var selectedParameters = SelectSolverVariableParameters(_variableParameterList);

            // Walks only the parameters found in the parcel settings; a Guid with no match there
            // gets no gene.
            for (int i = 0; i < selectedParameters.Count; i++)
            {
                var p = selectedParameters[i];

                if (p is ParameterContinuousVariable cP)
                {
                    // Bounds that differ by at most double.Epsilon leave nothing to vary, so no
                    // gene is made and the parameter keeps its current value during evaluation.
                    if (Math.Abs(cP.LowerBound - cP.UpperBound) <= double.Epsilon)
                    {
                        continue;
                    }

                    genes.Add(new Gene(cP.ShortName, cP.LowerBound, cP.UpperBound, GeneType.Continuous, rand.NextRandomInteger()));
                }

                if (p is ParameterDiscreteVariable dP)
                {
                    if (Math.Abs(dP.LowerBound - dP.UpperBound) <= double.Epsilon)
                    {
                        continue;
                    }

                    genes.Add(new Gene(dP.ShortName, dP.LowerBound, dP.UpperBound, GeneType.Discrete, rand.NextRandomInteger()));
                }
            }

            // Throws when nothing is left to optimize, for example when every matched parameter
            // has equal bounds or no Guid matched the parcel settings.
            if (genes.Count < 1)
            {
                throw new InvalidOperationException("No variable parameters selected for optimization / random generation");
            }

            return genes.ToArray();
        }

        protected override Objective[] CreateObjectives()
        {
            // A single objective; RecalculateObjectives fills index 0.
            return new Objective[] {
                new Objective("Houses' total area", 0),
            };
        }

        public override void Evaluate()
        {
            {
                // Starts from double.MaxValue so a failed solve leaves that value; both flags
                // start true and IsValidSolution is lowered on failure.
                Objectives[0].Value = double.MaxValue;

                IsValidSolution = true;
                IsEvaluated = true;
                _reportBuilder = new StringBuilder();

                //Update the parameters
                var parameters = GetParametersFromGenes();

                foreach (var p in parameters)
                {
                    // Any parameter the solver rejects aborts the evaluation with
                    // InvalidOperationException before solving starts.
                    if (!Solver.TrySetParameter(p))
                    {
                        throw new InvalidOperationException($"Unable to set parameter: \"{p}\" in the Zone.");
                    }
                }

                // On failure the method returns early: Solution keeps its previous value and its
                // Data entries are not touched, so only Report records the failure.
                if (!Solver.TrySolveAll(out var solution, out var report, true))
                {
                    IsValidSolution = false;

                    _reportBuilder.Append(report);
                    _reportBuilder.AppendLine("Solution failed.");

                    return;
                }
                else
                {
                    Solution = solution;

                    //Evaluate objectives and save instance
                    RecalculateObjectives();
                }

                _reportBuilder.Append(report);

                if (!Solution.Data.ContainsKey(ChromosomeEvaluationReportKey))
                {
                    Solution.Data.Add(ChromosomeEvaluationReportKey, "");
                }

                Solution.Data[ChromosomeEvaluationReportKey] = _reportBuilder.ToString();

                if (!Solution.Data.ContainsKey(ChromosomeSolutionValidationKey))
                {
                    Solution.Data.Add(ChromosomeSolutionValidationKey, "");
                }

                // IsValidSolution here is the value RecalculateObjectives set from the house
                // count.
                Solution.Data[ChromosomeSolutionValidationKey] = IsValidSolution.ToString();
            }
        }

        #endregion

        #region Public

        /// <summary>
        /// Does nothing unless Solution, its BaseZone, Generated and Data are all present;
        /// otherwise each call appends a new line prefixed with EXTERNAL EXCEPTION to the same
        /// entry.
        /// </summary>
        public void AppendExternalExceptionsToReport(string exceptionDescription)
        {
            if (Solution == null || Solution.BaseZone == null || Solution.Generated == null || Solution.Data == null)
            {
                return;
            }

            if (!Solution.Data.ContainsKey(OtherExceptionsReportKey))
            {
                Solution.Data.Add(OtherExceptionsReportKey, "");
            }

            Solution.Data[OtherExceptionsReportKey] += $"\nEXTERNAL EXCEPTION: " + exceptionDescription;
        }

        public void RecalculateObjectives()
        {
            var solution = Solution;

            // Negated sum of house outline areas: outlines of 100 and 50 give -150, so more area
            // means a lower value. Needs Solution and Generated to be set, or the member access
            // throws.
            Objectives[0].Value = -1 * solution.Generated.HousesOutlines.Sum(h => h.CalculateArea());

            // Valid only with at least one house outline; an empty list scores zero area and is
            // marked invalid.
            IsValidSolution = solution.Generated.HousesOutlines.Count > 0;
        }

        #endregion
    }
}
