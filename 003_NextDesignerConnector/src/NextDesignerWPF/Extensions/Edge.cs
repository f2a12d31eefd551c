using System;
using System.Collections.Generic;

namespace NextDesignerWPF.Extensions
{
    /// <summary>
    /// Represents an edge of a hull and stores its adjacent faces.
    /// </summary>
    public class Edge : IEquatable<Edge>
    {
        public int V1 { get; }
        public int V2 { get; }

        /// <summary>
        /// Holds the indices of faces that include this edge.
        /// </summary>
        public List<int> AdjacentFaces { get; } = new List<int>();

        /// <summary>
        /// Sorting the ends makes (3,7) and (7,3) the same edge, so both faces that share it find
        /// one entry in a set or dictionary.
        /// </summary>
        public Edge(int v1, int v2)
        {
            // Store the vertex indices in sorted order.
            if (v1 <= v2)
            {
                V1 = v1;
                V2 = v2;
            }
            else
            {
                V1 = v2;
                V2 = v1;
            }
        }

        /// <summary>
        /// Hash and equality use only the vertices, never AdjacentFaces, so filling in faces does
        /// not move an edge already stored in a hash set.
        /// </summary>
        public override int GetHashCode() => (V1, V2).GetHashCode();

        public bool Equals(Edge other)
        {
            if (other is null)
                return false;
            return V1 == other.V1 && V2 == other.V2;
        }

        public override bool Equals(object obj) => Equals(obj as Edge);

        public (int, int) ToTuple() => (V1, V2);
    }

}
