/*
 * Shared numeric settings for mass stepping and sampling, kept in mutable static fields that any
 * code may reassign.
 */
namespace NextDesignerElements.Settings
{
    public static class GeneralSettings
    {
        public static double MassStepLength = 0.5;
        public static double DistanceBetweenSamplePoints = 1.0;
        public static double OffsetDistanceForSamplingOutline = 0.01;
        public static double MinSegmentLengthForSample = 1.5;
    }
}
