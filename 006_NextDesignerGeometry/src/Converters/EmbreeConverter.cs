/*
 * Builds Embree ray-tracing inputs from the library's own scene and ray types. ToEmbree on a
 * Graphics.Scene creates a new Device, adds every mesh as a static triangle mesh to one Model
 * instance with an identity transform, and commits the scene before returning it. Coordinates are
 * narrowed from double to float on the way in. The small Point, Vector and Matrix types exist only
 * to satisfy Embree's interfaces.
 */
using System.Collections.Generic;
using System.Linq;
using Embree;
using NextDesignerGeometry.Geometry;

namespace NextDesignerGeometry.Converters
{
    static class EmbreeConverter
    {
        /// <summary>
        /// Commit runs after all meshes are added, so the returned scene is ready to trace. Each
        /// call allocates its own Device, and the scene and model share that device.
        /// </summary>
        public static Scene<Model> ToEmbree(this Graphics.Scene scene)
        {
            var device = new Device(false);
            var geometry = new Model(device);

            var embreeScene = new Scene<Model>(device, SceneFlags.Coherent | SceneFlags.HighQuality | SceneFlags.Robust,
                TraversalFlags.Single | TraversalFlags.Packet4 | TraversalFlags.Packet8);

            foreach (var mesh in scene.Meshes)
            {
                var embreeMesh = ToEmbree(device, mesh);
                geometry.AddMesh(embreeMesh);
            }

            embreeScene.Add(geometry);
            embreeScene.Commit();

            return embreeScene;
        }

        /// <summary>
        /// Origin and direction are cast to float, so very large or very precise coordinates lose
        /// precision before intersection.
        /// </summary>
        public static Ray ToEmbree(this Geometry.Ray ray)
        {
            return new Ray(ray.Origin.ToEmbree(), ray.Direction.ToEmbree());
        }

        #region Internal
        private struct Point : IEmbreePoint
        {
            public Point(float x, float y, float z)
            {
                X = x;
                Y = y;
                Z = z;
            }

            public float X { get; }
            public float Y { get; }
            public float Z { get; }
        }

        private struct Vector : IEmbreeVector
        {
            public Vector(float x, float y, float z)
            {
                X = x;
                Y = y;
                Z = z;
            }

            public float X { get; }
            public float Y { get; }
            public float Z { get; }
        }

        /// <summary>
        /// The constructor is private, so Identity is the only instance. U, V and W are the unit
        /// axes and T is a zero translation.
        /// </summary>
        private class Matrix : IEmbreeMatrix
        {
            private Matrix(IEmbreeVector u, IEmbreeVector v, IEmbreeVector w, IEmbreeVector t)
            {
                U = u;
                V = v;
                W = w;
                T = t;
            }

            public IEmbreeVector U { get; }
            public IEmbreeVector V { get; }
            public IEmbreeVector W { get; }
            public IEmbreeVector T { get; }

            public static readonly Matrix Identity = new Matrix(new Vector(1, 0, 0), new Vector(0, 1, 0),
                new Vector(0, 0, 1), new Vector(0, 0, 0));
        }

        /// <summary>
        /// Wraps one Embree Geometry as an instance that is always enabled and never transformed.
        /// Meshes added after the owning scene is committed are not covered by that commit.
        /// </summary>
        public class Model : IInstance
        {
            public Model(Device device)
            {
                Enabled = true;
                Transform = Matrix.Identity;
                Geometry = new Embree.Geometry(device,
                    SceneFlags.Coherent | SceneFlags.HighQuality | SceneFlags.Robust,
                    TraversalFlags.Single | TraversalFlags.Packet4 | TraversalFlags.Packet8);
            }

            public void AddMesh(IMesh mesh)
            {
                Geometry.Add(mesh, MeshFlags.Static);
            }

            public Embree.Geometry Geometry { get; }
            public bool Enabled { get; }
            public IEmbreeMatrix Transform { get; }
        }

        public class Ray : IEmbreeRay
        {
            public Ray(IEmbreePoint origin, IEmbreeVector direction)
            {
                Origin = origin;
                Direction = direction;
            }
            public IEmbreePoint Origin { get; }
            public IEmbreeVector Direction { get; }
        }
        #endregion

        #region Helpers

        private static Point ToEmbree(this Geometry.Point point)
        {
            return new Point((float)point.X, (float)point.Y, (float)point.Z);
        }

        private static Vector ToEmbree(this Geometry.Vector vector)
        {
            return new Vector((float)vector.X, (float)vector.Y, (float)vector.Z);
        }

        private static List<IEmbreePoint> ToEmbree(this List<Geometry.Point> points)
        {
            var embreePoints = new List<IEmbreePoint>();

            foreach (var point in points)
            {
                embreePoints.Add(point.ToEmbree());
            }

            return embreePoints;
        }

        /// <summary>
        /// Indices are copied as they are and vertices are converted one by one to float points, so
        /// vertex order must match what the indices refer to.
        /// </summary>
        private static TriangleMesh ToEmbree(Device device, Mesh mesh)
        {
            return new TriangleMesh(device, mesh.Indices.ToList(), mesh.Vertices.ToEmbree());
        }

        #endregion
    }
}
