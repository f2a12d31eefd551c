/*
 * Reads DXF files into geometry and writes element scenes as 2D DXF files through IxMilia.Dxf.
 * Import converts line, polyline, lightweight polyline and spline entities, tags each result with
 * its source layer, and skips every other entity type. Polyline-like entities lose consecutive
 * duplicate points and are closed when the source is closed. Export writes an R14 file, registers
 * one layer per element name, and then adds each element's polylines as lightweight polylines on
 * the layer named after the element.
 */
using IxMilia.Dxf;
using IxMilia.Dxf.Entities;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Interfaces;
using NextDesignerImportExport.Wrappers;
using NextDesignerMathematics.Converters;
using System;
using System.Collections.Generic;
using System.Linq;
using static NextDesignerGeometry.Extensions.Extensions;

namespace NextDesignerImportExport
{
    public static class DxfTools
    {
        /// <summary>
        /// Only conversion failures are caught per entity, and their messages are collected in
        /// errorReport while the loop goes on. A failure inside DxfFile.Load is not caught and
        /// propagates to the caller.
        /// </summary>
        public static List<DxfGeometryObject> TryGetGeometriesFromDxfFile(string path, out List<string> errorReport)
        {
            var geometries = new List<DxfGeometryObject>();
            errorReport = new List<string>();

            var dxfFile = DxfFile.Load(path);

            foreach (var entity in dxfFile.Entities)
            {
                switch (entity.EntityType)
                {
                    case DxfEntityType.Line:
                        var line = (DxfLine)entity;
                        try
                        {
                            var lineToAdd = line.ToLine();
                            geometries.Add(new DxfGeometryObject(lineToAdd, line.Layer));
                        }
                        catch (Exception e)
                        {
                            // The failing entity is left out of the result, and only the exception
                            // message is kept, so the report does not say which entity failed.
                            errorReport.Add(e.Message);
                        }
                        break;

                    case DxfEntityType.Polyline:
                        var polyline = (DxfPolyline)entity;
                        try
                        {
                            var polylineToAdd = polyline.ToPolyline();
                            geometries.Add(new DxfGeometryObject(polylineToAdd, polyline.Layer));
                        }
                        catch (Exception e)
                        {
                            errorReport.Add(e.Message);
                        }
                        break;

                    case DxfEntityType.LwPolyline:
                        var lwPolyline = (DxfLwPolyline)entity;
                        try
                        {
                            var lwPolylineToAdd = lwPolyline.ToPolyline();
                            geometries.Add(new DxfGeometryObject(lwPolylineToAdd, lwPolyline.Layer));
                        }
                        catch (Exception e)
                        {
                            errorReport.Add(e.Message);
                        }
                        break;

                    case DxfEntityType.Spline:
                        var spline = (DxfSpline)entity;

                        try
                        {
                            var polylineToAdd = spline.ToPolyline();
                            geometries.Add(new DxfGeometryObject(polylineToAdd, spline.Layer));
                        }
                        catch (Exception e)
                        {
                            errorReport.Add(e.Message);
                        }
                        break;

                    // Entity types other than the four handled above are ignored and add nothing
                    // to errorReport.
                    default:
                        break;
                }
            }
            return geometries;
        }

        /// <summary>
        /// Lightweight vertices carry only X and Y, so the resulting points are built with the
        /// two-coordinate Point constructor.
        /// </summary>
        public static Polyline ToPolyline(this DxfLwPolyline dxfLwPolyline)
        {
            var points = new List<Point>();

            foreach (var v in dxfLwPolyline.Vertices)
            {
                points.Add(v.ToPoint());
            }

            // Duplicates are removed before Close, so closing works on the cleaned point list.
            var polyline = new Polyline(Point.RemoveOrderNeighbourAbsoluteDuplicates(points));
            if (dxfLwPolyline.IsClosed)
            {
                polyline.Close();
            }
            return polyline;
        }

        public static Polyline ToPolyline(this DxfPolyline dxfPolyline)
        {
            // Polyface meshes and polygon meshes are rejected with ArgumentException, which the
            // import loop records in its error report.
            if (dxfPolyline.IsPolyfaceMesh || dxfPolyline.Is3DPolygonMesh)
                throw new ArgumentException("There is a non-3D Polyline object in this .dxf described as a 3D Polyline. It might be some form of mesh. Please try to export .dxf without meshes.");

            var points = new List<Point>();

            foreach (var v in dxfPolyline.Vertices)
            {
                points.Add(v.ToPoint());
            }
            var polyline = new Polyline(Point.RemoveOrderNeighbourAbsoluteDuplicates(points));
            if (dxfPolyline.IsClosed)
            {
                polyline.Close();
            }
            return polyline;
        }

        public static Polyline ToPolyline(this DxfSpline dxfSpline)
        {
            // Only degree-1 splines are accepted, since their control points are the vertices of
            // straight segments. Any higher degree throws.
            if (dxfSpline.DegreeOfCurve != 1)
                throw new ArgumentException($"Degree of curve is: {dxfSpline.DegreeOfCurve}. Cannot import a Spline curve. Please convert it to a Polyline.");

            var points = new List<Point>();

            // Each control point also has its weight checked in ToPoint, so a rational spline
            // throws even when its degree is 1.
            foreach (var v in dxfSpline.ControlPoints)
            {
                points.Add(v.ToPoint());
            }

            var polyline = new Polyline(Point.RemoveOrderNeighbourAbsoluteDuplicates(points));
            if (dxfSpline.IsClosed)
            {
                polyline.Close();
            }
            return polyline;
        }

        public static DxfLwPolyline ToDxfLwPolyline(this Polyline polyline)
        {
            // Every vertex drops Z, because lightweight polylines are planar.
            var lwVertexes = polyline.Points.Select(x => ToDxfLwPolylineVertex(x)).ToList();

            if (!polyline.IsClosed())
                return new DxfLwPolyline(lwVertexes)
                {
                    IsClosed = false
                };
            else
            {
                //while adding DxfLwPolyline IxMilia kills last polyline point if it is a closed one,
                //that's why we need to draw all points and skip the last one.
                var drawingLwVertexes = lwVertexes.Take(lwVertexes.Count - 1);
                // Take(Count - 1) removes exactly one vertex, the last, before the polyline is
                // marked closed.
                return new DxfLwPolyline(drawingLwVertexes)
                {
                    IsClosed = true
                };
            }
        }

        /// <summary>
        /// Each polyline gets the element's name as its layer, which matches a layer created by
        /// ToDxfLayers for the same scene.
        /// </summary>
        public static List<DxfLwPolyline> ToDxfLwPolylines(this Element element)
        {
            var lines = new List<DxfLwPolyline>();

            foreach (var dxfLwPolyline in element.PolylinesRepresentation)
            {
                var dxfLwPolylineToAdd = dxfLwPolyline.ToDxfLwPolyline();
                dxfLwPolylineToAdd.Layer = element.Name;
                lines.Add(dxfLwPolylineToAdd);
            }

            return lines;
        }

        public static Line ToLine(this DxfLine dxfLine)
            => new Line(dxfLine.P1.ToPoint(), dxfLine.P2.ToPoint());

        /// <summary>
        /// A polyline vertex is converted through its Location point, so X, Y and Z are all kept.
        /// </summary>
        public static Point ToPoint(this DxfVertex dxfVertex)
            => dxfVertex.Location.ToPoint();

        public static Point ToPoint(this DxfPoint dxfPoint)
            => new Point(dxfPoint.X, dxfPoint.Y, dxfPoint.Z);

        public static DxfPoint ToDxfPoint(this Point point)
            => new DxfPoint(point.X, point.Y, point.Z);

        /// <summary>
        /// No Z is given, so the point takes whatever Z the two-argument Point constructor sets.
        /// </summary>
        public static Point ToPoint(this DxfLwPolylineVertex dxfLwPolylineVertex)
            => new Point(dxfLwPolylineVertex.X, dxfLwPolylineVertex.Y);

        public static Point ToPoint(this DxfControlPoint dxfControlPoint)
        {
            // The weight is compared with 1 using a tolerance, so tiny floating-point deviations
            // are still accepted.
            if (!dxfControlPoint.Weight.ToleranceEquals(1))
                throw new ArgumentException($"Control point's weight is: {dxfControlPoint.Weight.ToStringReport()}. We don't support curves, please convert them to Polylines.");
            return dxfControlPoint.Point.ToPoint();
        }

        /// <summary>
        /// Z is discarded, which makes the export 2D.
        /// </summary>
        public static DxfLwPolylineVertex ToDxfLwPolylineVertex(this Point point)
            => new DxfLwPolylineVertex() { X = point.X, Y = point.Y };

        public static List<DxfLayer> ToDxfLayers(this ElementScene elementScene)
        {
            // One layer is created for each name returned by GetAllElementNames.
            var elements = elementScene.GetAllElementNames();

            List<DxfLayer> layers = new List<DxfLayer>();
            foreach (var element in elements)
            {
                layers.Add(new DxfLayer(element));
            }

            return layers;
        }

        // In order to have a working AutoCad file we need to add layers beforehand, 
        // then we can add entities with their layer's property. 
        // That's why ToDxfLayers method is implemented.
        public static DxfFile ToDxf2DFile(this ElementScene elementScene)
        {
            // The header version is set to R14 when the file is created, before any layers or
            // entities are added.
            var file = new DxfFile
            {
                Header = { Version = DxfAcadVersion.R14 }
            };

            // Layers are added before entities so that every entity's Layer property refers to a
            // layer that already exists.
            foreach (var layer in elementScene.ToDxfLayers())
            {
                file.Layers.Add(layer);
            }

            foreach (var element in elementScene.Elements)
            {
                // Elements with an empty polyline representation add nothing to the file.
                if (element.PolylinesRepresentation.Count != 0)
                {
                    var drawingElements = element.ToDxfLwPolylines();
                    foreach (var drawingElement in drawingElements)
                    {
                        file.Entities.Add(drawingElement);
                    }
                }
            }

            return file;
        }
    }
}
