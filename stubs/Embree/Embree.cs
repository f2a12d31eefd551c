// Stands in for Embree.NET (the Embree ray tracer wrapper): the members the project calls, as plain brute-force ray/triangle intersection.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Embree
{
    [Flags] public enum SceneFlags { Coherent = 1, HighQuality = 2, Robust = 4 }
    [Flags] public enum TraversalFlags { Single = 1, Packet4 = 2, Packet8 = 4 }
    public enum MeshFlags { Static }

    public interface IEmbreePoint { float X { get; } float Y { get; } float Z { get; } }
    public interface IEmbreeVector { float X { get; } float Y { get; } float Z { get; } }
    public interface IEmbreeMatrix { IEmbreeVector U { get; } IEmbreeVector V { get; } IEmbreeVector W { get; } IEmbreeVector T { get; } }
    public interface IEmbreeRay { IEmbreePoint Origin { get; } IEmbreeVector Direction { get; } }
    public interface IInstance { Geometry Geometry { get; } bool Enabled { get; } IEmbreeMatrix Transform { get; } }
    public interface IMesh { }

    public class Device : IDisposable
    {
        public Device(bool traversalStatistics = false) { }

        public void Dispose() { }
    }

    public class TriangleMesh : IMesh
    {
        internal readonly List<int> Indices;
        internal readonly List<IEmbreePoint> Vertices;

        public TriangleMesh(Device device, List<int> indices, List<IEmbreePoint> vertices)
        {
            Indices = indices;
            Vertices = vertices;
        }
    }

    /// <summary>
    /// A set of meshes; a mesh's geometry id is its index in the order added.
    /// </summary>
    public class Geometry
    {
        internal readonly List<TriangleMesh> Meshes = new List<TriangleMesh>();

        public Geometry(Device device, SceneFlags sceneFlags, TraversalFlags traversalFlags) { }

        public void Add(IMesh mesh, MeshFlags flags)
        {
            Meshes.Add((TriangleMesh)mesh);
        }
    }

    /// <summary>
    /// Result of a single ray: the nearest hit's parametric distance (in units of the direction's length) and the hit mesh's id, or the invalid id.
    /// </summary>
    public struct RayStruct1
    {
        public const uint InvalidGeometryId = uint.MaxValue;
        public uint geomID;
        public float tfar;
    }

    public struct Intersection<T> where T : class, IInstance
    {
        public bool HasHit { get; internal set; }
        public float Distance { get; internal set; }
    }

    public static class RayExtensions
    {
        public static Intersection<T> ToIntersection<T>(this RayStruct1 ray, Scene<T> scene) where T : class, IInstance
        {
            if (ray.geomID == RayStruct1.InvalidGeometryId) return new Intersection<T>();
            return new Intersection<T> { HasHit = true, Distance = ray.tfar };
        }
    }

    public class Scene<T> where T : class, IInstance
    {
        private readonly List<T> Instances = new List<T>();
        private readonly List<(double[] min, double[] max, List<double[][]> triangles, uint geomID)> _meshes = new List<(double[], double[], List<double[][]>, uint)>();

        public Scene(Device device, SceneFlags sceneFlags, TraversalFlags traversalFlags) { }

        public void Add(T instance) => Instances.Add(instance);

        /// <summary>
        /// Moves every mesh of the enabled instances into world space (transform rows U, V, W and translation T) and boxes it.
        /// </summary>
        public void Commit()
        {
            _meshes.Clear();
            foreach (var instance in Instances)
            {
                if (!instance.Enabled) continue;
                var m = instance.Transform;
                var meshes = instance.Geometry.Meshes;
                for (var g = 0; g < meshes.Count; g++)
                {
                    var points = meshes[g].Vertices.ConvertAll(p => new double[]
                    {
                        m.U.X * p.X + m.V.X * p.Y + m.W.X * p.Z + m.T.X,
                        m.U.Y * p.X + m.V.Y * p.Y + m.W.Y * p.Z + m.T.Y,
                        m.U.Z * p.X + m.V.Z * p.Y + m.W.Z * p.Z + m.T.Z
                    });
                    var indices = meshes[g].Indices;
                    var triangles = new List<double[][]>();
                    for (var t = 0; t + 2 < indices.Count; t += 3)
                        triangles.Add(new[] { points[indices[t]], points[indices[t + 1]], points[indices[t + 2]] });
                    double[] min = { double.MaxValue, double.MaxValue, double.MaxValue }, max = { double.MinValue, double.MinValue, double.MinValue };
                    foreach (var corner in triangles.SelectMany(x => x))
                        for (var k = 0; k < 3; k++) { min[k] = Math.Min(min[k], corner[k]); max[k] = Math.Max(max[k], corner[k]); }
                    _meshes.Add((min, max, triangles, (uint)g));
                }
            }
        }

        /// <summary>
        /// Nearest hit along origin + t * direction for t >= 0.
        /// </summary>
        public RayStruct1 Intersects(IEmbreeRay ray)
        {
            var result = new RayStruct1 { geomID = RayStruct1.InvalidGeometryId, tfar = float.PositiveInfinity };
            var nearest = double.PositiveInfinity;
            double[] o = { ray.Origin.X, ray.Origin.Y, ray.Origin.Z }, d = { ray.Direction.X, ray.Direction.Y, ray.Direction.Z };
            foreach (var mesh in _meshes)
            {
                // A missed box, or one entered no nearer than the hit so far, holds no nearer hit.
                if (BoxEntry(o, d, mesh.min, mesh.max) >= nearest) continue;
                foreach (var triangle in mesh.triangles)
                {
                    var t = Hit(o, d, triangle[0], triangle[1], triangle[2]);
                    if (t < nearest)
                    {
                        nearest = t;
                        result = new RayStruct1 { geomID = mesh.geomID, tfar = (float)t };
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// True when anything is hit along the ray.
        /// </summary>
        public bool Occludes(IEmbreeRay ray)
        {
            double[] o = { ray.Origin.X, ray.Origin.Y, ray.Origin.Z }, d = { ray.Direction.X, ray.Direction.Y, ray.Direction.Z };
            foreach (var mesh in _meshes)
            {
                if (double.IsPositiveInfinity(BoxEntry(o, d, mesh.min, mesh.max))) continue;
                foreach (var triangle in mesh.triangles)
                    if (!double.IsPositiveInfinity(Hit(o, d, triangle[0], triangle[1], triangle[2]))) return true;
            }
            return false;
        }

        /// <summary>
        /// Slab test: the ray parameter where the ray enters the box (0 when it starts inside), or +infinity when it misses; a small margin keeps flat boxes.
        /// </summary>
        private static double BoxEntry(double[] o, double[] d, double[] min, double[] max)
        {
            double near = 0, far = double.PositiveInfinity;
            for (var k = 0; k < 3; k++)
            {
                var margin = 1e-6 * (1 + Math.Abs(min[k]) + Math.Abs(max[k]));
                double low = min[k] - margin, high = max[k] + margin;
                if (d[k] == 0)
                {
                    if (o[k] < low || o[k] > high) return double.PositiveInfinity;
                    continue;
                }
                double t1 = (low - o[k]) / d[k], t2 = (high - o[k]) / d[k];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
                if (near > far) return double.PositiveInfinity;
            }
            return near;
        }

        /// <summary>
        /// Moeller-Trumbore ray/triangle test, both faces; the ray parameter of the hit or +infinity.
        /// </summary>
        private static double Hit(double[] o, double[] d, double[] a, double[] b, double[] c)
        {
            double e1x = b[0] - a[0], e1y = b[1] - a[1], e1z = b[2] - a[2], e2x = c[0] - a[0], e2y = c[1] - a[1], e2z = c[2] - a[2];
            double px = d[1] * e2z - d[2] * e2y, py = d[2] * e2x - d[0] * e2z, pz = d[0] * e2y - d[1] * e2x;
            var det = e1x * px + e1y * py + e1z * pz;
            if (Math.Abs(det) < 1e-12) return double.PositiveInfinity;
            double sx = o[0] - a[0], sy = o[1] - a[1], sz = o[2] - a[2];
            var u = (sx * px + sy * py + sz * pz) / det;
            if (u < 0 || u > 1) return double.PositiveInfinity;
            double qx = sy * e1z - sz * e1y, qy = sz * e1x - sx * e1z, qz = sx * e1y - sy * e1x;
            var v = (d[0] * qx + d[1] * qy + d[2] * qz) / det;
            if (v < 0 || u + v > 1) return double.PositiveInfinity;
            var t = (e2x * qx + e2y * qy + e2z * qz) / det;
            return t >= 0 ? t : double.PositiveInfinity;
        }
    }
}
