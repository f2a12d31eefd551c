/*
 * Mesh helpers for a triangle mesh whose Indices list holds three vertex numbers per face. Edge
 * extraction maps each edge to the faces that use it and keeps boundary edges and edges between
 * faces whose normals differ; ToLines turns those edges into drawable segments. WeldVertices
 * builds a new mesh in which points equal within tolerance become one vertex.
 * EnsureConsistentWinding groups faces that share edges, decides per face whether to reverse it so
 * that neighbours agree, uses signed volume to make each group face outward, and then swaps
 * indices in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NextDesignerGeometry.Geometry;

namespace NextDesignerWPF.Extensions
{
    public static class MeshExtensions
    {
        /// <summary>
        /// Each edge's V1 and V2 index into mesh.Vertices, so the edges must come from this same
        /// mesh.
        /// </summary>
        public static List<Line> ToLines(this List<Edge> edges, Mesh mesh)
        {
            List<Line> lines = new List<Line>();

            foreach (var edge in edges)
            {
                Point p1 = mesh.Vertices[edge.V1];
                Point p2 = mesh.Vertices[edge.V2];

                // Edges whose endpoints coincide within the point tolerance are dropped, so
                // zero-length lines are never produced.
                if (!p1.ToleranceEquals(p2))
                {
                    lines.Add(new Line(mesh.Vertices[edge.V1], mesh.Vertices[edge.V2]));
                }
            }

            return lines;
        }


        public static List<Edge> ExtractStructuralEdges(this Mesh mesh)
        {
            var normals = mesh.GetNormals();

            var edgeToFace = BuildEdgeToFacesMap(mesh);

            // FindNonCoplanarEdges indexes this array by face number, so GetNormals must give one
            // normal per face, in the same order as GetFaces.
            var vectors = normals.Select(x => x.ToLine(1).Vector).ToArray();

            return FindNonCoplanarEdges(edgeToFace, vectors);
        }

        /// <summary>
        /// Returns each edge at most once, because hasCrease stops both loops after the first
        /// creased pair of faces.
        /// </summary>
        private static List<Edge> FindNonCoplanarEdges(Dictionary<Edge, List<int>> edgeToFaces, Vector[] faceNormals)
        {
            var result = new List<Edge>();

            foreach (var kv in edgeToFaces)
            {
                var edge = kv.Key;
                var faces = kv.Value;

                // An edge used by only one face lies on an open border and is always kept.
                if (faces.Count == 1)
                {
                    result.Add(edge);
                    continue;
                }

                bool hasCrease = false;

                // Every pair of faces on the edge is compared, so an edge shared by three or more
                // faces is kept if any pair forms a crease.
                for (int i = 0; i < faces.Count - 1 && !hasCrease; i++)
                {
                    int f1 = faces[i];
                    var n1 = faceNormals[f1];

                    for (int j = i + 1; j < faces.Count && !hasCrease; j++)
                    {
                        int f2 = faces[j];
                        var n2 = faceNormals[f2];

                        // Faces that Vector.AreParallel reports as parallel are treated as one
                        // flat surface and never mark a crease.
                        if (Vector.AreParallel(n1, n2))
                            continue;

                        double dot = Vector.CalculateDotProduct(n1, n2);

                        // Only a dot product strictly between 0.99 and 1.11 counts as flat. For
                        // example, a 90° fold gives 0 and is kept, while normals giving 0.995 are
                        // skipped.
                        if (!(dot > 0.99 && dot < 1.11))
                        {
                            result.Add(edge);
                            hasCrease = true;
                        }
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Keys are built with new Edge(a, b) in face order, so whether (a, b) and (b, a) share an
        /// entry depends on Edge's equality. Face numbers are appended in face order.
        /// </summary>
        public static Dictionary<Edge, List<int>> BuildEdgeToFacesMap(Mesh mesh)
        {
            var map = new Dictionary<Edge, List<int>>();

            var faces = mesh.GetFaces();

            for (int f = 0; f < faces.Count; f++)
            {
                var tri = faces[f];
                int n = tri.Length;

                for (int i = 0; i < n; i++)
                {
                    int a = tri[i];
                    // The modulo wraps the last corner back to the first, so a face (4, 7, 9)
                    // yields edges 4-7, 7-9 and 9-4.
                    int b = tri[(i + 1) % n];
                    var edge = new Edge(a, b);

                    if (!map.TryGetValue(edge, out var list))
                    {
                        list = new List<int>();
                        map[edge] = list;
                    }

                    list.Add(f);
                }
            }

            return map;
        }

        /// <summary>
        /// Groups Indices in threes, one array per face, up to the count from GetFacesCount.
        /// </summary>
        public static List<int[]> GetFaces(this Mesh mesh)
        {
            var faces = new List<int[]>();

            int triCount = mesh.GetFacesCount();

            for (int f = 0; f < triCount; f++)
            {
                // Stops early once fewer than three indices remain. With 7 indices, face 2 starts
                // at 6, needs 8, and ends the loop.
                int baseIdx = f * 3;

                // Safety check
                if (baseIdx + 2 >= mesh.Indices.Count)
                    break;

                List<int> faceIndices = new List<int>();

                faceIndices.Add(mesh.Indices[baseIdx + 0]);
                faceIndices.Add(mesh.Indices[baseIdx + 1]);
                faceIndices.Add(mesh.Indices[baseIdx + 2]);

                faces.Add(faceIndices.ToArray());
            }

            return faces;
        }

        /// <summary>
        /// Walks Indices rather than Vertices, so vertices that no face references are dropped and
        /// the kept ones are numbered in order of first use. The input mesh is only read.
        /// </summary>
        public static Mesh WeldVertices(this Mesh mesh)
        {
            List<Point> source = mesh.Vertices;
            List<int> sourceIndices = mesh.Indices;

            List<Point> outPts = new List<Point>();
            List<int> outIdx = new List<int>();

            // Use a tolerance-aware comparer
            var map = new Dictionary<Point, int>(new PointComparer());

            // Temporary collections to avoid growing mesh.Vertices during iteration
            var newVertices = new List<Point>();
            var newIndices = new List<int>();

            foreach (int idx in sourceIndices)
            {
                Point v = source[idx];

                // Since every hash is 0, each lookup compares v with each stored point by
                // tolerance, and the first point stored in a cluster stands for all later matches.
                if (!map.TryGetValue(v, out int newIdx))
                {
                    newIdx = newVertices.Count;
                    newVertices.Add(v);
                    map.Add(v, newIdx);
                }

                newIndices.Add(newIdx);
            }

            outPts.AddRange(newVertices);
            outIdx.AddRange(newIndices);

            return new Mesh(outPts, outIdx);
        }

        /// <summary>
        /// Rewrites mesh.Indices in place, and only by swapping the second and third index of
        /// reversed faces. Vertices are left unchanged.
        /// </summary>
        public static void EnsureConsistentWinding(this Mesh mesh)
        {
            if (mesh is null) throw new ArgumentNullException(nameof(mesh));
            // Rejects an index list that cannot be split evenly into triangles. A null mesh throws
            // before Indices is read.
            if (mesh.Indices.Count % 3 != 0)
                throw new InvalidOperationException("Index count must be a multiple of 3.");

            int faceCount = mesh.Indices.Count / 3;
            if (faceCount == 0) return;

            // 1) Build edge → faces map
            var edgeToFaces = BuildEdgeToFacesMap((IList<int>)mesh.Indices);

            // 2) Build adjacency graph
            var adjacency = BuildAdjacency2(edgeToFaces, faceCount);

            // 3) Visited and flip state arrays
            bool[] visited = new bool[faceCount];
            // flip[f] says whether face f must be reversed relative to its order in Indices.
            bool[] flip = new bool[faceCount];

            Stack<int> stack = new Stack<int>();

            // 4) Process each connected component
            for (int seed = 0; seed < faceCount; seed++)
            {
                // Each unvisited face starts a new connected group, so separate shells are
                // oriented independently.
                if (visited[seed]) continue;

                var component = new List<int>();
                visited[seed] = true;
                stack.Push(seed);

                // ---- BFS/DFS through neighbors ----
                while (stack.Count > 0)
                {
                    int f = stack.Pop();
                    component.Add(f);

                    // Faces that share no edge with another face have no adjacency entry and form
                    // a group of one.
                    if (!adjacency.TryGetValue(f, out var nbrs))
                        continue; // No neighbors

                    foreach (var n in nbrs)
                    {
                        if (visited[n]) continue;

                        bool sameDir = SharedEdgeSameDirection(mesh.Indices, f, n);
                        // Indices are unchanged until the end, so the comparison uses the original
                        // winding and the parent's flag is applied by XOR. For example, if f keeps
                        // its order and the shared edge runs the same way in n, then n is flipped.
                        flip[n] = flip[f] ^ sameDir;

                        visited[n] = true;
                        stack.Push(n);
                    }
                }

                // 5) Check outward orientation (signed volume of component)
                double vol = 0.0;
                foreach (int f in component)
                {
                    // Reversing a face negates its triple product, so each face's volume is
                    // negated when it is flagged. This gives the group's volume after all its
                    // flips.
                    double fv = ComponentSignedVolume(mesh.Vertices, mesh.Indices, new List<int> { f });
                    vol += flip[f] ? -fv : fv;
                }
                // A group with exactly zero volume, such as a flat patch, keeps its flags as
                // propagated.
                if (vol < 0) // inverted component
                {
                    // flip entire component
                    foreach (int f in component)
                        flip[f] = !flip[f];
                }
            }

            // 6) Apply flip flags
            for (int f = 0; f < faceCount; f++)
            {
                if (flip[f])
                {
                    // Swapping the last two corners reverses the winding and leaves the first
                    // corner in place.
                    int i1 = f * 3 + 1;
                    int i2 = f * 3 + 2;

                    (mesh.Indices[i1], mesh.Indices[i2]) =
                        (mesh.Indices[i2], mesh.Indices[i1]);
                }
            }
        }


        // --------------------------
        // Helper Methods
        // --------------------------

        private static Dictionary<(int, int), List<int>> BuildEdgeToFacesMap(IList<int> idx)
        {
            var map = new Dictionary<(int, int), List<int>>(idx.Count);

            for (int f = 0, n = idx.Count / 3; f < n; f++)
            {
                int i0 = idx[f * 3 + 0];
                int i1 = idx[f * 3 + 1];
                int i2 = idx[f * 3 + 2];

                AddEdge(i0, i1, f);
                AddEdge(i1, i2, f);
                AddEdge(i2, i0, f);
            }

            return map;

            void AddEdge(int v0, int v1, int face)
            {
                // Keys are stored with the smaller vertex first, so both windings of an edge share
                // one entry.
                var key = v0 < v1 ? (v0, v1) : (v1, v0);

                if (!map.TryGetValue(key, out var list))
                {
                    list = new List<int>(2);
                    map[key] = list;
                }

                list.Add(face);
            }
        }


        /// <summary>
        /// Two faces are neighbours when they share an undirected edge. A face appears in the map
        /// only if it has at least one neighbour.
        /// </summary>
        private static Dictionary<int, List<int>> BuildAdjacency2(
            Dictionary<(int, int), List<int>> edgeToFaces,
            int faceCount)
        {
            var adj = new Dictionary<int, List<int>>(faceCount);

            foreach (var faces in edgeToFaces.Values)
            {
                // Only triangles sharing an edge are adjacent
                if (faces.Count < 2) continue;

                for (int a = 0; a < faces.Count - 1; a++)
                {
                    for (int b = a + 1; b < faces.Count; b++)
                    {
                        Link(faces[a], faces[b]);
                        Link(faces[b], faces[a]);
                    }
                }
            }

            return adj;

            void Link(int from, int to)
            {
                if (!adj.TryGetValue(from, out var list))
                {
                    list = new List<int>(4);
                    adj[from] = list;
                }

                // Prevents a duplicate neighbour when two faces share more than one edge.
                if (!list.Contains(to))
                    list.Add(to);
            }
        }

        /// <summary>
        /// Builds the same face adjacency map as BuildAdjacency2, by the same steps.
        /// </summary>
        private static Dictionary<int, List<int>> BuildAdjacency(
    Dictionary<(int, int), List<int>> edgeToFaces,
    int faceCount)
        {
            var adj = new Dictionary<int, List<int>>(faceCount);

            foreach (var faces in edgeToFaces.Values)
            {
                // Two faces share edge → adjacent
                if (faces.Count < 2) continue;

                for (int a = 0; a < faces.Count - 1; a++)
                    for (int b = a + 1; b < faces.Count; b++)
                    {
                        Link(faces[a], faces[b]);
                        Link(faces[b], faces[a]);
                    }
            }

            return adj;

            void Link(int from, int to)
            {
                if (!adj.TryGetValue(from, out var list))
                {
                    list = new List<int>(4);
                    adj[from] = list;
                }

                if (!list.Contains(to))
                    list.Add(to);
            }
        }

        /// <summary>
        /// Returns true when both faces run their shared edge the same way, which means their
        /// windings disagree. For example, A (0,1,2) and B (1,0,3) run 0→1 and 1→0, so the result
        /// is false.
        /// </summary>
        private static bool SharedEdgeSameDirection(
    IList<int> idx, int fa, int fb)
        {
            // Extract sorted edge lists for comparing
            Span<(int, int)> e_a = stackalloc (int, int)[3];
            Span<(int, int)> e_b = stackalloc (int, int)[3];

            (int, int) Edge(int face, int i0, int i1) =>
                (idx[face * 3 + i0], idx[face * 3 + i1]);

            // Face A
            e_a[0] = Edge(fa, 0, 1);
            e_a[1] = Edge(fa, 1, 2);
            e_a[2] = Edge(fa, 2, 0);

            // Face B
            e_b[0] = Edge(fb, 0, 1);
            e_b[1] = Edge(fb, 1, 2);
            e_b[2] = Edge(fb, 2, 0);

            // Find matching edge
            foreach (var ea in e_a)
                foreach (var eb in e_b)
                {
                    if (ea.Item1 == eb.Item1 && ea.Item2 == eb.Item2)
                        return true;      // Same direction

                    if (ea.Item1 == eb.Item2 && ea.Item2 == eb.Item1)
                        return false;     // Opposite direction
                }

            // Reached only for faces with no common edge. Adjacency lists built from shared edges
            // always provide one.
            throw new InvalidOperationException("Faces do not share an edge");
        }


        /// <summary>
        /// Sums the origin-based tetrahedron volumes of the listed faces. The total is positive for
        /// a closed shell whose faces wind counterclockwise when seen from outside.
        /// </summary>
        private static double ComponentSignedVolume(
            IList<Point> v,
            IList<int> idx,
            List<int> comp)
        {
            double signed = 0.0;

            foreach (int f in comp)
            {
                var p0 = v[idx[f * 3 + 0]];
                var p1 = v[idx[f * 3 + 1]];
                var p2 = v[idx[f * 3 + 2]];

                // Each term is p0·(p1×p2). For (1,0,0), (0,1,0), (0,0,1), the cross product is
                // (1,0,0), the dot product is 1, and the face adds 1/6.
                signed += Vector.CalculateDotProduct
                    (p0.ToVector(), Vector.CalculateCrossProduct(p1.ToVector(), p2.ToVector()));
            }

            return signed / 6.0;
        }

        /// <summary>
        /// Same triple-product sum as the private overload, taken over every face in Indices.
        /// </summary>
        public static double ComponentSignedVolume(this Mesh mesh)
        {
            double signedVolume = 0.0;

            // Signed volume contribution per triangle:
            // V += dot(p1, cross(p2, p3))
            //
            // This is the standard Divergence Theorem approach for closed meshes.
            for (int i = 0; i < mesh.Indices.Count; i += 3)
            {
                // Fetch 3D coordinates
                var p1 = mesh.Vertices[mesh.Indices[i]];
                var p2 = mesh.Vertices[mesh.Indices[i + 1]];
                var p3 = mesh.Vertices[mesh.Indices[i + 2]];

                // Signed volume contribution
                signedVolume += Vector.CalculateDotProduct(p1.ToVector(), Vector.CalculateCrossProduct(p2.ToVector(), p3.ToVector()));
            }

            // Depending on representation, multiply by 1/6 to get true computational volume
            signedVolume /= 6.0;

            return signedVolume;
        }

        /// <summary>
        /// Any volume below 0.0001 counts as inside out, so flat, open or near-empty meshes return
        /// true as well as inverted ones.
        /// </summary>
        public static bool IsInsideOut(this Mesh mesh)
        {
            return ComponentSignedVolume(mesh) < 0.0001;
        }

        /// <summary>
        /// Equality uses the point's own tolerance test, and every point shares one hash so that
        /// all candidates are compared by that test.
        /// </summary>
        private class PointComparer : IEqualityComparer<Point>
        {
            private readonly double _tolerance;

            public PointComparer()
            {
                _tolerance = 0.0001d;
            }

            public bool Equals(Point x, Point y)
            {
                return x.ToleranceEquals(y);
            }

            /// <summary>
            /// All points share one hash, so points that are equal within tolerance always meet in
            /// the same bucket.
            /// </summary>
            public int GetHashCode(Point obj)
            {
                // Tolerance equality cannot be bucketed by cells without splitting matching points
                return 0;
            }
        }

    }
}
