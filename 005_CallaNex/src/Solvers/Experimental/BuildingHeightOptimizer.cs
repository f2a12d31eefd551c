/*
 * Searches for better per-building floor counts by trying one floor more or fewer at a time and
 * keeping a change only when the site scores do not get worse. The constructor groups the base
 * solution's building masses into one BuildingSegment per parent axis, with that axis's zone
 * settings. Each SolveOne call takes the next +1/-1 action from ActionQueue, changes that
 * segment's floor count, and rebuilds the axis's masses in a new solution via ReplaceIn. It then
 * runs daylight and obstruction analysis and compares daylight, obstructing and floor-area surplus
 * scores against the kept Solution. An accepted trial becomes Solution and empties the queue; a
 * rejected one reverts the floor count. Solve repeats this until no segment has a move left.
 */
using NextDesignerElements;
using CallaNex.Buildings.Kernel;
using CallaNex.Extensions;
using CallaNex.Optimization;
using CallaNex.Config.Settings;
using CallaNex.Config;
using NextDesignerGeometry.Geometry;
using NextDesignerAnalysis.Daylight;
using NextDesignerMathematics.Optimization;
using Point = NextDesignerGeometry.Geometry.Point;
using Line = NextDesignerGeometry.Geometry.Line;
using NextDesignerAnalysis.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Collections;
using NextDesignerElements.Interfaces;
using NextDesignerMathematics;
using NextDesignerAnalysis.Obstructing;
using Clipper = ClipperLib.Clipper;
using ClipperOffset = ClipperLib.ClipperOffset;
using IntPoint = ClipperLib.IntPoint;
using Paths = System.Collections.Generic.List<System.Collections.Generic.List<ClipperLib.IntPoint>>;
using Path = System.Collections.Generic.List<ClipperLib.IntPoint>;
using PolyNode = ClipperLib.PolyNode;
using PolyTree = ClipperLib.PolyTree;

namespace CallaNex.Solvers.Experimental
{
  public class BuildingHeightOptimizer
  {

    /// <summary>
    /// Pairs a segment with a floor delta. EnqueueNewActions only creates +1 or -1, and SolveOne
    /// undoes the same delta when the trial is rejected.
    /// </summary>
    public class BuildingSegmentAction
    {
      public BuildingSegment Segment { get; private set; }
      public int FloorChange { get; private set; }

      public BuildingSegmentAction(BuildingSegment segment, int floorChange)
      {
        Segment = segment;
        FloorChange = floorChange;
      }
    }

    /// <summary>
    /// Collects every building mass under one axis. Outlines holds their bottom outlines and Area
    /// their summed area, which orders the action queue. Floor counts are read from and written to
    /// this segment's own BuildingSettings, which ReplaceIn uses to regenerate the axis.
    /// </summary>
    public class BuildingSegment
    {
      public BuildingAxis Axis { get; private set; }
      public List<Polyline> Outlines { get; private set; }

      private double _area;
      public double Area { get { return _area; } }

      /// <summary>
      /// Set by SolveOne after each trial and only ever OR-ed there, so once a direction is blocked
      /// EnqueueNewActions never offers it again for this segment.
      /// </summary>
      public bool DontMakeHigher { get; set; }
      public bool DontMakeLower { get; set; }

      public BuildingSettings BuildingSettings { get; private set; }
      public ApartmentSettings ApartmentSettings { get; private set; }

      /// <summary>
      /// The current value and its LowerBound/UpperBound are the range EnqueueNewActions keeps
      /// moves within, e.g. value 5 with bounds 3..8 allows both +1 and -1.
      /// </summary>
      public int FloorCount { get { return BuildingSettings.BuildingFloorCount.Value; } }
      public int MaxFloorCount { get { return BuildingSettings.BuildingFloorCount.UpperBound; } }
      public int MinFloorCount { get { return BuildingSettings.BuildingFloorCount.LowerBound; } }

      public BuildingSegment(BuildingAxis axis, Polyline outline, BuildingSettings buildingSettings, ApartmentSettings apartmentSettings)
      {
        Axis = axis.Clone(false);
        Outlines = new List<Polyline>() { outline.Clone() };

        // Area starts as the first outline's area; AddOutline adds each further outline's area to
        // it.
        _area = Outlines.Sum(x => x.CalculateArea());

        BuildingSettings = buildingSettings.CloneBuildingSettings();
        ApartmentSettings = apartmentSettings.CloneApartmentSettings();
      }

      /// <summary>
      /// Solves the axis graph with the segment's current settings, then builds the building masses
      /// from it. BuildMass fills flatMasses and analyticElements, replacing the empty lists
      /// assigned first; existingStructure is passed by ref into SolveGraph.
      /// </summary>
      private List<BuildingMass> CreateFullModel(DaylightCustom daylightRequirements, ref Structure existingStructure, out List<SpaceMass> flatMasses, out List<AnalyticElement> analyticElements)
      {
        flatMasses = new List<SpaceMass>();
        analyticElements = new List<AnalyticElement>();

        var graph = BuildingSolver.SolveGraph(Axis, BuildingSettings, ApartmentSettings, ref existingStructure);

        return BuildingMassBuilder.BuildMass(graph, Axis.Guid, BuildingSettings, daylightRequirements, out flatMasses, out analyticElements);
      }

      public void SetFloorCount(int floorCount)
      {
        BuildingSettings.BuildingFloorCount.Value = floorCount;
      }

      public void AddOutline(Polyline outline)
      {
        Outlines.Add(outline);
        _area += outline.CalculateArea();
      }

      /// <summary>
      /// Returns a new solution in which everything generated from this axis is regenerated at the
      /// current floor count while other elements are cloned. Descendants are traced by ParentGuid
      /// in three steps: building masses of the axis, then their space masses, then the analytic
      /// elements of those space masses.
      /// </summary>
      public Solution ReplaceIn(Solution solution)
      {
        var buildingMassesGuids = GetChildrenBuildingMasses(new List<Guid>() { Axis.Guid }, solution);
        var flatMassesGuids = GetChildrenSpaceMasses(buildingMassesGuids, solution);
        var analyticElementsGuids = GetChildrenAnalyticElements(flatMassesGuids, solution);
        var buildingMassesGuidsSet = new HashSet<Guid>(buildingMassesGuids);
        var flatMassGuids = new HashSet<Guid>(flatMassesGuids);
        var analyticElementsGuidsSet = new HashSet<Guid>(analyticElementsGuids);


        // The physical model is rebuilt list by list; parcels, rails and axes are cloned whole,
        // and only the masses and elements found above are left out.
        var newSolution = solution.GetClonedEmpty(true);
        newSolution.PhysicalModel = new PhysicalModel();
        newSolution.PhysicalModel.Parcels = solution.PhysicalModel.Parcels?.Select(p => p.Clone(false)).ToList() ?? new List<Parcel>();
        newSolution.PhysicalModel.BuildingRails = solution.PhysicalModel.BuildingRails?.Select(p => p.Clone(false)).ToList() ?? new List<BuildingRail>();
        newSolution.PhysicalModel.BuildingAxes = solution.PhysicalModel.BuildingAxes?.Select(p => p.Clone(false)).ToList() ?? new List<BuildingAxis>();
        newSolution.PhysicalModel.SpaceMasses = solution.PhysicalModel.SpaceMasses?.Where(f => !flatMassGuids.Contains(f.Guid)).Select(p => p.Clone(false)).ToList() ?? new List<SpaceMass>();
        newSolution.PhysicalModel.BuildingMasses = new List<BuildingMass>();
        
        if (solution.PhysicalModel.BuildingMasses != null)
        {
          foreach (var buildingMass in solution.PhysicalModel.BuildingMasses)
          {
            try
            {
              if (buildingMassesGuidsSet.Contains(buildingMass.Guid))
                continue;

              newSolution.PhysicalModel.BuildingMasses.Add(buildingMass.Clone(false));
            }
            catch { }
          }
        }

        var structure = solution.GetStructure();
        // The new masses are generated against the old solution's structure and daylight settings
        // before being appended below.
        var masses = CreateFullModel(solution.GetDaylightAnalysis(15), ref structure, out var flats, out var analyticObjects);

        newSolution.PhysicalModel.BuildingMasses.AddRange(masses);
        newSolution.PhysicalModel.SpaceMasses.AddRange(flats);

        newSolution.AnalyticModels = new List<AnalyticModel>();

        // Each analytic model is rebuilt from its surviving elements plus all newly generated
        // analytic elements, so every model receives the same new elements. Names and analysis
        // names are carried over; obstructions stay null when the source has none.
        for (var i = 0; i < solution.AnalyticModels.Count; i++)
        {
          var analyticElements = solution.AnalyticModels[i].AnalyticElements?.Where(a => !analyticElementsGuidsSet.Contains(a.Guid)).Select(e => e.Clone(false)).ToList() ?? new List<AnalyticElement>();
          var obsticles = solution.AnalyticModels[i].Obstructions?.Select(m => m.Clone()).ToList();

          var newAnalyticModel = new AnalyticModel(analyticElements.Concat(analyticObjects).ToList(), obsticles);
          newAnalyticModel.NamesOfAnalysesToBeUsed = new List<string>(solution.AnalyticModels[i].NamesOfAnalysesToBeUsed);
          newAnalyticModel.Name = solution.AnalyticModels[i].Name;

          newSolution.AnalyticModels.Add(newAnalyticModel);
        }

        return newSolution;
      }

      /// <summary>
      /// Only direct children are found, masses whose ParentGuid is one of the given axis Guids;
      /// null entries are skipped. The next two helpers apply the same one-level match to space
      /// masses and analytic elements.
      /// </summary>
      private List<Guid> GetChildrenBuildingMasses(List<Guid> axisGuids, Solution solution)
      {
        var guids = new HashSet<Guid>(axisGuids);
        var buildingMasses = new List<Guid>();

        foreach (var buildingMass in solution.PhysicalModel.BuildingMasses)
        {
          if (buildingMass == null)
            continue;

          if (guids.Contains(buildingMass.ParentGuid))
            buildingMasses.Add(buildingMass.Guid);
        }

        return buildingMasses;
      }
      
      private List<Guid> GetChildrenSpaceMasses(List<Guid> buildingMassesGuids, Solution solution)
      {
        var guids = new HashSet<Guid>(buildingMassesGuids);
        var flatMasses = new List<Guid>();

        foreach (var flatMass in solution.PhysicalModel.SpaceMasses)
        {
          if (flatMass == null)
            continue;

          if (guids.Contains(flatMass.ParentGuid))
            flatMasses.Add(flatMass.Guid);
        }

        return flatMasses;
      }

      private List<Guid> GetChildrenAnalyticElements(List<Guid> flatMassesGuids, Solution solution)
      {
        var guids = new HashSet<Guid>(flatMassesGuids);
        var elements = new List<Guid>();

        foreach (var analyticModel in solution.AnalyticModels)
        {
          foreach (var element in analyticModel.AnalyticElements)
          {
            if (element == null)
              continue;

            if (guids.Contains(element.ParentGuid))
              elements.Add(element.Guid);
          }
        }

        return elements;

      }
    }

    public SiteSolver Solver { get; private set; }
    /// <summary>
    /// Solution is the best accepted state so far, while LastChangedSolution is the most recent
    /// trial, whether kept or not.
    /// </summary>
    public Solution Solution { get; private set; }
    public Solution LastChangedSolution { get; private set; }
    public bool LastImproved { get; private set; }
    public List<Polyline> LastAffectedBuildings { get; private set; }
    public int LastFloorChange { get; private set; }
    public BuildingSettings Settings { get; private set; }
    /// <summary>
    /// Key under which MarkSolutionAsOptimized stores its progress text in Solution.Data.
    /// </summary>
    public static string DataKey { get { return "Optimized height"; } }

    /// <summary>
    /// Counts trials that actually dequeued an action, cumulative across Solve calls.
    /// </summary>
    public int Iterations { get; private set; }
    public bool NoMoreVariantsToCheck { get; private set; }

    private List<BuildingSegment> _segments = new List<BuildingSegment>() { };
    public Queue<BuildingSegmentAction> ActionQueue { get; private set; } = new Queue<BuildingSegmentAction>();

    /// <summary>
    /// Solution must be set before SaveSegmentData, which reads its building masses to build the
    /// segments.
    /// </summary>
    public BuildingHeightOptimizer(Solution baseSolution)
    {
      Solver = new SiteSolver(baseSolution, false, false);
      Solution = Solver.BaseSolution;
      ActionQueue = new Queue<BuildingSegmentAction>();

      SaveSegmentData();
    }

    public Solution Solve(int maxIterations, out int iterationsPassed)
    {
      return Solve(maxIterations, out iterationsPassed, default(CancellationToken));
    }

    /// <summary>
    /// Runs at most maxIterations SolveOne calls, stopping early on cancellation or once no
    /// variants remain. It returns the kept Solution, not the last trial, and iterationsPassed
    /// reports the cumulative Iterations counter.
    /// </summary>
    public Solution Solve(int maxIterations, out int iterationsPassed, CancellationToken cancellationToken)
    {
      iterationsPassed = 0;

      for (var i = 0; i < maxIterations; i++)
      {
        if (cancellationToken.IsCancellationRequested)
          break;

        var newSolution = new Solution();
        var improved = false;

        newSolution = SolveOne(out improved, out var noMoreVariantsToCheck, out _, out _);

        if (noMoreVariantsToCheck)
        {
          MarkSolutionAsOptimized(ref newSolution);
          break;
        }
      }

      iterationsPassed = Iterations;
      return Solution;
    }

    public Solution SolveOne(out bool improved, out bool noMoreVariantsToCheck, out List<Polyline> affectedBuildings, out int change)
    {
      // An empty queue means either the first call or an accepted change; the candidate list is
      // rebuilt from the current floor counts and flags.
      if (ActionQueue.Count == 0)
        EnqueueNewActions();

      var tolerance = 0.0001;

      noMoreVariantsToCheck = NoMoreVariantsToCheck;

      // Still empty after refilling means every segment is at a bound or blocked in each remaining
      // direction. The kept solution is marked finished and returned unchanged.
      if (ActionQueue.Count == 0)
      {
        improved = false;
        NoMoreVariantsToCheck = true;
        noMoreVariantsToCheck = NoMoreVariantsToCheck;
        affectedBuildings = null;
        change = 0;
        var solution = Solution;
        MarkSolutionAsOptimized(ref solution);
        return solution;
      }

      Iterations++;

      var segmentToChance = ActionQueue.Dequeue();
      // The floor count must change before ReplaceIn, which regenerates the axis from the
      // segment's BuildingSettings.
      segmentToChance.Segment.SetFloorCount(segmentToChance.Segment.FloorCount + segmentToChance.FloorChange);
      var newSolution = segmentToChance.Segment.ReplaceIn(Solution);
      MarkSolutionAsOptimized(ref newSolution);


      affectedBuildings = segmentToChance.Segment.Outlines;
      change = segmentToChance.FloorChange;

      LastChangedSolution = newSolution;

      LastAffectedBuildings = affectedBuildings;
      LastFloorChange = change;

      AnalyzeSolution(ref newSolution);

      var oldResult = Solution.ToResult();

      // A missing Daylight or Obstructing factor counts as 1. The floor-area factor is indexed
      // directly, so it must be present in both results.
      var oldDaylight = oldResult.Factors.ContainsKey("Daylight") ? oldResult.Factors["Daylight"] : 1;
      var oldObstructing = oldResult.Factors.ContainsKey("Obstructing") ? oldResult.Factors["Obstructing"] : 1;
      var oldFloorArea = oldResult.Factors["SpaceMassesGroup_GetFlatsAreaWithRatio"];
      var oldSurplus = GetSolutionFloorAreaSurplus(Solution);


      var newResults = newSolution.ToResult();

      var newDaylight = newResults.Factors.ContainsKey("Daylight") ? newResults.Factors["Daylight"] : 1;
      var newObstructing = newResults.Factors.ContainsKey("Obstructing") ? newResults.Factors["Obstructing"] : 1;
      var newFloorArea = newResults.Factors["SpaceMassesGroup_GetFlatsAreaWithRatio"];
      var newSurplus = GetSolutionFloorAreaSurplus(newSolution);

      // Surplus is negated so that higher is better in every slot. Example: old {0.80, 0.90, -120}
      // and new {0.80, 0.95, -120} is an improvement; new {0.85, 0.90, -150} is not, because
      // surplus grew.
      var _old = new double[] { oldDaylight, oldObstructing, -1 * oldSurplus };
      var _new = new double[] { newDaylight, newObstructing, -1 * newSurplus };

      if (IsImproved(_old, _new, tolerance))
      {
        improved = true;
      }
      else if (IsEquivalent(_old, _new, tolerance)
              && newFloorArea > oldFloorArea
              )
      {
        improved = true;
      }
      else
      {
        improved = false;
      }

      LastImproved = improved;

      // && binds before ||. An accepted raise or a rejected lowering blocks lowering; a rejected
      // raise or an accepted lowering blocks raising. Either way the reverse of an accepted move
      // and a failed direction are not tried again.
      segmentToChance.Segment.DontMakeLower |= improved && segmentToChance.FloorChange > 0 || !improved && segmentToChance.FloorChange < 0;
      segmentToChance.Segment.DontMakeHigher |= !improved && segmentToChance.FloorChange > 0 || improved && segmentToChance.FloorChange < 0;

      // Clearing the queue makes the next call rebuild candidates from the new floor counts and
      // flags. The trial is returned in both cases.
      if (improved)
      {
        Solution = newSolution;
        ActionQueue = new Queue<BuildingSegmentAction>();
      }
      else
      {
        segmentToChance.Segment.SetFloorCount(segmentToChance.Segment.FloorCount - segmentToChance.FloorChange);
      }

      return newSolution;
    }

    private void AnalyzeSolution(ref Solution solution)
    {
      // Both analyses run on the trial before SolveOne reads its scores through ToResult.
      var daylight = solution.GetDaylightAnalysis(15);
      var obtructing = solution.GetObstructionAnalysis(1d, 0.3, 100, 0.75);

      var input = new List<IAnalysis>() { daylight, obtructing };
      SolutionAnalyzer.TryAnalyze(ref solution, input, out var error);
    }

    /// <summary>
    /// Offers +1 to each segment not blocked from rising and below its maximum, and -1 to each not
    /// blocked from lowering and above its minimum. Largest segments come first; OrderByDescending
    /// is stable, so a segment's +1 stays ahead of its -1. Example: A (area 800, 5 floors, 3..8)
    /// and B (area 500, 3 floors, 3..8) give A+1, A-1, B+1.
    /// </summary>
    private void EnqueueNewActions()
    {
      var newActions = new List<BuildingSegmentAction>();
      ActionQueue = new Queue<BuildingSegmentAction>();

      for (var i = 0; i < _segments.Count; i++)
      {
        var segment = _segments[i];

        if (!segment.DontMakeHigher && segment.FloorCount < segment.MaxFloorCount)
        {
          newActions.Add(new BuildingSegmentAction(segment, 1));
        }

        if (!segment.DontMakeLower && segment.FloorCount > segment.MinFloorCount)
        {
          newActions.Add(new BuildingSegmentAction(segment, -1));
        }
      }

      if (newActions.Count == 0)
        return;

      ActionQueue = new Queue<BuildingSegmentAction>(newActions.OrderByDescending(a => a.Segment.Area));
    }

    private void SaveSegmentData()
    {
      _segments.Clear();

      for (var i = 0; i < Solution.PhysicalModel.BuildingMasses.Count; i++)
      {
        var buildingMass = Solution.PhysicalModel.BuildingMasses[i];
        // The first parent axis decides grouping, so masses sharing an axis become one segment
        // with several outlines.
        var parentAxis = buildingMass.GetAllParents<BuildingAxis>(Solver.BaseSolution)[0];

        if (_segments.Any(s => s.Axis.Guid == parentAxis.Guid))
        {
          for (var j = 0; j < _segments.Count; j++)
          {
            var segment = _segments[j];

            if (segment.Axis.Guid == parentAxis.Guid)
            {
              segment.AddOutline(buildingMass.BottomOutline);
              break;
            }
          }
        }
        else
        {
          // Only the first mass of an axis reads zone settings; later masses just add their
          // outline and area.
          var buildingZoneIndex = GetAxisBuildingZone(parentAxis);

          var settings = GetBuildingSettings(buildingZoneIndex);
          var apartmentSettings = GetApartmentSettings(buildingZoneIndex);

          _segments.Add(new BuildingSegment(parentAxis, buildingMass.BottomOutline, settings, apartmentSettings));
        }
      }
    }

    /// <summary>
    /// Returns the position of the axis's first parent zone in the input model's BuildingZones, the
    /// index the settings readers expect. Throws when that zone is not in the list.
    /// </summary>
    private int GetAxisBuildingZone(BuildingAxis axis)
    {
      var buildingZones = axis.GetAllParents<BuildingZone>(Solver.BaseSolution);

      for (var i = 0; i < Solution.Input.InputModel.BuildingZones.Count; i++)
      {
        if (Solution.Input.InputModel.BuildingZones[i].Guid == buildingZones[0].Guid)
          return i;
      }

      throw new InvalidOperationException("Building Zone for the tested BuildingAxis doesn't exist. In: BuildingHeightOptimizer.GetAxisBuildingZone()");
    }

    /// <summary>
    /// Reads the settings associated to the specified building zone.
    /// </summary>
    public BuildingSettings GetBuildingSettings(int buildingZoneIndex)
    {
      var buildingSettings = new BuildingSettings();
      // Failure to read the zone's data throws instead of returning the default-constructed
      // settings.
      if (!Solver.TryReadBuildingSettingsFromData(buildingZoneIndex, out buildingSettings))
      {
        throw new InvalidOperationException(string.Format("Couldn't read building settings for parcel solver {0}", buildingZoneIndex));
      }
      return buildingSettings;
    }

    /// <summary>
    /// Same as GetBuildingSettings, for the zone's apartment settings; a failed read throws.
    /// </summary>
    public ApartmentSettings GetApartmentSettings(int buildingZoneIndex)
    {
      var apartmentSettings = new ApartmentSettings();
      if (!Solver.TryReadApartmentSettingsFromData(buildingZoneIndex, out apartmentSettings))
      {
        throw new InvalidOperationException(string.Format("Couldn't read apartment settings for parcel solver {0}", buildingZoneIndex));
      }
      return apartmentSettings;
    }

    /// <summary>
    /// A zone without building masses reports 0 floor area and returns false, so it adds no
    /// surplus. Otherwise floor area is the above-ground ratio times the zone's XY area, e.g. 2000
    /// m² at ratio 1.8 gives 3600 against a limit of 1.5 × 2000 = 3000.
    /// </summary>
    private static bool GetCheckZoneIntensity(Solution solution,CheckZone checkZone, out double totalFloorArea, out double floorAreaLimit)
    {
      var checkZoneArea = checkZone.GetAreaOnXY();

      if (checkZone.GetAllChildren<BuildingMass>(solution).Count < 1)
      {
        totalFloorArea = 0;
        floorAreaLimit = checkZone.MaxFloorAreaRatioAboveGround * checkZoneArea;
        return false;
      }

      double grossfloorAreaRatio;

      totalFloorArea = solution.GetFloorAreaRatioAboveGround(checkZone, out grossfloorAreaRatio) * checkZoneArea;
      floorAreaLimit = checkZone.MaxFloorAreaRatioAboveGround * checkZoneArea;

      return true;
    }

    /// <summary>
    /// Sums only the excess over each zone's limit; zones under their limit do not offset others.
    /// With the example above, surplus is 600.
    /// </summary>
    public static double GetSolutionFloorAreaSurplus(Solution solution)
    {
      var surplus = 0d;

      for (var i = 0; i < solution.Input.InputModel.CheckZones.Count; i++)
      {
        var checkZone = solution.Input.InputModel.CheckZones[i];

        if (GetCheckZoneIntensity(solution, checkZone, out var actual, out var limit))
        {
          if (actual > limit)
            surplus += actual - limit;
        }
      }

      return surplus;
    }

    /// <summary>
    /// Writes the iteration count and finished flag under DataKey, replacing any earlier entry.
    /// </summary>
    private void MarkSolutionAsOptimized(ref Solution solution)
    {
      var info = $"Yes / number of iterations: {Iterations} / finished: {NoMoreVariantsToCheck}";

      if (!solution.Data.ContainsKey(DataKey))
        solution.Data.Add(DataKey, info);
      else
        solution.Data[DataKey] = info;
    }

    /// <summary>
    /// Snaps both values to the nearest multiple of tolerance before comparing. With 0.0001,
    /// 0.12341 and 0.12344 are equal, but 0.12344 and 0.12346 round to 0.1234 and 0.1235 and
    /// differ.
    /// </summary>
    bool AreEqualWithinTolerance(double a, double b, double tolerance)
    {
      a = Math.Round(a / tolerance) * tolerance;
      b = Math.Round(b / tolerance) * tolerance;

      return a == b;
    }

    /// <summary>
    /// True when no score is lower beyond tolerance and at least one is higher, i.e. the new vector
    /// dominates the old. Null or mismatched arrays throw.
    /// </summary>
    bool IsImproved(double[] oldScores, double[] newScores, double equalityTolerance)
    {
      if (oldScores == null || newScores == null || oldScores.Length != newScores.Length)
      {
        throw new ArgumentException("oldScores and newScores need to have the same number of elements.");
      }

      bool better = true;
      bool atLeastOneBetter = false;

      for (int i = 0; i < oldScores.Length; i++)
      {
        if (!AreEqualWithinTolerance(newScores[i], oldScores[i], equalityTolerance))
        {
          if (newScores[i] > oldScores[i])
          {
            atLeastOneBetter = true;
          }
          else
          {
            better = false;
            break;
          }
        }
      }

      return better && atLeastOneBetter;
    }

    /// <summary>
    /// True when no score is lower beyond tolerance; higher scores are allowed. Null or mismatched
    /// arrays throw.
    /// </summary>
    bool IsEquivalent(double[] oldScores, double[] newScores, double equalityTolerance)
    {
      if (oldScores == null || newScores == null || oldScores.Length != newScores.Length)
      {
        throw new ArgumentException("oldScores and newScores need to have the same number of elements.");
      }

      bool equivalent = true;

      for (int i = 0; i < oldScores.Length; i++)
      {
        if (!AreEqualWithinTolerance(newScores[i], oldScores[i], equalityTolerance))
        {
          if (newScores[i] < oldScores[i])
          {
            equivalent = false;
            break;
          }
        }
      }

      return equivalent;
    }

  }

}
