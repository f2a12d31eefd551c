/*
 * Couples a sub-graph of building division nodes and edges with a closed outline polygon and an
 * axis polyline, and classifies that region from both. The outline setter rejects open,
 * duplicate-point or self-intersecting polylines, and the axis getter snaps the axis ends onto the
 * outline whenever any axis point lies off it, changing the stored polyline. North and south walls
 * come from the outline's upper and lower hulls with the segments touched by axis points removed.
 * Region and length types combine the first edge's segment type, end nodes and global width
 * settings. Members that read the sub-graph need the three-argument constructor, the only place it
 * is assigned.
 */
using NextDesignerGeometry.Geometry;
using NextDesignerMathematics.GraphTheory;
using System;
using System.Linq;
using System.Collections.Generic;
using NextDesignerGeometry.Geometry.Intersection;
using CallaNex.Buildings.Kernel.Graph;
using CallaNex.Buildings.Kernel.Enums;
using CallaNex.Buildings.Kernel.Settings;
using CallaNex.Buildings.Kernel.Extensions;
using Intersection = NextDesignerGeometry.Geometry.Intersection;

namespace CallaNex.Buildings.Kernel.Elements
{
    public class SegmentRegion
    {
        private BuildingGraph<BuildingDivisionNode, BuildingEdgeData> _subGraph;
        public Layout Layout { get; set; }
        public List<BuildingDivisionNode> DivisionNodes => _subGraph.Nodes;
        /// <summary>
        /// Builds a new list on every access, so callers that loop should cache it.
        /// </summary>
        public List<BuildingEdgeData> EdgeData => _subGraph.Edges.Select(x => x.Data).ToList();
        /// <summary>
        /// Only the first edge is read.
        /// </summary>
        public int Levels => EdgeData.FirstOrDefault().LevelsNumber.Value;
        public Polyline NorthWalls => GetNorthPolyline();
        /// <summary>
        /// Keeps the north wall segments that are parallel to at least one axis segment; when the
        /// north polyline cannot be built this is an empty list, not null.
        /// </summary>
        public List<Line> NorthWallsAxisParrarel => GetNorthPolyline()?.GetSegments().Where(outlineSegment => Axi.GetSegments().Any(axisSegment => Line.AreParallel(axisSegment, outlineSegment))).ToList() ?? new List<Line>();
        public Polyline SouthWalls => GetSouthPolyline();
        public List<Line> SouthWallsAxisParrarel => GetSouthPolyline()?.GetSegments().Where(outlineSegment => Axi.GetSegments().Any(axisSegment => Line.AreParallel(axisSegment, outlineSegment))).ToList() ?? new List<Line>();
        public bool OnSidedFlats;
        private Polyline _outline;
        public Polyline Outline
        {
            get
            {
                return _outline;
            }

            set
            {
                SetOutline(value);
            }
        }

        private Polyline _axi;
        /// <summary>
        /// Reading this can rewrite the stored axis through GetAxisValidated, so two reads may
        /// return different point positions if the outline changed between them.
        /// </summary>
        public Polyline Axi
        {
            get
            {
                return GetAxisValidated();
            }

            set
            {
                _axi = value;
            }
        }

        public Polyline CoreRegion { get; set; }
        public Line EndLine;
        /// <summary>
        /// Taken from the first flat of the first edge only.
        /// </summary>
        public Vector Orientation => EdgeData.First().Flats.FirstOrDefault().Orientation;
        public double Direction;
        public SegmentLayoutType LayoutType;
        public int EdgeIndex = -1;

        #region Constructor
        /// <summary>
        /// This the main constructor
        /// </summary>
        /// <param name="graph"></param>
        /// <param name="axis"></param>
        /// <param name="outline"></param>
        public SegmentRegion(BuildingGraph<BuildingDivisionNode, BuildingEdgeData> graph, Polyline axis, Polyline outline)
        {
            OnSidedFlats = true;
            // Both geometries are assigned before the node check, so a bad outline throws from
            // SetOutline before an empty graph is reported.
            Axi = axis;
            Outline = outline;
            if (graph.Nodes.Count == 0)
            {
                throw new ArgumentException("subgraph cant be zero");
            }

            _subGraph = graph;

            Direction = 1;
        }

        public SegmentRegion()
        {

        }

        /// <summary>
        /// Takes the axis segment nearest the axis midpoint and its left-hand normal (-y, x); for a
        /// segment running along +X the normal is (0, 1). The result is the unit vector from the
        /// midpoint to the north walls, or the raw normal, not unitized, when there are no north
        /// walls.
        /// </summary>
        public Vector GetOrientation()
        {
            var isCorner = Axis.IsCorner(Axi);
            Point testPoint = Axi.GetPointAtNormalizedLength(0.5);
            Line centralSegment = Axi.GetSegments().OrderBy(x => x.GetDistanceTo(testPoint))
                .FirstOrDefault();
            var vector = new Vector(-1 * centralSegment.Vector.Y, centralSegment.Vector.X, 0);
            Point p = default(Point);

            if (NorthWalls != null)
            {
                // Tries the normal direction first and the reversed one second; if neither ray
                // hits a north wall segment, the closest point on the north walls is used instead.
                if (!Intersection.TryIntersect.RayLinesClosest(new Ray(testPoint, vector), NorthWalls.GetSegments(), ref p) &&
                        !Intersection.TryIntersect.RayLinesClosest(new Ray(testPoint, vector.GetReversed()), NorthWalls.GetSegments(), ref p))
                {
                    p = NorthWalls.GetClosestPoint(testPoint);
                }

                // A NaN point means no usable target was found, and the region cannot be oriented.
                if (p.HasNan())
                {
                    throw new Exception("Couldn't orient region");
                }

                return new Vector(testPoint, p).GetUnitized();
            }
            else
            {
                return vector;
            }
        }
        #endregion

        #region Setters and getters
        private void SetOutline(Polyline poly)
        {
            if (!poly.IsClosed())
            {
                throw new ArgumentException("SegmentRegion: Outline can't be open");
            }

            // Compares the count after removing consecutive duplicates on a clone, leaving the
            // caller's points untouched; points A, B, B, C give 3 against 4 and are rejected.
            if (Point.RemoveOrderNeighbourDuplicates(poly.Clone().Points).Count() != poly.Points.Count())
            {
                throw new ArgumentException("SegmentRegion: Outline have duplicated points");
            }

            // Any recorded self-intersection rejects the outline, and the stored outline stays as
            // it was.
            if (Intersection.TryIntersect.PolylineSelf(poly, out List<CurveIntersectionRecord> intersections) && intersections.Count != 0)
            {
                throw new ArgumentException("SegmentRegion: Can't Self Intersect");
            }

            _outline = poly;
        }

        private Polyline GetAxisValidated()
        {
            // With no outline yet, the axis is returned unchanged.
            if (Outline != null && IsAxisTouchingOutline(_axi, Outline) == false)
            {
                _axi = SegmentRegion.FixAxisEnds(_axi, Outline);
            }
            return _axi;
        }

        /// <summary>
        /// Only the first and last points are moved, each to its nearest outline point; inner axis
        /// points stay put, and the passed polyline is changed in place and returned.
        /// </summary>
        public static Polyline FixAxisEnds(Polyline axis, Polyline outline)
        {
            axis.Points[0] = outline.GetClosestPoint(axis.Points[0]);
            axis.Points[axis.Points.Count - 1] = outline.GetClosestPoint(axis.Points[axis.Points.Count - 1]);
            return axis;
        }

        /// <summary>
        /// True only when every axis point lies on some outline segment; one interior point off the
        /// outline is enough to trigger FixAxisEnds.
        /// </summary>
        private static bool IsAxisTouchingOutline(Polyline axis, Polyline outline)
        {
            if (axis.Points.Count == SegmentRegion.GetAxisPoitsOnOutline(axis, outline).Count)
            {
                return true;
            }
            return false;
        }

        public static List<Point> GetAxisPoitsOnOutline(Polyline axis, Polyline outline)
        {
            return axis.Points.Where(point => outline.GetSegments().Any(segment => point.IsOnLine(segment))).ToList();
        }

        public static List<Line> GetOutlineSegmentsConncetedToOtherRegions(Polyline axis, Polyline outline)
        {
            // Keeps outline segments that contain every axis point.
            return outline.GetSegments().Where(line => axis.Points.All(point => point.IsOnLine(line))).Select(x => x).ToList();
        }

        public static List<Line> GetOutlineSegmentsNotConncetedToOtherRegions(Polyline axis, Polyline outline)
        {
            // Keeps outline segments that contain none of the axis points; the wall builders below
            // use this to drop shared walls.
            return outline.GetSegments().Where(line => axis.Points.All(point => !point.IsOnLine(line))).ToList();
        }

        public bool IsCounterClockwise()
        {
            // Closes a copy built from the axis points, so the winding tested is that of the
            // polygon the axis forms.
            Polyline line = new Polyline(this.Axi.Points);
            line.Close();
            return line.IsCounterClockwiseFromTop();
        }

        public bool IsEndRegion()
        {
            if (EndLine == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Anything other than exactly one axis segment counts as a corner.
        /// </summary>
        public bool IsCorner()
        {
            if (Axi.GetSegments().Count == 1)
            {
                return false;
            }
            return true;
        }

        public bool IsEnd()
        {
            // Both End and EndSun divisions mark an end region.
            if (_subGraph.Nodes.Any(node => node.Division == DivisionType.End) || _subGraph.Nodes.Any(node => node.Division == DivisionType.EndSun))
            {
                return true;
            }
            return false;
        }

        public bool HasVerticalComuniaction()
        {
            return _subGraph.Edges.Any(x => x.Data.HasVerticalCirculation);
        }

        public bool IsSegment()
        {
            // SingleOrDefault throws when more than one edge has vertical circulation.
            var segment = _subGraph.Edges.Where(x => x.Data.HasVerticalCirculation).Select(x => x).SingleOrDefault();
            // A segment needs one circulation edge shorter than 15, plus at least one edge, not
            // necessarily that one, that is not north oriented.
            if (segment != null && _subGraph.Edges.Any(x => Axis.IsNorthOriented(_subGraph.GetEdgeLine(x)) == false) && _subGraph.GetEdgeLine(segment).GetLength() < 15)
            {
                return true;
            }
            return false;
        }

        public Line GetEndRegionLine()
        {
            var end = GetEndNode();
            // SingleOrDefault throws when the end node has more than one outgoing or incoming
            // neighbour.
            var next = this._subGraph.GetNeighbours(end).SingleOrDefault();
            var before = this._subGraph.GetInNodes(end).SingleOrDefault();
            Line endLine = null;
            if (next != null)
            {
                var edge = _subGraph.GetEdgeBetweenNodes(end, next);
                endLine = _subGraph.GetEdgeLine(edge);
            }

            // If both neighbours exist the incoming edge wins, since it is assigned last; it is
            // reversed so both cases share the direction of an edge leaving the end node.
            if (before != null)
            {
                var edge = _subGraph.GetEdgeBetweenNodes(before, end);
                endLine = _subGraph.GetEdgeLine(edge).CreateReversed();
            }
            return endLine;
        }

        public BuildingDivisionNode GetEndNode()
        {
            if (IsEnd() == false)
            {
                throw new Exception("This node is not end Node");
            }
            // Throws through IsEnd when there is no end node; with several, the first in node
            // order is used.
            return DivisionNodes.Where(node => node.Division == DivisionType.End || node.Division == DivisionType.EndSun).Select(node => node).FirstOrDefault();
        }

        /// <summary>
        /// Worked example with FlatMinWidth 6 and CoreWidth 5 in a non-end corridor region: an axis
        /// of 17 gives Regular (17 &gt;= 2*6+5), 10 gives Short and 6 gives TooShort, since Short
        /// needs strictly more than 6. In an end region the regular threshold grows by
        /// endFlatWidth, but the Short threshold does not.
        /// </summary>
        public RegionLengthType GetRegionLengthType(double endFlatWidth = 0)
        {
            var axiLenth = Axi.GetLength();
            var min = BuildingGeneratorSettings.Instance.FlatMinWidth;
            if (IsEndRegion())
            {
                min = BuildingGeneratorSettings.Instance.FlatMinWidth + endFlatWidth;
            }

            var regionType = GetRegionType();
            switch (regionType)
            {
                case RegionType.Regular:
                    {
                        // The Short fallback uses the plain FlatMinWidth times 1.5, not the
                        // end-adjusted minimum.
                        if (Axis.IsBuildingCorner(Axi) && axiLenth > min * 2.5)
                        {
                            return RegionLengthType.Regular;
                        }
                        else if (axiLenth >= BuildingGeneratorSettings.Instance.FlatMinWidth * 1.5)
                        {
                            return RegionLengthType.Short;
                        }
                        return RegionLengthType.TooShort;
                    }
                case RegionType.Corridor:
                    {
                        if (axiLenth >= 2 * min + BuildingGeneratorSettings.Instance.CoreWidth)
                        {
                            return RegionLengthType.Regular;
                        }
                        else if (axiLenth > BuildingGeneratorSettings.Instance.FlatMinWidth)
                        {
                            return RegionLengthType.Short;
                        }
                        return RegionLengthType.TooShort;
                    }
            }
            // Region types other than Regular and Corridor reach this throw.
            throw new Exception("No length");
        }

        public RegionType GetRegionType()
        {
            var type = EdgeData.FirstOrDefault().SegmentType;
            // An end node overrides any explicit segment type on the edges.
            if (IsEnd())
            {
                return RegionType.End;
            }

            switch (type)
            {
                case SegmentType.Corner:
                    return RegionType.Corner;
                case SegmentType.Corridor:
                    return RegionType.Corridor;
                case SegmentType.Tower:
                    return RegionType.Tower;
                case SegmentType.Segment:
                    return RegionType.Segment;
                default:
                    // Edges with no recognised segment type fall back to geometric and graph
                    // tests, in this order.
                    var axis = Axi;
                    if (IsCorner())
                    {
                        return RegionType.Corner;
                    }
                    if (IsEnd())
                    {
                        return RegionType.End;
                    }
                    if (IsSegment())
                    {
                        return RegionType.Segment;
                    }
                    if (Axis.IsNorthOriented(Axi.ToLine()) == false)
                    {
                        // A non-north-oriented axis with more than one End node is treated as a
                        // Segment, otherwise as a Corridor.
                        var count = DivisionNodes.Where(x => x.Division == DivisionType.End).Count();
                        if (count > 1)
                        {
                            return RegionType.Segment;
                        }
                        return RegionType.Corridor;
                    }
                    return RegionType.Corridor;
            }
        }

        public Polyline GetSouthPolyline()
        {
            try
            {
                // Any failure while building the walls yields null instead of an exception.
                return GetSouthPolyline(Outline, Axi);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static Polyline GetSouthPolyline(Polyline outline, Polyline axis, bool exludeInternalWalls = true)
        {
            // Takes the lower hull and, by default, drops segments touched by axis points so that
            // walls shared with other regions are excluded.
            var lowerHull = outline.GetLowerAndUpperHull().lower;
            if (exludeInternalWalls == true)
            {
                try
                {
                    var hullParts = Polyline.JoinLineSegments(SegmentRegion.GetOutlineSegmentsNotConncetedToOtherRegions(axis, lowerHull));
                    // When removal splits the hull into several pieces, the piece reaching the
                    // smallest Y is kept.
                    if (hullParts.Count > 1)
                    {
                        Polyline lower = null;
                        foreach (var hullPart in hullParts)
                        {
                            if (lower == null)
                            {
                                lower = hullPart;
                            }

                            if (hullPart.Points.Min(x => x.Y) < lower.Points.Min(x => x.Y))
                            {
                                lower = hullPart;
                            }
                        }
                        return lower;
                    }
                    else
                    {
                        return hullParts.FirstOrDefault();
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }
            // With exclusion off, the whole lower hull is returned.
            return lowerHull;
        }

        public Polyline GetNorthPolyline()
        {
            try
            {
                // Turns the Single() failure in the static overload into null, which NorthWalls
                // and GetOrientation treat as having no north walls.
                return GetNorthPolyline(Outline, Axi);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static Polyline GetNorthPolyline(Polyline outline, Polyline axis, bool exludeInternalWalls = true)
        {
            var upperHull = outline.GetLowerAndUpperHull().upper;
            if (exludeInternalWalls == true)
            {
                var list = Polyline.JoinLineSegments(SegmentRegion.GetOutlineSegmentsNotConncetedToOtherRegions(axis, upperHull));
                // Single throws unless the remaining segments join into exactly one piece; unlike
                // the south version, nothing is caught here.
                return list.Single();
            }
            return upperHull;
        }

        #endregion
    }
}
