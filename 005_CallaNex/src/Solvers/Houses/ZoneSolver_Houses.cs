/*
 * Generates a housing layout inside the base zone of a Solution_Houses and stores it in
 * Solution.Generated. SolveParcels cuts the zone into built-up areas by grid and recursive split,
 * cleans and merges them, and shrinks them for streets. It then builds street outlines from their
 * inner edges. SolveBuildings subdivides each built-up area into plots and places one house
 * outline per plot. It reads the BuiltUpAreas and Streets that SolveParcels writes, so the two
 * must run in that order, as TrySolveAll does. Most geometric steps catch their own exceptions,
 * add a line to the report and carry the unprocessed parcels forward.
 */
using NextDesignerElements;
using NextDesignerGeometry.Geometry;
using CallaNex.Config;
using CallaNex.Config.Settings;
using CallaNex.Extensions;
using CallaNex.Optimization.Microoptimization;
using NextDesignerMathematics.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace CallaNex.Solvers.Houses
{
    /// <summary>
    /// Adapter of Prototype 1 as a modular component
    /// </summary>
    public class ZoneSolver_Houses
    {
        #region properties (settings + references)

        public ParcelSettings ParcelSettings { get; set; } = new ParcelSettings();

        public HousesSettings SingleFamilySettings { get; set; } = new HousesSettings();

        /// <summary>
        /// Internal generated Solution
        /// </summary>
        public Solution_Houses Solution { get; private set; }

        #endregion

        #region properties (reporting and flags)

        // caching reporintg at the solver before passing it to the result
        public string SolverReport { get; private set; } = string.Empty;

        // guid always used for creation of house plans inside the solution
        public Guid Guid { get; private set; } = Guid.NewGuid();

        #endregion

        #region properties (constants)

        public static string SolverReportKey => "Solver_report";

        #endregion

        #region constructors

        public ZoneSolver_Houses(Solution_Houses baseSolution)
        {
            Solution = new Solution_Houses(baseSolution, true);
        }

        /// <summary>
        /// Copies keep the source's Guid, and both settings objects are replaced by their Clone
        /// results; createEmpty is passed on to the Solution_Houses constructor.
        /// </summary>
        public ZoneSolver_Houses(ZoneSolver_Houses other, bool createEmpty = false)
        {
            this.Solution = new Solution_Houses(other.Solution, createEmpty);
            Guid = other.Guid;
            ParcelSettings = other.ParcelSettings.CloneParcelSettings();
            SingleFamilySettings = other.SingleFamilySettings.CloneHousesSettings();
        }

        /// <summary>
        /// Clone and CloneEmpty differ only in the createEmpty flag; newGuid replaces the Guid
        /// taken from this solver.
        /// </summary>
        public ZoneSolver_Houses Clone(bool newGuid = false)
        {
            var newSolver = new ZoneSolver_Houses(this);
            if (newGuid)
                newSolver.Guid = Guid.NewGuid();
            return newSolver;
        }

        public ZoneSolver_Houses CloneEmpty(bool newGuid = false)
        {
            var newSolver = new ZoneSolver_Houses(this, true);
            if (newGuid)
                newSolver.Guid = Guid.NewGuid();
            return newSolver;
        }

        #endregion

        #region settings and solving

        /// <summary>
        /// Tries to set a value to any of the settings.
        /// Returns if the value was set or not.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public bool TrySetParameter(Parameter parameter)
        {
            bool anySettingHasChanged = false;
            // The |= operator does not short-circuit, so both settings objects are offered the
            // parameter even when the first accepts it. The result is true when either reports a
            // change.
            anySettingHasChanged |= ParcelSettings.TrySetParameter(parameter);
            anySettingHasChanged |= SingleFamilySettings.TrySetParameter(parameter);
            if(!anySettingHasChanged)
                return false;

            return true;
        }

        /// <summary>
        /// GridAndRecursiveSplit is the bitwise union of the other two values, so the HasFlag
        /// checks in SolveParcels enable both stages for it.
        /// </summary>
        [Flags]
        public enum ParcelSolverType
        {
            Grid = 1,
            RecursiveSplit = 2,
            GridAndRecursiveSplit = 3
        }

        public List<Parcel> SolveParcels(
            ParcelSolverType solver,
            out List<Parcel> parcelsWithoutStreets,
            out string report)
        {
            BuildingZone baseZone = Solution.BaseZone;

            // The whole zone boundary is the starting parcel, with the zone's Guid as its parent.
            Parcel inputBoundary = new Parcel(baseZone.Boundary, Guid.NewGuid(), baseZone.Guid);
            StringBuilder reportBuilder = new StringBuilder();

            // general procedure
            var resultParcels = new List<Parcel>()
            {
                inputBoundary,
            };
            var intermediateParcels = new List<Parcel>();
            parcelsWithoutStreets = new List<Parcel>();

            // solve by grid + fit variable length to site polygon
            if(solver.HasFlag(ParcelSolverType.Grid))
            {
                foreach (var boundary in resultParcels)
                {
                    try
                    {
                        intermediateParcels.AddRange(
                            ParcelSolver.SolveByGrid(boundary, ParcelSettings));
                    }
                    catch (Exception ex)
                    {
                        reportBuilder.AppendLine("Solve by grid failed: " + ex.Message);
                    }
                }
            }

            // only take forward, if there is a solution
            if (intermediateParcels.Count > 0)
            {
                resultParcels = intermediateParcels;
                intermediateParcels = new List<Parcel>();
            }

            // solve by recursive split
            if (solver.HasFlag(ParcelSolverType.RecursiveSplit))
            {
                foreach (var boundary in resultParcels)
                {
                    try
                    {
                        intermediateParcels.AddRange(
                            ParcelSolver.SolveBySplit(boundary, ParcelSettings));
                    }
                    catch (Exception ex)
                    {
                        reportBuilder.AppendLine("Split by area failed: " + ex.Message);
                    }
                }
            }

            // The same fallback follows splitting: with no split result, the grid or whole-zone
            // parcels go on unchanged.
            if (intermediateParcels.Count == 0)
                intermediateParcels = resultParcels;
            resultParcels = intermediateParcels;

            // clean and merge
            try
            {
                // The minimum parcel area is passed as the threshold; if this step throws, the
                // unmerged parcels go on.
                resultParcels = Prototypes.CleanAndMergeParcels(
                    resultParcels,
                    (double)ParcelSettings.ParcelAreaMinimum);
            }
            catch (Exception ex)
            {
                reportBuilder.AppendLine("Clean parcels v2 failed: " + ex.Message);
            }

            // The out list is filled here, before any street offset, so it shows the parcels as
            // they were after cleaning.
            parcelsWithoutStreets = resultParcels.Select(x => x.Clone(false)).ToList();

            // OTHER DIRECTION: CREATE STREETS
            intermediateParcels = new List<Parcel>();
            var maxOffset = (double)ParcelSettings.StreetWidth / 2.0;
            foreach (var parcel in resultParcels)
            {
                try
                {
                    // The offset restarts at half the street width for each parcel and is passed
                    // by ref, so the shrink call can change it. A changed value is reported as
                    // initialOffset plus half the street width.
                    var initialOffset = (double)ParcelSettings.StreetWidth / 2.0;
                    intermediateParcels.AddRange(
                        Prototypes.GetShrunkBoundary_MultipleTrial(
                            parcel, baseZone, ref initialOffset, out _));

                    if(initialOffset != (double)ParcelSettings.StreetWidth / 2.0)
                        reportBuilder.AppendLine($"Needed to change offset to perform street generation: {initialOffset + (double)ParcelSettings.StreetWidth / 2.0}");

                    if (initialOffset > maxOffset)
                        maxOffset = initialOffset;
                }
                catch (Exception ex)
                {
                    reportBuilder.AppendLine("Create streets (GetShrunkBoundary) failed: " + ex.Message);

                    // A parcel that cannot be shrunk goes on at its unshrunk size.
                    intermediateParcels.Add(parcel);
                }
            }

            var cleanedParcels = new List<Parcel>();
            foreach (var parcel in intermediateParcels)
            {
                // Each parcel is clipped to the zone boundary, so one parcel may yield several
                // polygons or none. Each piece gets a new Guid but keeps the parcel's parent Guid.
                var intersection =
                    Polyline.CalculateRegionsIntersection(parcel.Boundary, baseZone.Boundary);
                foreach (var poly in intersection)
                    cleanedParcels.Add(new Parcel(poly, Guid.NewGuid(), parcel.ParentGuid));
            }
            intermediateParcels = cleanedParcels;


            // xxx) simplify parcels before the variable offset
            var cleanedParcels2 = new List<Parcel>();
            foreach (var parcel in intermediateParcels)
            {
                try
                {
                    // The tolerance is half of Solution.HouseSize; a parcel whose simplification
                    // throws is kept as it is.
                    var simplifiedParcels = Prototypes.GetSimplifiedBeforeVariableOffset(
                        parcel, 0.5 * Solution.HouseSize);
                    cleanedParcels2.AddRange(simplifiedParcels);
                }
                catch (Exception ex)
                {
                    reportBuilder.AppendLine("Simplification before variable offset failed: " + ex.Message);

                    cleanedParcels2.Add(parcel);
                }
            }
            intermediateParcels = cleanedParcels2;

            // xxx) create streets by getting inner parts of the boundary
            var uniqueSegments = intermediateParcels
                .SelectMany(parcel =>
                {
                    // Only the boundary segments at the indices this call returns become streets;
                    // parcels with a null or empty result add none.
                    var innerIndices = Prototypes.GetInternalPartsOfTheBoundary(parcel, baseZone, out _);
                    if (innerIndices == null || innerIndices.Count == 0)
                        return Enumerable.Empty<Line>();
                    var segments = parcel.Boundary.GetSegments();
                    return innerIndices.Select(i => segments[i]);
                })
                .ToList();

            // Each chosen segment becomes a closed outline through OffsetClosed with half the
            // street width.
            Solution.Generated.Streets = uniqueSegments
                .Select(line => line.OffsetClosed((double)ParcelSettings.StreetWidth / 2.0))
                .ToList();

            // BuiltUpAreas is assigned before the empty check, so a throw here still leaves the
            // empty list and the new streets in Solution.
            Solution.Generated.BuiltUpAreas = intermediateParcels;
            if (intermediateParcels.Count < 1)
                throw new InvalidOperationException("Solution FAILED: No Parcels left after cleaning and creating streets.");

            report = reportBuilder.ToString();
            // Reports accumulate across calls, joined by newlines. The first one is joined to the
            // initial empty string, so it starts with a newline: an empty SolverReport and "A"
            // give "\nA".
            if(!string.IsNullOrEmpty(report))
                SolverReport = string.Join("\n", SolverReport, report);
            return intermediateParcels;
        }

        public void SolveBuildings()
        {
            // TEMPORARY BUILDINGS
            var height = (double)SingleFamilySettings.HouseWidth;

            // xxx) compute houses with brute optimization (TEST HYPOTHESIS)
            var margin = (double)SingleFamilySettings.MinimumDistanceHouseToBorder;
            // Only the lower and upper bounds of PlotWidth and PlotArea are copied into intervals
            // for the subdivision tuner. HouseWidth is passed to it as height.
            var width = new Interval1D(SingleFamilySettings.PlotWidth.LowerBound, SingleFamilySettings.PlotWidth.UpperBound);
            var area = new Interval1D(SingleFamilySettings.PlotArea.LowerBound, SingleFamilySettings.PlotArea.UpperBound);

            // Parcels is replaced on each call, so plots from earlier runs are dropped. The
            // solution's access roads and the generated streets are passed to the tuner together.
            Solution.Generated.Parcels = new List<Parcel>();
            foreach (var bua in Solution.Generated.BuiltUpAreas)
            {
                var parcels = SubdivisionOptimizationTuner.TuneSubdivision(
                    bua, (Solution.AccessRoads.Concat(Solution.Generated.Streets)).ToList(), height, margin, width, area);
                Solution.Generated.Parcels.AddRange(parcels);
            }

            // xxx) compute all outlines (brute solver)
            Solution.Generated.HousesOutlines = new List<Polyline>();
            Solution.Generated.Houses3D = new List<Mesh>();
            foreach (var parcel in Solution.Generated.Parcels)
            {
                // Null plots and boundaries that fail IsValid2DPolygon are skipped without a
                // report.
                if (parcel is null || !parcel.Boundary.IsValid2DPolygon())
                    continue;

                var solver = new BuildingLocationOptimizationBruteSolver(parcel, height, margin);
                var outline = solver.SolveLocation();
                // An outline is kept only when the brute solver returns one with more than three
                // points, and it is passed to AddHouse with HouseHeight.
                if (!(outline is null) && outline.Points.Count > 3)
                {
                    Solution.Generated.AddHouse(
                        outline, (double)SingleFamilySettings.HouseHeight);
                }
            }
        }

        public bool TrySolveAll(
            out Solution_Houses resultSolution,
            out string report, 
            bool createNewGuid = true)
        {
            StringBuilder sb = new StringBuilder();
            bool success = true;

            try
            {
                // The parcel stage always runs with both grid and split, and its list of parcels
                // without streets is not used further.
                SolveParcels(ParcelSolverType.GridAndRecursiveSplit, out var dummy, out var genReport);
                sb.Append(genReport);

                SolveBuildings();
            }
            catch(Exception ex)
            {
                // Any exception from either stage ends the attempt. Solution keeps whatever the
                // stages wrote before the failure, and the caller gets a new empty
                // Solution_Houses.
                sb.Append("Solving failed because: " + ex.ToString());
                success = false;
            }

            if (!success)
            {
                report = sb.ToString();
                resultSolution = new Solution_Houses();
                return false;
            }

            // The result is cloned before the report is stored in Solution.Data under
            // SolverReportKey. The key's value is overwritten, not appended. The report holds only
            // parcel-stage messages, since SolveBuildings adds none.
            resultSolution = Solution.Clone();
            report = sb.ToString();

            // update solver reports
            if (!Solution.Data.ContainsKey(SolverReportKey))
                Solution.Data.Add(SolverReportKey, "");
            Solution.Data[SolverReportKey] = report;

            return true;
        }

        public void OverwriteParcelSettings(ParcelSettings parcelSettings)
        {
            ParcelSettings = parcelSettings.CloneParcelSettings();
        }

        public void OverwriteSingleFamilySettings(HousesSettings singleFamilySettings)
        {
            SingleFamilySettings = singleFamilySettings.CloneHousesSettings();
        }

        public enum SolutionStartingPoint
        {
            Parcels,
            Rails,
            Axes,
            Buildings,
        }

        #endregion
    }
}
