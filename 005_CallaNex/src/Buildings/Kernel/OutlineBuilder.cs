/*
 * Builds a closed outline polygon around an axis polyline. Each axis segment is offset by its own
 * width, the offset lines are intersected into two polylines, and those polylines are joined end
 * to end into one loop. Build is the only way to get an instance, because the constructor is
 * private. It has to run OffsetWalls before OrientWalls, which sets the inside and outside
 * polylines that CloseOutline reads. Sharp or very sharp corners are then trimmed by MakeCorner.
 * Static helpers find outline sides parallel to an axis and build outlines for whole building
 * graphs by unioning segment regions.
 */
using NextDesignerElements;
using CallaNex.Buildings.Kernel.Elements;
using CallaNex.Buildings.Kernel.Enums;
using CallaNex.Buildings.Kernel.Extensions;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics;
using NextDesignerMathematics.GraphTheory;
using System;
using System.Collections.Generic;
using System.Linq;
using CallaNex.Buildings.Kernel.Graph;

namespace CallaNex.Buildings.Kernel
{
    public class OutlineBuilder
    {
        public Polyline Axi;
        private Polyline _insidePoly;
        private Polyline _outsidePoly;

        private List<Line> _insideLines;
        private List<Line> _outsideLines;
        public Polyline outline;
        public List<Polyline> cornerRegion;

        private OutlineBuilder() { }

        /// <summary>
        /// width is indexed per axis segment, so it needs at least as many entries as Axi has
        /// segments. Passing null for bothSides makes the bool cast in OffsetWalls throw
        /// InvalidOperationException.
        /// </summary>
        public static Polyline Build(Polyline axisPolyline, List<double> width,
            bool? bothSides = true)
        {


            var outlineBuilder = new OutlineBuilder();
            outlineBuilder.Axi = axisPolyline;
            outlineBuilder.OffsetWalls(width, bothSides);
            outlineBuilder.OrientWalls();

            if (Axis.IsCorner(axisPolyline))
            {
                // For these corner types each side's lines are replaced by one chord from the
                // first start point. If that point coincides with the last end point, the chord
                // ends at the last start point instead, which avoids a zero-length line.
                if (Axis.GetCornerType(axisPolyline) == CornerType.WENS || Axis.GetCornerType(axisPolyline) == CornerType.NSWE)
                {
                    Line _insideLine = null;
                    if (!outlineBuilder._insideLines.First().StartPoint.ToleranceEquals(outlineBuilder._insideLines.Last().EndPoint))
                    {
                        _insideLine = new Line(outlineBuilder._insideLines.First().StartPoint, outlineBuilder._insideLines.Last().EndPoint);
                    }
                    else
                    {
                        _insideLine = new Line(outlineBuilder._insideLines.First().StartPoint, outlineBuilder._insideLines.Last().StartPoint);
                    }


                    Line _outsideLine = null;
                    if (!outlineBuilder._outsideLines.First().StartPoint.ToleranceEquals(outlineBuilder._outsideLines.Last().EndPoint))
                    {
                        _outsideLine = new Line(outlineBuilder._outsideLines.First().StartPoint, outlineBuilder._outsideLines.Last().EndPoint);
                    }
                    else
                    {
                        _outsideLine = new Line(outlineBuilder._outsideLines.First().StartPoint, outlineBuilder._outsideLines.Last().StartPoint);
                    }


                    outlineBuilder._insideLines = new List<Line>() { _insideLine };
                    outlineBuilder._outsideLines = new List<Line>() { _outsideLine };
                }
            }

            outlineBuilder.outline = outlineBuilder.CloseOutline();
             // Runs after the outline exists, so the axis ends lie on the outline. MakeCorner
             // depends on this: its IsOnLine tests split outline sides by whether an axis point
             // touches them.
             outlineBuilder.Axi = FixAxisEnds(outlineBuilder.Axi, outlineBuilder.outline);

            if (Axis.IsCorner(outlineBuilder.Axi))
                if (Axis.GetCornerSharpensType(outlineBuilder.Axi) == CornerSharpnes.Sharp || Axis.GetCornerSharpensType(outlineBuilder.Axi) == CornerSharpnes.VerySharp)
                {
                    outlineBuilder.outline = MakeCorner(outlineBuilder.outline, outlineBuilder.Axi);
                }
            return outlineBuilder.outline;
        }

        /// <summary>
        /// Snaps only the first and last axis points to their closest outline points, writing into
        /// axis.Points, and returns the same polyline.
        /// </summary>
        public static Polyline FixAxisEnds(Polyline axis, Polyline outline)
        {
            axis.Points[0] = outline.GetClosestPoint(axis.Points[0]);
            axis.Points[axis.Points.Count - 1] = outline.GetClosestPoint(axis.Points[axis.Points.Count - 1]);

            return axis;
        }


        public Polyline CloseOutline()
        {
            return Extensions.Geometry.PolylinesJoinEnds(_insidePoly, _outsidePoly, true);
        }

        /// <summary>
        /// Requires an open two-point axis and a closed outline of exactly 5 points, meaning four
        /// corners plus the repeated closing point. An outline with extra points is simplified at
        /// tolerance 0.01 and rejected if it still is not 5 points. Returns the sides parallel to
        /// the axis line.
        /// </summary>
        public static List<Line> GetSegmentsParrarelToAxis(Polyline polyline, Polyline axi)
        {
            if (axi.IsClosed())
                throw new Exception("Axi can not be closed");
            if (axi.Points.Count != 2)
                throw new Exception("Axi needs to be line");
            if (!polyline.IsClosed())
                throw new Exception("Polyline can not be open");
            if (polyline.Points.Count != 5)
            {
                polyline = polyline.GetSimplified(0.01);
                if (polyline.Points.Count != 5)
                    throw new Exception("Polyline has to be rectangular");
            }

            return polyline.GetSegments().Where(x => NextDesignerGeometry.Geometry.Line.AreParallel(x, axi.ToLine())).ToList();
        }

        /// <summary>
        /// ChooseLine picks one line from each parallel pair, and the picks are joined. If they do
        /// not join into exactly one polyline, only picks that match an axis segment are joined,
        /// and the chain with the highest midpoint Y is kept. First throws if nothing remains.
        /// </summary>
        private static Polyline GetOrientedWall(Polyline outline, Polyline axi, Func<Line, Line, Line> ChooseLine)
        {
            var lineList = new List<Line>();

            var orientedLines = GetSegmentsPairsParrarelToAxis(outline, axi).Select(x => ChooseLine(x.First(), x.Last())).ToList();

            var r = Polyline.JoinLineSegments(orientedLines);
            if(r.Count!=1)
            {
                r = Polyline.JoinLineSegments(orientedLines.Where(line=> axi.GetSegments().Any(axisSegment => line.ToleranceEquals(axisSegment))).ToList()).OrderByDescending(x => x.GetPointAtNormalizedLength(0.5).Y).ToList();

                var sss = r.Count;


            }

            return r.First();

           
        }


        /// <summary>
        /// Returns one pair of parallel lines for each axis segment, in axis order. With exactly 2
        /// parallel sides they are kept as they are. With more than 2, the two closest to the
        /// segment's midpoint are kept: distances 2, 5 and 9 keep the 2 and 5 sides. With 1 side,
        /// the axis segment itself fills the pair. With none, the method throws.
        /// </summary>
        private static List<List<Line>> GetSegmentsPairsParrarelToAxis(Polyline outline, Polyline axi)
        {
            if (axi.IsClosed())
                throw new Exception("Axi can not be closed");

            if (!outline.IsClosed())
                throw new Exception("Polyline can not be open");

            var lines = new List<List<Line>>();

            foreach (Line line in axi.GetSegments())
            {
                var segments = new List<Line>();

                foreach (var outlineSegment in outline.GetSegments())
                {
                    if (NextDesignerGeometry.Geometry.Line.AreParallel(outlineSegment, line))
                    {
                        segments.Add(outlineSegment);
                    }
                }



                if (segments.Count == 2)
                {

                    lines.Add(segments);
                }

                else
                {
                    if (segments.Count > 2)
                    {
                        var orderedSegments = segments.OrderBy(segment => line.GetMiddlePoint().GetDistanceTo(segment)).ToList();
                        var selectedSegments = new List<Line>() { orderedSegments.First(), orderedSegments[1] };
                        lines.Add(selectedSegments);
                    }
                    if (segments.Count == 1)
                    {
                        segments.Add(line);
                        lines.Add(segments); // Corner case
                    }
                    if (segments.Count < 1)
                    {
                        throw new Exception("Couldn't find parrarel proper lines in Outline");
                    }
                }
            }

            return lines;
        }

        public static Line GetNorthLine_Obsolete(Polyline polyline, Polyline axi)
        {
            var segments = GetSegmentsParrarelToAxis(polyline, axi);

            // Of the sides parallel to the axis, takes the one whose midpoint has the largest Y.
            return GetSegmentsParrarelToAxis(polyline, axi).OrderBy(x => x.GetMiddlePoint().Y).Last();
        }

        /// <summary>
        /// Trims a sharp corner. The longest chain of outline sides touching no axis point is
        /// chamfer-cut, then joined to the shortest chain of sides that do contain an axis point.
        /// The result must join into exactly one polyline, which is closed if needed.
        /// </summary>
        public static Polyline MakeCorner(Polyline outline, Polyline axi)
        {
            var aAngle = Axis.GetFirstCornerAngle(axi);

            // Simplifying at 0.01 before classifying segments keeps split collinear pieces from
            // being tested separately.
            outline = outline.GetSimplified(0.01);

            // Trim corners
            Polyline extensions = null;


            // extensions is only built for sharp or very sharp corners, and Build calls this
            // method only in those cases.
            if (Axis.GetCornerSharpensType(axi) == CornerSharpnes.Sharp || Axis.GetCornerSharpensType(axi) == CornerSharpnes.VerySharp)
            {
                // The chamfer angle is the corner angle minus a fixed amount. A corner angle of
                // 2.0 gives 0.7 when Sharp, or 0.9 when VerySharp, which subtracts 1.1 instead.
                var a = aAngle - 1.3;
                if (Axis.GetCornerSharpensType(axi) == CornerSharpnes.VerySharp)
                {
                    a = aAngle - 1.1;
                }

                // The cut width is the offset distance of the first axis segment only.
                var width = Axis.GetOffsetDistance(axi.GetSegments().FirstOrDefault(), null);

                extensions = GetOutsidePolyline(outline, axi);
                extensions = extensions.ChamferCut(Math.PI, width, a);


            }




            // Because FixAxisEnds put the axis ends onto the outline, these are the sides at the
            // axis ends.
            var segments = outline.GetSegments().Where(segment => axi.Points.Any(point => point.IsOnLine(segment) == true)).ToList();

            if (segments.Count() == 0)
            {
                throw new Exception("Couldn't solve Inner Polyline");
            }


            var innerPolyline = Polyline.JoinLineSegments(segments).OrderBy(x => x.GetLength()).First();


            var c = Polyline.JoinPolylines(new List<Polyline>() { innerPolyline, extensions });

            if (c.Count != 1)
            {
                throw new Exception("Couldn't solve Outline Polyline");
            }
            if (!c.Single().IsClosed())
            {
                c.Single().Close();
            }

            return c.Single();
        }

        private static Polyline GetOutsidePolyline(Polyline outline, Polyline axis)
        {
            // Sides touching no axis point are joined, and the longest chain counts as the outer
            // wall. First throws if there are none.
            return Polyline.JoinLineSegments(outline.GetSegments().Where(segment => axis.Points.All(point => point.IsOnLine(segment) == false)).ToList()).OrderByDescending(x => x.GetLength()).First();

        }

        /// <summary>
        /// Fills the line lists with one pair per axis segment. With bothSides, the width is split
        /// evenly: a width of 0.6 gives lines at +0.3 and -0.3. Otherwise the whole width goes to
        /// the positive side, and the other line sits on the axis at offset 0.
        /// </summary>
        private void OffsetWalls(List<double> offsetValue, bool? bothSides = true)
        {
            _insideLines = new List<Line>();
            _outsideLines = new List<Line>();


            var insidePolylines = new List<Line>();
            var outsidePolylines = new List<Line>();

            for (int i = 0; i < Axi.GetSegments().Count; i++)
            {
                var segment = Axi.GetSegments()[i];
                var offsetXyDist = offsetValue[i];
                if ((bool)bothSides)
                {
                    offsetXyDist /= 2;
                    insidePolylines.Add(Axi.GetSegments()[i].OffsetLine(offsetXyDist));
                    outsidePolylines.Add(Axi.GetSegments()[i].OffsetLine(-offsetXyDist));
                }
                else
                {
                    insidePolylines.Add(Axi.GetSegments()[i].OffsetLine(offsetXyDist));
                    outsidePolylines.Add(Axi.GetSegments()[i].OffsetLine(0));
                }
            }
            _insideLines.AddRange(insidePolylines);
            _outsideLines.AddRange(outsidePolylines);
        }

        private void OrientWalls()
        {
            // Consecutive offset lines are intersected into polylines, so the wall lines meet at
            // the bends. The positive-offset side is then passed as positivePoly.
            var insidePoly = _insideLines.PolylineFormLinesIntersect();
            var outsidePoly = _outsideLines.PolylineFormLinesIntersect();
            SetCornerCurves(outsidePoly, insidePoly);
        }

        /// <summary>
        /// The shorter polyline becomes inside, as the inner side of a bend is shorter. Both inputs
        /// must be non-null.
        /// </summary>
        private void SetCornerCurves(Polyline negativePoly, Polyline positivePoly)
        {
            if (negativePoly == null || positivePoly == null)
            { throw new ArgumentException("Cannot set corner curves where curves are nulls"); }

            if (negativePoly.GetLength() < positivePoly.GetLength())
            {
                _insidePoly = negativePoly;


                _outsidePoly = positivePoly;

            }
            else
            {
                _insidePoly = positivePoly;

                _outsidePoly = negativePoly;
            }

            // A single straight segment gives two offsets of equal length, so length cannot
            // decide. In that case the one with the higher midpoint Y becomes inside: for an axis
            // on y = 0 with width 0.6, the y = 0.3 line is inside.
            if (Math.Abs(negativePoly.GetLength() - positivePoly.GetLength()) < 0.0001 && Axi.GetSegments().Count == 1)
            {
                if (negativePoly.GetPointAtNormalizedLength(0.5).Y < positivePoly.GetPointAtNormalizedLength(0.5).Y)
                {
                    _insidePoly = positivePoly;
                    _outsidePoly = negativePoly;
                }
                else
                {
                    _insidePoly = negativePoly;
                    _outsidePoly = positivePoly;
                }
            }
        }

        /// <summary>
        /// Each subgraph outline is grown by 0.1 so that neighbouring subgraphs overlap before the
        /// union. The union must give at most one region, because SingleOrDefault throws on more
        /// than one. Its Item2 offset at the same 0.1 distance is returned.
        /// </summary>
        public static Polyline GetBuildignGraphOutline(BuildingGraph<BuildingDivisionNode, BuildingEdgeData> graph)
        {
            var polylines = new List<Polyline>();

            foreach (var subGraph in graph.GetSegmentEnumerator())
            {
                polylines.Add(GetSubGraphOutline(subGraph).CreateExternalOffsetForClosed(0.1));
            }

            var union = Polyline.CalculateRegionsUnion(polylines);
            var outline = union.SingleOrDefault().CreateOffsetsForClosed(0.1).Item2;

            return outline;

        }

        /// <summary>
        /// Edges without a segment region are skipped. Each region outline takes its Item1 offset
        /// at 0.01 before the union.
        /// </summary>
        public static Polyline GetSubGraphOutline(BuildingGraph<BuildingDivisionNode, BuildingEdgeData> subGraph)
        {

            Polyline outline = null;
            var polylines = Polyline.CalculateRegionsUnion(subGraph.Edges.Where(edge => edge.Data.SegmentRegion != null).Select(edge => edge.Data.SegmentRegion.Outline)
                .Select(regionOutline => regionOutline.CreateOffsetsForClosed(0.01).Item1).ToList());

            // When the union leaves several pieces, only the first is used. Single throws if the
            // union is empty.
            if (polylines.Count > 1)
            {
                outline = polylines.First();
            }
            else
            {
                outline = polylines.Single();
            }

            // Takes the Item2 offset at the same 0.01 distance used for Item1 above.
            outline = outline.CreateOffsetsForClosed(0.01).Item2;
            return outline;
        }
    }
}
