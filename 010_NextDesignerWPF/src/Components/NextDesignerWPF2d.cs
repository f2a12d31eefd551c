/*
 * Converts geometry elements and scenes into WPF shapes for drawing. For a scene, the lower X and
 * Y bounds become a shift vector. Each element's 2D polylines are shifted by it and turned into an
 * open Polyline or a closed, filled Polygon. Points are scaled by 10. The shared static flag can
 * force stroke brushes to black, and MoveGeometry offsets render meshes by a vector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Shapes;
using static System.Net.Mime.MediaTypeNames;
using Polygon = System.Windows.Shapes.Polygon;
using Rectangle = System.Windows.Shapes.Rectangle;
using Color = System.Windows.Media.Color;
using Polyline = NextDesignerGeometry.Geometry.Polyline;
using NextDesignerGeometry.Extensions;
using NextDesignerMathematics.Data;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Interfaces;

namespace NextDesignerWPF.Components
{
    public static class NextDesignerWPF2d
    {
        /// <summary>
        /// Shared by all calls. When true, a non-null stroke brush passed to ToWPF2d has its Color
        /// set to black in place, which changes the caller's brush object. The element overloads
        /// create a separate fill brush, so fills keep the element colour.
        /// </summary>
        public static bool OverideBrushStrokeColor = true;
        /// <summary>
        /// Each input must implement IMeshRenderable, and each sum must be an IGeometryElement, or
        /// the casts throw. Results keep the input order.
        /// </summary>
        public static IEnumerable<IGeometryElement> MoveGeometry(IEnumerable<IGeometryElement> geometry, NextDesignerGeometry.Geometry.Vector moveVector)
        {
            List<IGeometryElement> result = new List<IGeometryElement>();
            foreach (IGeometryElement geo in geometry)
            {
                // Adds the vector, as the single-element overload below does.
                result.Add((IGeometryElement)(((IMeshRenderable)geo).ToRenderMesh() + moveVector));
            }
            return result;
        }
        /// <summary>
        /// Single-element form that adds moveVector to the element geometry's render mesh.
        /// </summary>
        public static IGeometryElement MoveGeometry(Element element, NextDesignerGeometry.Geometry.Vector moveVector)
        {
            return ((IMeshRenderable)element.Geometry).ToRenderMesh() + moveVector;
        }
        public static IEnumerable<Shape> ToWPF2d(this ElementScene elementScene)
        {
            var interval3d = elementScene.ToInterval3D();
            var xMin = interval3d.IntervalX.Start;
            var yMin = interval3d.IntervalY.Start;
            var moveVector = new NextDesignerGeometry.Geometry.Vector(xMin, yMin, 0);
            List<Shape> result = new List<Shape>();
            foreach (Element element in elementScene.Elements)
            {
                result.AddRange(ToWPF2d(element, moveVector));
            }
            return result;
        }
        public static IEnumerable<Shape> ToWPF2d(this IEnumerable<Element> elements)
        {
            // No shift vector is applied here, so coordinates are only scaled.
            return elements.SelectMany(x => ToWPF2d(x));
        }
        public static IEnumerable<Shape> ToWPF2d(this Element element, NextDesignerGeometry.Geometry.Vector moveVector)
        {
            // Uses stroke thickness 2. ToWPF is called twice, so stroke and fill are two distinct
            // brush objects made from the element colour.
            return element.PolylinesRepresentationTo2D().Select(x => ToWPF2d(x - moveVector, thickens: 2, ToWPF(element.Color), ToWPF(element.Color)));
        }
        public static IEnumerable<Shape> ToWPF2d(this Element element)
        {
            return element.PolylinesRepresentationTo2D().Select(x => ToWPF2d(x, thickens: 2, brush: ToWPF(element.Color), fillBrush: ToWPF(element.Color)));
        }
        /// <summary>
        /// The brush Opacity applies on top of the colour's own alpha channel.
        /// </summary>
        public static Brush ToWPF(this System.Drawing.Color color, double opacity = 1)
        {
            return new SolidColorBrush() { Opacity = opacity, Color = System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B) };
        }
        public static IEnumerable<Shape> ToWPF2d(this IEnumerable<Polyline> polylines)
        {
            // Uses the defaults: thickness 2 and no brushes, which gives a black stroke and a
            // half-opacity black fill for closed shapes.
            return polylines.Select(x => ToWPF2d(x)).ToList();
        }
        public static Shape ToWPF2d(this IGeometryElement geoElement, int thickens = 2, Brush brush = null, Brush fillBrush = null)
        {
            // Only Polyline geometry is converted; any other type reaches the exception at the
            // end.
            if(geoElement is Polyline)
            {
                Polyline polyline = geoElement as Polyline; 
                Brush strokeBrush = new SolidColorBrush();
                if (brush == null)
                {
                    (strokeBrush as SolidColorBrush).Color = Colors.Black;
                }
                else
                {
                    strokeBrush = brush;
                    if (OverideBrushStrokeColor)
                    {
                        (strokeBrush as SolidColorBrush).Color = Colors.Black;
                    }
                    
                }

                Brush fillingBrush = new SolidColorBrush();
                // The fill choice depends on brush, not on fillBrush. When brush is null, the fill
                // is black at 0.5 opacity; otherwise fillBrush is used as passed.
                if (brush == null)
                {
                    (fillingBrush as SolidColorBrush).Color = Colors.Black;
                    fillingBrush.Opacity = 0.5;
                }
                else
                {
                    fillingBrush = fillBrush;
                }

                // An open polyline becomes a stroke-only shape; a closed one becomes a Polygon
                // with fill.
                if (!polyline.IsClosed())
                    return new System.Windows.Shapes.Polyline() { Stroke = strokeBrush, StrokeThickness = thickens, Points = ToWPF2d(polyline.Points) };
                else
                    return new Polygon() { Stroke = strokeBrush, Fill = fillingBrush, StrokeThickness = thickens, Points = ToWPF2d(polyline.Points) };
            }
            throw new Exception("Geometry not supported with WPF converter");
        }
        /// <summary>
        /// Keeps point order, and each point uses the default scale of 10.
        /// </summary>
        public static PointCollection ToWPF2d(this IEnumerable<Point> points)
        {
            PointCollection pc = new PointCollection();
            foreach (Point p in points)
            {
                pc.Add(ToWPF2d(p));
            }
            return pc;
        }
        public static System.Windows.Point ToWPF2d(this Point point, double scale = 10)
        {
            // Z is dropped. For example, (1.5, -2) becomes (15, -20) at the default scale.
            return new System.Windows.Point(point.X * scale, point.Y * scale);
        }
    }
}
