/*
 * Converts an element into a mesh-based copy for rendering and offers a static helper that merges
 * coincident mesh vertices. The constructor turns the element's geometry into a render mesh and
 * copies its name, color, properties, GUID and polylines. WeldVertices rebuilds a mesh so that
 * points equal within tolerance share one vertex, using a private comparer.
 */
using NextDesignerElements.Extensions;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Interfaces;
using NextDesignerWPF.Extensions;
using System;
using System.Collections.Generic;
using System.Security.Policy;
using System.Windows.Media.Media3D;

namespace NextDesignerConnector.DataModels
{
    public class ElementMeshBased
    {
        public String Name { get; set; }
        /// <summary>
        /// Set only by the constructor; the element's geometry must implement IMeshRenderable or
        /// the cast throws InvalidCastException.
        /// </summary>
        public Mesh Geometry { get; }
        /// <summary>
        /// The constructor does not fill this, so it stays null until a caller sets it.
        /// </summary>
        public List<Vector> Normals { get; set; }
        public System.Drawing.Color Color { get; }
        public Dictionary<string, string> Properties { get; set; }
        public Guid Guid { get; }
        public List<Polyline> PolylinesRepresentation { get; private set; }

        public ElementMeshBased(Element element) 
        {
            this.Name = element.Name;
            this.Geometry = ((IMeshRenderable)element.Geometry).ToRenderMesh();
            if (this.Geometry != null&&  this.Geometry.IsInsideOut())
            {
                var GUID = element.Guid;
            }
            this.Color = element.Color;
            this.Properties = element.Properties;
            this.Guid = element.Guid;
            this.PolylinesRepresentation = element.PolylinesRepresentation;
        }
        public static Mesh WeldVertices(Mesh mesh)
        {
            var verts = mesh.Vertices;
            var indices = mesh.Indices;
            var nverts = new List<Point>();
            var nind = new List<int>();

            var pointDict = new Dictionary<Point, int>(new PointComparerTest());

            var newVerts = new List<Point>();
            var newIndices = new List<int>();

            // Walks the index list rather than the vertex list, so vertices that no index refers
            // to are dropped. New vertices keep the order in which they are first referenced.
            // Example: vertices [A, B, C] with C within tolerance of A and indices [0, 1, 2] give
            // vertices [A, B] and indices [0, 1, 0].
            foreach (var ind in indices)
            {
                var p = verts[ind];
                // With a constant hash, every lookup compares p against each stored vertex, so the
                // cost grows with the index count times the distinct-vertex count.
                if (!pointDict.TryGetValue(p, out int indexInNewVertices))
                {
                    indexInNewVertices = newVerts.Count;
                    newVerts.Add(p);
                    pointDict.Add(p, indexInNewVertices);
                }

                newIndices.Add(indexInNewVertices);
            }

            nverts.AddRange(newVerts);
            nind.AddRange(newIndices);

            return new Mesh(nverts, nind);
        }

        private class PointComparerTest : IEqualityComparer<Point>
        {
            private readonly double _tolerance;

            public PointComparerTest()
            {
                _tolerance = 0.0001;
            }

            public bool Equals(Point x, Point y)
            {
                return x.ToleranceEquals(y);
            }

            /// <summary>
            /// Returns the same hash for every point, since points within tolerance of each other
            /// can fall in different cells of any grid, so all lookups rely on Equals.
            /// </summary>
            public int GetHashCode(Point obj)
            {
                return 0;
            }
        }
    }
}
