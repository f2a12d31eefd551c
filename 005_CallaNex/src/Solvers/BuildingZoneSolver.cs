/*
 * Runs a staged layout pipeline for one building zone: parcels, then building rails, then building
 * axes, then building masses with apartments and analytic elements. Each stage method reads the
 * previous stage's list from BuildingZoneSolution.PhysicalModel, throws InvalidOperationException
 * when that list is empty, clears its own and all later lists through CleanSolution, and writes
 * its result back. Inside a stage, most failures are caught per element and recorded as text, and
 * the element is either kept unchanged or dropped. Solve calls the stages in order from a chosen
 * starting point and catches each stage's exception, so later stages are still attempted. The
 * settings objects are read at every stage, so changes made between stage calls affect only the
 * stages run afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using NextDesignerMathematics.Data;
using NextDesignerGeometry.Geometry;
using NextDesignerAnalysis.Daylight;
using NextDesignerAnalysis.Obstructing;
using NextDesignerElements;
using NextDesignerElements.Interfaces;
using CallaNex.Extensions;
using CallaNex.Config;
using CallaNex.Config.Settings;
using CallaNex.Optimization;
using CallaNex.Optimization.Elements;
using CallaNex.Optimization.Microoptimization;

using Point = NextDesignerGeometry.Geometry.Point;
using Parameter = CallaNex.Config.Parameter;
using PhysicalModel = NextDesignerElements.PhysicalModel;
using Newtonsoft.Json.Linq;
using NextDesignerMathematics;

namespace CallaNex.Solvers
{
    /// <summary>
    /// Holds one zone and the part of a solution that belongs to it. The four Solve* stage methods
    /// share and overwrite BuildingZoneSolution, so calls on one instance must not overlap, and a
    /// clone from GetCloned is needed to try alternatives side by side.
    /// </summary>
    public class BuildingZoneSolver
    {
        #region SolverType Enums
        /// <summary>
        /// The options for computationally solving the parcel layout.
        /// </summary>
        [Flags]
        public enum ParcelSolverType { Grid = 1, RecursiveSplit = 2, GridAndRecursiveSplit = Grid | RecursiveSplit }

        /// <summary>
        /// The options for the building rail solver. Smart uses the fit line solver for narrow parcels and the perimeter solver for wide ones.
        /// </summary>
        public enum RailSolverType { ByRows, ByFitLine, ByPerimeter, Smart }

        /// <summary>
        /// The options for the building axis solver.
        /// </summary>
        public enum AxisSolverType { TakeFull, SplitIntoSegments }

        /// <summary>
        /// The options for the building solver.
        /// </summary>
        public enum BuildingSolverType { ByAxisOffset, ByFlatGenerator }
        #endregion

        #region Properties

        /// <summary>
        /// The zone where the solution is placed in
        /// </summary>
        public BuildingZone Zone
        {
            get;
            private set;
        }

        /// <summary>
        /// The solution that is prepared and worked on by the solver
        /// </summary>
        public Solution BuildingZoneSolution { get; private set; } = new Solution();

        /// <summary>
        /// Collects the report text of the stages, joined with newlines. CleanSolution sets it back
        /// to empty, and every stage method calls CleanSolution first, so it keeps only what was
        /// appended since the last stage started.
        /// </summary>
        public string SolverReport { get; private set; } = string.Empty;

        #region Settings
        /// <summary>
        /// These are read directly by the stage methods, and TrySetParameter writes only into the
        /// parcel, rail and building settings. Project and apartment settings are changed only by
        /// assigning or editing these properties.
        /// </summary>
        public ProjectSettings ProjectSettings { get; set; } = new ProjectSettings();
        public ParcelSettings ParcelSettings { get; set; } = new ParcelSettings();
        public RailSettings RailSettings { get; set; } = new RailSettings();
        public BuildingSettings BuildingSettings { get; set; } = new BuildingSettings();
        public ApartmentSettings ApartmentSettings { get; set; } = new ApartmentSettings();
        #endregion
        #endregion

        #region Constructors
        /// <summary>
        /// Keeps a clone of the zone and builds a new Solution that holds only clones of the
        /// parcels, rails, axes, space masses and building masses found under this zone. Throws
        /// ArgumentNullException when either argument is null.
        /// </summary>
        public BuildingZoneSolver (BuildingZone buildingZone, Solution baseSolution)
        {
            Zone = buildingZone.Clone(false);
            BuildingZoneSolution = GetBuildingZonePartFromSolution(buildingZone, baseSolution);
        }

        /// <summary>
        /// Copy constructor behind GetCloned and GetClonedEmpty. With createEmpty the solution
        /// comes from GetClonedEmpty and the report starts blank. Otherwise both the solution and
        /// the report text are copied. The zone and each of the five settings objects are always
        /// copied through their own clone methods.
        /// </summary>
        private BuildingZoneSolver(BuildingZoneSolver other, bool createEmpty = false)
        {
            if(createEmpty)
            {
                BuildingZoneSolution = other.BuildingZoneSolution.GetClonedEmpty(true);
                SolverReport = "";
            }
            else
            {
                BuildingZoneSolution = other.BuildingZoneSolution.GetCloned(true);
                SolverReport = string.Copy(other.SolverReport);
            }
            Zone = other.Zone.Clone(false);
            ProjectSettings = other.ProjectSettings.CloneProjectSettings();
            ParcelSettings = other.ParcelSettings.CloneParcelSettings();
            RailSettings = other.RailSettings.CloneRailSettings();
            BuildingSettings = other.BuildingSettings.CloneBuildingSettings();
            ApartmentSettings = other.ApartmentSettings.CloneApartmentSettings();
        }
        #endregion

        #region Methods

        #region Private
        /// <summary>
        /// Builds a fresh Solution with a new Guid and a cloned Input. Its five element lists are
        /// filled from what zone.GetAllChildren returns for each element type in the given
        /// solution, cloning each element with Clone(false). Elements that belong to other zones
        /// are therefore not part of this solver's solution.
        /// </summary>
        private Solution GetBuildingZonePartFromSolution(BuildingZone zone, Solution solution)
        {
            if(zone == null)
            {
                throw new ArgumentNullException(nameof(zone));
            }
            if (solution == null)
            {
                throw new ArgumentNullException(nameof(solution));
            }
            Solution clonedZoneSolution = new Solution
            {
                Guid = Guid.NewGuid(),
                Input = solution.Input.Clone(),
                PhysicalModel = new PhysicalModel()
            };
            clonedZoneSolution.PhysicalModel.Parcels = zone
                .GetAllChildren<Parcel>(solution)
                .Select(p => p.Clone(false)).ToList();
            clonedZoneSolution.PhysicalModel.BuildingRails = zone
                .GetAllChildren<BuildingRail>(solution)
                .Select(p => p.Clone(false)).ToList();
            clonedZoneSolution.PhysicalModel.BuildingAxes = zone
                .GetAllChildren<BuildingAxis>(solution)
                .Select(p => p.Clone(false)).ToList();
            clonedZoneSolution.PhysicalModel.SpaceMasses = zone
                .GetAllChildren<SpaceMass>(solution)
                .Select(p => p.Clone(false)).ToList();
            clonedZoneSolution.PhysicalModel.BuildingMasses = zone
                .GetAllChildren<BuildingMass>(solution)
                .Select(p => p.Clone(false)).ToList();
            return clonedZoneSolution;
        }

        /// <summary>
        /// Relies on the declared order of SolutionStartingPoint (Parcels &lt; Rails &lt; Axes &lt;
        /// Buildings): clearing from one stage also clears every later stage. For example, Rails
        /// replaces the rail, axis, space-mass and building-mass lists but keeps the parcels. The
        /// lists are replaced with new ones rather than emptied, so a list returned earlier by a
        /// stage method keeps its contents.
        /// </summary>
        private void CleanSolution(SolutionStartingPoint startingPoint)
        {
            SolverReport = "";
            if(startingPoint<=SolutionStartingPoint.Parcels)
            {
                BuildingZoneSolution.PhysicalModel.Parcels = new List<Parcel>();
            }
            if (startingPoint <= SolutionStartingPoint.Rails)
            {
                BuildingZoneSolution.PhysicalModel.BuildingRails = new List<BuildingRail>();
            }
            if (startingPoint <= SolutionStartingPoint.Axes)
            {
                BuildingZoneSolution.PhysicalModel.BuildingAxes = new List<BuildingAxis>();
            }
            if (startingPoint <= SolutionStartingPoint.Buildings)
            {
                BuildingZoneSolution.PhysicalModel.SpaceMasses = new List<SpaceMass>();
                BuildingZoneSolution.PhysicalModel.BuildingMasses = new List<BuildingMass>();
            }
        }
        #endregion
        #region Cloning
        /// <summary>
        /// Copies the solver together with its current solution and report, so the copy can be
        /// solved further without touching this instance.
        /// </summary>
        public BuildingZoneSolver GetCloned()
        {
            return new BuildingZoneSolver(this);
        }

        /// <summary>
        /// Copies the zone and settings but starts from an empty solution and an empty report.
        /// </summary>
        public BuildingZoneSolver GetClonedEmpty()
        {
            return new BuildingZoneSolver(this, true);
        }
        #endregion

        #region Controlling Parameters
        /// <summary>
        /// Offers the parameter to the parcel, rail and building settings. The non-short-circuiting
        /// | makes every one of the three see it even after an earlier one accepted it. Returns
        /// true when at least one accepted, otherwise false.
        /// </summary>
        public bool TrySetParameter(Parameter parameter)
        {
            bool found = false;
            if (found
                | ParcelSettings.TrySetParameter(parameter)
                | RailSettings.TrySetParameter(parameter)
                | BuildingSettings.TrySetParameter(parameter)
                ) ;
            else return false;
            return true;
        }
        #endregion
        #region Solve
        /// <summary>
        /// Splits the zone boundary into parcels. The steps run in this order: grid, then recursive
        /// split, then clean and merge by minimum area, then a copy kept as parcelsWithoutStreets,
        /// then shrinking for streets, then cutting out excluded zones and building lines, then
        /// trimming to the zone boundary, then simplification. The result is stored as the model's
        /// parcel list and also returned.
        /// </summary>
        public List<Parcel> SolveParcels(ParcelSolverType solver, out List<Parcel> parcelsWithoutStreets, out string report)
        {
            CleanSolution(SolutionStartingPoint.Parcels);

            // The whole zone boundary as one starting parcel, parented to the zone. It is also the
            // boundary against which building lines are cut further down.
            Parcel parcel0 = new Parcel(Zone.Boundary, Guid.NewGuid(), Zone.Guid);
            StringBuilder report_Builder = new StringBuilder();
            List<Parcel> workparcels = new List<Parcel>() { parcel0 };
            List<Parcel> resultParcels = new List<Parcel>();
            parcelsWithoutStreets = new List<Parcel>();


            // A grid failure for a parcel is only reported, and that parcel contributes nothing to
            // the result.
            if (solver.HasFlag(BuildingZoneSolver.ParcelSolverType.Grid))
            {
                foreach (Parcel parcel in workparcels)
                {
                    try
                    {
                        resultParcels.AddRange(ParcelSolver.SolveByGrid(parcel, ParcelSettings));
                    }
                    catch (Exception exception)
                    {
                        report_Builder.AppendLine("Solve by grid failed: " + exception.Message);
                    }
                }
            }

            // When the grid was not requested or produced nothing, the split step works on the
            // single zone parcel instead.
            if (resultParcels.Count > 0)
            {
                workparcels = resultParcels;
                resultParcels = new List<Parcel>();
            }


            if (solver.HasFlag(BuildingZoneSolver.ParcelSolverType.RecursiveSplit))
            {
                foreach (Parcel parcel in workparcels)
                {
                    try
                    {
                        resultParcels.AddRange(ParcelSolver.SolveBySplit(parcel, ParcelSettings));
                    }
                    catch (Exception exception)
                    {
                        report_Builder.AppendLine("Split by area failed: " + exception.Message);
                    }
                }
            }

            // When the split was not requested or produced nothing, the previous work list carries
            // forward. For example, with Grid alone, the grid parcels reach the cleaning step
            // unchanged.
            if (resultParcels.Count == 0)
            {
                resultParcels = workparcels;
            }
            workparcels = resultParcels;

            try
            {
                // If merging throws, the unmerged list stays in use.
                workparcels = Prototypes.CleanAndMergeParcels(workparcels, ParcelSettings.ParcelAreaMinimum.Value);
            }
            catch (Exception exception)
            {
                report_Builder.AppendLine("Clean parcels v2 failed: " + exception.Message);
            }
            // Snapshot taken before streets are cut, for callers that need the parcels at their
            // full size.
            parcelsWithoutStreets = workparcels.Select(x => x.Clone(false)).ToList();
            //Create Street around Parcels
            resultParcels = new List<Parcel>();
            double maxOffset = ParcelSettings.StreetWidth.Value / 2;
            foreach (Parcel parcel in workparcels)
            {
                try
                {
                    // Each parcel gives up half the street width, so two neighbouring parcels
                    // together leave one full street between them. The offset is passed by ref
                    // because GetShrunkBoundary_MultipleTrial may change it, and a changed value
                    // is written to the report.
                    double offset = ParcelSettings.StreetWidth.Value / 2;
                    resultParcels.AddRange(Prototypes.GetShrunkBoundary_MultipleTrial(parcel, Zone, ref offset, out List<Point> weddelFlaws, 0.1, 20));
                    if (offset != ParcelSettings.StreetWidth.Value / 2)
                    {
                        report_Builder.AppendLine($"Needed to change offset to perform street generation: {offset + ParcelSettings.StreetWidth.Value / 2}");
                        if (offset > maxOffset)
                        {
                            maxOffset = offset;
                        }
                    }
                }
                catch (Exception exception)
                {
                    report_Builder.AppendLine("Create streets (GetShrunkBoundary) failed: " + exception.Message);
                    // A parcel that cannot be shrunk is kept at its unshrunk size.
                    resultParcels.Add(parcel);
                }
            }

            //Keep parcels clear of the given building lines and excluded zones
            bool forestShapeProblem = false;
            // Building lines are only considered when the input defines a list of excluded zones,
            // even if that list is empty.
            if (BuildingZoneSolution.Input.InputModel?.ExcludedZones != null)
            {
                // Approximate building depth: the smaller of the two depths plus 0.1. For example,
                // depths of 12 and 14 give 12.1.
                double approxDepth = Math.Min(BuildingSettings.BuildingDepthNS.Value, BuildingSettings.BuildingDepthEW.Value) + 0.1;
                List<Polyline> excludedZones = BuildingZoneSolution.Input.InputModel.ExcludedZones.Select(zone => zone.Boundary).ToList();
                foreach (BuildingLine bLine in BuildingZoneSolution.Input.InputModel.BuildingLines ?? Enumerable.Empty<BuildingLine>())
                {
                    // Pieces of each building line that lie within the zone boundary become extra
                    // excluded zones, built around the piece with the street width. The flag set
                    // here lets an empty parcel result pass without an exception, because
                    // SolveBuildingRails later adds these same pieces as rails.
                    List<Polyline> parts = Prototypes.RemoveIntersectionsWithBoundary(bLine.Shape.Clone(), parcel0.Boundary, approxDepth, out List<Polyline> ignore);
                    if (parts != null && parts.Count > 0)
                    {
                        excludedZones.AddRange(parts.Select(p =>
                        Prototypes.CreateExcludedZoneAroundAxis(p, approxDepth, ParcelSettings.StreetWidth.Value)));
                        forestShapeProblem = true;
                    }
                }
                if (excludedZones.Count > 0)
                {
                    try
                    {
                        // SelectMany lets one parcel produce several pieces or none after the cut.
                        // If trimming throws, the untrimmed list is kept.
                        resultParcels = resultParcels.SelectMany(p => Prototypes.Trim(p, excludedZones)).ToList();
                    }
                    catch (Exception exception)
                    {
                        report_Builder.AppendLine("Subtracting Excluded Zones failed: " + exception.Message);
                    }
                }
            }



            //Trim Parcel with original zone boundary
            List<Parcel> trimmedParcels = new List<Parcel>();
            foreach (Parcel parcel in resultParcels)
            {
                // Clips each parcel to the original zone boundary, since shrinking can leave
                // shapes outside it. Every resulting region becomes a new parcel with a new Guid
                // and the old parent.
                List<Polyline> plys = Polyline.CalculateRegionsIntersection(parcel.Boundary, Zone.Boundary);
                foreach (Polyline ply in plys)
                {
                    trimmedParcels.Add(new Parcel(ply, Guid.NewGuid(), parcel.ParentGuid));
                }
            }
            resultParcels = trimmedParcels;
            //Simplify Parcels
            List<Parcel> finalParcels = new List<Parcel>();
            foreach (Parcel parcel in resultParcels)
            {
                try
                {
                    // Simplifies with half the larger building depth. For example, depths of 12
                    // and 14 give 7. A parcel that fails simplification is kept as it is.
                    finalParcels.AddRange(Prototypes.GetSimplifiedBeforeVariableOffset(parcel, 0.5 * Math.Max(BuildingSettings.BuildingDepthEW.Value, BuildingSettings.BuildingDepthNS.Value)));
                }
                catch (Exception exception)
                {
                    report_Builder.AppendLine("Simplification before variable offset failed: " + exception.Message);
                    finalParcels.Add(parcel);
                }
            }
            resultParcels = finalParcels;
            // Stored before the emptiness check, so when the exception below is thrown the model
            // already holds the empty list and the collected report is not added to SolverReport.
            BuildingZoneSolution.PhysicalModel.Parcels = resultParcels;
            if (resultParcels.Count < 1 && !forestShapeProblem) throw new InvalidOperationException("Solution FAILED: No Parcels left after cleaning and creating streets.");
            report = report_Builder.ToString();
            if(!string.IsNullOrEmpty(report))
            {
                SolverReport = String.Join("\n", SolverReport, report);
            }
            return resultParcels;
        }

        /// <summary>
        /// Builds building rails inside the stored parcels. It creates rails per parcel, cuts them
        /// at the parcel boundary, and removes short segments. It optionally fine-tunes the
        /// arrangement, removes short segments again, and tunes rail lengths against daylight. It
        /// then adds rails along the building lines, removes short segments once more, and stores
        /// and returns the result. Throws when there are no parcels.
        /// </summary>
        public List<BuildingRail> SolveBuildingRails (RailSolverType solver, bool fineTuning, out string report)
        {
            if (BuildingZoneSolution.PhysicalModel.Parcels.Count == 0)
            {
                throw new InvalidOperationException("The current Solution has no Parcels. Creating Rails in not possible.");
            }

            CleanSolution(SolutionStartingPoint.Rails);

            //Load Parcel from BuildableZone boundary
            Parcel parent = new Parcel(Zone.Boundary, Guid.NewGuid(), Zone.Guid);
            //Errors
            StringBuilder report_Builder = new StringBuilder();
            //Parcels
            List<Parcel> parcels = BuildingZoneSolution.PhysicalModel.Parcels.Select(p => p.Clone(false)).ToList();
            // This is set to true and never changed here, so the rail-length tuning step below
            // runs on every call.
            bool use_perimeter_parcel_algorithm = true;

            /****************************************
            Generate initial Building Rails
            *****************************************/
            List<BuildingRail> rails = new List<BuildingRail>();
            foreach (Parcel parcel in parcels)
            {
                //Check Aligned Parcel Sizes
                Interval2D interval = new Interval2D();
                // true means narrow. It becomes false only when the shorter side of the smallest
                // aligned bounding box reaches MinimumParcelWidthForPerimeterLayout. For example,
                // a 30 by 60 box with a minimum of 40 stays narrow. If the box cannot be computed,
                // the parcel counts as narrow.
                bool check_size = true;
                try
                {
                    interval = Prototypes.GetSmallestAlignedInterval2D(parcel.Boundary, out Plane plane, out Polyline ply);
                    if (Math.Min(interval.IntervalX.GetLength(), interval.IntervalY.GetLength()) >= RailSettings.MinimumParcelWidthForPerimeterLayout.Value)
                    {
                        check_size = false;
                    }
                }
                catch (Exception exception)
                {
                    report_Builder.AppendLine("GetSmallestAlignedInterval2D() failed: " + exception.Message);
                }

                //Crate Rails inside Parcel
                if (solver == RailSolverType.ByRows)
                {
                    try
                    {
                        rails.AddRange(BuildingRailSolver.SolveByRows(parcel, RailSettings, BuildingSettings));
                    }
                    catch (Exception exception)
                    {
                        report_Builder.AppendLine("Building Rail solve by rows failed: " + exception.Message);
                    }
                }
                else
                {
                    // ByFitLine ignores the parcel size. Smart uses the fit-line finder only for
                    // narrow parcels, and that finder uses the solution's daylight analysis.
                    if (solver == RailSolverType.ByFitLine || (solver == RailSolverType.Smart && check_size == true)) //Smart option is based on Parcel Size -> Small or Big
                    {
                        List<BuildingRail> rails_fitLine = new List<BuildingRail>();
                        try
                        {
                            rails_fitLine = Optimization.Microoptimization.FitLineRailPositionFinder.FindFitLineRailPosition(parcel, BuildingSettings, BuildingZoneSolution.GetDaylightAnalysis());
                            rails.AddRange(rails_fitLine);
                        }
                        catch (Exception exception)
                        {
                            report_Builder.AppendLine("Building Rail solve by linear fit failed: " + exception.Message);
                        }
                    }
                    else if (solver == RailSolverType.ByPerimeter || (solver == RailSolverType.Smart && check_size == false))
                    {
                        List<BuildingRail> rails_perimeter = new List<BuildingRail>();
                        try
                        {
                            rails_perimeter = BuildingRailSolver.SolveByLinearSegments(parcel, RailSettings, BuildingSettings, ProjectSettings);
                            rails.AddRange(rails_perimeter);
                        }
                        catch (Exception exception)
                        {
                            report_Builder.AppendLine("Building Rail solve by linear segments failed: " + exception.Message);
                        }
                    }
                }
            }

            /****************************************
            STEP: Smart Remove Parcel boundary Intersection
            *****************************************/
            bool STEP_SMART_PARCEL_REMOVE_INTERSECTION = true;
            List<BuildingRail> rails_intersectionFix = new List<BuildingRail>();
            if (STEP_SMART_PARCEL_REMOVE_INTERSECTION)
            {
                //Group All Rails by Parcel of origin
                Dictionary<Parcel, List<BuildingRail>> railsByParcel = Prototypes.GroupRailsByParentParcel(parcels, rails);
                // Each rail is cut against the boundary of its own parcel, using 0.8 times the
                // smaller building depth as the distance. For example, depths of 12 and 14 give
                // 9.6. Each remaining piece becomes a new rail with a new Guid, keeping the
                // building position and parent. A rail that fails to cut is kept whole.
                foreach (KeyValuePair<Parcel, List<BuildingRail>> entry in railsByParcel)
                {
                    //Remove Rail Intersection with Parcel Boundary
                    foreach (BuildingRail rail in entry.Value)
                    {
                        try
                        {
                            Polyline railPly = rail.Shape.Clone();
                            Polyline outer_bb = entry.Key.Boundary;
                            List<BuildingRail> railParts = Prototypes.RemoveIntersectionsWithBoundary(railPly, outer_bb, Math.Min(BuildingSettings.BuildingDepthNS.Value, BuildingSettings.BuildingDepthEW.Value) * 0.8, out List<Polyline> ignore)
                                .Select(part => new BuildingRail(part, rail.BuildingPosition, Guid.NewGuid(), rail.ParentGuid)).ToList();
                            rails_intersectionFix.AddRange(railParts);
                        }
                        catch (Exception exception)
                        {
                            report_Builder.AppendLine("Removing intersections with parent Parcel failed: " + exception.Message);
                            rails_intersectionFix.Add(rail);
                        }
                    }
                }
            }
            else
            {
                //Remove Rail Intersection with Buildable Zone
                foreach (BuildingRail rail in rails)
                {
                    try
                    {
                        // Same cut, done against the whole zone boundary with a factor of 0.75.
                        Polyline railPly = rail.Shape.Clone();
                        Polyline outer_bb = parent.Boundary;
                        List<BuildingRail> railParts = Prototypes.RemoveIntersectionsWithBoundary(railPly, outer_bb, Math.Min(BuildingSettings.BuildingDepthNS.Value, BuildingSettings.BuildingDepthEW.Value) * 0.75, out List<Polyline> ignore)
                            .Select(part => new BuildingRail(part, rail.BuildingPosition, Guid.NewGuid(), rail.ParentGuid)).ToList();
                        rails_intersectionFix.AddRange(railParts);

                    }
                    catch (Exception exception)
                    {
                        report_Builder.AppendLine("Removing intersections with BuildZone failed: " + exception.Message);
                        rails_intersectionFix.Add(rail);
                    }
                }
            }
            rails = rails_intersectionFix;

            /****************************************
            STEP: Remove Short BuildingRail Segments BEFORE Fine Tunning
            *****************************************/
            double maxBuildingDepth = Math.Max(BuildingSettings.BuildingDepthEW.Value, BuildingSettings.BuildingDepthNS.Value);
            double railPerimeterCornerAngleLimit = RailSettings.RailPerimeterCornerAngleLimit.Value;
            // Short segments are removed using the corner angle limit and the larger building
            // depth. The same filter is repeated after each later step that replaces the rails,
            // and a rail whose filtering throws is kept unchanged.
            List<BuildingRail> removeShortRailSegments_BeforeTune = new List<BuildingRail>();
            foreach (BuildingRail rail in rails)
            {
                try
                {
                    removeShortRailSegments_BeforeTune.AddRange(Prototypes.RemoveShortRailSegments(rail, railPerimeterCornerAngleLimit, maxBuildingDepth));
                }
                catch (Exception exception)
                {
                    report_Builder.AppendLine("BuildingRail short segment removal before fine tuning failed: " + exception.Message);
                    removeShortRailSegments_BeforeTune.Add(rail);
                }
            }
            rails = removeShortRailSegments_BeforeTune;

            /****************************************
            STEP: Fine tune Rails 1
            *****************************************/
            if (fineTuning)
            {
                List<BuildingRail> railsFinal = new List<BuildingRail>();
                Dictionary<Parcel, List<BuildingRail>> railsByParcel = Prototypes.GroupRailsByParentParcel(parcels, rails);
                foreach (KeyValuePair<Parcel, List<BuildingRail>> entry in railsByParcel)
                {
                    // Only a parcel whose rails are several, or whose single rail is not straight,
                    // is handed to the arrangement tuner. A lone straight rail passes through as
                    // it is.
                    if (entry.Value.Count > 1 || !entry.Value[0].Shape.IsStraight())
                    {
                        List<BuildingRail> fineTunneRails = RailAxisArrangementTuner.TuneRails(entry.Value, BuildingSettings, ProjectSettings);
                        railsFinal.AddRange(fineTunneRails);
                    }
                    else railsFinal.AddRange(entry.Value);
                    
                }
                rails = railsFinal;
            }

            /****************************************
            STEP: Remove Short BuildingRail Segments AFTER Fine Tunning
            *****************************************/
            List<BuildingRail> removeShortRailSegments_AfterTune = new List<BuildingRail>();
            foreach (BuildingRail rail in rails)
            {
                try
                {
                    removeShortRailSegments_AfterTune.AddRange(Prototypes.RemoveShortRailSegments(rail, railPerimeterCornerAngleLimit, maxBuildingDepth));
                }
                catch (Exception exception)
                {
                    report_Builder.AppendLine("BuildingRail short segment removal before fine tuning failed: " + exception.Message);
                    removeShortRailSegments_AfterTune.Add(rail);
                }
            }
            rails = removeShortRailSegments_AfterTune;

            /****************************************
            STEP: Fine tune Rails 2
            *****************************************/
            if (use_perimeter_parcel_algorithm)
            {
                // Rail lengths are tuned per parcel using the parcel, its rails and the daylight
                // analysis, and only the tuned rails are kept.
                List<BuildingRail> railsFinal = new List<BuildingRail>();
                Dictionary<Parcel, List<BuildingRail>> railsByParcel = Prototypes.GroupRailsByParentParcel(parcels, rails);
                foreach (KeyValuePair<Parcel, List<BuildingRail>> entry in railsByParcel)
                {
                    List<BuildingRail> finalOptimizedBuildingRails = RailLengthTuner.TuneRailsV2(entry.Key, entry.Value, BuildingSettings, ProjectSettings, BuildingZoneSolution.GetDaylightAnalysis());
                    railsFinal.AddRange(finalOptimizedBuildingRails);
                }
                rails = railsFinal;
            }

            /****************************************
            STEP: CreateRelated rails from intersection
            *****************************************/
            Parcel genericParentParcel = BuildingZoneSolution.PhysicalModel.Parcels[0];
            // Same depth rule as in SolveParcels (smaller depth plus 0.1), so the building-line
            // pieces added here as rails match the excluded zones cut around them when the parcels
            // were made.
            double approxDepth = Math.Min(BuildingSettings.BuildingDepthNS.Value, BuildingSettings.BuildingDepthEW.Value) + 0.1;

            // Every piece of a building line inside the zone becomes a rail whose parent is the
            // first stored parcel. That parcel exists, because the method throws earlier when
            // there are none and the parcel list is not cleared in between.
            foreach (BuildingLine bLine in BuildingZoneSolution.Input.InputModel?.BuildingLines ?? Enumerable.Empty<BuildingLine>())
            {
                List<Polyline> parts = Prototypes.RemoveIntersectionsWithBoundary(bLine.Shape.Clone(), parent.Boundary, approxDepth, out List<Polyline> ignore);
                if (parts != null && parts.Count > 0)
                {
                    rails.AddRange(parts.Select(p => new BuildingRail(p, genericParentParcel)));
                }
            }

            /****************************************
            STEP: Remove Short BuildingRail Segments AFTER Low Level Fine Tuning
            *****************************************/
            List<BuildingRail> removeShortRailSegments_AfterTune2 = new List<BuildingRail>();
            foreach (BuildingRail rail in rails)
            {
                try
                {
                    removeShortRailSegments_AfterTune2.AddRange(Prototypes.RemoveShortRailSegments(rail, railPerimeterCornerAngleLimit, maxBuildingDepth));
                }
                catch (Exception exception)
                {
                    report_Builder.AppendLine("BuildingRail short segment removal after fine tuning failed: " + exception.Message);
                    removeShortRailSegments_AfterTune2.Add(rail);
                }
            }
            rails = removeShortRailSegments_AfterTune2;





            // The model receives a new list of clones, separate from the list returned to the
            // caller.
            BuildingZoneSolution.PhysicalModel.BuildingRails = rails.Select(p => p.Clone(false)).ToList();
            report = report_Builder.ToString();
            if(!string.IsNullOrEmpty(report))
            {
                SolverReport = String.Join("\n", SolverReport, report);
            }
            return rails;


            

        }

        /// <summary>
        /// Turns the stored rails into building axes, then filters them by length, shortens them
        /// and simplifies them. Throws when there are no rails. Exceptions from the fine-tuning
        /// branch are not caught here, so they end the stage.
        /// </summary>
        public List<BuildingAxis> SolveBuildingAxes(AxisSolverType solver, bool fineTuning, out string report)
        {
            if(BuildingZoneSolution.PhysicalModel.BuildingRails.Count == 0)
            {
                throw new InvalidOperationException("The current Solution has no Building Rails. Creating Axes in not possible.");
            }
            CleanSolution(SolutionStartingPoint.Axes);

            StringBuilder report_Builder = new StringBuilder();

            List<BuildingRail> rails = BuildingZoneSolution.PhysicalModel.BuildingRails
                .Select(p => p.Clone(false)).ToList();
            List<BuildingAxis> axes = new List<BuildingAxis>();

            if (!fineTuning)
            {
                // Without fine tuning, each rail is split on its own. If splitting fails, the
                // whole rail becomes one axis.
                foreach (BuildingRail rail in rails)
                {
                    try
                    {
                        axes.AddRange(BuildingAxisSolver.GetSmartSplitRail(rail, RailSettings, BuildingSettings));
                    }
                    catch (Exception exception)
                    {
                        report_Builder.AppendLine("Building Axis solve by smart split failed: " + exception.Message);
                        axes.AddRange(BuildingAxisSolver.GetFull(rail));
                    }
                }
            }
            else
            {
                // Groups rails by ParentGuid, so the rails of one parcel are tuned together.
                Dictionary<Guid, List<BuildingRail>> railsGroupedByParent = new Dictionary<Guid, List<BuildingRail>>();
                foreach (BuildingRail rail in rails)
                {
                    if (railsGroupedByParent.ContainsKey(rail.ParentGuid)) railsGroupedByParent[rail.ParentGuid].Add(rail);
                    else railsGroupedByParent.Add(rail.ParentGuid, new List<BuildingRail>() { rail });
                }
                foreach (KeyValuePair<Guid, List<BuildingRail>> entry in railsGroupedByParent)
                {
                    // The same rule as for rails: groups with several rails, or with one curved
                    // rail, go to the tuner, while a lone straight rail is split directly.
                    if (entry.Value.Count > 1 || !entry.Value[0].Shape.IsStraight())
                    {
                        List<BuildingAxis> fineTunedAxes = RailAxisArrangementTuner.TuneAxes(entry.Value, BuildingSettings, ProjectSettings);
                        axes.AddRange(fineTunedAxes);
                    }
                    else
                    {
                        axes.AddRange(entry.Value.SelectMany(rail => BuildingAxisSolver.GetSmartSplitRail(rail, RailSettings, BuildingSettings)));
                    }
                }
            }

            List<BuildingAxis> finalAxes = new List<BuildingAxis>();
            foreach (BuildingAxis axis in axes)
            {
                // Axes shorter than BuildingLengthMinimum are dropped, and longer than
                // BuildingLengthMaximum are shortened to that maximum. For example, with a minimum
                // of 20 and a maximum of 60, a 15 axis is dropped, a 40 axis passes unchanged, and
                // a 75 axis is shortened.
                double axisLength = axis.GetLength();
                BuildingAxis axisTweaked = axis;
                if (axisLength < BuildingSettings.BuildingLengthMinimum.Value) continue;
                else if (axisLength > BuildingSettings.BuildingLengthMaximum.Value)
                {
                    axisTweaked = Prototypes.ShortenBuildingAxis(axis, BuildingSettings.BuildingLengthMaximum.Value);
                }
                try
                {
                    // Simplifies using the north-south depth and the rail tolerance. If
                    // simplification fails, the unsimplified axis is kept.
                    finalAxes.Add(Prototypes.SimplifyAxis(axisTweaked, BuildingSettings.BuildingDepthNS.Value,
                        RailSettings.Tolerance.Value));
                }
                catch (Exception exception)
                {
                    report_Builder.AppendLine("Failed to simplify the building axis: " + exception.Message);
                    finalAxes.Add(axisTweaked);
                }
            }
            axes = finalAxes;
            BuildingZoneSolution.PhysicalModel.BuildingAxes = axes.Select(p => p.Clone(false)).ToList();
            report = report_Builder.ToString();
            if (!string.IsNullOrEmpty(report))
            {
                SolverReport = String.Join("\n", SolverReport, report);
            }
            return axes;
        }

        /// <summary>
        /// Generates building masses, apartments and analytic elements for each stored axis with
        /// the flat generator. It stores clones of the masses and apartments in the model, replaces
        /// the analytic models with one new model, and returns the uncloned lists. Throws when
        /// there are no axes.
        /// </summary>
        public (List<BuildingMass> buildings, List<SpaceMass> apartments, List<AnalyticElement> analyticElements) SolveBuildings(BuildingSolverType solver, out string report)
        {
            if (BuildingZoneSolution.PhysicalModel.BuildingAxes.Count == 0)
            {
                throw new InvalidOperationException("The current Solution has no Building Axes. Creating Buildings in not possible.");
            }
            CleanSolution(SolutionStartingPoint.Buildings);

            StringBuilder report_Builder = new StringBuilder();

            List<BuildingAxis> axes = BuildingZoneSolution.PhysicalModel.BuildingAxes.Select(p => p.Clone(false)).ToList();
            List<BuildingMass> buildings = new List<BuildingMass>();
            List<SpaceMass> apartments = new List<SpaceMass>();
            List<AnalyticElement> analyticElements = new List<AnalyticElement>();
            Structure structure0 = new Structure(0, 0, 0, 0, 0);
            // The structure is passed by ref into every generator call, so each axis starts from
            // what the earlier axes collected. It is carried forward only after a successful
            // generation.
            Structure structure = structure0;

            int id = 0;
            foreach (BuildingAxis axis in axes)
            {
                id++;
                Structure collectedStructure = structure;
                try
                {
                    List<BuildingMass> buildings_Axis = BuildingSolver.ByFlatGenerator(axis, BuildingSettings, ApartmentSettings, BuildingZoneSolution.GetDaylightAnalysis(), ref collectedStructure, out List<SpaceMass> apartments_Axis, out List<AnalyticElement> analyticElements_Axis);
                    buildings.AddRange(buildings_Axis);
                    apartments.AddRange(apartments_Axis);
                    analyticElements.AddRange(analyticElements_Axis);
                    structure = collectedStructure;
                }
                catch
                {
                    //Try reversing axis
                    try
                    {
                        // If the first attempt throws, the axis polyline is reversed and
                        // generation is tried once more with an axis that keeps the same Guid and
                        // parent. If that also fails, the axis produces nothing and only a report
                        // line remains.
                        Polyline axisPlyReversed = axis.Shape;
                        axisPlyReversed.Reverse();
                        BuildingAxis adjustedAxis = new BuildingAxis(axisPlyReversed, axis.Guid, axis.ParentGuid);
                        List<BuildingMass> buildings_Axis = BuildingSolver.ByFlatGenerator(adjustedAxis, BuildingSettings, ApartmentSettings, BuildingZoneSolution.GetDaylightAnalysis(), ref collectedStructure, out List<SpaceMass> apartments_Axis, out List<AnalyticElement> analyticElements_Axis);
                        buildings.AddRange(buildings_Axis);
                        apartments.AddRange(apartments_Axis);
                        analyticElements.AddRange(analyticElements_Axis);
                        structure = collectedStructure;
                    }
                    catch (Exception exception)
                    {
                        report_Builder.AppendLine("Flat generator failed: " + exception.Message);
                    }
                }
            }

            BuildingZoneSolution.PhysicalModel.SpaceMasses = apartments?.Select(p => p.Clone(false)).ToList() ?? new List<SpaceMass>();
            BuildingZoneSolution.PhysicalModel.BuildingMasses = buildings?.Select(p => p.Clone(false)).ToList() ?? new List<BuildingMass>();
            
            //Add solutionResult for analytics
            BuildingZoneSolution.AnalyticModels = new List<AnalyticModel>();
            // One analytic model holds every analytic element together with a render mesh of every
            // building. It becomes the only entry in AnalyticModels, which is replaced rather than
            // appended to.
            List<Mesh> buildingMeshes = buildings?.Select(p => p.ToRenderMesh()).ToList() ?? new List<Mesh>();
            AnalyticModel analyticModel = new AnalyticModel(analyticElements, buildingMeshes);
            analyticModel.NamesOfAnalysesToBeUsed = new List<string>();
            // Each enabled project flag adds the type name of its analysis to the list of analyses
            // to run, and either flag names the model with the generated-buildings key. With both
            // flags off, the list stays empty and the name is left as the constructor set it.
            if (ProjectSettings.ProjectAnalyzeDaylight.Value)
            {
                analyticModel.NamesOfAnalysesToBeUsed.Add(typeof(DaylightCustom).ToString());
                analyticModel.Name = SolutionAnalyzer.GeneratedBuildingsKey;
            }
            if(ProjectSettings.AnalyzeObstruction.Value)
            {
                analyticModel.NamesOfAnalysesToBeUsed.Add(typeof(ObstructingPL23).ToString());
                analyticModel.Name = SolutionAnalyzer.GeneratedBuildingsKey;
            }
            BuildingZoneSolution.AnalyticModels.Add(analyticModel);
            report = report_Builder.ToString();
            if (!string.IsNullOrEmpty(report))
            {
                SolverReport = String.Join("\n", SolverReport, report);
            }
            return (buildings, apartments, analyticElements);
        }

        /// <summary>
        /// Chooses which single stage, if any, is fine-tuned: rails, axes or neither.
        /// </summary>
        public enum FineTuningStage { Never, BuildingRails, BuildingAxes }
        /// <summary>
        /// Runs the stages from startingPoint onward, after clearing that stage and all later ones.
        /// For example, Axes keeps the parcels and rails and recomputes axes and buildings. The
        /// parcel solver is always grid plus split, and the rail solver is always Smart.
        /// </summary>
        public Solution Solve(FineTuningStage fineTuningStage, out string report, SolutionStartingPoint startingPoint = SolutionStartingPoint.Parcels)
        {
            StringBuilder report_Builder = new StringBuilder();

            CleanSolution(startingPoint);
            if(startingPoint <= SolutionStartingPoint.Parcels)
            {
                try
                {
                    // A stage's exception is recorded with its full text and the next stage is
                    // still attempted. That next stage usually throws its own error when the list
                    // it needs is empty, and that text is recorded too.
                    SolveParcels(ParcelSolverType.GridAndRecursiveSplit, out _, out string solveParcelsReport);
                    report_Builder.Append(solveParcelsReport);
                }
                catch(Exception exception)
                {
                    report_Builder.AppendLine(exception.ToString());
                }
            }
            
            if(startingPoint <= SolutionStartingPoint.Rails)
            {
                try
                {
                    SolveBuildingRails(RailSolverType.Smart, fineTuningStage == FineTuningStage.BuildingRails, out string solveRailsReport);
                    report_Builder.Append(solveRailsReport);
                }
                catch (Exception exception)
                {
                    report_Builder.AppendLine(exception.ToString());
                }
            }
            
            if(startingPoint <= SolutionStartingPoint.Axes)
            {
                try
                {
                    SolveBuildingAxes(AxisSolverType.SplitIntoSegments, fineTuningStage == FineTuningStage.BuildingAxes, out string solveAxesReport);
                    report_Builder.Append(solveAxesReport);
                }
                catch (Exception exception)
                {
                    report_Builder.AppendLine(exception.ToString());
                }
            }
            
            if(startingPoint <= SolutionStartingPoint.Buildings)
            {
                try
                {
                    SolveBuildings(BuildingSolverType.ByFlatGenerator, out string solveBuildingsReport);
                    report_Builder.Append(solveBuildingsReport);
                }
                catch (Exception exception)
                {
                    report_Builder.AppendLine(exception.ToString());
                }
            }
            report = report_Builder.ToString();
            // Each stage reset SolverReport when it started and appended its own text, and the
            // combined text of all stages is joined after that. The returned solution is this
            // solver's own object, not a copy.
            if (!string.IsNullOrEmpty(report))
            {
                SolverReport = String.Join("\n", SolverReport, report);
            }
            report = string.Copy(SolverReport);
            return BuildingZoneSolution;
        }

        /// <summary>
        /// The order of these values drives the &lt;= comparisons in CleanSolution and Solve. A
        /// value inserted between two others changes which stages get cleared and run.
        /// </summary>
        public enum SolutionStartingPoint { Parcels, Rails, Axes, Buildings }
        #endregion

        #region Other
        /// <summary>
        /// Sets up a multi-objective genetic search for rail lengths in one parcel and runs it for
        /// twelve SolveNext calls with 50 iterations and 75 offspring each. After every four calls
        /// it lowers the mutation and crossover chances and rates and raises the tournament sizes.
        /// Needs at least one rail, because the member counts are scaled from the first rail's
        /// length.
        /// </summary>
        private NSGA2Solver<RailLengthOptimizationChromosome> RailLengthTuning(Parcel parentParcel, List<BuildingRail> railsToImprove)
        {
            int popCount = 100; //100
            int offsCount = 75; //75
            int iterCount = 50; //50
            int memCount = (int)(railsToImprove[0].Shape.GetLength() * 197);

            // The starting chromosome uses a building width of the smaller depth minus 0.1. For
            // example, depths of 12 and 14 give 11.9.
            RailLengthOptimizationChromosome healthyChromosome = new RailLengthOptimizationChromosome(parentParcel, railsToImprove, memCount, false)
            {
                BuildingWidth = Math.Min(BuildingSettings.BuildingDepthNS.Value, BuildingSettings.BuildingDepthEW.Value) - 0.1,
            };

            //Collision checking parameters
            double buildingHeight = BuildingSettings.BuildingFloorHeight.Value * BuildingSettings.BuildingFloorCount.Value;
            // Collision samples reach 0.6 of the building height in inner-city locations and 0.8
            // otherwise. For example, 5 floors of 3 give a height of 15, so the samples are 9 or
            // 12 long.
            healthyChromosome.SampleLength = ProjectSettings.LocationInnerCity.Value ? buildingHeight * 0.6 : buildingHeight * 0.8;
            healthyChromosome.SampleSpacing = 2;

            int famCount = (int)(railsToImprove[0].Shape.GetLength() * 311);
            int resCount = (int)(railsToImprove[0].Shape.GetLength() * 201);
            NSGA2Solver<RailLengthOptimizationChromosome> solver = new NSGA2Solver<RailLengthOptimizationChromosome>(new Population<RailLengthOptimizationChromosome>(healthyChromosome, popCount, famCount), resCount);
            OptimizationSettings optimizationSettings = new OptimizationSettings();
            // The base chance falls as rails are added. For example, 3 rails give 0.25, which
            // later rounds scale to 0.175 and then 0.125.
            double basicMutationChance = 1.0 / (railsToImprove.Count + 1);
            optimizationSettings.MutationProbability.Value = basicMutationChance;
            optimizationSettings.MutationRate.Value = 0.3;
            optimizationSettings.MutationTournamentSize.Value = 3;
            optimizationSettings.CrossoverProbability.Value = basicMutationChance;
            optimizationSettings.CrossoverDistributionIndex.Value = 1.2;
            optimizationSettings.CrossoverTournamentSize.Value = 3;
            solver.ChangeSettings(optimizationSettings);
            solver.SolveNext(iterCount, offsCount);
            solver.SolveNext(iterCount, offsCount);
            solver.SolveNext(iterCount, offsCount);
            solver.SolveNext(iterCount, offsCount);

            optimizationSettings.MutationProbability.Value = basicMutationChance * 0.7;
            optimizationSettings.MutationRate.Value = 0.2;
            optimizationSettings.MutationTournamentSize.Value = 5;
            optimizationSettings.CrossoverProbability.Value = basicMutationChance * 0.7;
            optimizationSettings.CrossoverDistributionIndex.Value = 1.4;
            optimizationSettings.CrossoverTournamentSize.Value = 5;
            solver.ChangeSettings(optimizationSettings);
            solver.SolveNext(iterCount, offsCount);
            solver.SolveNext(iterCount, offsCount);
            solver.SolveNext(iterCount, offsCount);
            solver.SolveNext(iterCount, offsCount);

            optimizationSettings.MutationProbability.Value = basicMutationChance * 0.5;
            optimizationSettings.MutationRate.Value = 0.1;
            optimizationSettings.MutationTournamentSize.Value = 7;
            optimizationSettings.CrossoverProbability.Value = basicMutationChance * 0.5;
            optimizationSettings.CrossoverDistributionIndex.Value = 1.6;
            optimizationSettings.CrossoverTournamentSize.Value = 7;
            solver.ChangeSettings(optimizationSettings);
            solver.SolveNext(iterCount, offsCount);
            solver.SolveNext(iterCount, offsCount);
            solver.SolveNext(iterCount, offsCount);
            solver.SolveNext(iterCount, offsCount);

            return solver;
        }
        #endregion
        #endregion

        //Override
        public override string ToString()
        {
            // Summarises the element and model counts. Null-conditional access makes a missing
            // solution, model or list show up as 0.
            return $"Build area with:" +
                $"\n{BuildingZoneSolution?.PhysicalModel?.Parcels?.Count ?? 0} parcels" +
                $"\n{BuildingZoneSolution?.PhysicalModel?.BuildingRails?.Count ?? 0} building rails" +
                $"\n{BuildingZoneSolution?.PhysicalModel?.BuildingAxes?.Count ?? 0} building axes" +
                $"\n{BuildingZoneSolution?.PhysicalModel?.BuildingMasses?.Count ?? 0} buildings" +
                $"\n{BuildingZoneSolution?.PhysicalModel?.SpaceMasses?.Count ?? 0} apartments" +
                $"\n{BuildingZoneSolution?.AnalyticModels?.Count ?? 0} analytic models" +
                $"\n{BuildingZoneSolution?.ResultModels.Count ?? 0} result models";
        }
    }
}
