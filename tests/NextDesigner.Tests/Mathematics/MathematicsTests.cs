/*
 * Tests for the mathematics library: intervals and their types, grid maps and value maps, a small
 * directed graph, quaternion-to-Euler conversion, and turning optimisation results into ratings.
 * Each class builds its inputs inline and shares no state, and most checks trace a small worked
 * example.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NextDesignerMathematics.Converters;
using NextDesignerMathematics.Data;
using NextDesignerMathematics.Enums;
using NextDesignerMathematics.GraphTheory;
using NextDesignerMathematics.Optimization;
using Xunit;

namespace NextDesigner.Tests.Mathematics
{
    public class IntervalTests
    {
        [Fact]
        public void Interval1D_ContainsOverlapsAndRejectsReversedBounds()
        {
            // Closed interval [2,6]: the bound 6 is inside, and GetRatio(3) = (3 - 2) / (6 - 2) =
            // 0.25, while values outside make it throw.
            var interval = new Interval1D(2, 6);
            Assert.True(interval.DoesContain(6));
            Assert.False(interval.DoesContain(6.1));
            Assert.Equal(0.25, interval.GetRatio(3), 9);
            Assert.Throws<ArgumentException>(() => interval.GetRatio(7));
            // Intervals that only touch at 6 count as overlapping; a gap from 6 to 6.5 does not.
            Assert.True(Interval1D.DoOverlap(interval, new Interval1D(6, 9)));
            Assert.False(Interval1D.DoOverlap(interval, new Interval1D(6.5, 9)));
            Assert.Throws<ArgumentException>(() => new Interval1D(3, 1));
            Assert.True(Interval1D.FromJson(interval.ToJson()).NumericalToleranceEquals(interval));
        }

        [Fact]
        public void Interval1D_StepsAndPatternFromMiddle()
        {
            var interval = new Interval1D(0, 10);
            // The count rounds up: 10 / 2.5 = 4 exactly, and 10 / 3 ≈ 3.33 also gives 4.
            Assert.Equal(4, interval.GetMinStepCountToFill(2.5));
            Assert.Equal(4, interval.GetMinStepCountToFill(3));
            // Four steps give five boundaries, both ends included.
            Assert.Equal(new List<double> { 0, 2.5, 5, 7.5, 10 }, interval.DivideByStepCount(4));
            var pattern = interval.GetPatternFromMiddle(new List<double> { 2 });
            // The middle piece (4,6) comes first, then pieces alternate left and right outward
            // until the interval is full.
            var expected = new List<Interval1D> { new(4, 6), new(2, 4), new(6, 8), new(0, 2), new(8, 10) };
            Assert.True(Interval1D.NumericalToleranceEquals(expected, pattern));
            // A piece wider than the whole interval yields no pieces.
            Assert.Empty(interval.GetPatternFromMiddle(new List<double> { 11 }));
        }

        [Fact]
        public void IntervalTypes_FollowTheEmptyAxes()
        {
            // A zero-length interval such as (1,1) counts as an empty axis, and the type is named
            // after the axes that remain.
            var line = new Interval1D(0, 1);
            var point = new Interval1D(1, 1);
            Assert.Equal(IntervalType.RectangleXY, new Interval2D(line, line).GetIntervalType());
            Assert.Equal(IntervalType.LineY, new Interval2D(point, line).GetIntervalType());
            Assert.Equal(IntervalType.Box, new Interval3D(line, line, line).GetIntervalType());
            Assert.Equal(IntervalType.RectangleXZ, new Interval3D(line, point, line).GetIntervalType());
            Assert.Equal(IntervalType.LineZ, new Interval3D(point, point, line).GetIntervalType());
            Assert.Equal(IntervalType.Empty, new Interval3D(point, point, point).GetIntervalType());
        }
    }

    public class GridTests
    {
        [Fact]
        public void DumbGridMap_CoversTheRectangleAroundItsCentre()
        {
            var bounds = new Interval2D(new Interval1D(0, 10), new Interval1D(0, 6));
            // With 3 x 3 cells, 10 / 3 rounds up to 4 columns, 12 wide, spread around the centre
            // 5, giving -1..11; 6 / 3 = 2 rows fits exactly.
            GridMap2D map = bounds.ToDumbGridMap2D(3, 3);
            Assert.Equal(4, map.Grid2D.GetNumberOfColumns());
            Assert.Equal(2, map.Grid2D.GetNumberOfRows());
            Assert.True(map.ToInterval2D().NumericalToleranceEquals(new Interval2D(new Interval1D(-1, 11), new Interval1D(0, 6))));
        }

        [Fact]
        public void GridMap_ValuesMapToCellCentresAndBack()
        {
            // Row 0 is the top row, so over the 0..4 square the cell centres are 1 at (1,3), 2 at
            // (3,3) and 3 at (1,1).
            var grid = new Grid2D(new double[,] { { 1, 2 }, { 3, double.NaN } });
            var map = new GridMap2D(grid, new Interval2D(new Interval1D(0, 4), new Interval1D(0, 4)));
            Assert.Equal(1, map.InterpolateByNearestNeighbour(0.5, 3.5));
            Assert.Equal(3, map.InterpolateByNearestNeighbour(0.5, 0.5));

            // The NaN cell is dropped, leaving three values.
            ValueMap2D values = map.ToValueMap2D();
            Assert.Equal(3, values.Values2D.Count);
            // (2.9,2.9) is nearest to the centre (3,3), so the result is 2; a point outside the
            // map throws.
            Assert.Equal(2, values.InterpolateByNearestNeighbour(2.9, 2.9));
            Assert.Throws<ArgumentException>(() => values.InterpolateByNearestNeighbour(5, 5));

            // Only the centres with x = 1 lie inside 0..2, so the values 1 and 3 remain; a region
            // that keeps no value throws.
            ValueMap2D trimmed = values.GetTrimmed(new Interval2D(new Interval1D(0, 2), new Interval1D(0, 4)));
            Assert.Equal(new[] { 1.0, 3.0 }, trimmed.Values2D.Select(v => v.Value).OrderBy(v => v));
            Assert.Throws<ArgumentException>(() => values.GetTrimmed(new Interval2D(new Interval1D(8, 9), new Interval1D(8, 9))));
        }
    }

    public class GraphTests
    {
        /// <summary>
        /// Edges give node indices, so this is a→b, a→c and b→d.
        /// </summary>
        private static Graph<string, string> Tree() => new Graph<string, string>(
            new List<string> { "a", "b", "c", "d" },
            new List<Edge<string>> { new(0, 1), new(0, 2), new(1, 3) });

        [Fact]
        public void Traversals_FollowEdgeDirection()
        {
            var graph = Tree();
            Assert.Equal(new[] { "a", "b", "c", "d" }, graph.GetNodesBreadthFirstSearchOrder());
            // The depth-first order visits a's last out-edge, c, before b.
            Assert.Equal(new[] { "a", "c", "b", "d" }, graph.GetNodesDepthFirstSearchOrder());
            Assert.False(graph.IsDisconnected(0));
            // Reachability follows edge direction: from a every node is reached, from b only d.
            Assert.True(graph.IsDisconnected(1));
            Assert.False(graph.IsCyclic());
            Assert.Equal(2, graph.GetNodeOutdegree(0));
            Assert.Equal(new[] { "a" }, graph.GetInNodes("b"));
        }

        [Fact]
        public void NodesAddedOnEdgeSplitItInOrder()
        {
            var graph = Tree();
            // Edges[2] is b→d, so x and y are inserted between b and d in the given order.
            graph.AddNodesOnEdge(new List<string> { "x", "y" }, graph.Edges[2], 1);
            Assert.Equal(new[] { "b", "x", "y", "d" }, graph.GetNodesDepthFirstSearchOrder(1, false));
            // Inserting "x" again, this time on edge a→b, is expected to throw.
            Assert.Throws<ArgumentException>(() => graph.AddNodeOnEdge("x", graph.Edges[0], 1, 1));

            // The graph is cut at the branching node a into the chains a-b-x-y-d and a-c.
            var chains = graph.CutToStraightChainsWithoutEdgeDataAndWeights();
            Assert.Contains(chains, c => c.Nodes.SequenceEqual(new[] { "a", "b", "x", "y", "d" }));
            Assert.Contains(chains, c => c.Nodes.SequenceEqual(new[] { "a", "c" }));
        }

        [Fact]
        public void Comparison_AndJsonRoundTrip()
        {
            var graph = Tree();
            var copy = Graph<string, string>.FromJson(graph.ToJson());
            Assert.True(graph.Compare(copy, GraphComparisonMethod.NodesByEqualEdgesByNumericalToleranceWithoutData));
            Assert.True(graph.Compare(copy, GraphComparisonMethod.NodesByEqualEdgesIntegersCheckOnly));
            // The reversed graph has the same nodes but flipped edges, so the integer edge check
            // fails.
            Assert.False(graph.Compare(graph.GetReversed(), GraphComparisonMethod.NodesByEqualEdgesIntegersCheckOnly));
        }
    }

    public class ConvertersAndOptimizationTests
    {
        [Fact]
        public void QuaternionAboutZ_GivesYaw()
        {
            double half = Math.PI / 4;
            // Components are (x, y, z, w): half-angle π/4 about Z is a quarter turn, which appears
            // as yaw π/2.
            EulerAngles angles = new Quaternion(0, 0, Math.Sin(half), Math.Cos(half)).ToEulerAngles();
            Assert.True(angles.NumericalToleranceEquals(new EulerAngles(0, 0, Math.PI / 2)));
            // A non-unit quaternion about Y still gives pitch π/2.
            Assert.Equal(Math.PI / 2, new Quaternion(0, 1, 0, 1).ToEulerAngles().Pitch, 9);
        }

        [Fact]
        public void ResultToRating_PenalisesOvershootAndWeightsTheAverage()
        {
            // area 8/10 = 0.8; flats overshoot by 2, giving 1 - 2/10 = 0.8; height overshoots by
            // 15, giving 1 - 1.5, clamped to 0.
            var perfect = new Result(new SortedDictionary<string, double> { ["area"] = 10, ["flats"] = 10, ["height"] = 10 });
            var result = new Result(new SortedDictionary<string, double> { ["area"] = 8, ["flats"] = 12, ["height"] = 25 }, "s1");
            Rating rating = result.ToRating(perfect);
            Assert.Equal(0.8, rating.Grades["area"], 9);
            Assert.Equal(0.8, rating.Grades["flats"], 9);
            Assert.Equal(0, rating.Grades["height"], 9);
            Assert.Equal("s1", rating.Identifier);
            var weight = new Weight(new Dictionary<string, double> { ["area"] = 1, ["flats"] = 1, ["height"] = 2 });
            // Weighted mean: (0.8*1 + 0.8*1 + 0*2) / (1 + 1 + 2) = 0.4.
            Assert.Equal(0.4, rating.GetAverage(weight), 9);
            // A reference result whose keys differ from the result's own keys throws.
            Assert.Throws<ArgumentException>(() => result.ToRating(new Result(new SortedDictionary<string, double> { ["area"] = 1 })));
        }

        [Fact]
        public void Results_MergeAndMaxima()
        {
            var a = new Result(new SortedDictionary<string, double> { ["x"] = 1, ["y"] = 5 });
            var b = new Result(new SortedDictionary<string, double> { ["x"] = 3, ["y"] = 2 });
            // Each key takes its largest value across the inputs, and the inputs are left
            // unchanged.
            Result max = Result.GetMaxValues(new List<Result> { a, b });
            Assert.Equal(3, max.Factors["x"]);
            Assert.Equal(5, max.Factors["y"]);
            Assert.Equal(1, a.Factors["x"]);
            // Merging results that share keys throws, while disjoint keys are combined into one
            // result with the union of the keys.
            Assert.ThrowsAny<ArgumentException>(() => Result.Merge(new List<Result> { a, b }));
            var merged = Result.Merge(new List<Result> { a, new Result(new SortedDictionary<string, double> { ["z"] = 4 }) });
            Assert.Equal(3, merged.Factors.Count);
        }
    }
}
