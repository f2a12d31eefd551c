/*
 * Turns one site solution with several building zones into a merged solution by giving each zone
 * its own BuildingZoneSolver and combining their results. The constructor works on a copy of the
 * given solution, builds one partial solver per zone, and writes each solver's five settings
 * groups as JSON into BaseSolution.Data under per-zone keys. Each TrySolve call rebuilds the
 * partial solvers from that stored JSON, so a settings change only lasts if it has been written
 * back into the data, as the TrySetParameter and SetDefaultParametersFromProjectInput paths do.
 * After all zones solve, their physical and analytic models are concatenated into one solution,
 * which is then placed on the terrain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using CallaNex.Buildings.Kernel.Settings;
using CallaNex.Config;
using CallaNex.Config.Settings;
using CallaNex.Extensions;
using NextDesignerElements;
using CallaNex.Solvers.Experimental;

namespace CallaNex.Solvers
{
    /// <summary>
    /// Solver for the entire site with multiple BuildingZones.
    /// </summary>
    public class SiteSolver 
    {
        #region Properties, etc.
        /// <summary>
        /// Cleared to an empty string each time the partial solvers are rebuilt, and carried over
        /// by the copy constructor.
        /// </summary>
        public string LastSolutionReport { get; private set; } = string.Empty;


        /// <summary>
        /// One solver per building zone, in the same order as
        /// BaseSolution.Input.InputModel.BuildingZones, so index i here and zone i there refer to
        /// the same zone. Methods that take a zone index rely on this.
        /// </summary>
        public List<BuildingZoneSolver> PartialSolvers { get; private set; } = new List<BuildingZoneSolver>();

        /// <summary>
        /// The working copy that owns the input model and the Data dictionary where per-zone
        /// settings are stored between runs.
        /// </summary>
        public Solution BaseSolution { get; private set; }

        /// <summary>
        /// Key in the result solution's Data under which the combined solve and merge report is
        /// stored.
        /// </summary>
        public static string SolverReportKey
        {
            get { return "Solver_report"; }
        }

        /// <summary>
        /// Key in the result solution's Data under which the executing assembly's identity is
        /// stored after a successful solve.
        /// </summary>
        public static string SolverVersionKey
        {
            get { return "Solver_version"; }
        }

        private string MyVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }


        #endregion


        #region Constructors
        /// <summary>
        /// Works on the result of GetCloned, so the trimming, moving and settings writes below
        /// change the solver's own copy and not the passed instance. Partial solvers are created
        /// last because they read the already trimmed and moved model and write settings into its
        /// Data.
        /// </summary>
        public SiteSolver(Solution baseSolution, bool retrimTerrain = true, bool moveToOrigin = false)
        {
            BaseSolution = baseSolution.GetCloned();
            

            if (retrimTerrain)
            {
                BaseSolution.Input.InputModel.TrimTerrainToNecessaryPart();
            }

            if (moveToOrigin)
            {
                BaseSolution.MoveToOriginXY();
            }

            // This also writes each zone's settings into BaseSolution.Data, so a solver built from
            // an already solved solution picks up the settings stored in it.
            CreatePartialSolvers();
        }

        /// <summary>
        /// Copy constructor for the clone methods. With createEmpty, both the base solution and
        /// every partial solver are copied with GetClonedEmpty instead of GetCloned. The last
        /// report is copied either way.
        /// </summary>
        private SiteSolver(SiteSolver other, bool createEmpty = false)
        {
            if (createEmpty)
            {
                BaseSolution = other.BaseSolution.GetClonedEmpty();
                PartialSolvers = other.PartialSolvers.Select(solver => solver.GetClonedEmpty()).ToList();
            }
            else
            {
                BaseSolution = other.BaseSolution.GetCloned();
                PartialSolvers = other.PartialSolvers.Select(solver => solver.GetCloned()).ToList();
            }

            LastSolutionReport = other.LastSolutionReport;
        }

        /// <summary>
        /// Returns a full copy. With createNewGuid the copy's base solution gets a fresh Guid, so
        /// it can be told apart from this one.
        /// </summary>
        public SiteSolver GetCloned(bool createNewGuid = false)
        {
            var newSolver = new SiteSolver(this);
            if (createNewGuid)
            {
                newSolver.BaseSolution.Guid = Guid.NewGuid();
            }

            return newSolver;
        }

        /// <summary>
        /// Like GetCloned, but the base solution and each partial solver are copied through their
        /// GetClonedEmpty methods.
        /// </summary>
        public SiteSolver GetClonedEmpty(bool createNewGuid = false)
        {
            var newSolver = new SiteSolver(this, true);
            if (createNewGuid)
            {
                newSolver.BaseSolution.Guid = Guid.NewGuid();
            }

            return newSolver;
        }
        #endregion


        /// <summary>
        /// Discards the current partial solvers and builds a new one for each building zone. Each
        /// zone's settings come from the JSON stored in BaseSolution.Data when it exists, and
        /// otherwise from defaults derived from the input. Each solver is added to the list before
        /// its settings are read, because ReadSettingsFromDataOrSetDefaults rejects an index that
        /// is not yet below PartialSolvers.Count.
        /// </summary>
        private List<BuildingZoneSolver> CreatePartialSolvers()
        {
            LastSolutionReport = "";
            // BuildingGeneratorSettings.Instance is shared by every SiteSolver, so all of its
            // fields are set under one shared lock. Other solvers cannot interleave their writes
            // while these three values are set.
            lock (BuildingGeneratorSettings.SetInstanceSettingsLock)
            {
                // The daylight settings come from this site's base solution, with 15 passed to
                // GetDaylightAnalysis. They replace whatever another solver set before.
                BuildingGeneratorSettings.Instance.DaylightSettings = BaseSolution.GetDaylightAnalysis(15);
                var bSettings = new CallaNex.Config.Settings.BuildingSettings();
                // The segment offsets come from a freshly constructed BuildingSettings, so they
                // are the class defaults and not any zone's stored or input-derived depths.
                BuildingGeneratorSettings.Instance.SegmentOffsetWE = bSettings.BuildingDepthEW.Value;
                BuildingGeneratorSettings.Instance.SegmentOffsetNS = bSettings.BuildingDepthNS.Value;
            }

            PartialSolvers = new List<BuildingZoneSolver>();

            // Zone order gives the index used both in PartialSolvers and in the "Solver_NN" data
            // keys.
            for (var index = 0; index < BaseSolution.Input.InputModel.BuildingZones.Count; index++)
            {
                // Initial setup
                var subSolver = new BuildingZoneSolver(BaseSolution.Input.InputModel.BuildingZones[index], BaseSolution);
                PartialSolvers.Add(subSolver);

                // Stored JSON wins over input-derived defaults. A zone whose settings are already
                // in Data ignores later edits to its BuildingZone input until
                // SetDefaultParametersFromProjectInput is called.
                ReadSettingsFromDataOrSetDefaults(subSolver, index);


                // Save settings to solution data
                SaveSolverSettingsToSolutionData(subSolver, index);
            }

            // The same list is also assigned to PartialSolvers, so callers may ignore the return
            // value.
            return PartialSolvers;
        }
        



        /// <summary>
        /// Runs a single solving phase for every zone and merges the results. The fine-tuning flag
        /// only reaches the Rails and Axes phases, and only when fineTuningStage names that same
        /// stage. On success, the result's Data holds the full report and the assembly's full name.
        /// On failure, it returns false with a new empty Solution, and the report holds whatever
        /// was gathered up to that point.
        /// </summary>
        public bool TrySolvePhase(BuildingZoneSolver.SolutionStartingPoint phase, BuildingZoneSolver.FineTuningStage fineTuningStage, out Solution resultSolution, out string report, bool createNewGuid = true)
        {
            // Rebuilds the solvers from stored settings first, so each call starts fresh from the
            // base solution and the last saved parameters. An exception thrown here is not caught
            // and reaches the caller.
            CreatePartialSolvers();
            var reportBuilder = new StringBuilder();

            // Compute partial solution for each building zone
            var totalSuccess = true;

            // For example, phase Rails with stage BuildingRails gives railsFine = true and
            // axesFine = false. The same stage combined with the Axes phase gives false for both.
            var railsFine = fineTuningStage == BuildingZoneSolver.FineTuningStage.BuildingRails;
            var axesFine = fineTuningStage == BuildingZoneSolver.FineTuningStage.BuildingAxes;

            // Each zone is solved in its own try block. One failing zone does not stop the others,
            // so the report collects every zone's outcome before the method gives up.
            for (var i = 0; i < PartialSolvers.Count; i++)
            {
                try
                {
                    var tempReport = "";
                    switch (phase)
                    {
                        case BuildingZoneSolver.SolutionStartingPoint.Parcels:
                            // The unused small parcels reported by the parcel solver are not kept.
                            List<Parcel> unusedSmallParcels;
                            PartialSolvers[i].SolveParcels(BuildingZoneSolver.ParcelSolverType.GridAndRecursiveSplit, out unusedSmallParcels, out tempReport);
                            break;
                        case BuildingZoneSolver.SolutionStartingPoint.Rails:
                            PartialSolvers[i].SolveBuildingRails(BuildingZoneSolver.RailSolverType.Smart, railsFine, out tempReport);
                            break;
                        case BuildingZoneSolver.SolutionStartingPoint.Axes:
                            PartialSolvers[i].SolveBuildingAxes(BuildingZoneSolver.AxisSolverType.SplitIntoSegments, axesFine, out tempReport);
                            break;
                        case BuildingZoneSolver.SolutionStartingPoint.Buildings:
                            PartialSolvers[i].SolveBuildings(BuildingZoneSolver.BuildingSolverType.ByFlatGenerator, out tempReport);
                            break;
                    }
                    reportBuilder.Append(tempReport);
                }
                catch (Exception e)
                {
                    // The zone index and the full exception text go into the report. The loop
                    // continues and the merge is skipped afterwards.
                    reportBuilder.Append($"Solving BuildingZone[{i}] failed because: " + e.ToString());
                    totalSuccess = false;
                }
            }

            // Any failed zone makes the whole site fail. No partial merge is attempted, and the
            // out solution is a new, empty Solution.
            if (!totalSuccess)
            {
                report = reportBuilder.ToString();
                resultSolution = new Solution();

                return false;
            }


            // Merge results from the partial solutions into one, and add additional data to the solution
            string mergeReport;
            // The merge report is appended even when the merge fails, so a terrain placement error
            // shows up in the returned report.
            var mergeSuccess = TryMergePartialSolvers(createNewGuid, out resultSolution, out mergeReport);
            reportBuilder.Append(mergeReport);
            report = reportBuilder.ToString();

            if (!mergeSuccess)
            {
                resultSolution = new Solution();
                return false;
            }

            // Written with an add-or-overwrite step because the merged solution is cloned from the
            // base and may already carry these keys from an earlier run.
            if (!resultSolution.Data.ContainsKey(SolverReportKey))
            {
                resultSolution.Data.Add(SolverReportKey, "");
            }

            resultSolution.Data[SolverReportKey] = report;

            if (!resultSolution.Data.ContainsKey(SolverVersionKey))
            {
                resultSolution.Data.Add(SolverVersionKey, "");
            }

            // Stores the whole assembly name text (name, version, culture and public key token),
            // not only the version that TrySolveFrom stores under the same key.
            resultSolution.Data[SolverVersionKey] = Assembly.GetExecutingAssembly().GetName().ToString();


            return true;
        }

        /// <summary>
        /// Like TrySolvePhase, but each zone runs its own Solve, starting at startingPhase and
        /// going through the later phases with the given fine-tuning stage. Rebuilding, per-zone
        /// error handling, merging and the Data entries follow the same steps. The only difference
        /// is that the version entry holds MyVersion.
        /// </summary>
        public bool TrySolveFrom(BuildingZoneSolver.SolutionStartingPoint startingPhase, BuildingZoneSolver.FineTuningStage fineTuningStage, out Solution resultSolution, out string report, bool createNewGuid = true)
        {
            CreatePartialSolvers();
            var reportBuilder = new StringBuilder();


            // Compute partial solution for each building zone
            var totalSuccess = true;
            for (var i = 0; i < PartialSolvers.Count; i++)
            {
                try
                {
                    string tempReport;
                    // Any exception from a zone's Solve is turned into a report line, so this
                    // method does not throw for solving errors.
                    PartialSolvers[i].Solve(fineTuningStage, out tempReport, startingPhase);
                    reportBuilder.Append(tempReport);
                }
                catch (Exception e)
                {
                    reportBuilder.Append($"Solving BuildingZone[{i}] failed because: " + e.ToString());
                    totalSuccess = false;
                }
            }


            // At least one zone failed, so no merged solution is built. The report still includes
            // the successful zones' text.
            if (!totalSuccess)
            {
                report = reportBuilder.ToString();
                resultSolution = new Solution();

                return false;
            }

            // Merge results from the partial solutions into one, and add additional data to the solution
            string mergeReport;
            // createNewGuid is forwarded so the merged solution can get its own identity rather
            // than the base solution's.
            var mergeSuccess = TryMergePartialSolvers(createNewGuid, out resultSolution, out mergeReport);
            reportBuilder.Append(mergeReport);
            report = reportBuilder.ToString();
            
            if (!mergeSuccess)
            {
                resultSolution = new Solution();
                return false;
            }

            if (!resultSolution.Data.ContainsKey(SolverReportKey))
            {
                resultSolution.Data.Add(SolverReportKey, "");
            }

            resultSolution.Data[SolverReportKey] = report;

            if (!resultSolution.Data.ContainsKey(SolverVersionKey))
            {
                resultSolution.Data.Add(SolverVersionKey, "");
            }

            resultSolution.Data[SolverVersionKey] = MyVersion;


            return true;
        }

        /// <summary>
        /// Builds the site result from an empty copy of the base solution. Each zone's physical
        /// elements are appended in zone order, and analytic models are combined by their position
        /// in each zone's list. Returns false only when placing on the terrain throws, and in that
        /// case mergeReport holds the exception text. Otherwise mergeReport is an empty string.
        /// </summary>
        private bool TryMergePartialSolvers(bool createNewGuid, out Solution mergedSolution, out string mergeReport)
        {
            // All five physical lists are replaced with new empty lists, so nothing from the base
            // solution's own physical model reaches the result.
            mergedSolution = BaseSolution.GetClonedEmpty(createNewGuid);
            mergedSolution.PhysicalModel = new PhysicalModel();
            mergedSolution.PhysicalModel.Parcels = new List<Parcel>();
            mergedSolution.PhysicalModel.BuildingRails = new List<BuildingRail>();
            mergedSolution.PhysicalModel.BuildingAxes = new List<BuildingAxis>();
            mergedSolution.PhysicalModel.SpaceMasses = new List<SpaceMass>();
            mergedSolution.PhysicalModel.BuildingMasses = new List<BuildingMass>();

            // Any entry stored by BuildingHeightOptimizer in the base solution's data is dropped,
            // so it cannot describe buildings that the merge replaces.
            if (mergedSolution.Data.ContainsKey(BuildingHeightOptimizer.DataKey))
            {
                mergedSolution.Data.Remove(BuildingHeightOptimizer.DataKey);
            }

            var reportStringBuilder = new StringBuilder();

            // Elements are appended as they are. A zone with empty lists adds nothing, and the
            // order in the merged lists follows zone order.
            for (var i = 0; i < PartialSolvers.Count; i++)
            {
                var pSolver = PartialSolvers[i];

                mergedSolution.PhysicalModel.Parcels.AddRange(pSolver.BuildingZoneSolution.PhysicalModel.Parcels);
                mergedSolution.PhysicalModel.BuildingRails.AddRange(pSolver.BuildingZoneSolution.PhysicalModel.BuildingRails);
                mergedSolution.PhysicalModel.BuildingAxes.AddRange(pSolver.BuildingZoneSolution.PhysicalModel.BuildingAxes);
                mergedSolution.PhysicalModel.BuildingMasses.AddRange(pSolver.BuildingZoneSolution.PhysicalModel.BuildingMasses);
                mergedSolution.PhysicalModel.SpaceMasses.AddRange(pSolver.BuildingZoneSolution.PhysicalModel.SpaceMasses);

                // Created lazily so a site whose zones have no analytic models can still end with
                // an empty list rather than null.
                if (mergedSolution.AnalyticModels == null)
                {
                    mergedSolution.AnalyticModels = new List<AnalyticModel>();
                }

                if (pSolver.BuildingZoneSolution.AnalyticModels != null)
                {
                    // Analytic models are matched by position, not by name. For example, if zone 0
                    // has models A0 and B0 and zone 1 has only A1, the result is [A0+A1, B0], with
                    // the elements and obstructions of both zones concatenated in the first entry.
                    for (var j = 0; j < pSolver.BuildingZoneSolution.AnalyticModels.Count; j++)
                    {
                        // The first zone that reaches position j creates the merged entry there.
                        // Its lists are passed to AnalyticModel directly, while the names list is
                        // copied into a new list.
                        if (mergedSolution.AnalyticModels.Count == j)
                        {
                            var newAnalyticModel = new AnalyticModel(pSolver.BuildingZoneSolution.AnalyticModels[j].AnalyticElements,
                                pSolver.BuildingZoneSolution.AnalyticModels[j].Obstructions);

                            newAnalyticModel.Name = pSolver.BuildingZoneSolution.AnalyticModels[j].Name;
                            newAnalyticModel.NamesOfAnalysesToBeUsed = new List<string>(pSolver.BuildingZoneSolution.AnalyticModels[j].NamesOfAnalysesToBeUsed);

                            mergedSolution.AnalyticModels.Add(newAnalyticModel);
                        }
                        else
                        {
                            // Later zones replace the entry with a new model whose elements and
                            // obstructions are concatenated. The name and analysis names are taken
                            // from the latest zone, so a zone with different names at the same
                            // position overrides the earlier ones.
                            var newAnalyticModel =
                                new AnalyticModel(mergedSolution.AnalyticModels[j].AnalyticElements.Concat(pSolver.BuildingZoneSolution.AnalyticModels[j].AnalyticElements).ToList(),
                                    mergedSolution.AnalyticModels[j].Obstructions.Concat(pSolver.BuildingZoneSolution.AnalyticModels[j].Obstructions).ToList());

                            newAnalyticModel.Name = pSolver.BuildingZoneSolution.AnalyticModels[j].Name;
                            newAnalyticModel.NamesOfAnalysesToBeUsed = new List<string>(pSolver.BuildingZoneSolution.AnalyticModels[j].NamesOfAnalysesToBeUsed);

                            mergedSolution.AnalyticModels[j] = newAnalyticModel;
                        }
                    }
                }
            }

            // Placing on the terrain is skipped without a terrain. An exception from SetOnTerrain
            // makes the whole merge fail, with the message as the report.
            if (mergedSolution.Input.InputModel.Terrain != null)
            {
                try
                {
                    mergedSolution.SetOnTerrain();
                }
                catch (Exception e)
                {
                    reportStringBuilder.Append("Failed to set Buildings on Terrain: " + e.ToString());
                    mergeReport = reportStringBuilder.ToString();
                    return false;
                }
            }

            // No warnings are collected on the success path, so this is an empty string.
            mergeReport = reportStringBuilder.ToString();

            return true;
        }

        /// <summary>
        /// Applies one settings object to every zone, parameter by parameter. The boolean result of
        /// TrySetParameters is ignored. A zone that rejects a parameter keeps the parameters
        /// applied before it and skips the rest.
        /// </summary>
        public void OverwriteParcelSettings(ParcelSettings parcelSettings)
        {
            for (var i = 0; i < PartialSolvers.Count; i++)
            {
                TrySetParameters(parcelSettings, i);
            }
        }

        public void OverwriteRailSettings(RailSettings railSettings)
        {
            for (var i = 0; i < PartialSolvers.Count; i++)
            {
                TrySetParameters(railSettings, i);
            }
        }

        public void OverwriteBuildingSettings(CallaNex.Config.Settings.BuildingSettings buildingSettings)
        {
            for (var i = 0; i < PartialSolvers.Count; i++)
            {
                TrySetParameters(buildingSettings, i);
            }
        }

        public void OverwriteApartmentSettings(ApartmentSettings apartmentSettings)
        {
            for (var i = 0; i < PartialSolvers.Count; i++)
            {
                TrySetParameters(apartmentSettings, i);
            }
        }

        public void OverwriteProjectSettings(ProjectSettings projectSettings)
        {
            for (var i = 0; i < PartialSolvers.Count; i++)
            {
                TrySetParameters(projectSettings, i);
            }
        }



        #region Settings
        /// <summary>
        /// Two-digit, zero-padded prefix: index 3 gives "Solver_03". Indices of 100 or more are not
        /// truncated, so 123 gives "Solver_123".
        /// </summary>
        private string GetSolverSettingsPrefix(int index)
        {
            return $"Solver_{index:00}";
        }
        /// <summary>
        /// Key for one zone's settings group, such as "Solver_03_" followed by that settings type's
        /// ShortName. Keys therefore differ per zone and per group, as long as ShortNames differ.
        /// </summary>
        private string GetSettingsDataKey(int index, SettingsBase settings)
        {
            return GetSolverSettingsPrefix(index) + "_" + settings.ShortName;
        }
        /// <summary>
        /// Adds the entry or overwrites it, so repeated saves of the same key never fail on a
        /// duplicate.
        /// </summary>
        private void WriteData(string key, string value)
        {
            if (!BaseSolution.Data.ContainsKey(key))
            {
                BaseSolution.Data.Add(key, value);
            }
            else
            {
                BaseSolution.Data[key] = value;
            }
        }
        /// <summary>
        /// Writes all five settings groups of one zone as JSON into the base solution's data. This
        /// is what lets a later CreatePartialSolvers restore them.
        /// </summary>
        private void SaveSolverSettingsToSolutionData(BuildingZoneSolver solver, int solverIndex)
        {
            var parcelSettingKey = GetSettingsDataKey(solverIndex, solver.ParcelSettings);
            WriteData(parcelSettingKey, solver.ParcelSettings.ToJson());

            var railSettingKey = GetSettingsDataKey(solverIndex, solver.RailSettings);
            WriteData(railSettingKey, solver.RailSettings.ToJson());

            var buildingSettingKey = GetSettingsDataKey(solverIndex, solver.BuildingSettings);
            WriteData(buildingSettingKey, solver.BuildingSettings.ToJson());

            var apartmentSettingKey = GetSettingsDataKey(solverIndex, solver.ApartmentSettings);
            WriteData(apartmentSettingKey, solver.ApartmentSettings.ToJson());

            var projectSettingKey = GetSettingsDataKey(solverIndex, solver.ProjectSettings);
            WriteData(projectSettingKey, solver.ProjectSettings.ToJson());
        }

        /// <summary>
        /// Applies one parameter to the first of the zone's settings groups that accepts it, trying
        /// parcel, rail, building, apartment and project in that order. Only that group's JSON is
        /// rewritten. If two groups would both accept a parameter, only the earlier one receives
        /// it. Returns false when no group takes it. A null parameter or an out-of-range zone index
        /// throws.
        /// </summary>
        public bool TrySetParameter(Parameter parameter, int buildingZoneIndex)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException("parameter", "Parameter cannot be null");
            }

            if (buildingZoneIndex < 0 || buildingZoneIndex >= PartialSolvers.Count)
            {
                throw new ArgumentOutOfRangeException("buildingZoneIndex", "Building zone index has to be non-negative and smaller than the number of Building Zones.");
            }

            // By default both the value and the bounds are forced to change. Each is left unforced
            // when SettingsBase marks that part of the parameter as specific to the solution
            // input, so input-derived bounds or values can be kept.
            bool forceValueChange = true;
            bool forceBoundsChange = true;

            if (SettingsBase.IsSolutionInputSpecificBounds(parameter))
            {
                forceBoundsChange = false;
            }
            if (SettingsBase.IsSolutionInputSpecificValue(parameter))
            {
                forceValueChange = false;
            }


            // The index is already checked above, so this lookup cannot go out of range.
            var solver = PartialSolvers[buildingZoneIndex];

            // Persisting right after a successful set matters because both TrySolve methods
            // rebuild the solvers from this stored JSON. A change made only in memory would be
            // lost at the next solve.
            if (solver.ParcelSettings.TrySetParameter(parameter, forceValueChange, forceBoundsChange))
            {
                var parcelSettingsKey = GetSettingsDataKey(buildingZoneIndex, solver.ParcelSettings);
                WriteData(parcelSettingsKey, solver.ParcelSettings.ToJson());

                return true;
            }

            if (solver.RailSettings.TrySetParameter(parameter, forceValueChange, forceBoundsChange))
            {
                var railSettingsKey = GetSettingsDataKey(buildingZoneIndex, solver.RailSettings);
                WriteData(railSettingsKey, solver.RailSettings.ToJson());

                return true;
                
            }

            if (solver.BuildingSettings.TrySetParameter(parameter, forceValueChange, forceBoundsChange))
            {
                var buildingSettingsKey = GetSettingsDataKey(buildingZoneIndex, solver.BuildingSettings);
                WriteData(buildingSettingsKey, solver.BuildingSettings.ToJson());

                return true;

            }

            if (solver.ApartmentSettings.TrySetParameter(parameter, forceValueChange, forceBoundsChange))
            {
                var apartmentSettingsKey = GetSettingsDataKey(buildingZoneIndex, solver.ApartmentSettings);
                WriteData(apartmentSettingsKey, solver.ApartmentSettings.ToJson());

                return true;

            }

            if (solver.ProjectSettings.TrySetParameter(parameter, forceValueChange, forceBoundsChange))
            {
                var projectSettingsKey = GetSettingsDataKey(buildingZoneIndex, solver.ProjectSettings);
                WriteData(projectSettingsKey, solver.ProjectSettings.ToJson());

                return true;

            }

            // No settings group recognised the parameter, so nothing changed and nothing was
            // written.
            return false;
        }

        /// <summary>
        /// Applies every parameter of a settings object to one zone. It stops at the first one that
        /// no group accepts and returns false. Parameters applied before that stay set and stay
        /// persisted, because no earlier change is undone. A settings object with no parameters
        /// returns true.
        /// </summary>
        public bool TrySetParameters(SettingsBase settings, int buildingZoneIndex)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings", "Settings cannot be null");
            }

            if (buildingZoneIndex < 0 || buildingZoneIndex >= PartialSolvers.Count)
            {
                throw new ArgumentOutOfRangeException("buildingZoneIndex", "Building zone index has to be non-negative and smaller than the number of Building Zones.");
            }

            foreach (var parameter in settings.GetParameters())
            {
                if (!TrySetParameter(parameter, buildingZoneIndex))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Re-derives the parcel, building and some project settings of every existing zone from
        /// the current input, overwriting whatever was read from stored data, and then saves all
        /// groups back. Rail and apartment settings are saved unchanged. It throws on the first
        /// zone whose level heights are missing or whose height limits fail, after the earlier
        /// zones are already updated and saved.
        /// </summary>
        public void SetDefaultParametersFromProjectInput()
        {
            for (var i = 0; i < PartialSolvers.Count; i++)
            {
                var currentSolver = PartialSolvers[i];
                // Relies on PartialSolvers and BuildingZones having the same order and count, as
                // CreatePartialSolvers builds them.
                var currentBuildingZone = BaseSolution.Input.InputModel.BuildingZones[i];


                // The division angle may move by the allowed deviation on either side of the
                // orientation. For example, 30 with a deviation of 10 gives bounds 20 to 40.
                currentSolver.ParcelSettings.ParcelDivisionAngle.Value = currentBuildingZone.BuildingOrientationAngle;
                currentSolver.ParcelSettings.ParcelDivisionAngle.LowerBound = currentBuildingZone.BuildingOrientationAngle - currentBuildingZone.BuildingOrientationAngleDeviation;
                currentSolver.ParcelSettings.ParcelDivisionAngle.UpperBound = currentBuildingZone.BuildingOrientationAngle + currentBuildingZone.BuildingOrientationAngleDeviation;


                currentSolver.BuildingSettings.BuildingFloorCount.LowerBound = currentBuildingZone.BuildingNumberOfLevels.Start;
                var groundFloorHeight = 2.8;
                var floorHeight = 2.8;
                var topFloorHeight = 2.8;

                // The level heights are checked before any of them is read. A null list or an
                // empty list throws before this zone's building settings change further.
                if (currentBuildingZone.BuildingLevelHeights == null)
                {
                    throw new ArgumentNullException("BuildingLevelHeights", "BuildingLevelHeights cannot be null. The solver requires 1 or 3 values.");
                }

                if (currentBuildingZone.BuildingLevelHeights.Count == 0)
                {
                    throw new ArgumentException("BuildingLevelHeights needs to have either 1 (all levels the same) or 3 values ([0]ground - [1]regular - [1]top).", "BuildingLevelHeights");
                }

                // With one or two entries, the first value is used for every floor type, so [3.2,
                // 2.9] gives 3.2 for ground, regular and top floors. With three or more, the first
                // three entries are used in order and any further entries are ignored.
                if (currentBuildingZone.BuildingLevelHeights.Count < 3)
                {
                    groundFloorHeight = currentBuildingZone.BuildingLevelHeights[0];
                    floorHeight = currentBuildingZone.BuildingLevelHeights[0];
                    topFloorHeight = currentBuildingZone.BuildingLevelHeights[0];
                }
                else
                {
                    groundFloorHeight = currentBuildingZone.BuildingLevelHeights[0];
                    floorHeight = currentBuildingZone.BuildingLevelHeights[1];
                    topFloorHeight = currentBuildingZone.BuildingLevelHeights[2];
                }

                currentSolver.BuildingSettings.BuildingFloorCount.LowerBound = currentBuildingZone.BuildingNumberOfLevels.Start;
                var maxFloorCount = Math.Min(currentBuildingZone.BuildingNumberOfLevels.End, (int)Math.Floor((currentBuildingZone.MaxRelativeBuildingHeight - currentBuildingZone.BuildingAtticHeight - groundFloorHeight - topFloorHeight) / floorHeight) + 2);
                string heightVerificationErrorMessage;
                // The out parameter of the verification supplies the floor count that becomes the
                // upper bound below. A failed verification throws, naming the height limits in its
                // message.
                if (!BuildingPropertiesCalculator.VerifyBuildingZoneHeightLimits(currentBuildingZone, out maxFloorCount, out heightVerificationErrorMessage))
                {
                    throw new ArgumentNullException("maxFloorCount", "Current combination of height limitations (eaves height / relative height / roof pitch requirements) doesn't allow to achieve minimum number of floors.");
                }

                currentSolver.BuildingSettings.BuildingFloorCount.UpperBound = maxFloorCount;
                // Keeps the bounds ordered. For example, requested levels starting at 4 with an
                // allowed maximum of 3 give a lower bound of 3 and an upper bound of 3.
                if (currentSolver.BuildingSettings.BuildingFloorCount.UpperBound < currentSolver.BuildingSettings.BuildingFloorCount.LowerBound)
                {
                    currentSolver.BuildingSettings.BuildingFloorCount.LowerBound = currentSolver.BuildingSettings.BuildingFloorCount.UpperBound;
                }

                // The initial value is the highest allowed floor count, not the requested minimum.
                currentSolver.BuildingSettings.BuildingFloorCount.Value = currentSolver.BuildingSettings.BuildingFloorCount.UpperBound;

                currentSolver.BuildingSettings.BuildingRoofType.Value = (int)currentBuildingZone.RoofType;
                currentSolver.BuildingSettings.BuildingRoofPitchMinimumDeg.Value = currentBuildingZone.RoofPitch.Start;
                currentSolver.BuildingSettings.BuildingRoofPitchMaximumDeg.Value = currentBuildingZone.RoofPitch.End;

                currentSolver.BuildingSettings.BuildingGroundFloorHeight.Value = groundFloorHeight;
                currentSolver.BuildingSettings.BuildingFloorHeight.Value = floorHeight;
                currentSolver.BuildingSettings.BuildingTopFloorHeight.Value = topFloorHeight;
                currentSolver.BuildingSettings.BuildingKneeWallHeight.Value = currentBuildingZone.BuildingAtticHeight;

                // The two length parameters split the input range at its average. The minimum
                // length can range from the start up to the average, and the maximum length from
                // the average up to the end, so their ranges meet at that single point.
                currentSolver.BuildingSettings.BuildingLengthMinimum.Value = currentBuildingZone.BuildingLength.Start;
                currentSolver.BuildingSettings.BuildingLengthMinimum.LowerBound = currentBuildingZone.BuildingLength.Start;
                currentSolver.BuildingSettings.BuildingLengthMinimum.UpperBound = currentBuildingZone.BuildingLength.GetAverage();
                currentSolver.BuildingSettings.BuildingLengthMaximum.Value = currentBuildingZone.BuildingLength.End;
                currentSolver.BuildingSettings.BuildingLengthMaximum.LowerBound = currentBuildingZone.BuildingLength.GetAverage();
                currentSolver.BuildingSettings.BuildingLengthMaximum.UpperBound = currentBuildingZone.BuildingLength.End;

                // Each depth starts at the average of its input range and is bounded by the range
                // itself.
                currentSolver.BuildingSettings.BuildingDepthNS.Value = currentBuildingZone.BuildingDepthNS.GetAverage();
                currentSolver.BuildingSettings.BuildingDepthNS.LowerBound = currentBuildingZone.BuildingDepthNS.Start;
                currentSolver.BuildingSettings.BuildingDepthNS.UpperBound = currentBuildingZone.BuildingDepthNS.End;
                currentSolver.BuildingSettings.BuildingDepthEW.Value = currentBuildingZone.BuildingDepthEW.GetAverage();
                currentSolver.BuildingSettings.BuildingDepthEW.LowerBound = currentBuildingZone.BuildingDepthEW.Start;
                currentSolver.BuildingSettings.BuildingDepthEW.UpperBound = currentBuildingZone.BuildingDepthEW.End;

                currentSolver.ProjectSettings.ProjectAnalyzeDaylight.Value = BaseSolution.Input.ProjectData.AnalyzeDaylight;
                currentSolver.ProjectSettings.AnalyzeObstruction.Value = BaseSolution.Input.ProjectData.AnalyzeObstruction;

                // Runs only when the distance is zero or more, and a NaN distance fails that test.
                // The upper bounds become the larger of 1.6 times the distance and the parameter's
                // own default upper bound, so a distance of 10 gives at least 16.
                if (BaseSolution.Input.ProjectData.MinimumDistanceBetweenBuildings != double.NaN && BaseSolution.Input.ProjectData.MinimumDistanceBetweenBuildings >= 0)
                {
                    currentSolver.BuildingSettings.BuildingGapWidth.UpperBound = Math.Max(BaseSolution.Input.ProjectData.MinimumDistanceBetweenBuildings * 1.6, currentSolver.BuildingSettings.BuildingGapWidth.UpperBoundDefault);
                    currentSolver.BuildingSettings.BuildingGapWidth.LowerBound = BaseSolution.Input.ProjectData.MinimumDistanceBetweenBuildings;
                    currentSolver.BuildingSettings.BuildingGapWidth.Value = BaseSolution.Input.ProjectData.MinimumDistanceBetweenBuildings;

                    currentSolver.ParcelSettings.StreetWidth.UpperBound = Math.Max(BaseSolution.Input.ProjectData.MinimumDistanceBetweenBuildings * 1.6, currentSolver.ParcelSettings.StreetWidth.UpperBoundDefault);
                    currentSolver.ParcelSettings.StreetWidth.LowerBound = BaseSolution.Input.ProjectData.MinimumDistanceBetweenBuildings;

                    currentSolver.ProjectSettings.MinimumDistanceBetweenBuildings.Value = BaseSolution.Input.ProjectData.MinimumDistanceBetweenBuildings;
                }


                // Saving makes these defaults survive the rebuild that starts each TrySolve call.
                SaveSolverSettingsToSolutionData(currentSolver, i);
            }
        }


        /// <summary>
        /// Fills each of the zone's five settings groups on its own, either from stored JSON or
        /// from defaults built from the input. Stored and defaulted groups can therefore be mixed
        /// within one zone. The solver must already be in PartialSolvers at solverIndex, or the
        /// range check throws.
        /// </summary>
        private void ReadSettingsFromDataOrSetDefaults(BuildingZoneSolver solver, int solverIndex)
        {
            if (solver == null)
            {
                throw new ArgumentNullException("solver", "Building Zone Solver cannot be null.");
            }

            if (solverIndex < 0 || solverIndex >= PartialSolvers.Count)
            {
                throw new ArgumentOutOfRangeException("solverIndex", "Building zone index has to be non-negative and smaller than the number of Building Zones.");
            }

            // Read settings from json or create default ones
            // PARCEL
            ParcelSettings pSettings;
            // Stored parcel settings are used as they are. None of the input-derived values below
            // are applied on top of them.
            if (TryReadParcelSettingsFromData(solverIndex, out pSettings))
            {
                solver.ParcelSettings = pSettings;
            }
            else
            {
                // A new default parcel settings object, with the division angle and street width
                // bounds taken from the input the same way SetDefaultParametersFromProjectInput
                // does. The difference is that a zero distance is skipped here.
                solver.ParcelSettings = new ParcelSettings();

                var currentBuildingZone = BaseSolution.Input.InputModel.BuildingZones[solverIndex];

                solver.ParcelSettings.ParcelDivisionAngle.Value = currentBuildingZone.BuildingOrientationAngle;
                solver.ParcelSettings.ParcelDivisionAngle.LowerBound = currentBuildingZone.BuildingOrientationAngle - currentBuildingZone.BuildingOrientationAngleDeviation;
                solver.ParcelSettings.ParcelDivisionAngle.UpperBound = currentBuildingZone.BuildingOrientationAngle + currentBuildingZone.BuildingOrientationAngleDeviation;

                // The distance must be strictly positive here, and a NaN value fails that test. A
                // zero distance leaves the street width bounds at their defaults.
                if (BaseSolution.Input.ProjectData.MinimumDistanceBetweenBuildings != double.NaN && BaseSolution.Input.ProjectData.MinimumDistanceBetweenBuildings > 0)
                {
                    solver.ParcelSettings.StreetWidth.UpperBound = Math.Max(BaseSolution.Input.ProjectData.MinimumDistanceBetweenBuildings * 1.6, solver.ParcelSettings.StreetWidth.UpperBoundDefault);
                    solver.ParcelSettings.StreetWidth.LowerBound = BaseSolution.Input.ProjectData.MinimumDistanceBetweenBuildings;
                }
            }


            // RAIL
            RailSettings rSettings;
            // Rail settings have no input-derived defaults, so a missing entry just gives a
            // default RailSettings.
            if (TryReadRailSettingsFromData(solverIndex, out rSettings))
            {
                solver.RailSettings = rSettings;
            }
            else
            {
                solver.RailSettings = new RailSettings();
            }


            // BUILDING
            CallaNex.Config.Settings.BuildingSettings bSettings;
            // When no stored entry exists, the building settings are derived from the zone with
            // the same steps as in SetDefaultParametersFromProjectInput, including the same
            // exceptions for missing level heights or failed height verification.
            if (TryReadBuildingSettingsFromData(solverIndex, out bSettings))
            {
                solver.BuildingSettings = bSettings;
            }
            else
            {
                solver.BuildingSettings = new CallaNex.Config.Settings.BuildingSettings();

                var currentBuildingZone = BaseSolution.Input.InputModel.BuildingZones[solverIndex];

                var groundFloorHeight = 2.8;
                var floorHeight = 2.8;
                var topFloorHeight = 2.8;

                // A zone without level heights throws here, and construction of the whole
                // SiteSolver fails with it.
                if (currentBuildingZone.BuildingLevelHeights == null)
                {
                    throw new ArgumentNullException("BuildingLevelHeights", "BuildingLevelHeights cannot be null. The solver requires 1 or 3 values.");
                }

                if (currentBuildingZone.BuildingLevelHeights.Count == 0)
                {
                    throw new ArgumentException("BuildingLevelHeights needs to have either 1 (all levels the same) or 3 values ([0]ground - [1]regular - [1]top).", "BuildingLevelHeights");
                }

                // One or two entries give all floor types the first value. Three or more use the
                // first three entries, for ground, regular and top floors.
                if (currentBuildingZone.BuildingLevelHeights.Count < 3)
                {
                    groundFloorHeight = currentBuildingZone.BuildingLevelHeights[0];
                    floorHeight = currentBuildingZone.BuildingLevelHeights[0];
                    topFloorHeight = currentBuildingZone.BuildingLevelHeights[0];
                }
                else
                {
                    groundFloorHeight = currentBuildingZone.BuildingLevelHeights[0];
                    floorHeight = currentBuildingZone.BuildingLevelHeights[1];
                    topFloorHeight = currentBuildingZone.BuildingLevelHeights[2];
                }

                    solver.BuildingSettings.BuildingFloorCount.LowerBound = currentBuildingZone.BuildingNumberOfLevels.Start;
                var maxFloorCount = Math.Min(currentBuildingZone.BuildingNumberOfLevels.End, (int)Math.Floor((currentBuildingZone.MaxRelativeBuildingHeight - currentBuildingZone.BuildingAtticHeight - groundFloorHeight - topFloorHeight) / floorHeight) + 2);

                string heightVerificationErrorMessage;
                // The verified maximum from the out parameter is what the upper bound receives. A
                // failed verification aborts settings creation for this zone.
                if (!BuildingPropertiesCalculator.VerifyBuildingZoneHeightLimits(currentBuildingZone, out maxFloorCount, out heightVerificationErrorMessage))
                {
                    throw new ArgumentNullException("maxFloorCount", "Current combination of height limitations (eaves height / relative height / roof pitch requirements) doesn't allow to achieve minimum number of floors.");
                }

                solver.BuildingSettings.BuildingFloorCount.UpperBound = maxFloorCount;
                if (solver.BuildingSettings.BuildingFloorCount.UpperBound < solver.BuildingSettings.BuildingFloorCount.LowerBound)
                {
                    solver.BuildingSettings.BuildingFloorCount.LowerBound = solver.BuildingSettings.BuildingFloorCount.UpperBound;
                }

                // For example, levels starting at 5 with a verified maximum of 4 end with lower
                // bound, upper bound and value all equal to 4.
                solver.BuildingSettings.BuildingFloorCount.Value = solver.BuildingSettings.BuildingFloorCount.UpperBound;


                solver.BuildingSettings.BuildingGroundFloorHeight.Value = groundFloorHeight;
                solver.BuildingSettings.BuildingFloorHeight.Value = floorHeight;
                solver.BuildingSettings.BuildingTopFloorHeight.Value = topFloorHeight;
                solver.BuildingSettings.BuildingKneeWallHeight.Value = currentBuildingZone.BuildingAtticHeight;

                solver.BuildingSettings.BuildingLengthMinimum.Value = currentBuildingZone.BuildingLength.Start;
                solver.BuildingSettings.BuildingLengthMinimum.LowerBound = currentBuildingZone.BuildingLength.Start;
                solver.BuildingSettings.BuildingLengthMinimum.UpperBound = currentBuildingZone.BuildingLength.GetAverage();
                solver.BuildingSettings.BuildingLengthMaximum.Value = currentBuildingZone.BuildingLength.End;
                solver.BuildingSettings.BuildingLengthMaximum.LowerBound = currentBuildingZone.BuildingLength.GetAverage();
                solver.BuildingSettings.BuildingLengthMaximum.UpperBound = currentBuildingZone.BuildingLength.End;

                solver.BuildingSettings.BuildingDepthNS.Value = currentBuildingZone.BuildingDepthNS.GetAverage();
                solver.BuildingSettings.BuildingDepthNS.LowerBound = currentBuildingZone.BuildingDepthNS.Start;
                solver.BuildingSettings.BuildingDepthNS.UpperBound = currentBuildingZone.BuildingDepthNS.End;
                solver.BuildingSettings.BuildingDepthEW.Value = currentBuildingZone.BuildingDepthEW.GetAverage();
                solver.BuildingSettings.BuildingDepthEW.LowerBound = currentBuildingZone.BuildingDepthEW.Start;
                solver.BuildingSettings.BuildingDepthEW.UpperBound = currentBuildingZone.BuildingDepthEW.End;

                solver.BuildingSettings.BuildingRoofType.Value = (int)currentBuildingZone.RoofType;
                solver.BuildingSettings.BuildingRoofPitchMinimumDeg.Value = currentBuildingZone.RoofPitch.Start;
                solver.BuildingSettings.BuildingRoofPitchMaximumDeg.Value = currentBuildingZone.RoofPitch.End;

                // Only a strictly positive distance changes the gap width. The gap then starts at
                // the minimum distance, with an upper bound of at least 1.6 times it.
                if (BaseSolution.Input.ProjectData.MinimumDistanceBetweenBuildings != double.NaN && BaseSolution.Input.ProjectData.MinimumDistanceBetweenBuildings > 0)
                {
                    solver.BuildingSettings.BuildingGapWidth.UpperBound = Math.Max(BaseSolution.Input.ProjectData.MinimumDistanceBetweenBuildings * 1.6, solver.BuildingSettings.BuildingGapWidth.UpperBoundDefault);
                    solver.BuildingSettings.BuildingGapWidth.LowerBound = BaseSolution.Input.ProjectData.MinimumDistanceBetweenBuildings;
                    solver.BuildingSettings.BuildingGapWidth.Value = BaseSolution.Input.ProjectData.MinimumDistanceBetweenBuildings;
                }
            }


            // APARTMENT
            ApartmentSettings aSettings;
            // A missing entry gives apartment settings whose five ratios M1 to M5 come from the
            // zone's structure ratio, from 0 bedrooms up to 4 bedrooms in that order.
            if (TryReadApartmentSettingsFromData(solverIndex, out aSettings))
            {
                solver.ApartmentSettings = aSettings;
            }
            else
            {
                var currentBuildingZone = BaseSolution.Input.InputModel.BuildingZones[solverIndex];

                solver.ApartmentSettings = new ApartmentSettings();

                solver.ApartmentSettings.M1Ratio.Value = currentBuildingZone.StructureRatio.Flat0Bedroom;
                solver.ApartmentSettings.M2Ratio.Value = currentBuildingZone.StructureRatio.Flat1Bedroom;
                solver.ApartmentSettings.M3Ratio.Value = currentBuildingZone.StructureRatio.Flat2Bedrooms;
                solver.ApartmentSettings.M4Ratio.Value = currentBuildingZone.StructureRatio.Flat3Bedrooms;
                solver.ApartmentSettings.M5Ratio.Value = currentBuildingZone.StructureRatio.Flat4Bedrooms;
            }


            // PROJECT
            ProjectSettings prjSettings;
            // A missing entry gives project settings copied from the project data: name,
            // inner-city flag, location, north angle, analysis switches, flat area ratio and, if
            // positive, the minimum building distance.
            if (TryReadProjectSettingsFromData(solverIndex, out prjSettings))
            {
                solver.ProjectSettings = prjSettings;
            }
            else
            {
                solver.ProjectSettings = new ProjectSettings();


                solver.ProjectSettings.Name.Value = BaseSolution.Input.ProjectData.ProjectName;
                solver.ProjectSettings.LocationInnerCity.Value = BaseSolution.Input.ProjectData.IsDowntown;
                solver.ProjectSettings.Latitude.Value = BaseSolution.Input.ProjectData.LocationOnEarth.Latitude;
                solver.ProjectSettings.Longitude.Value = BaseSolution.Input.ProjectData.LocationOnEarth.Longitude;
                solver.ProjectSettings.NorthAngle.Value = BaseSolution.Input.ProjectData.TrueNorth.AngleBetweenWorldYAndTrueNorth;
                solver.ProjectSettings.ProjectAnalyzeDaylight.Value = BaseSolution.Input.ProjectData.AnalyzeDaylight;
                solver.ProjectSettings.AnalyzeObstruction.Value = BaseSolution.Input.ProjectData.AnalyzeObstruction;

                solver.ProjectSettings.FlatAreaRatioCoefficient.Value = BaseSolution.Input.ProjectData.FlatsAreaRatio;

                if (BaseSolution.Input.ProjectData.MinimumDistanceBetweenBuildings != double.NaN && BaseSolution.Input.ProjectData.MinimumDistanceBetweenBuildings > 0)
                {
                    solver.ProjectSettings.MinimumDistanceBetweenBuildings.Value = BaseSolution.Input.ProjectData.MinimumDistanceBetweenBuildings;
                }
            }

        }

        /// <summary>
        /// The default instance is created first only to derive its storage key from its ShortName.
        /// When the key exists, that instance is replaced by the stored JSON and the method returns
        /// true. On false, the out value is that default instance, not null.
        /// </summary>
        public bool TryReadParcelSettingsFromData(int solverIndex, out ParcelSettings settings)
        {
            settings = new ParcelSettings();
            var settingsKey = GetSettingsDataKey(solverIndex, settings);

            if (BaseSolution.Data.ContainsKey(settingsKey))
            {
                settings = ParcelSettings.FromJson(BaseSolution.Data[settingsKey]);
                return true;
            }

            return false;
        }
        /// <summary>
        /// Same pattern as TryReadParcelSettingsFromData, for the rail settings key of this zone.
        /// </summary>
        public bool TryReadRailSettingsFromData(int solverIndex, out RailSettings settings)
        {
            settings = new RailSettings();
            var settingsKey = GetSettingsDataKey(solverIndex, settings);

            if (BaseSolution.Data.ContainsKey(settingsKey))
            {
                settings = RailSettings.FromJson(BaseSolution.Data[settingsKey]);
                return true;
            }

            return false;
        }
        /// <summary>
        /// Same pattern as the other readers, for the building settings key of this zone.
        /// </summary>
        public bool TryReadBuildingSettingsFromData(int solverIndex, out CallaNex.Config.Settings.BuildingSettings settings)
        {
            settings = new CallaNex.Config.Settings.BuildingSettings();
            var settingsKey = GetSettingsDataKey(solverIndex, settings);

            if (BaseSolution.Data.ContainsKey(settingsKey))
            {
                settings = CallaNex.Config.Settings.BuildingSettings.FromJson(BaseSolution.Data[settingsKey]);
                return true;
            }

            return false;
        }
        /// <summary>
        /// Same pattern as the other readers, for the apartment settings key of this zone.
        /// </summary>
        public bool TryReadApartmentSettingsFromData(int solverIndex, out ApartmentSettings settings)
        {
            settings = new ApartmentSettings();
            var settingsKey = GetSettingsDataKey(solverIndex, settings);

            if (BaseSolution.Data.ContainsKey(settingsKey))
            {
                settings = ApartmentSettings.FromJson(BaseSolution.Data[settingsKey]);
                return true;
            }

            return false;
        }
        /// <summary>
        /// Same pattern as the other readers, for the project settings key of this zone.
        /// </summary>
        public bool TryReadProjectSettingsFromData(int solverIndex, out ProjectSettings settings)
        {
            settings = new ProjectSettings();
            var settingsKey = GetSettingsDataKey(solverIndex, settings);

            if (BaseSolution.Data.ContainsKey(settingsKey))
            {
                settings = ProjectSettings.FromJson(BaseSolution.Data[settingsKey]);
                return true;
            }

            return false;
        }
        #endregion
    }
}
