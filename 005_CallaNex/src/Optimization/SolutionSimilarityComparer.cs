/*
 * Decides whether two solutions count as identical or merely similar from a similarity score, and
 * computes that score from two boolean vectors. The thresholds shift with the total area of
 * building zones. The two threshold checks share the same area scaling and differ only in which
 * configured threshold pair they read.
 */
using System;
using NextDesignerElements;

namespace CallaNex.Optimization
{
    public static class SolutionSimilarityComparer
    {
        /// <summary>
        /// New opt.
        /// </summary>
        /// <param name="similarity"></param>
        /// <param name="totalAreaOfBuildingZones"></param>
        /// <param name="optimizationSettings"></param>
        /// <returns></returns>
        public static bool AreIdentical(double similarity, double totalAreaOfBuildingZones, Config.Settings.OptimizationSettings optimizationSettings)
        {
            double percentTransform = 0.0f;
            // The scale factor is 0 up to an area of 12000, rises linearly to 1 at 100000 and is
            // capped there; an area of 56000 gives 0.5.
            if (totalAreaOfBuildingZones > 12000)
            {
                percentTransform = (totalAreaOfBuildingZones - 12000) / (100000 - 12000);
            }

            if (percentTransform > 1.0f)
                percentTransform = 1.0f;

            double upperBound = optimizationSettings.SimilarityIdentityThreshold.UpperBoundDefault;
            // lowerBound holds LowerBoundDefault minus UpperBoundDefault, so the threshold moves
            // from the upper default at small sites to the lower default at large ones. For
            // example, defaults of 0.9 and 0.7 with a factor of 0.5 give 0.8.
            double lowerBound = optimizationSettings.SimilarityIdentityThreshold.LowerBoundDefault - upperBound;
            var moduloThreshold = upperBound + (lowerBound * percentTransform);

            return similarity >= moduloThreshold;
        }

        /// <summary>
        /// New optimization. 
        /// </summary>
        /// <param name="similarity"></param>
        /// <param name="totalAreaOfBuildingZones"></param>
        /// <param name="optimizationSettings"></param>
        /// <returns></returns>
        public static bool AreSimilar(double similarity, double totalAreaOfBuildingZones, Config.Settings.OptimizationSettings optimizationSettings)
        {
            double percentTransform = 0.0f;
            if (totalAreaOfBuildingZones > 12000)
            {
                percentTransform = (totalAreaOfBuildingZones - 12000) / (100000 - 12000);
            }

            if (percentTransform > 1.0f)
                percentTransform = 1.0f;

            // Uses the same scaling as AreIdentical with the cluster threshold pair; a score equal
            // to the threshold counts as similar.
            double upperBound = optimizationSettings.SimilarityClusterThreshold.UpperBoundDefault;
            double lowerBound = optimizationSettings.SimilarityClusterThreshold.LowerBoundDefault - upperBound;
            var moduloThreshold = upperBound + (lowerBound * percentTransform);

            return similarity >= moduloThreshold;
        }


        /// <summary>
        /// Similarity is measured as the share of matching entries of the two vectors.
        /// When treatEmptySpacesAsSimilarity is false, only positions set in at least one
        /// of the vectors are counted; two vectors with no set positions are treated as identical.
        /// </summary>
        /// <param name="vectorA"></param>
        /// <param name="vectorB"></param>
        /// <param name="treatEmptySpacesAsSimilarity"></param>
        /// <exception cref="ArgumentException"></exception>
        public static double CalculateSimilarity(bool[] vectorA, bool[] vectorB, bool treatEmptySpacesAsSimilarity = true)
        {
            if (vectorA.Length != vectorB.Length)
            {
                throw new ArgumentException("Vectors have to be of equal length");
            }

            // Matching false entries count here: [T,F,F] against [T,T,F] matches in two of three
            // positions, giving 2/3. Two empty vectors divide 0 by 0 and give NaN.
            if (treatEmptySpacesAsSimilarity)
            {
                int count = vectorA.Length;
                int matches = 0;
                for (int i = 0; i < vectorA.Length; i++)
                {
                    if (vectorA[i] == vectorB[i])
                    {
                        matches++;
                    }
                }
                return (double)matches / (double)count;
            }

            // Here only positions set in both vectors are counted against positions set in either,
            // so the same pair gives 1/2.
            int envelopeCount = 0;
            int unionCount = 0;
            for (int i = 0; i < vectorA.Length; i++)
            {
                if (vectorA[i] || vectorB[i])
                {
                    envelopeCount++;
                }

                if (vectorA[i] && vectorB[i])
                {
                    unionCount++;
                }
            }

            if (envelopeCount == 0)
            {
                return 1;
            }
            return (double)unionCount / (double)envelopeCount;
        }

    }
}
