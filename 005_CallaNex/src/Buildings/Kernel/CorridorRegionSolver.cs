/*
 * Lays out a corridor-type building segment. A corridor polyline is built along the region's axis,
 * then flats are cut side by side along the corridor edges that face the north and south wall
 * axes, and a vertical core is added when the region has one. The result is stored as the region's
 * Layout. Solve picks a builder by region type and length type; the builders assemble the layout;
 * the generator methods choose flat types from a running Structure against a target
 * StructureRatio. Each flat is cut with CreateFlatOutline, which trims its two bounding lines as
 * it goes.
 */
using NextDesignerElements;
using NextDesignerElements.Enums;
using CallaNex.Buildings.Kernel.Elements;
using CallaNex.Buildings.Kernel.Enums;
using CallaNex.Buildings.Kernel.Extensions;
using CallaNex.Buildings.Kernel.Goals;
using CallaNex.Buildings.Kernel.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using NextDesignerGeometry.Geometry;
using Axis = CallaNex.Buildings.Kernel.Elements.Axis;
using GeometryExtensions = NextDesignerGeometry.Extensions.Extensions;

namespace CallaNex.Buildings.Kernel
{
    /// <summary>
    /// All members are static, so calls share no state beyond the Structure passed by ref, the
    /// region they mutate and the settings and goal singletons they read.
    /// </summary>
    public class CorridorRegionSolver
    {
        /// <summary>
        /// Regular and Short regions both get the flat-and-core layout, and TooShort regions are
        /// returned without a layout being assigned here. A non-corridor region or an unknown
        /// length type throws ArgumentException.
        /// </summary>
        public static SegmentRegion Solve(SegmentRegion region, StructureRatio targetStructureRatio,
            Structure currentStructure)
        {
            // The ref calls below receive this clone, so the caller's Structure variable is never
            // reassigned by the layout tallies.
            var currentStructureCloned = currentStructure.Clone();
            if (region.GetRegionType() == RegionType.Corridor)
            {
                switch (region.GetRegionLengthType())
                {
                    case RegionLengthType.Regular:
                        return BuildRegularTypeWithCoreCutted(region, targetStructureRatio, ref currentStructureCloned);
                    case RegionLengthType.Short:
                        return BuildRegularTypeWithCoreCutted(region, targetStructureRatio, ref currentStructureCloned);
                    case RegionLengthType.TooShort:
                        return region;
                    default:
                        throw new ArgumentException("Wrong RegionLengthType");
                }
            }

            throw new ArgumentException("Wrong Region Solver called");
        }


        /// <summary>
        /// Falls back to the strip-based regular layout only when the region has no End or EndSun
        /// division nodes; any such node makes it throw.
        /// </summary>
        public static SegmentRegion BuildShortType(SegmentRegion region, StructureRatio targetStructureRatio,
            ref Structure currentStructure)
        {
            var divNodesEnd = region.DivisionNodes.Where(x => x.Division == DivisionType.End ||
                                                              x.Division == DivisionType.EndSun).Select(x => x);
            if (divNodesEnd.Count() == 0 || divNodesEnd == null)
            {
                return BuildRegularType(region, targetStructureRatio, ref currentStructure);
            }
            else
            {
                throw new ArgumentException("Not expected number of end nodes");
            }
        }

        /// <summary>
        /// Builds the regular corridor layout of the region with flats and cores
        /// </summary>
        public static SegmentRegion BuildRegularTypeWithCoreCutted(SegmentRegion region,
            StructureRatio targetStructureRatio, ref Structure currentStructure, bool flatBased = true)
        {
            var axiPolyline = new Polyline(region.Axi.Points);
            var flatPolyline = new List<Polyline>();
            var orientationIsNorth = Axis.IsNorthOriented(region.Axi.ToLine());
            var emptyFlatPolylines = new List<Polyline>();
            var corePolyline = new List<Polyline>();
            // The corridor is built first because every generator hangs flats from its segments,
            // picking the segment nearest each wall axis.
            var circulationPolyline = Circulation.CreateSimpleCorridor(region);

            // flatBased false selects the strip generator, while the default plans flats and a
            // core together. In both paths the axis north-orientation flag is passed as the
            // doubleSided argument, so the second facade side is filled only for a north-oriented
            // axis.
            if (!flatBased)
            {
                flatPolyline = GenerateCorridorFlats(region, circulationPolyline, targetStructureRatio,
                    ref currentStructure, orientationIsNorth);
            }
            else
            {
                var returnTuple =
                    GenerateCorridorFlatsAndCores(region, circulationPolyline, targetStructureRatio,
                        ref currentStructure, orientationIsNorth);
                flatPolyline = returnTuple.flatPolylines;
                corePolyline = returnTuple.corePolylines;
            }

            // flatPolyline goes in by ref, so the core selector can reassign the flat list;
            // emptyFlatPolylines is handed over before the corridor is appended to it.
            if (region.HasVerticalComuniaction())
            {
                var core = Circulation.SelectCoreFormLayoutAndAdjust(region, ref flatPolyline, emptyFlatPolylines);
                if (core == null)
                {
                    var outline = region.Outline.ToJson();
                }
           
                corePolyline.Add(core);
            }
            // The corridor outline travels in the Layout together with the empty-flat polylines.
            emptyFlatPolylines.Add(circulationPolyline);

            // The region is mutated in place and returned, so any holder of the same instance sees
            // the new Layout.
            var layout = new Layout(flatPolyline, emptyFlatPolylines, corePolyline, region.GetOrientation());
            region.Layout = layout;

            return region;
        }

        /// <summary>
        /// Strip-based variant: flats come from GenerateCorridorFlats, with doubleSided taken from
        /// the axis north orientation, and the core comes from SelectCoreFromLayout rather than the
        /// adjusting selector.
        /// </summary>
        public static SegmentRegion BuildRegularType(SegmentRegion region, StructureRatio targetStructureRatio,
            ref Structure currentStructure)
        {
            var axiPolyline = new Polyline(region.Axi.Points);
            var flatPolyline = new List<Polyline>();
            var orientationIsNorth = Axis.IsNorthOriented(region.Axi.ToLine());
            var emptyFlatPolylines = new List<Polyline>();
            var corePolyline = new List<Polyline>();
            var circulationPolyline = Circulation.CreateSimpleCorridor(region);


            flatPolyline = GenerateCorridorFlats(region, circulationPolyline, targetStructureRatio,
                ref currentStructure, orientationIsNorth);


            if (region.HasVerticalComuniaction())
            {
                corePolyline.Add(Circulation.SelectCoreFromLayout(region, ref flatPolyline, emptyFlatPolylines));
            }

            emptyFlatPolylines.Add(circulationPolyline);

            var layout = new Layout(flatPolyline, emptyFlatPolylines, corePolyline, region.GetOrientation());
            region.Layout = layout;


            return region;
        }

        /// <summary>
        /// Fills the corridor side facing the south wall axis first, then, if doubleSided, the side
        /// facing the north axis. Cores are requested only on that second call, so a single-sided
        /// layout gets none from here. Only outlines are returned, with flats and cores in separate
        /// lists.
        /// </summary>
        private static (List<Polyline> flatPolylines, List<Polyline> corePolylines) GenerateCorridorFlatsAndCores(
            SegmentRegion segment, Polyline circulationPolyline, StructureRatio targetStructureRatio,
            ref Structure currentStructure, bool doubleSided = true)
        {
            var flatsList = new List<Flat>();
            var coresList = new List<Flat>();
            // Single throws unless the region has exactly one north and one south wall axis line.
            var axisLineA = segment.NorthWallsAxisParrarel.Single();
            var axisLineB = segment.SouthWallsAxisParrarel.Single();
            // Points from the south axis start toward the north axis start; it is stamped on every
            // flat as its Orientation.
            var orientationVector = new Vector(axisLineB.StartPoint, axisLineA.StartPoint);
            // The corridor edge whose midpoint lies nearest the south axis is the edge from which
            // that side's flats are measured.
            var fasadelineA = GetClosestFasadeSegment(circulationPolyline.GetSegments(), axisLineB);
            var dot = Vector.CalculateDotProduct(fasadelineA.Vector.GetUnitized(), axisLineB.Vector.GetUnitized());
            // Reversal makes the facade axis run the same way as the corridor edge, so the outline
            // cuts start from the same end on both lines.
            if (!GeometryExtensions.ToleranceEquals(dot, 1))
            {
                axisLineB = axisLineB.CreateReversed();
            }

            var dot2 = Vector.CalculateDotProduct(fasadelineA.Vector.GetUnitized(), axisLineA.Vector.GetUnitized());

            if (!GeometryExtensions.ToleranceEquals(dot, 1))
            {
                axisLineA = axisLineA.CreateReversed();
            }


            var returnCoresList = new List<Polyline>();
            // The doubleSided flag is passed into the oneSided parameter, which the type choice
            // and width lookups read.
            var returnFlats =
                FlatFromGoalsWithCores(fasadelineA, axisLineB, segment.Levels, orientationVector,
                    targetStructureRatio, currentStructure, doubleSided, false);
            flatsList.AddRange(returnFlats.flatsList);
            if (doubleSided)
            {
                // Adds each first-side flat's type Structure, times the level count, to the
                // caller's tally before the second side is planned, so its type choices see the
                // first side; second-side flats are not added here.
                foreach (var builtFlat in returnFlats.flatsList)
                    currentStructure += Structure.CreateFromFlatType(builtFlat.SpaceType) * segment.Levels;
                // The north-facing edge and the north axis are both reversed, so this side is
                // walked from the opposite end; this is the only call with generateCores true.
                returnFlats = FlatFromGoalsWithCores(GetClosestFasadeSegment(circulationPolyline.GetSegments(), axisLineA).CreateReversed(), axisLineA.CreateReversed(),
                    segment.Levels, orientationVector, targetStructureRatio, currentStructure,
                    doubleSided, true);
                flatsList.AddRange(returnFlats.flatsList);
                coresList.AddRange(returnFlats.flatsCoresList);
            }

            return (flatsList.Select(x => x.Outline).ToList(),
                coresList.Select(x => x.Outline).ToList());
        }


        /// <summary>
        /// Goal-based two-sided layout without cores. currentStructure is passed by value and no
        /// tally is carried between sides, so both sides choose types from the same starting
        /// Structure; levels is the floor count used for those choices.
        /// </summary>
        private static List<Polyline> GenerateCorridorFlatsNoStrips(SegmentRegion segment,
            Polyline circulationPolyline, StructureRatio targetStructureRatio, Structure currentStructure,
            int levels, bool doubleSided = true)
        {
            var flatsList = new List<Flat>();
            var axisLineA = segment.NorthWallsAxisParrarel.Single();
            var axisLineB = segment.SouthWallsAxisParrarel.Single();
            var orientationVector = new Vector(axisLineB.StartPoint, axisLineA.StartPoint);
            var fasadelineA = GetClosestFasadeSegment(circulationPolyline.GetSegments(), axisLineB);
            var returnCoresList = new List<Polyline>();
            flatsList = FlatFromGoals(fasadelineA, axisLineB, levels, orientationVector,
                targetStructureRatio, currentStructure, true);
            if (doubleSided)
            {
                fasadelineA = GetClosestFasadeSegment(circulationPolyline.GetSegments(), axisLineA);
                // On the north side the corridor edge and the axis are reversed together before
                // they are handed on.
                flatsList.AddRange(FlatFromGoals(fasadelineA.CreateReversed(), axisLineA.CreateReversed(), levels,
                    orientationVector, targetStructureRatio, currentStructure, true));
            }

            return flatsList.Select(x => x.Outline).ToList();
        }


        /// <summary>
        /// Strip-based layout: Geometry.CreateFlatStrips divides the band between a corridor edge
        /// and a wall axis using FlatMinWidth, and the corridor strip generator assigns flats to
        /// the strips with a level count of 1.
        /// </summary>
        private static List<Polyline> GenerateCorridorFlats(SegmentRegion segment, Polyline circulationPolyline,
            StructureRatio targetStructureRatio, ref Structure currentStructure, bool doubleSided = true)
        {
            var flatsList = new List<Flat>();
            var axisLineA = segment.NorthWallsAxisParrarel.Single();
            var axisLineB = segment.SouthWallsAxisParrarel.Single();
            var orientationVector = new Vector(axisLineB.StartPoint, axisLineA.StartPoint);
            var fasadelineA = GetClosestFasadeSegment(circulationPolyline.GetSegments(), axisLineB);
            var stripsPolylines = new List<Polyline>();
            stripsPolylines.AddRange(Geometry.CreateFlatStrips(fasadelineA, axisLineB, BuildingGeneratorSettings.Instance.FlatMinWidth));
            // currentStructure is passed by ref, so whatever the strip generator records is in
            // place when the north side is filled.
            flatsList.AddRange(StripsToFlatPolyline(stripsPolylines, 1, orientationVector, targetStructureRatio,
                ref currentStructure));
            if (doubleSided)
            {
                fasadelineA = GetClosestFasadeSegment(circulationPolyline.GetSegments(), axisLineA);
                stripsPolylines = new List<Polyline>();

                // Here only the corridor edge is reversed; the north axis is passed as it is.
                stripsPolylines
                    .AddRange(Geometry.CreateFlatStrips(fasadelineA.CreateReversed(), axisLineA, BuildingGeneratorSettings.Instance.FlatMinWidth));
                flatsList.AddRange(StripsToFlatPolyline(stripsPolylines, 1, orientationVector, targetStructureRatio,
                    ref currentStructure));
            }

            return flatsList.Select(x => x.Outline).ToList();
        }

        /// <summary>
        /// Runs the two-pass generator, then stamps Orientation and a FlatBuilder-derived SpaceType
        /// on each flat; core entries are returned untouched and keep their own type.
        /// </summary>
        public static (List<Flat> flatsList, List<Flat> flatsCoresList) FlatFromGoalsWithCores(Line corridorPolyline,
            Line fasadePolyline, int levels, Vector orientation, StructureRatio targetStructureRatio,
            Structure existingStructure, bool oneSided, bool generateCores = true)
        {
            var returnCoresList = new List<Polyline>();
            var returnCores = new List<Flat>();
            var flatsList =
                GenerateFromGoalsFlatsAndCores(corridorPolyline, fasadePolyline, levels, orientation,
                                                targetStructureRatio, existingStructure, oneSided, generateCores);

            returnCores = flatsList.Item2;
            foreach (var item in flatsList.Item1)
            {
                item.Orientation = orientation;
                item.SpaceType = FlatBuilder.GetFlatType(item);
            }

            return (flatsList.Item1, returnCores);
        }

        /// <summary>
        /// Applies the same Orientation and SpaceType stamping as FlatFromGoalsWithCores, over the
        /// single-pass greedy generator.
        /// </summary>
        public static List<Flat> FlatFromGoals(Line corridorPolyline, Line fasadePolyline, int levels,
            Vector orientation, StructureRatio targetStructureRatio, Structure existingStructure, bool oneSided)
        {
            var returnCoresList = new List<Polyline>();

            var flatsList =
                GenerateFromGoals(corridorPolyline, fasadePolyline, levels, orientation, targetStructureRatio,
                    existingStructure, oneSided);

            foreach (var item in flatsList)
            {
                item.Orientation = orientation;
                item.SpaceType = FlatBuilder.GetFlatType(item);
            }

            return flatsList;
        }

        /// <summary>
        /// Turns prepared strips into flats through the corridor strip generator, passing the
        /// FlatGoals minimum areas, then stamps Orientation and SpaceType on each flat.
        /// </summary>
        public static List<Flat> StripsToFlatPolyline(List<Polyline> stripsPolylines, int levels, Vector orientation,
            StructureRatio targetStructureRatio, ref Structure existingStructure)
        {
            var returnCoresList = new List<Polyline>();

            var flatsList = Corridor.GenerateFromSetOfStrips(stripsPolylines, levels, targetStructureRatio,
                ref existingStructure, FlatGoals.Instance.MinimumAreas);

            foreach (var item in flatsList)
            {
                item.Orientation = orientation;
                item.SpaceType = FlatBuilder.GetFlatType(item);
            }

            return flatsList;
        }


        /// <summary>
        /// Returns the segment whose midpoint is nearest the given line. The strict comparison
        /// keeps the earliest segment on ties, and an empty list yields null.
        /// </summary>
        private static Line GetClosestFasadeSegment(List<Line> lines, Line line)
        {
            Line returnLine = null;
            var closest = Double.PositiveInfinity;
            foreach (var item in lines)
            {
                var distance = line.GetDistanceTo(item.GetMiddlePoint());
                if (distance < closest)
                {
                    returnLine = item;
                    closest = distance;
                }
            }

            return returnLine;
        }

        public static List<Flat> GenerateFromGoals(Line corridor, Line fasade, int numberOfFloors, Vector orientation,
            StructureRatio structureRatioExpected, Structure structureExisting, bool oneSided = false)
        {
            var polylines = new List<Polyline>();
            var flatsList = new List<Flat>();
            var structureCurrrent = structureExisting;
            var corridorLine = corridor.Clone();
            var fasadeLine = fasade.Clone();
            // Each pass asks StructureCalculator for the type that moves the running Structure
            // toward the expected ratio, looks up that type's width for the band depth, and cuts a
            // flat of that width from the start of both lines.
            while (corridorLine.GetLength() > BuildingGeneratorSettings.Instance.FlatMinWidth)
            {
                var lengthCorridor = corridorLine.GetLength();
                var lengthFasade = fasadeLine.GetLength();
                var typeToCreate =
                    StructureCalculator.GetFlatTypeToCreateInCorridor(structureCurrrent, structureRatioExpected,
                        numberOfFloors, oneSided);
                // The distance between the two start points is taken as the band depth; it is
                // remeasured on every pass as the lines are trimmed.
                var existingLength = corridorLine.StartPoint.GetDistanceTo(fasadeLine.StartPoint);
                var flatWidth = FlatGoals.Instance.GetWidth(typeToCreate, existingLength, oneSided);
                // Stops rather than cut a flat longer than the corridor length that remains; the
                // leftover becomes the closing flat below.
                if (flatWidth > lengthCorridor) break;

                var outline = CreateFlatOutline(ref corridorLine, ref fasadeLine, flatWidth);
                var flat = FlatBuilder.Build(outline, orientation, oneSided);
                structureCurrrent += flat.Structure;
                flatsList.Add(flat);
                // CreateFlatOutline sets both lines to null when a cut reaches the line end, so no
                // closing flat is needed.
                if (corridorLine == null) break;
            }
            if (corridorLine == null) return flatsList;


            // Both branches turn the remainder into one last flat as wide as the remaining facade
            // line. For example, with a 20-long corridor, a minimum width of 3 and widths of 7,
            // two cuts leave 6; the next 7 does not fit, so the last flat takes about 6.
            if (corridorLine.GetLength() < BuildingGeneratorSettings.Instance.FlatMinWidth)
            {
                var outline = CreateFlatOutline(ref corridorLine, ref fasadeLine, fasadeLine.GetLength());
                var flat = FlatBuilder.Build(outline, orientation, oneSided);
                flatsList.Add(flat);
            }
            else
            {
                var outline = CreateFlatOutline(ref corridorLine, ref fasadeLine, fasadeLine.GetLength());
                var flat = FlatBuilder.Build(outline, orientation, oneSided);
                flatsList.Add(flat);
            }

            return flatsList;
        }

        /// <summary>
        /// Works in two passes. The first plans (type, width) pairs along the corridor length
        /// without any geometry, inserting one core once the remaining length falls to half the
        /// corridor. The second shares the unplanned leftover among the planned entries and cuts
        /// outlines in order, and a closing flat takes what is left of the lines.
        /// </summary>
        public static (List<Flat>, List<Flat>) GenerateFromGoalsFlatsAndCores(Line corridor, Line fasade,
            int numberOfFloors, Vector orientation, StructureRatio structureRatioExpected, Structure structureExisting,
            bool oneSided = false, bool generateCores = true)
        {
            var polylines = new List<Polyline>();
            var flatsList = new List<Flat>();
        
            var flatCoreList = new List<Flat>();
            // Planning tallies on a clone of the incoming Structure.
            var structureCurrrent = structureExisting.Clone();

            var corridorLine = corridor.Clone();
            var fasadeLine = fasade.Clone();

            // Half the original corridor length marks where the core goes; negative infinity
            // disables it, because no remaining length is ever at or below it. For example, on a
            // 30-long corridor the divider is 15, so after flats of 8 and 8 leave 14, the next
            // entry is a core.
            var coreDivider = generateCores ? corridor.GetLength() / 2 : double.NegativeInfinity;
            var gonnaCore = false;
            var flatsEquationList = new List<(SpaceType, double)>();
            var corridorLength = corridorLine.GetLength();
            // The band depth is measured once here and used for every width lookup and area check
            // below.
            var existingLength = corridorLine.StartPoint.GetDistanceTo(fasadeLine.StartPoint);
            while (corridorLength > BuildingGeneratorSettings.Instance.FlatMinWidth)
            {
                if (coreDivider >= corridorLength)
                {
                    gonnaCore = true;
                }

                var flatWidth = 0d;
                var typeToCreate = SpaceType.Residential;

                if (!gonnaCore)
                {
                    typeToCreate =
                        StructureCalculator.GetFlatTypeToCreateInCorridor(structureCurrrent, structureRatioExpected,
                            numberOfFloors, oneSided);


                    flatWidth = FlatGoals.Instance.GetWidth(typeToCreate, existingLength, oneSided);
                }
                else
                {
                    // The core width depends only on the floor count, and resetting the divider
                    // keeps the plan to at most one core.
                    flatWidth = CoreRequiements.GetWidthByLevels(numberOfFloors);
                    typeToCreate = SpaceType.CirculationVertical;
                    gonnaCore = false;
                    coreDivider = double.NegativeInfinity;
                }

                // If the next planned width does not fit, planning stops, and the remaining length
                // is kept as leftover for the second pass.
                if (flatWidth > corridorLength) break;
                if (typeToCreate != SpaceType.CirculationVertical)
                {
                    // Only non-core entries add to the tally, each counted once per floor.
                    structureCurrrent += Structure.CreateFromFlatType(typeToCreate) * numberOfFloors;
                }

                flatsEquationList.Add((typeToCreate, flatWidth));


                corridorLength = corridorLength - flatWidth;
            }

            // The second pass walks the plan in order; entries planned as cores get no outline
            // here.
            foreach (var item in flatsEquationList)
            {
                if (item.Item1 != SpaceType.CirculationVertical)
                {
                    // The share of leftover offered to a flat is the leftover divided by the
                    // entries not yet built, with core entries included in the count. For example,
                    // a leftover of 3 over 4 entries offers 0.75; if a planned 6 grows to 6.75,
                    // 2.25 remains and the next flat is offered 2.25 / 3 = 0.75.
                    var facadeFlats = flatsEquationList.Count;
                    var currentFacadeFlats = flatsList.Count;
                    var diferenceFacadeFlats = facadeFlats - currentFacadeFlats;

                    var totalCorridorSpace = corridorLength;
                    var adjustedWith = totalCorridorSpace / diferenceFacadeFlats;


                    bool resize = false;
                    double adjustedFlatWith = 0;
                    {
                        var flatArea = FlatGoalsSingleSided.Instance.GetByType(item.Item1);
                        var areaRange = flatArea.IntervalX;
                        // The widened width must fall in the type's single-sided goal range, and
                        // width times depth must fall in the type's area range. If either check
                        // fails, the planned width is kept and the leftover is left unchanged.
                        resize = areaRange.DoesContain(item.Item2 + adjustedWith);
                        if (resize)
                        {
                            var flatFacadeWidth = (item.Item2 + adjustedWith) * existingLength;
                            resize = FlatGoalArea.Instance.GetByType(item.Item1).DoesContain(flatFacadeWidth);
                        }

                        adjustedFlatWith = resize ? item.Item2 + adjustedWith : item.Item2;
                        corridorLength = resize ? corridorLength - adjustedWith : corridorLength;
                    }

                    // Cuts the outline from the current start of both lines and trims them, so the
                    // outlines follow plan order.
                    var outline1 = CreateFlatOutline(ref corridorLine, ref fasadeLine, adjustedFlatWith);


                    if (item.Item1 != SpaceType.CirculationVertical)
                    {
                        var flat = FlatBuilder.Build(outline1, orientation, oneSided);
                        structureCurrrent += flat.Structure;
                        flatsList.Add(flat);
                    }
                    else
                    {
                        var flat = new Flat();
                        flat.Outline = outline1;
                        flat.IsOneSided = true;
                        flat.Orientation = orientation;
                        flat.SpaceType = SpaceType.CirculationVertical;
                        flatCoreList.Add(flat);
                    }
                }
            }

            // Whatever facade length remains, including any leftover not absorbed, becomes one
            // more flat, which is not added to the tally.
            if (corridorLine != null)
            {
                var outline1 = CreateFlatOutline(ref corridorLine, ref fasadeLine, fasadeLine.GetLength());
                var flat1 = FlatBuilder.Build(outline1, orientation, oneSided);
                flatsList.Add(flat1);
            }


            structureExisting = structureCurrrent;
            return (flatsList, flatCoreList);
        }

        /// <summary>
        /// Cuts a four-point outline of the given width from the start of two roughly parallel
        /// lines and, through ref, moves both lines past it. If line2 does not run the same way as
        /// line1 it is reversed first, and the caller sees that reversal.
        /// </summary>
        public static Polyline CreateFlatOutline(ref Line line1, ref Line line2, double width)
        {
            var dotproduct = Vector.CalculateDotProduct(line1.Vector.GetUnitized(),
                line2.Vector.GetUnitized());
            if (!GeometryExtensions.ToleranceEquals(dotproduct, 1))
            {
                line2 = line2.CreateReversed();
            }

            var ptA = line1.StartPoint +
                      line1.Vector.GetUnitized() * width;
            // The far corner is the projection of the cut point onto the second line, so the cut
            // edge is square to that line rather than measured along it.
            var ptB = line2.GetClosestPoint(ptA);

            var vec1 = line1.Vector.GetUnitized() * width;
            var length1 = vec1.GetLength();
            // The point order (corridor start, cut point, its projection, facade start) traces the
            // quadrilateral around its edge.
            var ptList = new List<Point>()
                {line1.StartPoint, ptA, ptB, line2.StartPoint};
            // A cut that ends within 0.0001 of line1's end uses up both lines, which are then set
            // to null; callers test for null to stop.
            if (line1.EndPoint.GetDistanceTo(ptA) > 0.0001)
            {
                line1 = new Line(ptA, line1.EndPoint);
                line2 = new Line(ptB, line2.EndPoint);
            }
            else
            {
                line1 = null;
                line2 = null;
            }

            return new Polyline(ptList);
        }
    }
}
