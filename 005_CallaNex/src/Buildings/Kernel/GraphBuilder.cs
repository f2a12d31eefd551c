/*
 * Grows a building outline graph into a divided plan: pass nodes are cut in near corners, end
 * nodes are spread along edges, every edge gets data such as segment type, offset, level count and
 * a vertical circulation flag, end flat widths are fitted to edge lengths, and each segment keeps
 * one circulation core. All methods are static and work on the graph passed in, which is then
 * returned, and the Status set along the way records the stage reached: SolvedCorners, SolvedEnds,
 * SolvedEndsWithData or SolvedPasses. Steps that read edge.Data, such as SolveEndNodes,
 * UpdadeOffsetValues and the structure adjustments, need AddInitialDataToEdges or
 * AddCustomEdgeData to have run first. DivideEdgesStructureFit runs its own data step before and
 * after dividing, and it threads a running Structure tally through StructureCalculator so that
 * flat types follow a target ratio. The static AlowThinerCorners switch feeds
 * GetPossibleOffsetValues and so affects every step that takes its first value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using NextDesignerGeometry.Geometry;
using NextDesignerMathematics.GraphTheory;

using CallaNex.Buildings.Kernel.Graph;
using CallaNex.Buildings.Kernel.Enums;
using NextDesignerElements;
using NextDesignerElements.Enums;

using CallaNex.Buildings.Kernel.Elements;
using CallaNex.Buildings.Kernel.Goals;
using CallaNex.Config.Settings;
using CallaNex.Buildings.Kernel.Settings;

using Newtonsoft.Json;

namespace CallaNex.Buildings.Kernel
{
    /// <summary>
    /// Holds no instance state; the only shared state is the two public static switches below.
    /// </summary>
    public static class GraphBuilder
    {

        /// <summary>
        /// Public and static, so a change here applies to every later call in the process, not to
        /// one graph.
        /// </summary>
        public static bool EdgeDataAdjustemnt = true;

        /// <summary>
        /// When true, GetPossibleOffsetValues puts 10 ahead of the normal offset for east-west
        /// edges that touch a corner or are not of Segment type, so SolveBasicCorners and
        /// UpdadeOffsetValues, which take the first value, use the thinner 10.
        /// </summary>
        public static bool AlowThinerCorners = false;

        /// <summary>
        /// For every Corner node, cuts a Pass node into the incoming edge and into the outgoing
        /// edge, at the spots where lines running parallel to the two edges, each at half that
        /// edge's offset, cross; the geometry is in CalcualeBasicCornerPoints.
        /// </summary>
        public static BuildingGraph<BuildingDivisionNode, BuildingEdgeData> SolveBasicCorners(
            BuildingGraph<BuildingDivisionNode, BuildingEdgeData> graph,
            BuildingSettings buildingSettings)
        {
            // A graph of just two nodes has no corner to solve and comes back as it is, without
            // its Status being changed.
            if (graph.Nodes.Count == 2)
            {
                return graph;
            }

            // The loop runs over a snapshot taken before any Pass node is added, so nodes inserted
            // during the loop are never visited, and they would be skipped anyway because they are
            // not Corner nodes.
            foreach(var node in graph.Nodes.ToList())
            {
                if (node.Division != DivisionType.Corner)
                {
                    continue;
                }

                // The index is looked up in the live list each time rather than in the snapshot,
                // which stays as it was before any insertion.
                int nodeIndex = graph.Nodes.IndexOf(node);
                // Single throws unless the corner has exactly one in-node and one out-neighbour,
                // so a corner must sit inside a chain, not at one of its ends.
                var beginNode = graph.GetInNodes(nodeIndex).Single();
                var endNode = graph.GetNeighbours(nodeIndex).Single();


                var edge = graph.GetEdgeBetweenNodes(beginNode, node);
                // Gets the geometry of the edge that ends at the corner; the same is done just
                // below for the edge that leaves it.
                var inLine = graph.GetEdgeLine(graph.Edges.IndexOf(edge));

                var edgee = graph.GetEdgeBetweenNodes(node, endNode);
                var outLine = graph.GetEdgeLine(graph.Edges.IndexOf(edgee));

                var inlineoffset = GetPossibleOffsetValues(graph, edge, buildingSettings).First() / 2;
                var outlineoffset = GetPossibleOffsetValues(graph, edgee, buildingSettings).First() / 2;

                var (inLinePointAtDistance, outLinePointAtDistance) = CalcualeBasicCornerPoints(
                    inLine,
                    inlineoffset,
                    node.Point,
                    outLine,
                    outlineoffset);

                BuildingDivisionNode node1 = new BuildingDivisionNode(DivisionType.Pass, inLinePointAtDistance);
                BuildingDivisionNode node2 = new BuildingDivisionNode(DivisionType.Pass, outLinePointAtDistance);

                // A point that falls beyond the segment, because the edge is shorter than the
                // computed distance, is dropped, and that side of the corner gets no Pass node.
                if ( node1.Point.IsOnSegment(inLine))
                {
                    graph.AddNodeOnEdge(node1, edge);
                }

                if ( node2.Point.IsOnSegment(outLine))
                {
                    graph.AddNodeOnEdge(node2, edgee);
                }
            }

            // Set even when the graph had no Corner node at all.
            graph.Status = BuildingGraphStatusEnum.SolvedCorners;
            return graph;
        }

        /// <summary>
        /// Picks the spot on a line where a division node should sit next to a corner, measured
        /// from the start point, or from the end point walking back when reverse is true.
        /// </summary>
        public static Point BasicCornerDivider(Line line, bool reverse, BuildingSettings buildingSettings)
        {
            Point point = new Point();

            // Only used on north-oriented lines below, so in practice this is the north-south
            // division length.
            double divisionLenthgNS = line.IsNorthOriented() ? buildingSettings.BuildingDivisionLengthNS.Value : buildingSettings.BuildingDivisionLengthEW.Value;

            Vector vector = line.Vector.GetUnitized();
            Point pointOnCorner = line.StartPoint;

            if(reverse)
            {
                vector = vector.GetReversed();
                pointOnCorner = line.EndPoint;
            }

            // East-west lines always get the point 5 units from the corner, whatever their length.
            if (!line.IsNorthOriented())
            {
                point = pointOnCorner + vector * 5;
            }

            else
            {
                // North-oriented lines get half the division length, capped at half the line; with
                // a division length of 30, a 50-long line gets the point 15 from the corner, and a
                // 20-long line gets it at 10, its middle.
                if(line.GetLength() > divisionLenthgNS )
                {
                    point = pointOnCorner + vector * divisionLenthgNS / 2;
                }
                else
                {
                    point = pointOnCorner + vector * line.GetLength() / 2;
                }
            }

            return point;
        }

        /// <summary>
        /// Walks every edge together with its two neighbouring edge records and cuts End nodes into
        /// each non-corner edge: one near each neighbouring corner through CornerDivider, then the
        /// points of one candidate from edgeDivider on what is left of the edge. Both dividers come
        /// from the caller, with BasicCornerDivider as the default for the corner one.
        /// </summary>
        public static BuildingGraph<BuildingDivisionNode, BuildingEdgeData> DivideEdges(
            BuildingGraph<BuildingDivisionNode, BuildingEdgeData> graph,
            BuildingSettings buildingSettings,
            Func<Line, BuildingSettings, List<Polyline>> edgeDivider,
            bool smallesNoOfSegments = true, 
            Func<Line, bool, BuildingSettings, Point> CornerDivider = null)
        {

            // Set once a corner edge is met whose Item2 neighbour is also a corner; nothing resets
            // it, so it stays true for every later edge in this call.
            bool isPreviousCorner = false;

            if (CornerDivider == null)
            {
                CornerDivider = BasicCornerDivider;
            }

            foreach (var subGraph in graph.GetEdgeEnumeratorWithNeighbours())
            {
                List<Point> cornerDivisionPoints = new List<Point>();

                var beginNode = graph.Nodes.ElementAt(subGraph.Item1.edge.StartIndex);
                var endNode = graph.Nodes.ElementAt(subGraph.Item1.edge.EndIndex);

                var currentEdgeLine = graph.GetEdgeLine(subGraph.Item1.edge);

                // Room for the end flats of both end nodes plus the widest core over all level
                // counts, rounded up; it is only used by the long-wall shift below.
                double divisionLengthEndFlatSumWidthSum = Math.Ceiling(subGraph.Item1.endNode.EndFlatWidth + subGraph.Item1.startNode.EndFlatWidth + CoreRequiements.GetMaxWidthByLevels());
                double divisionLenthgNS = currentEdgeLine.IsNorthOriented() ? buildingSettings.BuildingDivisionLengthNS.Value : buildingSettings.BuildingDivisionLengthEW.Value;

                // Corner edges get no End nodes here; SolveBasicCorners deals with them.
                if (subGraph.Item1.IsCorner())
                {
                    if (subGraph.Item2?.IsCorner() == true)
                    { 
                        isPreviousCorner = true;
                    }
                    continue;
                }
                else
                {
                    double currEdgeLenght = currentEdgeLine.IsNorthOriented() ? buildingSettings.BuildingDivisionLengthNS.Value : buildingSettings.BuildingDivisionLengthEW.Value;

                    // True when the edge sits between two corner edges, one on each side.
                    bool cornerShortSegment = subGraph.Item2?.IsCorner() == true && subGraph.Item3?.IsCorner() == true;

                    // A short edge (under 40) between two corners gets a single End node at its
                    // middle; edgeDivider still runs on the full edge afterwards.
                    if (currentEdgeLine.GetLength() < 40 & cornerShortSegment)
                    {
                        cornerDivisionPoints.Add(currentEdgeLine.GetMiddlePoint());
                    }
                    else
                    {

                        // Edges of 25 or less that are not such short corner bridges get no corner
                        // division points, only the ones from edgeDivider.
                        if (currentEdgeLine.GetLength() > 25)
                        {
                            Point cornerDivisionPoint; 

                            // With a corner on the Item2 side, the point is measured from the
                            // edge's start (reverse is false), so Item2 is treated as the
                            // neighbour at the start.
                            if (subGraph.Item2 != null && subGraph.Item2.IsCorner())
                            {
                                cornerDivisionPoint = CornerDivider(currentEdgeLine, false, buildingSettings);

                                //long wall fix
                                if (isPreviousCorner)
                                {
                                    // The default shift is 8 along the edge. When what lies beyond
                                    // the shift is longer than the division length but shorter
                                    // than twice the end-flat sum, the shift is reset so the
                                    // remaining piece becomes their average; with a division
                                    // length of 30, a sum of 20 and 45 to the end, 37 falls in
                                    // (30, 40), so the shift becomes 45 - 25 = 20, leaving 25.
                                    double offsetValue = 8 , totalLengt = cornerDivisionPoint.GetDistanceTo(currentEdgeLine.EndPoint);

                                    if(totalLengt - offsetValue > divisionLenthgNS && totalLengt - offsetValue < divisionLengthEndFlatSumWidthSum * 2)
                                    {
                                        offsetValue = totalLengt - (divisionLenthgNS + divisionLengthEndFlatSumWidthSum) / 2;
                                    }

                                    cornerDivisionPoint += currentEdgeLine.Vector.GetUnitized() * offsetValue;
                                }

                                // add no nodes to small segment
                                if(cornerDivisionPoint.GetDistanceTo( currentEdgeLine.EndPoint) > BuildingGeneratorSettings.Instance.SegmentMinWidth)
                                {
                                    // The point is only kept when more than SegmentMinWidth
                                    // remains to the end of the edge, so no sliver is created.
                                    cornerDivisionPoints.Add(cornerDivisionPoint);
                                    // The working line is cut down to the part after this point,
                                    // so the end-side divider and edgeDivider only see what is
                                    // left.
                                    currentEdgeLine = new Line(cornerDivisionPoint, currentEdgeLine.EndPoint);
                                }
                            }

                            // With a corner on the Item3 side, the point is measured back from the
                            // end of the possibly shortened line.
                            if (subGraph.Item3 != null && subGraph.Item3.IsCorner())
                            {
                                var beginDivisionPoint = CornerDivider(currentEdgeLine, true, buildingSettings);

                                //long wall fix
                                if (isPreviousCorner)
                                {


                                    // On this side the long-wall shift is a fixed 6 toward the
                                    // start.
                                    double offsetValue = 6, totalLengt = beginDivisionPoint.GetDistanceTo(currentEdgeLine.StartPoint);

                                    beginDivisionPoint += currentEdgeLine.Vector.GetReversed().GetUnitized() * offsetValue;
                                }

                                // add no nodes to small segment
                                if (beginDivisionPoint.GetDistanceTo(currentEdgeLine.StartPoint) > BuildingGeneratorSettings.Instance.SegmentMinWidth)
                                {
                                    // Kept only when more than SegmentMinWidth remains back to the
                                    // start of the working line, which is then cut to end at this
                                    // point.
                                    cornerDivisionPoints.Add(beginDivisionPoint);
                                    currentEdgeLine = new Line(currentEdgeLine.StartPoint, beginDivisionPoint);
                                }
                            }
                        }
                    }

                    // edgeDivider only gets the middle part left between the corner points, so its
                    // points fall between them.
                    var edgeDivisionPoints = edgeDivider(currentEdgeLine, buildingSettings);

                    

                    //if both not
                    if(!(edgeDivisionPoints.Count == 0 && cornerDivisionPoints.Count == 0))
                    {
                        // Only one candidate polyline's points are used: the first when
                        // smallesNoOfSegments is true, otherwise the last; what those ends hold
                        // depends on how edgeDivider orders its list.
                        if (edgeDivisionPoints.Count != 0)
                        {
                            if (smallesNoOfSegments)
                            {
                                cornerDivisionPoints.AddRange(edgeDivisionPoints.First().Points);
                            }
                            else
                            {
                                cornerDivisionPoints.AddRange(edgeDivisionPoints.Last().Points);
                            }
                        }

                        List<BuildingDivisionNode> divisionNodes = new List<BuildingDivisionNode>();

                        foreach (var p in cornerDivisionPoints)
                        {
                            // Every collected point becomes an End node carrying the building's
                            // end flat width.
                            BuildingDivisionNode node = new BuildingDivisionNode(DivisionType.End, p);

                            node.EndFlatWidth = buildingSettings.BuildingEndFlatWidth;

                            // North-oriented edges get TwoRectangles ends and the others get
                            // OneRectangle; the check uses the original edge, so it is the same
                            // for every node on it.
                            if (graph.GetEdgeLine(subGraph.Item1.edge).IsNorthOriented())
                            {
                                node.EndType = BuildingDivisionNode.EndTypes.TwoRectangles;
                            }
                            else
                            {
                                node.EndType = BuildingDivisionNode.EndTypes.OneRectangle;
                            }

                            divisionNodes.Add(node);
                        }

                        if (divisionNodes.Count != 0)
                        {
                            // Nodes already in the graph are dropped, and the rest are sorted by
                            // their parameter along the original edge before AddNodesOnEdge gets
                            // them, because the points were collected start corner first, end
                            // corner second and edgeDivider points last, which is not their order
                            // along the edge.
                            graph.AddNodesOnEdge(divisionNodes
                                .Where(x => !graph.IsInGraph(x))
                                .OrderBy(x => graph.GetEdgeLine(subGraph.Item1.edge).GetClosestPointParameterOnLine(x.Point))
                                .ToList(),
                                subGraph.Item1.edge);
                        }
                    }
                }
            }

            // Set even when no edge was divided.
            graph.Status = BuildingGraphStatusEnum.SolvedEnds;
            return graph;
        }

        /// <summary>
        /// Divides edges the same way as DivideEdges, with edge data filled in first and end flats
        /// matched to structureTarget through StructureCalculator both before and after. In the
        /// detail, corner points are placed on edges longer than 10 rather than 25, the start-side
        /// long-wall shift is 0, and the end-side shift is 6.
        /// </summary>
        public static BuildingGraph<BuildingDivisionNode, BuildingEdgeData> DivideEdgesStructureFit(

             BuildingGraph<BuildingDivisionNode, BuildingEdgeData> graph,
             BuildingSettings buildingSettings,
             Func<Line, BuildingSettings, List<Polyline>> edgeDivider,

             StructureRatio structureTarget = null,
             Structure currentStructure = new Structure(),

             bool smallesNoOfSegments = true,

             Func<Line, bool, BuildingSettings, Point> CornerDivider = null,

             bool structure = false)

        {

            // currentStructure is a value passed without ref, so the caller's copy is never
            // changed; the clone is the running tally that both adjustment steps update through
            // ref.
            Structure cloneStructure = currentStructure.Clone();

            bool isPreviousCorner = false;

            // The sun-end adjustment reads each edge's LevelsNumber, so the edges need data before
            // it runs.
            graph = AddInitialDataToEdges(graph, buildingSettings);

            // Runs on the undivided graph, before any End node is added.
            graph = AdjustSunEndsOffsetToStructure(graph, ref cloneStructure, structureTarget);

            if (CornerDivider == null)
            {
                CornerDivider = BasicCornerDivider;
            }

            foreach (var subGraph in graph.GetEdgeEnumeratorWithNeighbours())
            {
                List<Point> cornerDivisionPoints = new List<Point>();

                var beginNode = graph.Nodes.ElementAt(subGraph.Item1.edge.StartIndex);
                var endNode = graph.Nodes.ElementAt(subGraph.Item1.edge.EndIndex);

                var currentEdgeLine = graph.GetEdgeLine(subGraph.Item1.edge);

                double divisionLengthEndFlatSumWidthSum = Math.Ceiling(subGraph.Item1.endNode.EndFlatWidth + subGraph.Item1.startNode.EndFlatWidth + CoreRequiements.GetMaxWidthByLevels());
                double divisionLenthgNS = currentEdgeLine.IsNorthOriented() ? buildingSettings.BuildingDivisionLengthNS.Value : buildingSettings.BuildingDivisionLengthEW.Value;

                if (subGraph.Item1.IsCorner())
                {
                    if (subGraph.Item2?.IsCorner() == true)
                    {
                        isPreviousCorner = true;
                    }
                    continue;
                }
                else
                {
                    double currEdgeLenght = currentEdgeLine.IsNorthOriented() ? buildingSettings.BuildingDivisionLengthNS.Value : buildingSettings.BuildingDivisionLengthEW.Value;

                    bool cornerShortSegment = subGraph.Item2?.IsCorner() == true && subGraph.Item3?.IsCorner() == true;

                    if (currentEdgeLine.GetLength() < 40 & cornerShortSegment)
                    {
                        cornerDivisionPoints.Add(currentEdgeLine.GetMiddlePoint());
                    }
                    else if (currentEdgeLine.GetLength() > 10)
                    {
                        Point cornerDivisionPoint;

                        if (subGraph.Item2 != null && subGraph.Item2.IsCorner())
                        {
                            cornerDivisionPoint = CornerDivider(currentEdgeLine, false, buildingSettings);

                            //long wall fix
                            if (isPreviousCorner)
                            {
                                // The shift here is 0, so the long-wall branch leaves the point
                                // where CornerDivider put it.
                                double offsetValue = 0, totalLengt = cornerDivisionPoint.GetDistanceTo(currentEdgeLine.EndPoint);

                                cornerDivisionPoint += currentEdgeLine.Vector.GetUnitized() * offsetValue;
                            }

                            // add no nodes to small segment
                            if (cornerDivisionPoint.GetDistanceTo(currentEdgeLine.EndPoint) > BuildingGeneratorSettings.Instance.SegmentMinWidth)
                            {
                                cornerDivisionPoints.Add(cornerDivisionPoint);
                                currentEdgeLine = new Line(cornerDivisionPoint, currentEdgeLine.EndPoint);
                            }
                        }

                        if (subGraph.Item3 != null && subGraph.Item3.IsCorner())
                        {
                            var beginDivisionPoint = CornerDivider(currentEdgeLine, true, buildingSettings);

                            //long wall fix
                            if (isPreviousCorner)
                            {


                                // As in DivideEdges, the end-side point moves a fixed 6 toward the
                                // start.
                                double offsetValue = 6, totalLengt = beginDivisionPoint.GetDistanceTo(currentEdgeLine.StartPoint);

                                beginDivisionPoint += currentEdgeLine.Vector.GetReversed().GetUnitized() * offsetValue;
                            }

                            // add no nodes to small segment
                            if (beginDivisionPoint.GetDistanceTo(currentEdgeLine.StartPoint) > BuildingGeneratorSettings.Instance.SegmentMinWidth)
                            {
                                cornerDivisionPoints.Add(beginDivisionPoint);
                                currentEdgeLine = new Line(currentEdgeLine.StartPoint, beginDivisionPoint);
                            }
                        }
                    }

                    var edgeDivisionPoints = edgeDivider(currentEdgeLine, buildingSettings);

                    //if both not
                    if (!(edgeDivisionPoints.Count == 0 && cornerDivisionPoints.Count == 0))
                    {
                        if (edgeDivisionPoints.Count != 0)
                        {
                            if (smallesNoOfSegments)
                            {
                                cornerDivisionPoints.AddRange(edgeDivisionPoints.First().Points);
                            }
                            else
                            {
                                cornerDivisionPoints.AddRange(edgeDivisionPoints.Last().Points);
                            }
                        }

                        List<BuildingDivisionNode> divisionNodes = new List<BuildingDivisionNode>();

                        foreach (var p in cornerDivisionPoints)
                        {
                            BuildingDivisionNode node = new BuildingDivisionNode(DivisionType.End, p);

                            node.EndFlatWidth = buildingSettings.BuildingEndFlatWidth;

                            if (graph.GetEdgeLine(subGraph.Item1.edge).IsNorthOriented())
                            {
                                node.EndType = BuildingDivisionNode.EndTypes.TwoRectangles;
                            }
                            else
                            {
                                node.EndType = BuildingDivisionNode.EndTypes.OneRectangle;
                            }

                            divisionNodes.Add(node);
                        }

                        if (divisionNodes.Count != 0)
                        {
                            graph.AddNodesOnEdge(divisionNodes
                                .Where(x => !graph.IsInGraph(x))
                                .OrderBy(x => graph.GetEdgeLine(subGraph.Item1.edge).GetClosestPointParameterOnLine(x.Point))
                                .ToList(),
                                subGraph.Item1.edge);
                        }
                    }
                }
            }

            // Edges split by the inserted nodes need data, so every edge is given fresh default
            // data again; this also replaces any data set earlier.
            graph = AddInitialDataToEdges(graph, buildingSettings);
            // End flats are now fitted with the tally already holding what the sun-end step added
            // to it.
            graph = AdustEndsOffsetToStructure(graph, ref cloneStructure, structureTarget);
            graph.Status = BuildingGraphStatusEnum.SolvedEnds;
            return graph;
        }

        /// <summary>
        /// For each end record whose start node is an End node, asks StructureCalculator for the
        /// flat type and width that move the current structure toward the target, puts them on the
        /// start node and adds that flat type times the level count to the tally. Afterwards it
        /// shrinks end flat widths that no longer fit on the edge.
        /// </summary>
        public static BuildingGraph<BuildingDivisionNode, BuildingEdgeData> AdustEndsOffsetToStructure(
            BuildingGraph<BuildingDivisionNode, BuildingEdgeData> graph, ref Structure current, StructureRatio target)
        {
            //adjust at the end
            foreach (var e in graph.GetEnumeratorRecordBSF())
            {

                // Records that are not end records are left alone.
                if (e.IsEnd())
                {
                    bool edgeNorthOriented = graph.GetEdgeLine(e.edge).IsNorthOriented();

                    var ends = e.GetNodesByType(DivisionType.End);

                    if (e.startNode.Division == DivisionType.End)
                    {
                        var flatTypeWidth = StructureCalculator.GetEndFlatTypeAndWidthFromCurrentStructure(
                            current,
                            target,
                            e.edge.Data.LevelsNumber.Value,
                            graph.GetEdgeLine(e.edge).GetLength(),
                            edgeNorthOriented,
                            false);

                        if (flatTypeWidth.type != SpaceType.NotAssigned)
                        {
                            e.startNode.EndFlatWidth = flatTypeWidth.endFlatWidth;
                            e.startNode.EndType = flatTypeWidth.endType;
                            // The product is unwrapped with .Value, so the edge must carry a level
                            // count.
                            current += (Structure.CreateFromFlatType(flatTypeWidth.type) * e.edge.Data.LevelsNumber).Value;
                        }

                        // The available length is the edge length minus the core depth when the
                        // edge has circulation, and minus the far node's width when that node is
                        // EndSun; the start node's new width is not taken off.
                        double availbleEdgeLength = graph.GetEdgeLine(e.edge).GetLength();

                        if (e.edge.Data.HasVerticalCirculation)
                        {
                            availbleEdgeLength -= CoreRequiements.GetDepthByLevels(e.edge.Data.LevelsNumber.Value);
                        }
                        if (e.endNode.Division == DivisionType.EndSun)
                        {
                            availbleEdgeLength -= e.endNode.EndFlatWidth;
                        }

                        // A negative value is a shortfall. It is split half and half between the
                        // two nodes when the far end is EndSun, and otherwise taken wholly from
                        // the start node; a length of 20, a core depth of 8 and an EndSun width of
                        // 14 give -2, so each width drops by 1.
                        if(availbleEdgeLength < 0)
                        {
                            if (e.endNode.Division == DivisionType.EndSun)
                            {
                                e.endNode.EndFlatWidth = e.endNode.EndFlatWidth + (availbleEdgeLength/2);
                                e.startNode.EndFlatWidth = e.startNode.EndFlatWidth + (availbleEdgeLength / 2);
                            }
                            else
                            {
                                e.startNode.EndFlatWidth = e.startNode.EndFlatWidth + availbleEdgeLength;
                            }
                        }
                    }
                }
            }

            return graph;
        }

        /// <summary>
        /// Lets StructureCalculator set the end flat type and width for every record in
        /// breadth-first order. It passes the record itself and the tally by ref, so all changes
        /// are left to the calculator; the last argument is true here and false in
        /// AdustEndsOffsetToStructure.
        /// </summary>
        public static BuildingGraph<BuildingDivisionNode, BuildingEdgeData> AdjustSunEndsOffsetToStructure(
            BuildingGraph<BuildingDivisionNode, BuildingEdgeData> graph, ref Structure current, StructureRatio target)
        {

            foreach (var e in graph.GetEnumeratorRecordBSF() )
            {

                bool edgeNorthOriented = graph.GetEdgeLine(e.edge).IsNorthOriented();

                StructureCalculator.SetEndFlatTypeAndWidthFromCurrentStructure(
                    e,
                    ref current,
                    target,
                    e.edge.Data.LevelsNumber.Value,
                    graph.GetEdgeLine(e.edge).GetLength(),
                    edgeNorthOriented,
                    true);
            }

            return graph;
        }

        /// <summary>
        /// Recomputes each edge's segment type from its nodes and orientation and keeps the rest of
        /// the data; the edges must already carry data.
        /// </summary>
        public static BuildingGraph<BuildingDivisionNode, BuildingEdgeData> UpdateEdgesSegmentType(
            BuildingGraph<BuildingDivisionNode, BuildingEdgeData> graph)
        {
            foreach(var edge in graph.Edges.ToList())
            {
                edge.Data.SegmentType = GetInitialType(graph, edge);
            }

            return graph;
        }

        /// <summary>
        /// Replaces the data of every edge with fresh defaults taken from the settings, with
        /// vertical circulation switched on, plus the computed type and offset. Earlier edits to
        /// edge data, such as cleared circulation flags or TooShort types, are lost.
        /// </summary>
        public static BuildingGraph<BuildingDivisionNode, BuildingEdgeData> AddInitialDataToEdges(
            BuildingGraph<BuildingDivisionNode, BuildingEdgeData> graph,
            BuildingSettings buildingSettings)
        {
            foreach (var edge in graph.Edges)
            {
                BuildingEdgeData buildingEdgeData = new BuildingEdgeData();

                buildingEdgeData.HasVerticalCirculation = true;
                buildingEdgeData.LevelHeight = buildingSettings.BuildingFloorHeight;
                // The floor count is cast to int, which drops any fraction.
                buildingEdgeData.LevelsNumber = (int)buildingSettings.BuildingFloorCount;
                buildingEdgeData.Level = BuildingGeneratorSettings.Instance.LevelInitial;
                buildingEdgeData.OffsetBothSides = true;

                // The type is set before the offset because GetInitialOffset receives it.
                buildingEdgeData.SegmentType = GetInitialType(graph, edge);
                buildingEdgeData.Offset = GetInitialOffset(graph, edge, buildingEdgeData.SegmentType, buildingSettings);

                edge.Data = buildingEdgeData;
            }

            graph.Status = BuildingGraphStatusEnum.SolvedEndsWithData;
            return graph;
        }

        /// <summary>
        /// Fits end flat widths to their edges, then inserts a Pass node beside each EndSun and
        /// each End node at its end-flat distance, on both the incoming and the outgoing side, so
        /// each flat becomes its own edge. Needs edge data, since it reads level counts and
        /// circulation flags.
        /// </summary>
        public static BuildingGraph<BuildingDivisionNode, BuildingEdgeData> SolveEndNodes(BuildingGraph<BuildingDivisionNode, BuildingEdgeData> graph)
        {
            graph = UpdateEndOffsetToEdgeLength(graph);

            // EndSun nodes come first. They may lack a neighbour on either side (SingleOrDefault),
            // but more than one on a side throws.
            foreach(var node in graph.Nodes.Where(x => x.Division == DivisionType.EndSun).ToList())
            {

                var inn = graph.GetInNodes(node).SingleOrDefault();
                var neigh = graph.GetNeighbours(node).SingleOrDefault();

                if (inn != null)
                {
                    SolveDivisionNode(ref graph, node, inn, true);
                }
                if (neigh != null)
                {
                    SolveDivisionNode(ref graph, node, neigh);
                }
            }

            // This list is taken after the EndSun passes are in, so an End node's neighbour may
            // already be one of those Pass nodes; End nodes need exactly one neighbour each way.
            foreach (var node in graph.Nodes.Where(x => x.Division == DivisionType.End).ToList())
            {
                var beginNode = graph.GetInNodes(node).Single();
                var endNode = graph.GetNeighbours(node).Single();

                SolveDivisionNode(ref graph, node, beginNode, true);
                SolveDivisionNode(ref graph, node, endNode);
            }

            // The result is a new graph built from the same node and edge lists, so callers must
            // use the returned object.
            graph = new BuildingGraph<BuildingDivisionNode, BuildingEdgeData>(graph.Nodes, graph.Edges);
            graph.Status = BuildingGraphStatusEnum.SolvedPasses;

            return graph;

        }

        /// <summary>
        /// For each breadth-first record, keeps end flat widths at least FlatMinWidth on Segment
        /// and Corridor edges and shrinks them when they do not fit beside the core. Then, on end
        /// edges shorter than SegmentOffsetWE that lead to a corner, it stretches the End node's
        /// flat over the whole edge.
        /// </summary>
        public static BuildingGraph<BuildingDivisionNode, BuildingEdgeData> UpdateEndOffsetToEdgeLength(BuildingGraph<BuildingDivisionNode, BuildingEdgeData> graph)
        {
            foreach (var sub in graph.GetEnumeratorRecordBSF())
            {
                double length = graph.GetEdgeLine(sub.edge).GetLength();
                var data = sub.edge.Data;

                if (sub.edge.Data.SegmentType == SegmentType.Segment || sub.edge.Data.SegmentType == SegmentType.Corridor)
                {
                    sub.endNode.EndFlatWidth = sub.endNode.EndFlatWidth < BuildingGeneratorSettings.Instance.FlatMinWidth ? BuildingGeneratorSettings.Instance.FlatMinWidth : sub.endNode.EndFlatWidth;
                    sub.startNode.EndFlatWidth = sub.startNode.EndFlatWidth < BuildingGeneratorSettings.Instance.FlatMinWidth ? BuildingGeneratorSettings.Instance.FlatMinWidth : sub.startNode.EndFlatWidth;

                    double coreWidth = CoreRequiements.GetWidthByLevels(data.LevelsNumber.Value, data.LevelHeight);
                    // Only end records are resized; for the others, the raise to the minimum width
                    // above is all that happens.
                    if (coreWidth + sub.startNode.EndFlatWidth + sub.endNode.EndFlatWidth > length && sub.IsEnd())
                    {
                        // Room left for the two flats once the core is placed.
                        double newFlatsWidth = Math.Abs(length - coreWidth);

                        // When there is room for more than two minimum flats, the EndSun side
                        // takes the rest, floored, and the other side keeps the minimum; with a
                        // minimum of 6, a length of 30 and a core of 10, the room is 20, so the
                        // sun side gets 14 and the other 6. If neither node is EndSun, nothing
                        // changes.
                        if (newFlatsWidth - BuildingGeneratorSettings.Instance.FlatMinWidth > BuildingGeneratorSettings.Instance.FlatMinWidth)
                        {
                            if (sub.startNode?.Division == DivisionType.EndSun)
                            {
                                sub.startNode.EndFlatWidth = Math.Floor(newFlatsWidth - BuildingGeneratorSettings.Instance.FlatMinWidth);
                                sub.endNode.EndFlatWidth = BuildingGeneratorSettings.Instance.FlatMinWidth;
                            }
                            else if (sub.endNode?.Division == DivisionType.EndSun)
                            {
                                sub.endNode.EndFlatWidth = Math.Floor(newFlatsWidth - BuildingGeneratorSettings.Instance.FlatMinWidth);
                                sub.startNode.EndFlatWidth = BuildingGeneratorSettings.Instance.FlatMinWidth;
                            }
                        }
                        else
                        {
                            // When the space is too small for that, each flat is set to half of
                            // floor(space - 0.1). This replaces the widths rather than raising
                            // them.
                            double flat = Math.Floor(newFlatsWidth - 0.1) / 2;

                            sub.startNode.EndFlatWidth = flat;
                            sub.endNode.EndFlatWidth = flat;
                        }
                    }
                }

                // Short end edges are judged by their raw length against SegmentOffsetWE.
                if (length < BuildingGeneratorSettings.Instance.SegmentOffsetWE && sub.IsEnd())
                {
                    if (sub.startNode.Division == DivisionType.End)
                    {
                        var nextEdge = graph.GetNeighbours(sub.endNode).SingleOrDefault();

                        if (nextEdge != null)
                        {
                            if (nextEdge.Division == DivisionType.Corner)
                            {
                                // Adding the length minus the width sets the start node's width to
                                // the full edge length; this happens only when the node past the
                                // end node is a Corner.
                                sub.startNode.EndFlatWidth += length - sub.startNode.EndFlatWidth;
                            }
                        }
                    }

                    if (sub.endNode.Division == DivisionType.End)
                    {
                        // The mirror case looks at the node before the start node and stretches
                        // the End node at the edge's end.
                        var nextEdge = graph.GetInNodes(sub.startNode).SingleOrDefault();

                        if (nextEdge != null)
                        {
                            if (nextEdge.Division == DivisionType.Corner)
                            {
                                sub.endNode.EndFlatWidth += length - sub.endNode.EndFlatWidth;
                            }
                        }
                    }
                }
            }

            return graph;
        }

        /// <summary>
        /// Inserts a Pass node on the edge between node and otherNode, at node's end flat width
        /// from node, and marks the piece between node and the Pass node as TooShort without
        /// circulation. innode means otherNode comes before node, so the edge runs from otherNode
        /// to node.
        /// </summary>
        private static void SolveDivisionNode(
            ref BuildingGraph<BuildingDivisionNode, BuildingEdgeData> graph,
            BuildingDivisionNode node,
            BuildingDivisionNode otherNode,
            bool innode = false)
        {
            var edge = innode ? graph.GetEdgeBetweenNodes(otherNode, node) : graph.GetEdgeBetweenNodes(node, otherNode);
            Line edgeLine = graph.GetEdgeLine(graph.Edges.IndexOf(edge));

            double endFlatOffset = node.EndFlatWidth;
            double edgeLength = edgeLine.GetLength();

            if (otherNode.Division == DivisionType.End || otherNode.Division == DivisionType.EndSun)
            {
                endFlatOffset += otherNode.EndFlatWidth;
            }

            if (node.IsEndNodde() && otherNode.IsEndNodde())
            {
                endFlatOffset += CoreRequiements.GetWidthByLevels(edge.Data.LevelsNumber.Value, 3);
            }


            //If end flat is too small connect to corner
            if (edgeLength < BuildingGeneratorSettings.Instance.SegmentOffsetWE)
            {
                // On edges shorter than SegmentOffsetWE, an EndSun node, or an End node facing a
                // Pass node, takes the whole edge as its flat when the node beyond otherNode on
                // the same side is a Corner. First throws if no such node exists.
                if (node.Division == DivisionType.EndSun || (node.Division == DivisionType.End && otherNode.Division == DivisionType.Pass))
                {
                    var cornerNode = graph.GetNeighbours(otherNode).First();
                    if (innode)
                    {
                        cornerNode = graph.GetInNodes(otherNode).First();
                    }

                    if (cornerNode.Division == DivisionType.Corner)
                    {
                        node.EndFlatWidth = node.Point.GetDistanceTo(otherNode.Point);
                    }
                }

                // The same check from otherNode's side, looking beyond node; the width given is
                // again the full edge length.
                if (otherNode.Division == DivisionType.EndSun || (otherNode.Division == DivisionType.End && node.Division == DivisionType.Pass))
                {
                    var cornerNode = graph.GetNeighbours(node).First();
                    if (innode)
                    {
                        cornerNode = graph.GetInNodes(node).First();
                    }

                    if (cornerNode.Division == DivisionType.Corner)
                    {
                        otherNode.EndFlatWidth = node.Point.GetDistanceTo(otherNode.Point);
                    }
                }
            }

            // With circulation, the flat width is capped so that it and the core width for the
            // edge's levels fit on the edge; an edge of 20, a core of 8 and a width of 15 give 12.
            double offsetDistace = node.EndFlatWidth;

            if (edge.Data.HasVerticalCirculation)
            {
                double thinCircWidth = CoreRequiements.GetWidthByLevels(edge.Data.LevelsNumber.Value, 3);

                if (offsetDistace + thinCircWidth > edgeLength)
                {
                    offsetDistace = edgeLength - thinCircWidth;
                }
            }

            // Both branches measure offsetDistace from node, which is the end of an incoming edge
            // and the start of an outgoing one.
            Point solvedDivisionPoint = innode ? edgeLine.GetPointAtLength(edgeLine.GetLength() - offsetDistace) : edgeLine.GetPointAtLength(offsetDistace);

            // The distance tested is offsetDistace itself, rounded to four places, so no Pass node
            // is made when the flat is narrower than FlatMinWidth.
            if (Math.Round(innode ? solvedDivisionPoint.GetDistanceTo(edgeLine.EndPoint) : solvedDivisionPoint.GetDistanceTo(edgeLine.StartPoint), 4) >= BuildingGeneratorSettings.Instance.FlatMinWidth)
            {
                BuildingDivisionNode passNode = new BuildingDivisionNode()
                {
                    Division = DivisionType.Pass,
                    Point = solvedDivisionPoint
                };

                // No second node is added where one already sits.
                if (!graph.IsInGraph(passNode))
                {
                    graph.AddNodeOnEdge(passNode, edge);

                    // The piece touching node is the end flat; it is given BuildingEdgeData.Copy's
                    // result set to TooShort with no circulation, while the other piece keeps its
                    // data.
                    var solvedEdge = innode ? graph.GetEdgeBetweenNodes(passNode, node) : graph.GetEdgeBetweenNodes(node, passNode);

                    BuildingEdgeData data = BuildingEdgeData.Copy(solvedEdge.Data);

                    data.SegmentType = SegmentType.TooShort;
                    data.HasVerticalCirculation = false;

                    solvedEdge.Data = data;
                }
            }
        }

        /// <summary>
        /// Sets every edge's offset to the first value from GetPossibleOffsetValues; the edges must
        /// already have data.
        /// </summary>
        public static BuildingGraph<BuildingDivisionNode, BuildingEdgeData> UpdadeOffsetValues(
            BuildingGraph<BuildingDivisionNode, BuildingEdgeData> graph,
            BuildingSettings buildingSettings
        )
        {
            foreach(var edge in graph.Edges)
            {
                edge.Data.Offset = GetPossibleOffsetValues(graph, edge, buildingSettings).First();
            }


            return graph;
        }

        /// <summary>
        /// Assigns data from edgeDatas by each edge's index in the graph, visiting edges in
        /// breadth-first order; the list needs an entry for every index reached, and edges the walk
        /// does not reach keep their data.
        /// </summary>
        public static BuildingGraph<BuildingDivisionNode, BuildingEdgeData> AddCustomEdgeData(
            BuildingGraph<BuildingDivisionNode, BuildingEdgeData> graph,
            List<BuildingEdgeData> edgeDatas)
        {
            foreach(var subGraph in graph.GetEnumeratorBFS())
            {
                subGraph.Item1.Data = edgeDatas[graph.GetEdgeIndex(subGraph.Item1)];
            }

            return graph;
        }


        /// <summary>
        /// Only the first entry counts: Corner for an edge touching a corner, otherwise Segment for
        /// an east-west edge between two end nodes, otherwise Corridor. It does not read edge.Data,
        /// so it works on edges that have no data yet.
        /// </summary>
        public static SegmentType GetInitialType(
            BuildingGraph<BuildingDivisionNode, BuildingEdgeData> graph,
            Edge<BuildingEdgeData> edge)
        {
            return GetPossibleSegmentTypes(graph, edge).First();
        }

        /// <summary>
        /// Lists the candidate types with the preferred one first; Corridor is always added, so the
        /// list is never empty.
        /// </summary>
        public static List<SegmentType> GetPossibleSegmentTypes(
                BuildingGraph<BuildingDivisionNode, BuildingEdgeData> graph,
                Edge<BuildingEdgeData> edge)
        {
            List<SegmentType> list = new List<SegmentType>();

            Line line = graph.GetEdgeLine(edge);

            if(graph.GetEdgeNodes(edge).Item1.Division == DivisionType.Corner || graph.GetEdgeNodes(edge).Item2.Division == DivisionType.Corner )
            {
                list.Add(SegmentType.Corner);
            }

            if (line.IsNorthOriented() == false)
            {
                var (begin, end) = graph.GetEdgeNodes(edge);

                // Segment and Tower are offered to east-west edges only when both ends are end
                // nodes; north-oriented edges always get them, after Corridor.
                if(begin.IsEndNodde() && end.IsEndNodde())
                {
                    list.Add(SegmentType.Segment);
                    list.Add(SegmentType.Tower);
                }

                list.Add(SegmentType.Corridor);
            }
            else
            {
                list.Add(SegmentType.Corridor);
                list.Add(SegmentType.Segment);
                list.Add(SegmentType.Tower);
            }

            return list;
        }

        /// <summary>
        /// The list only ever holds one entry, so the result is the line's offset distance for the
        /// settings.
        /// </summary>
        public static double GetInitialOffset(
            BuildingGraph<BuildingDivisionNode, BuildingEdgeData> graph,
            Edge<BuildingEdgeData> edge,
            SegmentType segmentType,
            BuildingSettings buildingSettings)
        {

            List<double> list = new List<double>();

            var line = graph.GetEdgeLine(edge);

            list.Add(line.GetOffsetDistance(buildingSettings));

            return list.First();
        }

        /// <summary>
        /// Returns one or more offsets, with the line's own offset distance last. A 10 is put ahead
        /// of it once for an east-west edge touching a corner and once more for an east-west edge
        /// whose data is not Segment, both only while AlowThinerCorners is on, so First() gives 10
        /// in those cases and the normal offset otherwise.
        /// </summary>
        public static List<double> GetPossibleOffsetValues(
            BuildingGraph<BuildingDivisionNode, BuildingEdgeData> graph,
            Edge<BuildingEdgeData> edge,
            BuildingSettings buildingSettings,
            double sampling = 1)
        {
            List<double> list = new List<double>();

            var line = graph.GetEdgeLine(edge);

            if (graph.GetEdgeNodesList(edge).Any(x => x.Division == DivisionType.Corner))
            {
                if (line.IsNorthOriented() == false)
                {
                    if(AlowThinerCorners)
                    {
                        list.Add(10);
                    }
                }
            }

            // Edges without data skip this check, so the method also works before
            // AddInitialDataToEdges.
            if (edge.Data != null)
            {
                if (edge.Data.SegmentType != SegmentType.Segment)
                {
                    if (line.IsNorthOriented() == false)
                    {
                        if (AlowThinerCorners)
                        {
                            list.Add(10);
                        }
                    }
                }
            }

            list.Add(line.GetOffsetDistance(buildingSettings));

            return list;
        }

        /// <summary>
        /// For each segment, keeps vertical circulation on exactly one edge: a segment with one
        /// core edge is left alone, one with none throws, and one with more keeps only the edge
        /// chosen by GetSegmentOneCoreEdge.
        /// </summary>
        public static BuildingGraph<BuildingDivisionNode, BuildingEdgeData> SolveBasicCirculationOneCore(
            BuildingGraph<BuildingDivisionNode, BuildingEdgeData> graph)
        {
            foreach (var b in graph.GetSegmentEnumerator())
            {
                int core = b.Edges.Where(x => x.Data.HasVerticalCirculation).Count();

                if (core == 1)
                {
                    // do nothing
                    continue;
                }

                if (core == 0)
                {
                    throw new Exception("Segment has no vertical circulation");
                }

                var edge = GetSegmentOneCoreEdge(b);
                // The segment's edges are matched to the whole graph by index, and the flag is
                // cleared on the whole graph's edge.
                var edgeindex = graph.GetEdgeIndex(edge);

                foreach (var edg in b.Edges)
                {
                    int index = graph.GetEdgeIndex(edg);

                    if (index == edgeindex)
                    {
                        continue;
                    }

                    graph.Edges[index].Data.HasVerticalCirculation = false;
                }
            }

            return graph;
        }

        /// <summary>
        /// Chooses the edge that keeps the core: the longest corner edge if the segment has any,
        /// otherwise the longest edge that is not an end record. First throws if no record
        /// qualifies.
        /// </summary>
        public static Edge<BuildingEdgeData> GetSegmentOneCoreEdge(
            BuildingGraph<BuildingDivisionNode, BuildingEdgeData> graph)
        {
            // The walk runs on a copy rebuilt in node order, and the chosen edge is mapped back
            // through its index, so the copy must list edges in the same order as the original.
            var graphCopy = BuildingGraph<BuildingDivisionNode, BuildingEdgeData>.CreateGraphBasedOnNodesOrder(graph);

            var b = graphCopy.GetEnumeratorRecordBSF();

            Edge<BuildingEdgeData> edge = null;


            // if there is corenr take longest segmnet edge
            if (b.Any(x => x.IsCorner()))
            {
                edge = b.Where(x => x.IsCorner()).OrderByDescending(x => graphCopy.GetEdgeLine(x.edge).GetLength()).First().edge;
            }
            else
            {
                edge = b.Where(x => !x.IsEnd()).OrderByDescending(x => graphCopy.GetEdgeLine(x.edge).GetLength()).First().edge;
            }

            return graph.Edges[graphCopy.Edges.IndexOf(edge)];
        }

        #region Small calculators

        /// <summary>
        /// For a corner, returns a point on the incoming line and one on the outgoing line at the
        /// distance from the corner where lines parallel to the two edges, at inLineOffset and
        /// outLineOffset, cross. The distance along the incoming line is inLineOffset / tan(angle)
        /// + outLineOffset / sin(angle), and for the outgoing line the two offsets swap.
        /// </summary>
        public static (Point inLinePointAtDistance, Point outLinePointAtDistance) CalcualeBasicCornerPoints(
            Line inLine,
            double inLineOffset,

            Point cornerPoint,

            Line outLine,
            double outLineOffset)
        {
            // The incoming line must end where the outgoing one starts.
            if (!inLine.EndPoint.ToleranceEquals(outLine.StartPoint))
            {
                throw new ArgumentException("inLine and outLine needs to be connceted");
            }

            if (inLineOffset < 0 || outLineOffset < 0)
            {
                throw new ArgumentException("Offset should be more above 0");
            }

            // The angle goes straight into Math.Tan and Math.Sin, so it is taken in radians. At a
            // right angle the tan term vanishes and sin is 1: with offsets 6 in and 4 out, the
            // in-line point sits 4 back from the corner and the out-line point 6 ahead.
            double angle = Line.CalculateAngle(inLine, outLine.CreateReversed());

            Point inLinePointAtDistance = new Point();

            Vector vectorInLineNorm = inLine.Vector.GetUnitized();

            Vector firstVectorInLine = vectorInLineNorm * (inLineOffset / Math.Tan(angle));
            Vector secondVectorInLine = vectorInLineNorm * (outLineOffset / Math.Sin(angle));

            Vector sumVectorInLine = firstVectorInLine + secondVectorInLine;

            // For an obtuse angle the tan term is negative and can flip the sum; the dot-product
            // test makes the point land behind the corner on the incoming line, by the length of
            // the sum, in either case.
            if (Vector.CalculateDotProduct(sumVectorInLine, inLine.Vector) < 0)
            {
                inLinePointAtDistance = inLine.EndPoint + sumVectorInLine;
            }
            else
            {
                inLinePointAtDistance = inLine.EndPoint + sumVectorInLine.GetReversed();
            }

            Point outLinePointAtDistance = new Point();

            Vector vectorOutLineNorm = outLine.Vector.GetUnitized();

            Vector firstVectorOutLine = vectorOutLineNorm * (outLineOffset / Math.Tan(angle));
            Vector secondVectorOutLine = vectorOutLineNorm * (inLineOffset / Math.Sin(angle));

            Vector sumVectorOutLine = firstVectorOutLine + secondVectorOutLine;

            // In the same way, the out-line point always lands ahead of the corner on the outgoing
            // line.
            if (Vector.CalculateDotProduct(sumVectorOutLine, outLine.Vector) < 0)
            {
                outLinePointAtDistance = outLine.StartPoint + sumVectorOutLine.GetReversed();
            }
            else
            {
                outLinePointAtDistance = outLine.StartPoint + sumVectorOutLine;
            }

            return (inLinePointAtDistance, outLinePointAtDistance);
        }



        /// <summary>
        /// Builds one text string holding each node's index and ToString, then each edge's index
        /// and ToString, with every part followed by "||".
        /// </summary>
        public static string GetCodingString(Graph<BuildingDivisionNode, BuildingEdgeData> graph)
        {
            StringBuilder b = new StringBuilder();

            foreach (var n in graph.Nodes)
            {
                b.Append("Node " + graph.Nodes.IndexOf(n).ToString());
                b.Append("||");
                b.Append(n.ToString());
                b.Append("||");
            }

            foreach(var e in graph.Edges)
            {
                b.Append("Node " + graph.Edges.IndexOf(e).ToString());
                b.Append("||");
                b.Append(((object)e).ToString());
                b.Append("||");
            }

            return b.ToString();
        }

        #endregion
    }
}
