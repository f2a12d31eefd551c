/*
 * Picks the flat types for the ends and the corridor of a building division so that the running
 * flat mix moves toward a target ratio. FlatTypesFactory lists candidate records of type, end
 * shape and count. GetFlatTypeToCreateInEnd filters those records and ranks them against the
 * current Structure, and GetFlatTypeIntervalForEndDivision gives each record its allowed width
 * interval. SetEndFlatTypeAndWidthFromCurrentStructure walks that ranking, writes end widths onto
 * a subgraph's nodes and adds the chosen flats to the caller's Structure by ref.
 * GetEndFlatTypeAndWidthFromCurrentStructure only returns a choice, and
 * GetFlatTypeToCreateInCorridor picks one corridor type by least ratio distance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NextDesignerElements;
using NextDesignerElements.Enums;
using NextDesignerMathematics;
using CallaNex.Buildings.Kernel.Elements;
using CallaNex.Buildings.Kernel.Goals;
using CallaNex.Buildings.Kernel.Settings;
using CallaNex.Buildings.Kernel.Extensions;
using CallaNex.Buildings.Kernel.Graph;
using NextDesignerMathematics.Data;

namespace CallaNex.Buildings
{
    public static class StructureCalculator
    {
        /// <summary>
        /// Tries each ranked candidate in turn and returns at the first one that fits. Before
        /// returning it writes EndFlatWidth on the start and end nodes and adds that candidate's
        /// flats (type times count times the edge's level count) to currentStructure. If nothing
        /// fits, currentStructure is unchanged and the subgraph comes back as passed in, apart from
        /// widths the both-ends branch may already have written.
        /// </summary>
        public static BuildingGraphSubGraphRecord<BuildingDivisionNode, BuildingEdgeData> SetEndFlatTypeAndWidthFromCurrentStructure(
            BuildingGraphSubGraphRecord<BuildingDivisionNode, BuildingEdgeData> subGraph,
            ref Structure currentStructure,
            StructureRatio targetStructureRatio,
            int numberOfLevels, double axisLength,
            bool oneSided = true,
            bool isEndSun = true
            )
        {
            var possibleFlatTypes = GetFlatTypeToCreateInEnd(currentStructure, targetStructureRatio, numberOfLevels, axisLength, oneSided, isEndSun);

            var coreWidth = CoreRequiements.GetWidthByLevels(numberOfLevels);

            foreach (var flatTypeTuple in possibleFlatTypes)
            {
                // The axis length minus the core width is the room left for end flats; for
                // example, an axis of 20 with a core of 3 leaves 17.
                double endFlatWidth = axisLength - coreWidth;
                double doubleSidedWidth = -1d;
                Interval2D possibleInterval2D = GetFlatTypeIntervalForEndDivision(flatTypeTuple);



                // Records with no usable width interval are skipped.
                if (possibleInterval2D.GetDiagonalLength() == 0)
                    continue;

                // With both ends, the minimum flat width is written to both nodes up front, and it
                // stays there if this candidate is then rejected and the loop moves on.
                if (subGraph.IsBothEnd())
                {
                    subGraph.startNode.EndFlatWidth = BuildingGeneratorSettings.Instance.FlatMinWidth;
                    subGraph.endNode.EndFlatWidth = BuildingGeneratorSettings.Instance.FlatMinWidth;
                    var minWidthForCurrentType = possibleInterval2D.IntervalX.Start;

                    // The edge offset is scaled by the candidate's minimum width over its count,
                    // and the candidate is dropped when the result falls outside the goal area for
                    // its type.
                    var possibleOffsetForCurrentType = subGraph.edge.Data.Offset * minWidthForCurrentType / flatTypeTuple.Item3;

                    if (!FlatGoalArea.Instance.GetByType(flatTypeTuple.Item1).DoesContain(possibleOffsetForCurrentType))
                        continue;

                    // When there is room for two minimum-width ends, each end node gets that
                    // width, other nodes get -1, and the flats are counted twice. With 17 of room,
                    // a minimum of 6 fits here since 17 > 12, but a minimum of 9 does not.
                    if (endFlatWidth > minWidthForCurrentType * 2)
                    {
                        doubleSidedWidth = minWidthForCurrentType;

                        subGraph.startNode.EndFlatWidth = subGraph.startNode.IsEndNodde() ? minWidthForCurrentType : -1;
                        subGraph.endNode.EndFlatWidth = subGraph.endNode.IsEndNodde() ? minWidthForCurrentType : -1;
                        currentStructure += (Structure.CreateFromFlatType(flatTypeTuple.Item1) * flatTypeTuple.Item3 * subGraph.edge.Data.LevelsNumber).Value * 2;

                        return subGraph;
                    }
                    else
                    {
                        // Otherwise the start keeps the minimum width, and the remainder (17 - 9 =
                        // 8 in the example) must fall inside the width interval of some candidate,
                        // found in ranking order by GetNextBestFit.
                        var minEndLengthFitting = minWidthForCurrentType;
                        var endNodeDoubleSideLength = endFlatWidth - minEndLengthFitting;

                        var endNodeDoubleSideTuple = GetNextBestFit(possibleFlatTypes, endNodeDoubleSideLength);

                        if (endNodeDoubleSideTuple.Item1 == SpaceType.NotAssigned)
                        {
                            minEndLengthFitting = possibleInterval2D.IntervalX.Start;
                            endNodeDoubleSideLength = endFlatWidth - minEndLengthFitting;

                            endNodeDoubleSideTuple = GetNextBestFit(possibleFlatTypes, endNodeDoubleSideLength);
                        }

                        var sumOfEndLength = endNodeDoubleSideLength + minEndLengthFitting;

                        // The pair is accepted only when a second type was found and the remainder
                        // exceeds the minimum flat width. If not, control drops past the one-end
                        // branch below, which does not run for a both-ends subgraph, so the next
                        // candidate is tried.
                        if (endNodeDoubleSideTuple.Item1 != SpaceType.NotAssigned &&
                            endNodeDoubleSideLength > BuildingGeneratorSettings.Instance.FlatMinWidth &&
                            sumOfEndLength <= endFlatWidth)
                        {
                            subGraph.startNode.EndFlatWidth = minEndLengthFitting;
                            // The end width is rounded down to one decimal, so 8.27 becomes 8.2.
                            subGraph.endNode.EndFlatWidth = Math.Floor(endNodeDoubleSideLength * 10) / 10;
                            // Each end is counted with its own type: the minimum-width type for the
                            // start and the best-fit type for the end.
                            currentStructure += (Structure.CreateFromFlatType(flatTypeTuple.Item1) * flatTypeTuple.Item3 * subGraph.edge.Data.LevelsNumber).Value;
                            currentStructure += (Structure.CreateFromFlatType(endNodeDoubleSideTuple.Item1) * (int)endNodeDoubleSideTuple.Item3 * subGraph.edge.Data.LevelsNumber).Value;


                            return subGraph;
                        }
                    }

                }

                if (!subGraph.IsBothEnd())
                {
                    // For a one-end subgraph, one minimum flat width is also taken off the room,
                    // giving the same room that GetEndFlatTypeAndWidthFromCurrentStructure tests.
                    endFlatWidth -= BuildingGeneratorSettings.Instance.FlatMinWidth;

                    if (possibleInterval2D.IntervalX.DoesContain(endFlatWidth))
                    {
                        // The accepted width is floored to one decimal and raised to at least
                        // FlatMinWidth. Only nodes that are end nodes get it, others get -1, and
                        // the flats are counted once.
                        doubleSidedWidth = Math.Floor(endFlatWidth * 10) / 10;
                        doubleSidedWidth = doubleSidedWidth > BuildingGeneratorSettings.Instance.FlatMinWidth ? doubleSidedWidth : BuildingGeneratorSettings.Instance.FlatMinWidth;
                        subGraph.startNode.EndFlatWidth = subGraph.startNode.IsEndNodde() ? doubleSidedWidth : -1;
                        subGraph.endNode.EndFlatWidth = subGraph.endNode.IsEndNodde() ? doubleSidedWidth : -1;

                        currentStructure += (Structure.CreateFromFlatType(flatTypeTuple.Item1) * flatTypeTuple.Item3 * subGraph.edge.Data.LevelsNumber).Value;


                        return subGraph;
                    }


                }

            }

            return subGraph;
        }

        /// <summary>
        /// Returns the first record in list order whose width interval contains currentLength, with
        /// its count widened to double; (NotAssigned, None, -1) means no record fits. The order of
        /// possibleTypes therefore decides between overlapping intervals.
        /// </summary>
        public static (SpaceType, BuildingDivisionNode.EndTypes, double) GetNextBestFit(List<(SpaceType, BuildingDivisionNode.EndTypes, int)> possibleTypes, double currentLength)
        {
            foreach ((SpaceType, BuildingDivisionNode.EndTypes, int) possibleType in possibleTypes)
            {
                if (GetFlatTypeIntervalForEndDivision(possibleType).IntervalX.DoesContain(currentLength))
                {
                    var possibleTypeNotNull = possibleType;
                    return (possibleTypeNotNull.Item1, possibleTypeNotNull.Item2, possibleTypeNotNull.Item3);
                }
            }
            return (SpaceType.NotAssigned, BuildingDivisionNode.EndTypes.None, -1);
        }

        /// <summary>
        /// Returns the type, end shape and width of the first ranked candidate whose interval
        /// starts at or below the room left after one minimum flat width and the core. It does not
        /// write to nodes or to the structure, and returns (NotAssigned, None, -1) when no
        /// candidate qualifies.
        /// </summary>
        public static (SpaceType type, BuildingDivisionNode.EndTypes endType, double endFlatWidth) GetEndFlatTypeAndWidthFromCurrentStructure(
            Structure currentStructure,
            StructureRatio targetStructureRatio,
            int numberOfLevels, double axisLength,
            bool oneSided = true,
            bool isEndSun = true
            )
        {
            List<(SpaceType, BuildingDivisionNode.EndTypes, int)> possibleFlatTypes = GetFlatTypeToCreateInEnd(currentStructure, targetStructureRatio, numberOfLevels, axisLength, oneSided, isEndSun);

            foreach (var flatTypeTuple in possibleFlatTypes)
            {
                double endFlatWidth = -1;
                Interval2D possibleInterval2D = GetFlatTypeIntervalForEndDivision(flatTypeTuple);

                if (possibleInterval2D.GetDiagonalLength() == 0)
                    continue;

                var minEndLength = axisLength - BuildingGeneratorSettings.Instance.FlatMinWidth;
                var cw = CoreRequiements.GetWidthByLevels(numberOfLevels);
                // Room for the end: for example, an axis of 20, a FlatMinWidth of 4 and a core of
                // 3 leave 13.
                var tempDoubleWidth = minEndLength - CoreRequiements.GetWidthByLevels(numberOfLevels);

                // Room inside the interval is used as the width, floored to one decimal and raised
                // to at least FlatMinWidth; against [10, 14], a room of 13 gives 13.
                if (possibleInterval2D.IntervalX.DoesContain(tempDoubleWidth))
                {
                    endFlatWidth = Math.Floor(tempDoubleWidth * 10) / 10;
                    endFlatWidth = endFlatWidth > BuildingGeneratorSettings.Instance.FlatMinWidth
                        ? endFlatWidth
                        : BuildingGeneratorSettings.Instance.FlatMinWidth;
                }

                // Room beyond the interval sets the width to the interval's start, so against [6,
                // 9] a room of 13 gives 6.
                if (tempDoubleWidth > possibleInterval2D.IntervalX.End)
                {
                    endFlatWidth = possibleInterval2D.IntervalX.Start;
                    endFlatWidth = endFlatWidth > BuildingGeneratorSettings.Instance.FlatMinWidth
                        ? endFlatWidth
                        : BuildingGeneratorSettings.Instance.FlatMinWidth;
                }

                // Any room at or above the interval start returns the candidate; room below it,
                // say 13 against [15, 18], moves on to the next candidate.
                if (tempDoubleWidth >= possibleInterval2D.IntervalX.Start)
                {
                    return (flatTypeTuple.Item1, flatTypeTuple.Item2, endFlatWidth);
                }

                continue;
            }

            return (SpaceType.NotAssigned, BuildingDivisionNode.EndTypes.None, -1);
        }

        /// <summary>
        /// Maps a record to its allowed width interval: OneRectangle ends use the double-sided
        /// goals and TwoRectangles ends use the single-sided goals. Any other end shape keeps a new
        /// Interval2D, and only the exact record (NotAssigned, None, 0) throws.
        /// </summary>
        public static Interval2D GetFlatTypeIntervalForEndDivision((SpaceType, BuildingDivisionNode.EndTypes, int) flatTypeRecord)
        {
            Interval2D possibleInterval2D = new Interval2D();
            if (flatTypeRecord.Item2 == BuildingDivisionNode.EndTypes.OneRectangle)
            {
                possibleInterval2D = FlatGoalsDoubleSided.Instance.GetByType(flatTypeRecord.Item1);
            }
            if (flatTypeRecord.Item2 == BuildingDivisionNode.EndTypes.TwoRectangles)
            {
                possibleInterval2D = FlatGoalsSingleSided.Instance.GetByType(flatTypeRecord.Item1);
            }

            if ((flatTypeRecord.Item1, flatTypeRecord.Item2, flatTypeRecord.Item3) ==
                (SpaceType.NotAssigned, BuildingDivisionNode.EndTypes.None, 0))
                throw new Exception("Unknown EndDivisionType");

            return possibleInterval2D;

        }

        /// <summary>
        /// Builds the candidate records, each holding a flat type, an end shape and a count that is
        /// 2 for TwoRectangles and 1 for OneRectangle. One-sided buildings offer studios up to two
        /// bedrooms as pairs and three bedrooms as one. Double-sided buildings offer one to four
        /// bedrooms as single rectangles.
        /// </summary>
        public static List<(SpaceType, BuildingDivisionNode.EndTypes, int)> FlatTypesFactory(bool endSun, bool oneSided, bool isShort = false)
        {
            List<(SpaceType, BuildingDivisionNode.EndTypes, int)> temp = null;

            if (oneSided)
            {
                temp = new List<(SpaceType, BuildingDivisionNode.EndTypes, int)>
                {
                    (SpaceType.Flat0Bedroom, BuildingDivisionNode.EndTypes.TwoRectangles, 2),
                    (SpaceType.Flat1Bedroom, BuildingDivisionNode.EndTypes.TwoRectangles, 2),
                    (SpaceType.Flat2Bedrooms, BuildingDivisionNode.EndTypes.TwoRectangles, 2),
                    (SpaceType.Flat3Bedrooms, BuildingDivisionNode.EndTypes.OneRectangle, 1)
                };
            }
            else
            {
                temp = new List<(SpaceType, BuildingDivisionNode.EndTypes, int)>
                {
                    (SpaceType.Flat1Bedroom, BuildingDivisionNode.EndTypes.OneRectangle, 1),
                    (SpaceType.Flat2Bedrooms, BuildingDivisionNode.EndTypes.OneRectangle, 1),
                    (SpaceType.Flat3Bedrooms, BuildingDivisionNode.EndTypes.OneRectangle, 1),
                    (SpaceType.Flat4Bedrooms, BuildingDivisionNode.EndTypes.OneRectangle, 1)
                };
            }

            // A sunny end also allows paired three- and four-bedroom flats, so Flat3Bedrooms can
            // then appear twice with different end shapes.
            if (endSun)
            {
                temp.Add((SpaceType.Flat3Bedrooms, BuildingDivisionNode.EndTypes.TwoRectangles, 2));
                temp.Add((SpaceType.Flat4Bedrooms, BuildingDivisionNode.EndTypes.TwoRectangles, 2));
            }
            // Short ends drop every paired record. The loop walks a copy because removing from the
            // list being enumerated would throw. One-sided, sunny and short leaves only
            // (Flat3Bedrooms, OneRectangle, 1).
            if (isShort)
            {
                foreach ((SpaceType, BuildingDivisionNode.EndTypes, int) structureTemp in temp.ToList())
                {
                    if (structureTemp.Item2 == BuildingDivisionNode.EndTypes.TwoRectangles)
                    {
                        temp.Remove(structureTemp);
                    }
                }
            }

            return temp;
        }



        /// <summary>
        /// Returns the end candidates ranked by descending minimum goal area of the type. Among
        /// equal areas, they are ranked by how close the flat mix would come to the target after
        /// adding count times numberOfLevels flats of that type.
        /// </summary>
        public static List<(SpaceType, BuildingDivisionNode.EndTypes, int)> GetFlatTypeToCreateInEnd(
            Structure actualStructure,
            StructureRatio structureRatioExpected, int numberOfLevels, double length,
            bool oneSided = true,
            bool isEndSun = true)
        {
            // Per-type differences between the expected ratio and the current mix, keyed by the
            // type's name.
            var dictOfFaults = StructureRatioExtention.GetFlatDiference(structureRatioExpected, actualStructure.ToStructureRatio());

            var leastFault = dictOfFaults.OrderBy(x => x.Value).
                                      FirstOrDefault().Key;

            var validSpace = true;

            // Axis lengths under 3 count as short, which removes paired end records in
            // FlatTypesFactory.
            var isShort = length < 3 ? true : false;
            var temp2 = FlatTypesFactory(isEndSun, oneSided, isShort);

            var overLoaded = false;
            if (!overLoaded)
            {
                var temp3 = new List<(SpaceType, BuildingDivisionNode.EndTypes, int)>();
                // A record is kept when its type still has a positive difference to the target. A
                // type whose expected ratio entry equals 1 is kept anyway, but only its first
                // record, since the check looks for an already kept record of the same type.
                foreach (var flatType in temp2)
                {
                    if (dictOfFaults[flatType.Item1.ToString()] > 0)
                    {
                        temp3.Add(flatType);
                    }

                    var standardRatio = StructureRatioExtention.ToDictionary(structureRatioExpected)[flatType.Item1.ToString()];

                    if (temp3.Where(x => x.Item1.ToString() == flatType.Item1.ToString()).Count() == 0 && standardRatio == 1)
                    {
                        temp3.Add(flatType);
                    }
                }
                temp2 = temp3;
            }
            // Lazy ordering by the ratio distance the mix would reach with this candidate added.
            var possibleFlats = temp2.OrderBy(candidate => new StructureRatio(actualStructure + Structure.CreateFromFlatType(candidate.Item1) * candidate.Item3 * numberOfLevels).GetDistanceTo(structureRatioExpected));

            if (validSpace)
            {
                try
                {
                    // OrderByDescending is stable, so records with the same minimum goal area keep
                    // their distance order. Both sort keys are first computed inside Count; if
                    // that throws, the catch leads to the distance order alone, which the final
                    // ToList evaluates again.
                    var k = possibleFlats.OrderByDescending(candidate => FlatGoalArea.Instance.GetByType(candidate.Item1).Start);

                    var count = k.Count();

                    return k.ToList();
                }
                catch (Exception ex)
                {
                    var eje = ex.Message;
                }
            }
            return possibleFlats.ToList();
        }

        /// <summary>
        /// Adds numberOfLevels flats of each allowed type to the current mix in turn and returns
        /// the type whose resulting ratio is nearest the target. One-sided buildings try studios up
        /// to two bedrooms, and double-sided buildings try one to four bedrooms.
        /// </summary>
        public static SpaceType GetFlatTypeToCreateInCorridor(Structure actualStructure, StructureRatio structureRatioExpected, int numberOfLevels, bool oneSided = true)
        {
            StructureRatio[] possibleCombos;

            if (oneSided)
            {
                possibleCombos = new[]
                {
                    new StructureRatio(actualStructure + Structure.CreateFromFlatType(SpaceType.Flat0Bedroom) * numberOfLevels),
                    new StructureRatio(actualStructure + Structure.CreateFromFlatType(SpaceType.Flat1Bedroom) * numberOfLevels),
                    new StructureRatio(actualStructure + Structure.CreateFromFlatType(SpaceType.Flat2Bedrooms) * numberOfLevels)
                };
            }
            else
            {
                possibleCombos = new[]
                {
                    new StructureRatio(actualStructure + Structure.CreateFromFlatType(SpaceType.Flat1Bedroom) * numberOfLevels),
                    new StructureRatio(actualStructure + Structure.CreateFromFlatType(SpaceType.Flat2Bedrooms) * numberOfLevels),
                    new StructureRatio(actualStructure + Structure.CreateFromFlatType(SpaceType.Flat3Bedrooms) * numberOfLevels),
                    new StructureRatio(actualStructure + Structure.CreateFromFlatType(SpaceType.Flat4Bedrooms) * numberOfLevels)
                };
            }


            // spaceType must list the same types in the same order as possibleCombos, because both
            // are read by the same index.
            SpaceType[] spaceType = new[] { SpaceType.Flat0Bedroom, SpaceType.Flat1Bedroom, SpaceType.Flat2Bedrooms };

            if (!oneSided)
            {
                spaceType = new[] { SpaceType.Flat1Bedroom, SpaceType.Flat2Bedrooms, SpaceType.Flat3Bedrooms, SpaceType.Flat4Bedrooms };
            }

            // Flat0Bedroom is only a placeholder until the first comparison, which always replaces
            // it because the starting distance is infinite.
            var chosenType = SpaceType.Flat0Bedroom;
            var minDist = double.PositiveInfinity;

            for (var i = 0; i < possibleCombos.Length; i++)
            {
                var possibleCombo = possibleCombos[i];
                var type = spaceType[i];
                var distToExpected = possibleCombo.GetDistanceTo(structureRatioExpected);

                // Strict less-than keeps the earlier type when distances are equal.
                if (distToExpected < minDist)
                {
                    chosenType = type;
                    minDist = distToExpected;
                }
            }

            return chosenType;
        }

    }
}
