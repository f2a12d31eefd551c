/*
 * Writes an element scene as Wavefront OBJ text. Each element becomes a group named by its Guid,
 * followed by its render-mesh vertices and triangle faces. OBJ vertex indices count from 1 across
 * the whole file, so the public method carries a running offset from one element to the next.
 */
using System;
using System.Text;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics;
using NextDesignerMathematics.Converters;
using NextDesignerMathematics.Enums;

namespace NextDesignerImportExport
{
    public static class ObjTools
    {
        private const DoubleStringReportType DoubleStringReportType = NextDesignerMathematics.Enums.DoubleStringReportType.Three;

        public static string ToObjText(this ElementScene elementScene)
        {
            StringBuilder sb = new StringBuilder();
            int vertexOffset = 1; // The index of vertex in .obj file space begins with 1
            foreach (Element element in elementScene.Elements)
            {
                sb.Append(element.ToObjText(vertexOffset));
                // The offset must grow by exactly the number of vertices written for this element.
                // If the first mesh has 8 vertices, its faces use 1 to 8 and the second element
                // starts at 9.
                vertexOffset += ((IMeshRenderable)element.Geometry).ToRenderMesh().Vertices.Count;
                sb.Append(Environment.NewLine);
            }
            return sb.ToString();
        }

        private static StringBuilder ToObjText(this Element element, int vertexOffset)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("g ");
            sb.Append(element.Guid);
            sb.Append(Environment.NewLine);

            // The geometry must implement IMeshRenderable, or this cast throws
            // InvalidCastException.
            var mesh = ((IMeshRenderable)element.Geometry).ToRenderMesh();
            foreach (var vertex in mesh.Vertices)
            {
                sb.Append("v ");
                sb.Append(vertex.X.ToStringReport(DoubleStringReportType));
                sb.Append(" ");
                sb.Append(vertex.Z.ToStringReport(DoubleStringReportType));
                sb.Append(" ");
                // Points are written as (X, Z, -Y). This is a rotation about the X axis with
                // determinant 1, so shapes are not mirrored and triangle winding keeps its
                // orientation.
                sb.Append((-vertex.Y).ToStringReport(DoubleStringReportType));
                sb.Append(Environment.NewLine);
            }

            // Indices are read three at a time as triangles, and each is shifted by the offset to
            // its position in the file.
            for (int i = 0; i < mesh.Indices.Count; i += 3)
            {
                int index1 = mesh.Indices[i];
                int index2 = mesh.Indices[i + 1];
                int index3 = mesh.Indices[i + 2];
                sb.Append("f ");
                sb.Append(index1 + vertexOffset);
                sb.Append(" ");
                sb.Append(index2 + vertexOffset);
                sb.Append(" ");
                sb.Append(index3 + vertexOffset);
                sb.Append(Environment.NewLine);
            }

            return sb;
        }
    }
}
