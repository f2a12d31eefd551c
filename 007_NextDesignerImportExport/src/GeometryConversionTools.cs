/*
 * Flattens points into a sequence of x, y, z doubles and rebuilds points from such a sequence, the
 * layout used for dotbim mesh coordinates.
 */
using NextDesignerGeometry.Geometry;
using System.Collections.Generic;
using System.Linq;

namespace NextDesignerImportExport
{
    public static class GeometryConversionTools
    {
        /// <summary>
        /// Converts a list of Points to list of doubles
        /// </summary>        
        public static List<double> ToDoubles(this IEnumerable<Point> points)
        {
            List<double> values = new List<double>();
            foreach (var point in points)
            {
                values.Add(point.X);
                values.Add(point.Y);
                values.Add(point.Z);
            }
            return values;
        }

        /// <summary>
        /// Converts a list of doubles to a list of Points
        /// </summary>
        public static List<Point> ToPoints(this IEnumerable<double> coordinates)
        {
            var coordinatesList = coordinates.ToList();

            // The count must be a multiple of 3. Six values give two points, while seven throw
            // ArgumentException.
            if (coordinatesList.Count % 3 != 0)
                throw new System.ArgumentException("Number of coordinates should be divisible by 3");

            List<Point> points = new List<Point>();
            for (int i = 0; i < coordinatesList.Count; i += 3)
            {
                points.Add(new Point(coordinatesList[i], coordinatesList[i + 1], coordinatesList[i + 2]));
            }
            return points;
        }
    }
}
