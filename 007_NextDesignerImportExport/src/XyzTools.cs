/*
 * Reads a text point cloud, one point per line, into a list of points.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NextDesignerGeometry.Geometry;

namespace NextDesignerImportExport
{
    public static class XyzTools
    {
        public static List<Point> CreateFromXyzFile(string path)
        {
            // The extension check is case-sensitive, so ".XYZ" is refused.
            if (!path.EndsWith(".xyz"))
            {
                throw new ArgumentException("Make sure that path to XYZ is correct and ends up with .xyz extension");
            }

            var lines = File.ReadAllLines(path);
            var result = new List<Point>();

            foreach (var line in lines)
            {
                var myLine = line.Trim();
                // Lines are trimmed first, so indented lines that start with '#' are skipped as
                // comments too.
                if (myLine.StartsWith("#"))
                {
                    continue;
                }

                var parts = myLine.Split(new char[] { ' ', '\t', }, StringSplitOptions.RemoveEmptyEntries);
                // A line must hold exactly three values separated by spaces or tabs; a blank line
                // gives no parts and throws.
                if (parts.Length != 3)
                {
                    throw new ArgumentException("Cannot properly get the coordinates from line: " + myLine);
                }

                // TryGetDouble refuses commas and accepts exponents such as "1e3".
                var x = TextTools.TryGetDouble(parts[0]);
                var y = TextTools.TryGetDouble(parts[1]);
                var z = TextTools.TryGetDouble(parts[2]);
                result.Add(new Point(x, y, z));
            }

            return result;
        }
    }
}
