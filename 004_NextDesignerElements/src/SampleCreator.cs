/*
 * Builds sample rays along a closed polyline that lies in one XY plane, spaced by a fixed step of
 * arc length, each perpendicular to the outline on one side of it. Both public methods check the
 * outline, pick a rotation sign from its winding and pass it to CreateSamples. That method walks
 * the length and makes one ray per step. Settings.GeneralSettings supplies the spacing, the offset
 * and the short-segment cutoff.
 */
using NextDesignerGeometry.Geometry;
using System;
using System.Collections.Generic;

namespace NextDesignerElements
{
    public static class SampleCreator
    {
        public static List<Ray> CreateFromOutlineOutside(Polyline outline)
        {
            if (!CanPolylineBeUsedForSamples(outline))
            {
                throw new ArgumentException("Given outline cannot be used for sample generator");
            }

            // Rotating the tangent of a counter-clockwise outline by -90° about Z turns it to the
            // right, away from the enclosed area; a clockwise outline needs +90° instead.
            double rotationAngle = outline.IsCounterClockwiseFromTop() ? -System.Math.PI / 2 : Math.PI / 2;

            return CreateSamples(outline, rotationAngle);
        }


        public static List<Ray> CreateFromOutlineInside(Polyline outline)
        {
            if (!CanPolylineBeUsedForSamples(outline))
            {
                throw new ArgumentException("Given outline cannot be used for sample generator");
            }

            // These are the opposite signs to the outside case, so rays turn toward the enclosed
            // area.
            double rotationAngle = outline.IsCounterClockwiseFromTop() ? Math.PI / 2 : -System.Math.PI / 2;

            return CreateSamples(outline, rotationAngle);
        }

        private static bool CanPolylineBeUsedForSamples(Polyline polyline)
        {
            if (!polyline.IsClosed())
            {
                return false;
            }
            if(!polyline.IsOnOneXYPlane())
            {
                return false;
            }

            return true;
        }

        private static List<Ray> CreateSamples(Polyline outline, double rotationAngle)
        {
            List<Ray> resultSamples = new List<Ray>();

            double currentLength = 0;
            double outlineLength = outline.GetLength();

            // The strict comparison samples length 0 but not the full length, which is the same
            // point on a closed outline. With a length of 10 and a step of 3, samples fall at 0,
            // 3, 6 and 9.
            while (currentLength < outlineLength)
            {
                double parameter = outline.GetParameterAtLength(currentLength);

                // A point on a too-short segment is skipped, but the length still advances, so
                // later samples keep their spacing.
                if (outline.GetSegment(parameter).GetLength() < Settings.GeneralSettings.MinSegmentLengthForSample)
                {
                    currentLength += Settings.GeneralSettings.DistanceBetweenSamplePoints;
                    continue;
                }

                Point basePoint = outline.GetPointAtParameter(parameter);
                Vector rayDirection = outline.GetTangentAtParameter(parameter).GetRotated(Vector.CreateZUnit(), rotationAngle);
                // Moves the start along the ray direction by the offset, so the ray begins away
                // from the outline rather than on it.
                Point rayBasePoint = basePoint + (rayDirection * Settings.GeneralSettings.OffsetDistanceForSamplingOutline);
                Ray ray = new Ray(rayBasePoint, rayDirection);
                resultSamples.Add(ray);

                currentLength += Settings.GeneralSettings.DistanceBetweenSamplePoints;
            }

            return resultSamples;
        }
    }
}
