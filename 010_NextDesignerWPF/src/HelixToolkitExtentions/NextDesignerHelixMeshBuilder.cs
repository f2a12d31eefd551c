/*
 * Extends the Helix MeshBuilder so NextDesigner meshes can be appended to its position and index
 * buffers, then shaded with normals computed from the whole accumulated geometry. Each added mesh
 * is first taken in its GetUnwelded form, optionally flipped, and its indices shifted past the
 * vertices already present. After every addition the normals for all positions are rebuilt from
 * scratch and replace the builder's Normals collection.
 */
using HelixToolkit.Wpf;
using NextDesignerGeometry.Geometry;
using NextDesignerWPF.Converters;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace NextDesignerWPF.HelixToolkitExtentions
{
    public class NextDesignerHelixMeshBuilder : MeshBuilder
    {
        public NextDesignerHelixMeshBuilder(bool generateNormals, bool generateTextureCoordinates, bool tangentSpace) : base(generateNormals, generateTextureCoordinates, tangentSpace)
        {

        }
        public void AddNextdesignerMesh(NextDesignerGeometry.Geometry.Mesh mesh, bool flip = false)
        {

            // A null result from GetUnwelded skips the whole addition, leaving the buffers as they
            // were.
            mesh = mesh.GetUnwelded();

            if (mesh != null)
            {
                if (flip)
                {
                    mesh = mesh.CreateFlipped();
                }

                Vector3DCollection normals;
                // Existing vertex count; e.g. with 3 positions already present, a new mesh's
                // indices 0,1,2 are stored as 3,4,5.
                int offset = this.Positions.Count;

                foreach (NextDesignerGeometry.Geometry.Point p in mesh.Vertices)
                {
                    this.Positions.Add(p.ToWPF());
                }

                foreach (int index in mesh.Indices)
                {
                    this.TriangleIndices.Add(index + offset);
                }

                normals = null;
                // Recomputed over every triangle added so far, not just this mesh, so the cost
                // grows with the builder's total size.
                ComputeNormals(Positions, TriangleIndices, out normals);

                // Replacing Normals keeps exactly one normal per position, matching the Positions
                // count.
                this.Normals = new Vector3DCollection(normals);
            }

        }

        private Mesh GetWelded(NextDesignerGeometry.Geometry.Mesh mesh)
        {
            var vertices = mesh.Vertices;
            var indices = mesh.Indices;

            Dictionary<NextDesignerGeometry.Geometry.Point, int> vertexMap = new Dictionary<NextDesignerGeometry.Geometry.Point, int>();

            List<NextDesignerGeometry.Geometry.Point> newVertices = new List<NextDesignerGeometry.Geometry.Point>();
            List<int> indexMap = new List<int>();

            for (int i = 0; i < vertices.Count; i++)
            {
                var currentVertex = vertices[i];

                var exists = vertexMap.Keys.Any(x => x.ToleranceEquals(currentVertex));

                int newIndex = -1;

                if (exists)
                {
                    newIndex = (vertexMap.Where(x => x.Key.ToleranceEquals(currentVertex))
                                         .Select(x => x.Value)).SingleOrDefault();
                }

                if (!exists)
                {
                    newIndex = newVertices.Count;
                    vertexMap[currentVertex] = newIndex;

                    newVertices.Add(currentVertex);
                }

                indexMap.Add(newIndex);
            }

            try
            {
                return new Mesh(newVertices, indexMap);
            }

            catch (System.Exception e)
            {
                var message = e.Message;
            }

            return mesh;
        }

        /// <summary>
        /// Produces one unit normal per position: each triangle's unit face normal, weighted by the
        /// angle between its edges at the first corner, is added to all three corners, then every
        /// sum is normalized.
        /// </summary>
        static void ComputeNormals(Point3DCollection positions, Int32Collection triangleIndices, out Vector3DCollection normals)
        {
            normals = new Vector3DCollection(positions.Count);

            for (int j = 0; j < positions.Count; j++)
                normals.Add(new Vector3D());

            // Indices must come in complete triples, since each step reads three.
            for (int i = 0; i < triangleIndices.Count; i += 3)
            {
                int index = triangleIndices[i];
                int index2 = triangleIndices[i + 1];
                int index3 = triangleIndices[i + 2];

                Point3D A = positions[index];
                Point3D B = positions[index2];
                Point3D C = positions[index3];

                Vector3D v12 = B - A;
                Vector3D v13 = C - A;

                // The cross product of AB and AC sets the normal's direction by the triangle's
                // winding order.
                Vector3D N = Vector3D.CrossProduct(v12, v13);


                v12.Normalize();
                v13.Normalize();

                // Acos of the dot product of the unit edges is the angle at A in radians, e.g.
                // perpendicular edges give π/2 ≈ 1.57.
                float area = (float)System.Math.Acos(Vector3D.DotProduct(v12, v13));

                N.Normalize();

                normals[index] += N * area;
                normals[index2] += N * area;
                normals[index3] += N * area;
            }

            for (int i = 0; i < normals.Count; i++)
            {
                var n = normals[i];
                n.Normalize();
                normals[i] = n;
            }
        }
    }
}
