/*
 * Turns point data and rating grades into pairs of parallel X and Y arrays. The polyline and
 * point-convertible overloads first get a List<Point>, then hand it to the list overload.
 */
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics.Optimization;
using System.Collections.Generic;

namespace NextDesignerGeometry.Converters
{
    public static class DataConverter
    {
        /// <summary>
        /// Copies by index, so X[i] and Y[i] always come from the same point; an empty list yields
        /// two empty arrays.
        /// </summary>
        public static (double[], double[]) ToXYData(this List<Point> points)
        {
            int n = points.Count;
            double[] X = new double[n];
            double[] Y = new double[n];
            for (int i = 0; i < n; i++)
            {
                Point point = points[i];
                X[i] = point.X;
                Y[i] = point.Y;
            }
            return (X, Y);
        }

        public static (double[], double[]) ToXYData(this Polyline polyline)
        {
            return polyline.Points.ToXYData();
        }

        public static (double[], double[]) ToXYData(this IPointsConvertable pointsConvertable)
        {
            return pointsConvertable.ToPoints().ToXYData();
        }

        public static (double[], double[]) ToXYData(this Rating rating)
        {
            int n = rating.Grades.Count;
            double[] Ix = new double[n];
            double[] Iy = new double[n];
            int i = 0;
            foreach (var data in rating.Grades)
            {
                // Each grade's X is its position in enumeration order, so three grades give X = 0,
                // 1, 2, with their values as Y.
                double idx = i * 1.0;
                Ix[i] = idx;
                Iy[i] = data.Value;
                i++;
            }
            return (Ix, Iy);
        }
    }
}
