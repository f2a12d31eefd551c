// Stands in for ClipperLib (Clipper 6 C# API): the members the project calls, handing the work on to the Clipper2 package.
using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;

namespace ClipperLib
{
    public enum ClipType { ctIntersection, ctUnion, ctDifference, ctXor }
    public enum PolyType { ptSubject, ptClip }
    public enum PolyFillType { pftEvenOdd, pftNonZero, pftPositive, pftNegative }
    public enum JoinType { jtSquare, jtRound, jtMiter }
    public enum EndType { etClosedPolygon, etClosedLine, etOpenButt, etOpenSquare, etOpenRound }

    public struct IntPoint
    {
        public long X;
        public long Y;

        public IntPoint(double x, double y)
        {
            X = (long)x;
            Y = (long)y;
        }
    }

    public class PolyNode
    {
        public List<IntPoint> Contour { get; } = new List<IntPoint>();
        public List<PolyNode> Childs { get; } = new List<PolyNode>();
        public bool IsHole { get; internal set; }
        public bool IsOpen { get; internal set; }

        /// <summary>
        /// Copies Clipper2's tree below this node; nodes at odd depth under the root are outlines, at even depth holes.
        /// </summary>
        internal void AddChildren(PolyPathBase source, bool childrenAreHoles)
        {
            foreach (PolyPath64 path in source)
            {
                var node = new PolyNode { IsHole = childrenAreHoles };
                node.Contour.AddRange(path.Polygon.Select(Convert.ToIntPoint));
                node.AddChildren(path, !childrenAreHoles);
                Childs.Add(node);
            }
        }

        /// <summary>
        /// Open paths sit directly under the root, as in Clipper 6.
        /// </summary>
        internal void AddOpenPaths(Paths64 openPaths)
        {
            foreach (var path in openPaths)
            {
                var node = new PolyNode { IsOpen = true };
                node.Contour.AddRange(path.Select(Convert.ToIntPoint));
                Childs.Add(node);
            }
        }
    }

    public class PolyTree : PolyNode
    {
    }

    public class Clipper
    {
        private readonly Paths64 _subjects = new Paths64();
        private readonly Paths64 _openSubjects = new Paths64();
        private readonly Paths64 _clips = new Paths64();

        /// <summary>
        /// Clipper 6 throws for an open path added as a clip. This stub instead files any open path
        /// as an open subject.
        /// </summary>
        public bool AddPath(List<IntPoint> path, PolyType polyType, bool closed)
        {
            if (path.Count < (closed ? 3 : 2)) return false;
            var converted = Convert.ToPath64(path);
            if (!closed) _openSubjects.Add(converted);
            else if (polyType == PolyType.ptSubject) _subjects.Add(converted);
            else _clips.Add(converted);
            return true;
        }

        /// <summary>
        /// clipFillType is ignored here: Clipper2 applies subjFillType to subjects and clips alike,
        /// whereas Clipper 6 fills clip polygons by clipFillType.
        /// </summary>
        public bool Execute(ClipType clipType, PolyTree polytree, PolyFillType subjFillType, PolyFillType clipFillType)
        {
            var clipper = new Clipper64 { PreserveCollinear = false };
            clipper.AddSubject(_subjects);
            clipper.AddOpenSubject(_openSubjects);
            clipper.AddClip(_clips);
            var tree = new PolyTree64();
            var open = new Paths64();
            var result = clipper.Execute((Clipper2Lib.ClipType)((int)clipType + 1), (FillRule)subjFillType, tree, open);
            polytree.Childs.Clear();
            polytree.AddChildren(tree, false);
            polytree.AddOpenPaths(open);
            return result;
        }

        /// <summary>
        /// 1 inside, -1 on the boundary, 0 outside.
        /// </summary>
        public static int PointInPolygon(IntPoint point, List<IntPoint> polygon)
        {
            switch (Clipper2Lib.Clipper.PointInPolygon(new Point64(point.X, point.Y), Convert.ToPath64(polygon)))
            {
                case PointInPolygonResult.IsInside: return 1;
                case PointInPolygonResult.IsOn: return -1;
                default: return 0;
            }
        }
    }

    public class ClipperOffset
    {
        private readonly Clipper2Lib.ClipperOffset _offset;

        public ClipperOffset(double miterLimit, double arcTolerance)
        {
            _offset = new Clipper2Lib.ClipperOffset(miterLimit, arcTolerance);
        }

        public double MiterLimit { get => _offset.MiterLimit; set => _offset.MiterLimit = value; }

        public void AddPath(List<IntPoint> path, JoinType joinType, EndType endType)
        {
            var join = joinType == JoinType.jtMiter ? Clipper2Lib.JoinType.Miter : joinType == JoinType.jtRound ? Clipper2Lib.JoinType.Round : Clipper2Lib.JoinType.Square;
            var end = new[] { Clipper2Lib.EndType.Polygon, Clipper2Lib.EndType.Joined, Clipper2Lib.EndType.Butt, Clipper2Lib.EndType.Square, Clipper2Lib.EndType.Round }[(int)endType];
            _offset.AddPath(Convert.ToPath64(path), join, end);
        }

        public void Execute(ref PolyTree solution, double delta)
        {
            var tree = new PolyTree64();
            _offset.Execute(delta, tree);
            solution.Childs.Clear();
            solution.AddChildren(tree, false);
        }
    }

    internal static class Convert
    {
        public static IntPoint ToIntPoint(Point64 point) => new IntPoint { X = point.X, Y = point.Y };

        public static Path64 ToPath64(List<IntPoint> path) => new Path64(path.Select(point => new Point64(point.X, point.Y)));
    }
}
