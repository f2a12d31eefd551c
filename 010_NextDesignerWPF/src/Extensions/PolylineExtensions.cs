/*
 * Wraps polylines as renderable Element objects, each meshed with ToRenderMesh, and gathers lists
 * of them into an ElementScene in which the first polyline is drawn white and the rest in a chosen
 * color.
 */
using System.Runtime.ExceptionServices;
using System.Security.AccessControl;
using NextDesignerElements.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using NextDesignerGeometry.Interfaces;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using NextDesignerWPF.Converters;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry;
using NextDesignerGeometry.Extensions;

namespace NextDesignerWPF.Extensions
{
    public static class PolylineExtensions
    {
        public static NextDesignerGeometry.Extensions.Element ToElement(this Polyline polyline)
        {
            return new NextDesignerGeometry.Extensions.Element(polyline.ToRenderMesh(), Color.Black);
        }

        public static NextDesignerGeometry.Extensions.Element ToElement(this Polyline polyline, Color color)
        {
            // Full-form element: empty property map, a fresh Guid on every call and the source
            // polyline kept in its own one-item list, so converting the same polyline twice gives
            // two distinct identities.
            var props = new Dictionary<string, string>();

            return new NextDesignerGeometry.Extensions.Element(
                            polyline.ToRenderMesh(),
                            color,
                            props,
                            System.Guid.NewGuid(),
                            "Polyline",
                            new List<Polyline> { polyline });
        }
        public static NextDesignerGeometry.Extensions.ElementScene ToElementScene(this List<Polyline> polylines, Color color)
        {
            // First throws on an empty list, so at least one polyline is required; the first is
            // white whatever color is passed.
            List<NextDesignerGeometry.Extensions.Element> elements = new List<NextDesignerGeometry.Extensions.Element>();

            //First
            elements.Add(polylines.First().ToElement(Color.White));

            //Others
            foreach (var polyline in polylines.Skip(1))
            {
                elements.Add(polyline.ToElement(color));
            }

            return new NextDesignerGeometry.Extensions.ElementScene(elements);
        }

        /// <summary>
        /// With no color every polyline, including the first, is white.
        /// </summary>
        public static NextDesignerGeometry.Extensions.ElementScene ToElementScene(this List<Polyline> polylines)
        {
            return polylines.ToElementScene(Color.White);
        }
    }
}
