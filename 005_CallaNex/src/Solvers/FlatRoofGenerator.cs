using CallaNex.Buildings.Kernel.Extensions;
using CallaNex.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NextDesignerGeometry.Geometry;

namespace CallaNex.Solvers
{
    /// <summary>
    /// Generates geometry of a flat roof (cap + pitched sides).
    /// </summary>
    public class FlatRoofGenerator
    {
        /// <summary>
        /// Perimeter of the bottom end of the rooftop, projected onto the XY plane.
        /// </summary>
        private Polyline OriginalOutlineOnXY { get; set; }

        /// <summary>
        /// Height of the rooftop where the roof starts (where it meets walls).
        /// </summary>
        private double OriginalZ { get; set; }

        /// <summary>
        /// Height of the rooftop at its very top (on the flat cap).
        /// </summary>
        private double AtticHeight { get; set; }

        /// <summary>
        /// A class that supports generation of FLAT ROOFS.
        /// </summary>
        /// <param name="bottomRooftopOutline">Outline of the rooftop where the roof starts (where it meets its wall).</param>
        /// <param name="atticHeight">Height of the roof.</param>
        public FlatRoofGenerator(Polyline bottomRooftopOutline, double atticHeight)
        {
            // The first vertex's Z is taken as the level of the whole outline; any Z variation is
            // then flattened by the projection below.
            OriginalZ = bottomRooftopOutline.Points[0].Z;
            OriginalOutlineOnXY = bottomRooftopOutline.GetSimplified(0.01).CreateProjection(Plane.CreateWorldXY());
            // A counter-clockwise orientation is forced so that the negative offsets below shrink
            // the outline inward instead of growing it.
            if (OriginalOutlineOnXY.IsCounterClockwiseFromTop() == false)
            {
                OriginalOutlineOnXY.Reverse();
            }
            AtticHeight = Math.Abs(atticHeight);
        }

        public Mesh CreateGeometry(out string report)
        {
            #region passive variables initialization

            double capOffsetPercent = 0.75; // value in percentage
            StringBuilder reportGenerator = new StringBuilder();
            List<Mesh> shellMeshes = new List<Mesh>();
            
            #endregion

            // Top of the parapet; the cap itself sits lower, at offsetRooftopAndWallLevel.
            double capOffsetRoofLevel = OriginalZ + AtticHeight;

            #region Levels for walls & roof

            Plane wallProjectionPlane = new Plane(new Point(0, 0, OriginalZ), Vector.CreateXUnit(), Vector.CreateYUnit());
            Plane rooftopProjectionPlane = new Plane(new Point(0, 0, capOffsetRoofLevel), Vector.CreateXUnit(), Vector.CreateYUnit());
            // The cap is recessed 75% of the attic height below the top. Example: Z 10, attic 1.0
            // gives top 11.0 and cap 10.25.
            double offsetRooftopAndWallLevel = OriginalZ + ((1.0 - capOffsetPercent) * AtticHeight);
            Plane offsetRooftopProjectionPlane = new Plane(new Point(0, 0, offsetRooftopAndWallLevel), Vector.CreateXUnit(), Vector.CreateYUnit());

            #endregion

            #region Generate side of the roof with offset, and cap, when succesfull.

            double capOffset = 0.7;
            List<double> capOffsets = new List<double>() { 0.50, 0.55, 0.60, 0.65, 0.75, 0.80, 0.85, 0.90 };
            // Inset by 0.7 on every segment. The result is only accepted if it keeps the same
            // segment count, because the loft below pairs segments one to one.
            Polyline offsetCapOutline = OriginalOutlineOnXY.VariableOffset(Enumerable.Repeat(-1.0 * capOffset, OriginalOutlineOnXY.GetSegmentsCount()).ToArray());
            
            // Guess the best offset value
            if (offsetCapOutline.GetSegmentsCount() != OriginalOutlineOnXY.GetSegmentsCount())
            {
                // Tried in list order, so 0.50 is preferred over larger insets once 0.7 has
                // failed.
                for (int i = 0; i < capOffsets.Count; i++)
                {
                    capOffset = capOffsets[i];
                    offsetCapOutline = OriginalOutlineOnXY.VariableOffset(Enumerable.Repeat(-1.0 * capOffset, OriginalOutlineOnXY.GetSegmentsCount()).ToArray());
                    if (offsetCapOutline.GetSegmentsCount() == OriginalOutlineOnXY.GetSegmentsCount()) { break; }
                }
            }

            // Stop if no valid offset value was found.
            if (offsetCapOutline.GetSegmentsCount() != OriginalOutlineOnXY.GetSegmentsCount())
            {
                reportGenerator.AppendLine($"ERROR: Unable to generate a valid internal offset for the flat roof.");
                report = reportGenerator.ToString();
                return null;
            }

            // Ring mesh between the outline of the rooftop and the offset cap outline, at the rooftop level.
            Mesh attic = Mesh.CreateLoft(OriginalOutlineOnXY.CreateProjection(rooftopProjectionPlane), offsetCapOutline.CreateProjection(rooftopProjectionPlane));
            shellMeshes.Add(attic);

            #endregion

            #region shift cap edge while triangulation fails, otherwise create simple cap

            Mesh cap = null;
            Polyline tryCap = offsetCapOutline.Clone();
            // Each retry rotates the start vertex by one so ear clipping begins at a different
            // corner. That gives up to Points.Count-1 attempts, one per distinct vertex of a
            // closed loop.
            for (int i = 0; i < tryCap.Points.Count - 1; i++)
            {
                if (i != 0) { tryCap = tryCap.GetWithNewLoopStart(1); }
                try
                {
                    cap = tryCap.CreateProjection(offsetRooftopProjectionPlane).TriangulateUsingEarClipping();
                }
                catch (Exception e)
                {
                    // Only the last rotation reports failure; earlier exceptions are swallowed and
                    // the next start is tried.
                    if (i == tryCap.Points.Count - 2)
                    {
                        reportGenerator.AppendLine($"ERROR: Unable to generate flat roof (even after shifting vertices of the cap edge multiple times), because:\n{e.ToString()}");
                        report = reportGenerator.ToString();
                        return null;
                    }
                    else { continue; }
                }
                break;
            }
            shellMeshes.Add(cap);

            #endregion

            #region Build internal geometry if roof height is positive.

            // A flat zero-height attic skips the vertical faces, which would be degenerate.
            if (AtticHeight > 0.0001)
            {
                Mesh internalSide = Mesh.CreateLoft(OriginalOutlineOnXY.CreateProjection(wallProjectionPlane), OriginalOutlineOnXY.CreateProjection(rooftopProjectionPlane));
                shellMeshes.Add(internalSide);

                // Drops from the parapet top down to the recessed cap, closing the gap between the
                // ring and the cap.
                Mesh internalBaseCap = Mesh.CreateLoft(offsetCapOutline.CreateProjection(rooftopProjectionPlane), offsetCapOutline.CreateProjection(offsetRooftopProjectionPlane));
                shellMeshes.Add(internalBaseCap);
            }

            #endregion

            report = "OK.";
            return Mesh.JoinMeshes(shellMeshes);
        }

        

        
    }
}
