/*
 * Turns a StructureRatio's five flat-type shares into string-keyed dictionaries, either as plain
 * values or as a per-type difference against another ratio.
 */
using NextDesignerElements;
using System.Collections.Generic;

namespace CallaNex.Buildings.Kernel.Extensions
{
    public static class StructureRatioExtention
    {
        /// <summary>
        /// Keys match the property names and are the same in both methods, so a value and a
        /// difference can be paired by key.
        /// </summary>
        public static Dictionary<string, double> ToDictionary(this StructureRatio structure)
        {
            return new Dictionary<string, double>
            {
                { "Flat0Bedroom", structure.Flat0Bedroom },
                { "Flat1Bedroom", structure.Flat1Bedroom },
                { "Flat2Bedrooms", structure.Flat2Bedrooms },
                { "Flat3Bedrooms", structure.Flat3Bedrooms },
                { "Flat4Bedrooms", structure.Flat4Bedrooms },
            };
        }

        /// <summary>
        /// Each entry is this value minus the other's, so a positive result means this structure
        /// has the larger share; for example, 0.3 against 0.2 gives 0.1.
        /// </summary>
        public static Dictionary<string, double> GetFlatDiference(this StructureRatio structure, StructureRatio otherStructure)
        {
            return new Dictionary<string, double>
            {
                { "Flat0Bedroom", structure.Flat0Bedroom - otherStructure.Flat0Bedroom  },
                { "Flat1Bedroom", structure.Flat1Bedroom - otherStructure.Flat1Bedroom },
                { "Flat2Bedrooms", structure.Flat2Bedrooms - otherStructure.Flat2Bedrooms },
                { "Flat3Bedrooms", structure.Flat3Bedrooms - otherStructure.Flat3Bedrooms },
                { "Flat4Bedrooms", structure.Flat4Bedrooms - otherStructure.Flat4Bedrooms },
            };
        }
    }
}
