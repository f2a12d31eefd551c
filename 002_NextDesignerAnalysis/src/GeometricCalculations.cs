namespace NextDesignerAnalysis
{
    using System;

    /// <summary>
    /// Holds geometric calculations for NextDesigner Analysis.
    /// </summary>
    public static class GeometricCalculations
    {
        /// <summary>
        /// Calculates the window sector angle.
        /// </summary>
        /// <param name="windowWidth">The window width.</param>
        /// <param name="wallThickness">The wall thickness.</param>
        /// <returns>Window Sector Angle.</returns>
        public static double CalculateWindowSectorAngle(double windowWidth, double wallThickness)
        {
            // Zero or negative sizes are rejected so the ratio inside Atan is always finite and
            // positive.
            if (windowWidth <= 0)
            {
                throw new ArgumentException("Window width should be > 0.0");
            }

            if (wallThickness <= 0)
            {
                throw new ArgumentException("Wall thickness should be > 0.0");
            }

            // Full opening angle of the view sector through a wall opening, in radians. Example:
            // width 1.0, thickness 0.5 gives 2*atan(1) = pi/2.
            return 2 * Math.Atan(windowWidth / (2 * wallThickness));
        }
    }
}
