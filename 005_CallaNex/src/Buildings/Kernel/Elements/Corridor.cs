/*
 * Splits an ordered list of strip polylines into flats, using a running tally of flat types.
 * GenerateFromSetOfStrips builds a Corridor whose constructor runs GenerateStructure. That loop
 * asks StructureCalculator for the next flat type given the totals so far, then consumes strips
 * from the front until their area exceeds that type's average goal area. An undersized final flat
 * is merged into the one before it. The corridor's structure is added to the caller's ref total,
 * and its flats are returned.
 */
using NextDesignerElements.Enums;
using CallaNex.Buildings.Kernel.Enums;
using CallaNex.Buildings.Kernel.Goals;
using NextDesignerGeometry.Geometry;
using System.Collections.Generic;
using System.Linq;

namespace CallaNex.Buildings.Kernel.Elements
{
    public class Corridor : Unit
    {
        private AreaSliceSet AreaSliceSet { get; }

        private FlatGoalArea MinimumAreas { get; }

        private List<Polyline> FlatStrips = new List<Polyline>();

        /// <summary>
        /// FlatStrips is left as its empty initial list here, so GenerateStructure produces no
        /// flats.
        /// </summary>
        private Corridor(AreaSliceSet areaSliceSet, int numberOfFloors, NextDesignerElements.Structure actualStructure, NextDesignerElements.StructureRatio structureRatioExpected, FlatGoalArea minimumAreas)
        {
            this.AreaSliceSet = areaSliceSet;
            this.NumberOfFloors = numberOfFloors;
            this.MinimumAreas = minimumAreas;

            this.GenerateStructure(actualStructure, structureRatioExpected);
        }

        private Corridor(List<Polyline> stripsPolylines, int numberOfFloors, NextDesignerElements.Structure actualStructure, NextDesignerElements.StructureRatio structureRatioExpected, FlatGoalArea minimumAreas)
        {
            Flats = new List<Flat>();
            this.FlatStrips = stripsPolylines;
            this.NumberOfFloors = numberOfFloors;
            this.MinimumAreas = minimumAreas;

            this.GenerateStructure(actualStructure, structureRatioExpected);
        }


        public static List<Flat> GenerateFromSetOfStrips(List<Polyline> stripsPolylines, int numberOfFloors, NextDesignerElements.StructureRatio structureRatioExpected, ref NextDesignerElements.Structure structureExisting, FlatGoalArea minimumAreas)
        {
            List<Corridor> corridors = new List<Corridor>();

            var structureForGeneration = structureExisting;

            var corridor = new Corridor(stripsPolylines, numberOfFloors, structureForGeneration, structureRatioExpected, minimumAreas);

            // The caller's structure grows by this corridor's structure, so the next call chooses
            // flat types against the updated totals.
            structureForGeneration = structureForGeneration + corridor.Structure;

            structureExisting = structureForGeneration;

            corridors.Add(corridor);

            return corridor.Flats;




        }

        private void GenerateStructure(NextDesignerElements.Structure actualStructure, NextDesignerElements.StructureRatio structureRatioExpected)
        {
            var flats = new List<Flat>();
            // leftStrips is replaced with a new list on each pass, so FlatStrips itself is never
            // shortened. CreateFlat always consumes at least one strip, which guarantees the loop
            // ends.
            var leftStrips = FlatStrips;

            var correctedStructureActual = actualStructure;

            while (leftStrips.Count != 0)
            {
                var flatType = StructureCalculator.GetFlatTypeToCreateInCorridor(correctedStructureActual, structureRatioExpected, NumberOfFloors);

                // The type's structure is multiplied by NumberOfFloors because the same flat
                // repeats on every floor.
                var createdStructure = NextDesignerElements.Structure.CreateFromFlatType(flatType) * this.NumberOfFloors;

                // The running total includes each new flat, so the next type choice accounts for
                // it.
                correctedStructureActual = correctedStructureActual + createdStructure;

                int countOfLeftStripsAfttron;

                var newFlat = CreateFlat(flatType, leftStrips, out countOfLeftStripsAfttron);

                flats.Add(newFlat);

                leftStrips = leftStrips.Skip(countOfLeftStripsAfttron).ToList();

            }



            if (flats.Count > 1)
            {
                var lastFlat = flats[flats.Count - 1];
                var prelastFlat = flats[flats.Count - 2];

                // Only the last flat is checked; if its area is not a valid goal, it is merged
                // into the previous flat.
                if (!FlatGoalArea.Instance.IsValidGoal(lastFlat.GrossArea))
                {
                    flats[flats.Count - 2] = prelastFlat + lastFlat;
                    flats.RemoveAt(flats.Count - 1);
                }

            }

            this.Flats = flats;

            // The structure is recomputed from the final flats, so a merge is reflected in it.
            this.CalculateStructureByFlats();

        }


        private Flat CreateFlat(SpaceType flatTypeToCreate, List<Polyline> stripsLeft, out int countOfStrips)
        {
            // Strips are taken until their summed area strictly exceeds the average goal area.
            // With an average of 60 and strips of 25 each, three strips (75) are used. If the
            // remaining strips never exceed it, all of them go into one flat.
            var minimalArea = FlatGoalArea.Instance.GetByType(flatTypeToCreate).GetAverage();

            var index = 0;
            var addedPolylines = new List<Polyline>();
            foreach (var item in stripsLeft)
            {
                addedPolylines.Add(item);

                index++;

                if (addedPolylines.Select(x => x.CalculateArea()).Sum() > minimalArea)
                {
                    break;
                }
            }

            var flat = new Flat(flatTypeToCreate, addedPolylines);

            countOfStrips = index;

            return flat;
        }

        public Line GetShortestEdge(Polyline poly)
        {
            // First throws for a polyline with no segments. Among equal lengths, the segment that
            // comes first in segment order is returned.
            return poly.GetSegments().OrderBy(x => x.GetLength()).First();
        }


    }







}
