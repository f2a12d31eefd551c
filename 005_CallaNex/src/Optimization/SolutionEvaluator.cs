/*
 * Scores a generated site solution for the optimizer and reports why it may be unusable.
 * EvaluateSolution first calls CreateObjectives, which picks the objective set from the configured
 * fitness function. It then gathers, in order, the footprint area outside building zones, pairwise
 * building distances, daylight and obstruction analyses, element counts, the effect on neighbour
 * samples, and per-zone coverage and floor-area figures. Finally it fills the objective values
 * according to the same fitness function. EvaluateSolution mutates the solution it receives by
 * reference, clearing analysis points and replacing its result models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NextDesignerAnalysis.Daylight;
using NextDesignerAnalysis.Interfaces;
using NextDesignerAnalysis.Obstructing;
using NextDesignerElements;
using NextDesignerElements.Enums;
using NextDesignerElements.Interfaces;
using CallaNex.Extensions;
using CallaNex.Optimization.Elements;
using CallaNex.Optimization.Enums;
using NextDesignerGeometry.Geometry;
using NextDesignerMathematics.Data;
using Point = NextDesignerGeometry.Geometry.Point;
using Polyline = NextDesignerGeometry.Geometry.Polyline;
using static CallaNex.Config.Settings.OptimizationSettings;

namespace CallaNex.Optimization
{
    public static class SolutionEvaluator
    {
        /// <summary>
        /// Returns three objectives for the first three fitness functions and a single one for the
        /// last. EvaluateSolution relies on this count and order when it writes Value at indexes 0,
        /// 1 and 2.
        /// </summary>
        public static Objective[] CreateObjectives(Config.Settings.OptimizationSettings optimizationSettings)
        {
            var objectives = new List<Objective>();

            switch (optimizationSettings.FitnessFunction.Value)
            {
                // Each objective is built with 0 as its second constructor argument;
                // EvaluateSolution overwrites the values later.
                case (int)EFitnessFunction.PUM_penalty_lack_of_sun_and_obstruction:
                    {
                        objectives = new List<Objective> 
                        {
                            new Objective("PUM", 0),
                            new Objective("Nasłonecznienie", 0),
                            new Objective("Przesłanianie", 0),
                        };
                    }
                    break;
                case (int)EFitnessFunction.PUM_distance_from_optimal_PZ_and_PC:
                    {
                        objectives = new List<Objective>
                        {
                            new Objective("PUM karany za odległość do maks. PZ i PC", 0),
                            new Objective("Nasłonecznienie", 0),
                            new Objective("Przesłanianie", 0),
                        };
                    }
                    break;
                case (int)EFitnessFunction.PUM_max_penalty_percentage_PZ_and_PC:
                    {
                        objectives = new List<Objective>
                        {
                            new Objective("PUM karany za przekroczenie PZ i PC", 0),
                            new Objective("Nasłonecznienie", 0),
                            new Objective("Przesłanianie", 0),
                        };
                    }
                    break;
                case (int)EFitnessFunction.PUM_fullfils_sun_and_obstruction_max_penalty_percentage_PZ_and_PC:
                    {
                        objectives = new List<Objective>
                        {
                            new Objective("PUM spełniający nasł. i przes., karany za przekroczenie PZ i PC", 0),
                        };
                    }
                    break;
                // An unrecognised value throws here, before EvaluateSolution does any geometry or
                // analysis work.
                default:
                    throw new ArgumentException("OptimizationSettings.FitnessFunction not recognized.");
            }

            return objectives.ToArray();
        }


        /// <summary>
        /// Returns the objectives together with a validity flag and a report. When an early check
        /// fails, the objectives come back as CreateObjectives built them, without measured values.
        /// Later failures still fill the values but leave isValid false.
        /// </summary>
        public static Objective[] EvaluateSolution(ref Solution resultSolution, Config.Settings.OptimizationSettings optimizationSettings, out bool isValid, out string report)
        {
            isValid = true;
            report = "No errors.";
            var objectives = CreateObjectives(optimizationSettings);

            var stringBuilder = new StringBuilder();

            // The penalty accumulates over all masses and stays 0 when the flag is off.
            bool measureObstructions = optimizationSettings.PenalizeBuildingsOutsideBuildingZone;
            double obstructedAreaPenalty = 0;

            // This flag alone enables the area penalty, and the same flag later decides whether
            // the penalty is added to the first objective.
            if (measureObstructions)
            {
                // This holds only the current mass's outline. It is cleared for each mass, so
                // every outline is clipped once and weighted by its own level count.
                var obstructAreas = new List<Polyline>();

                var buildingZones = resultSolution.Input.InputModel.BuildingZones.Select(zone => zone.Boundary).ToList();
                var excludedZones = resultSolution.Input.InputModel.ExcludedZones.Select(zone => zone.Boundary).ToList();

                foreach (var mass in resultSolution.PhysicalModel.BuildingMasses)
                {
                    obstructAreas.Clear();
                    obstructAreas.Add(mass.BottomOutline.CreateProjection(Plane.CreateWorldXY()));
                    // Keeps the part of the footprint that lies outside every building zone.
                    var obstructedZones = obstructAreas.PolylineBoolean(buildingZones, ClipperLib.ClipType.ctDifference).Item1;
                    var excludedZonesAndObstructAreusXOR = obstructedZones.PolylineBoolean(excludedZones, ClipperLib.ClipType.ctXor).Item1;
                    // XOR with the excluded zones, followed by subtracting them again, leaves the
                    // part outside both building and excluded zones. Footprint lying in an
                    // excluded zone is therefore not charged here.
                    var resultOfPenalty = excludedZonesAndObstructAreusXOR.PolylineBoolean(excludedZones, ClipperLib.ClipType.ctDifference).Item1;
                    int numberOfLevels = mass.LevelHeights.Count; //krotność obliczania kary za kolizje

                    foreach (var penalty in resultOfPenalty)
                    {
                        // Each valid piece costs twice its area per level: an area of 10 on a mass
                        // with 4 levels adds 80.
                        if (penalty.IsValid2DPolygon())
                            obstructedAreaPenalty += penalty.CalculateArea() * numberOfLevels * 2.0;
                    }
                }
            }

            #region putting constraints into objectives
            var minimumDistanceBuildings = resultSolution.Input.ProjectData.MinimumDistanceBetweenBuildings;
            // A zero or negative minimum distance disables this check.
            if (minimumDistanceBuildings != double.NaN
                 && minimumDistanceBuildings > 0)
            {
                var polylines = new List<Polyline>();
                foreach (var mass in resultSolution.PhysicalModel.BuildingMasses)
                {
                    polylines.Add(mass.BottomOutline.CreateProjection(Plane.CreateWorldXY()));
                }

                // Footprints are built in the same order as BuildingMasses, so index i in both
                // lists refers to the same mass. Pairs sharing a ParentGuid are exempt, and a
                // shortfall only adds a report line; it does not set isValid.
                for (int i = 0; i < polylines.Count - 1; i++)
                {
                    for (int j = i + 1; j < polylines.Count; j++)
                    {
                        var distance = polylines[i].GetDistanceTo(polylines[j]);
                        if ((resultSolution.PhysicalModel.BuildingMasses[i].ParentGuid
                            != resultSolution.PhysicalModel.BuildingMasses[j].ParentGuid)
                            && distance < minimumDistanceBuildings)
                        {
                            stringBuilder.AppendLine($"Minimum distance check failed for buildings [{i:d3}] and [{j:d3}]");
                        }
                    }
                }
            }
            #endregion

            var daylight = resultSolution.GetDaylightAnalysis();
            var obstruction = resultSolution.GetObstructionAnalysis();
            // This list is used twice: once for the solution analysis and again for the neighbour
            // comparison.
            var listOfAnalysesWeWant = new List<IAnalysis>() { daylight, obstruction };

            string aLog;
            // A failed analysis marks the solution invalid, but the count checks below still run
            // and add their messages before the early return.
            if (!SolutionAnalyzer.TryAnalyze(ref resultSolution, listOfAnalysesWeWant, out aLog))
            {
                stringBuilder.Append(aLog);
                stringBuilder.AppendLine("Analysis failed");
                isValid = false;
            }

            #region Elements checking Elements list counts
            // All count checks run before returning, so the report lists every missing element
            // type. These messages are appended without line breaks.
            if (resultSolution.PhysicalModel.Parcels.Count == 0)
            {
                stringBuilder.Append("Solution failed because there are no parcels.");
                isValid = false;
            }

            if (resultSolution.PhysicalModel.BuildingRails.Count == 0)
            {
                stringBuilder.Append("Solution failed because there are no rails.");
                isValid = false;
            }

            if (resultSolution.PhysicalModel.BuildingAxes.Count == 0)
            {
                stringBuilder.Append("Solution failed because there are no axes.");
                isValid = false;
            }

            if (resultSolution.PhysicalModel.SpaceMasses.Count == 0)
            {
                stringBuilder.Append("Solution failed because there are no flats.");
                isValid = false;
            }

            // A null list is treated the same as an empty one.
            if (resultSolution.ResultModels == null || resultSolution.ResultModels.Count == 0)
            {
                stringBuilder.Append("Solution failed because analysis failed.");
                isValid = false;
            }
            // Returns before the code below indexes ResultModels.
            if (!isValid)
            {
                report = stringBuilder.ToString();
                return objectives;
            }
            #endregion


            #region computoning solutions
            // Reads four fixed positions, so ResultModels must hold at least four entries here. An
            // entry whose analysis name contains "Empty" counts as not run.
            var daylightAnalysisWasDone = !resultSolution.ResultModels[0].NameOfAnalysisUsed.Contains("Empty");
            var obstructionAnalysisWasDone = !resultSolution.ResultModels[1].NameOfAnalysisUsed.Contains("Empty");
            var standardsDayLightAnalysisWasDone = !resultSolution.ResultModels[2].NameOfAnalysisUsed.Contains("Empty");
            var visibilityAnalysisWasDone = !resultSolution.ResultModels[3].NameOfAnalysisUsed.Contains("Empty");

            var finalUsedResults = new List<ResultModel>();
            if (daylightAnalysisWasDone) finalUsedResults.Add(resultSolution.ResultModels[0]);
            if (obstructionAnalysisWasDone) finalUsedResults.Add(resultSolution.ResultModels[1]);
            if (standardsDayLightAnalysisWasDone) finalUsedResults.Add(resultSolution.ResultModels[2]);
            if (visibilityAnalysisWasDone) finalUsedResults.Add(resultSolution.ResultModels[3]);

            // A skipped analysis counts as fully passed (ratio 1), so it neither lowers an
            // objective nor scales down the area in the last fitness function.
            double passedPointsRatioDaylight = daylightAnalysisWasDone ? resultSolution.ResultModels[0].HowManyPassed() : 1;
            double passedPointsRatioObstruction = obstructionAnalysisWasDone ? resultSolution.ResultModels[1].HowManyPassed() : 1;
            double totalFlatsArea = resultSolution.GetFlatsAreaWithRatio();
            double totalNeighborsPenalty = 0.0;

            #region week neighbours
            // The penalty is computed whenever samples exist, but only the last fitness function
            // uses it.
            if (resultSolution.Input.InputModel.NeighbourSamples != null
                && resultSolution.Input.InputModel.NeighbourSamples.Count != 0)
            {
                foreach (var analysis in listOfAnalysesWeWant)
                {
                    if (NeighborAnalyzer.TryCompareNeighborConditionsBeforeAndAfter(resultSolution, analysis,
                            out NeighborResults results,
                            out string log))
                    {
                        int neighboursCount = resultSolution.Input.InputModel.NeighbourSamples.Count;

                        // Indexes the results by the neighbour sample count, so each result list
                        // must hold at least that many entries.
                        for (int k = 0; k < neighboursCount; k++)
                        {
                            // A changed conclusion, or an accepted one whose passed-ray count
                            // moved, costs 200 plus 20 per lost ray. For example, 10 rays falling
                            // to 7 adds 260, while rising from 7 to 10 adds 140.
                            if (results.ConclusionsInitial[k] != results.ConclusionsFinal[k])
                            {
                                totalNeighborsPenalty += 200.0;
                                totalNeighborsPenalty += 20.0 * (results.RaysPassedInitial[k] - results.RaysPassedFinal[k]);
                            }
                            else if (results.ConclusionsInitial[k] == ResultConclusion.Accepted &&
                                     (results.RaysPassedInitial[k] != results.RaysPassedFinal[k]))
                            {
                                totalNeighborsPenalty += 200.0;
                                totalNeighborsPenalty += 20.0 * (results.RaysPassedInitial[k] - results.RaysPassedFinal[k]);
                            }
                        }
                    }
                }
            }
            #endregion

            #region strict standards
            //I remove the standards from the input model
            resultSolution.Input.InputModel.DaylightPoints.Clear();
            // These steps run after the pass ratios and neighbour comparison have read the
            // analysis results. From here on the solution keeps only the result models of analyses
            // that ran, so their positions no longer match the fixed indexes used above.
            resultSolution.Input.InputModel.ObstructionPoints.Clear();
            resultSolution.ResultModels = finalUsedResults;
            #endregion

            List<CheckZone> checkZones;
            (double, double)[] buildingCoverageRatio;
            (double, double)[] floorAreaRatioAboveGround;

            // CheckZones must not be null. An empty list gives empty arrays, and the zone sums
            // below then stay 0.
            checkZones = resultSolution.Input.InputModel.CheckZones;
            buildingCoverageRatio = new (double, double)[checkZones.Count];
            floorAreaRatioAboveGround = new (double, double)[checkZones.Count];

            #region 8 NumberOfChildBuildingMasses
            // Stores each zone's actual and allowed values as areas: a coverage ratio of 0.3 on a
            // zone of area 1000 becomes 300, paired with MaxBuildingCoverageRatio times 1000.
            for (int i = 0; i < checkZones.Count; i++)
            {
                double zoneArea = checkZones[i].GetAreaOnXY();
                // A zone without building masses records zero actual values and fails the
                // solution. Evaluation continues, so the objectives are still filled.
                if (checkZones[i].GetAllChildren<BuildingMass>(resultSolution).Count < 1)
                {
                    buildingCoverageRatio[i] = (0, checkZones[i].MaxBuildingCoverageRatio * zoneArea);
                    floorAreaRatioAboveGround[i] = (0, checkZones[i].MaxFloorAreaRatioAboveGround * zoneArea);

                    stringBuilder.Append("Solution failed because at least one CheckZone has no Buildings.");
                    isValid = false;
                }
                else
                {
                    var bcr = resultSolution.GetBuildingCoverageRatio(checkZones[i], out _) * zoneArea;
                    double resultCoverageRatio;
                    var far = resultSolution.GetFloorAreaRatioAboveGround(checkZones[i], out resultCoverageRatio) * zoneArea;
                    buildingCoverageRatio[i] = (bcr, checkZones[i].MaxBuildingCoverageRatio * zoneArea);
                    floorAreaRatioAboveGround[i] = (far, checkZones[i].MaxFloorAreaRatioAboveGround * zoneArea);                    
                }
            }
            #endregion
            #region 9 WRITE OPTIMIZATION FUNCTSIONS
            switch (optimizationSettings.FitnessFunction.Value)
            {
                case (int)EFitnessFunction.PUM_penalty_lack_of_sun_and_obstruction:
                    {
                        // Values are negated, so a larger flat area or pass ratio gives a smaller
                        // objective.
                        objectives[0].Value = -1 * totalFlatsArea;
                        if (measureObstructions)
                        {
                            objectives[0].Value += obstructedAreaPenalty;
                        }
                      
                        #region 0
                        objectives[1].Value = -1 * passedPointsRatioDaylight;
                        objectives[2].Value = -1 * passedPointsRatioObstruction;
                        #endregion
                        #region PUM*nasł*przes, PZ < ... || PC < ...
                        // Exceeding the allowed coverage or floor area in any zone invalidates the
                        // solution without changing its objectives.
                        if (buildingCoverageRatio.Any(c=>c.Item1 > c.Item2) || floorAreaRatioAboveGround.Any(c=>c.Item1 > c.Item2)) isValid = false;
                        #endregion
                        break;
                    }
                case (int)EFitnessFunction.PUM_distance_from_optimal_PZ_and_PC:
                    {
                        double sumOfClosestValues = 0;
                        
                        // The sum combines both limits of every zone into one penalty, which is
                        // added to the negated flat area.
                        for (int i = 0; i < checkZones.Count; i++)
                        {
                            // The difference is negative while under the limit. An undershoot of
                            // 50 adds 50 and an overshoot of 10 adds 100, so exceeding is punished
                            // more steeply once the excess passes 1.
                            var valueBCR = buildingCoverageRatio[i].Item1 - buildingCoverageRatio[i].Item2;
                            var valueFAR = floorAreaRatioAboveGround[i].Item1 - floorAreaRatioAboveGround[i].Item2;
                            sumOfClosestValues += Math.Abs(valueBCR < 0 ? valueBCR : valueBCR * valueBCR); 
                            sumOfClosestValues += Math.Abs(valueFAR < 0 ? valueFAR : valueFAR * valueFAR);
                        }

                        if (measureObstructions)
                        {
                            sumOfClosestValues += obstructedAreaPenalty;
                        }

                        // With an area of 5000 and a penalty sum of 120, objective 0 becomes
                        // -4880.
                        objectives[0].Value = -1 * totalFlatsArea + sumOfClosestValues;

                        #region nasł*przes
                        objectives[1].Value = -1 * passedPointsRatioDaylight;
                        objectives[2].Value = -1 * passedPointsRatioObstruction;
                        #endregion
                        break;
                    }
                case (int)EFitnessFunction.PUM_max_penalty_percentage_PZ_and_PC:
                    {
                        double sumOfClosestValues = 0;
                        for (int i = 0; i < checkZones.Count; i++)
                        {
                            var valueBCR = buildingCoverageRatio[i].Item1 - buildingCoverageRatio[i].Item2;
                            var valueFAR = floorAreaRatioAboveGround[i].Item1 - floorAreaRatioAboveGround[i].Item2;
                            // Only an overshoot counts, and it is squared: 10 over the limit adds
                            // 100, while any amount under adds nothing.
                            sumOfClosestValues += Math.Abs(valueBCR < 0 ? 0 : valueBCR * valueBCR);
                            sumOfClosestValues += Math.Abs(valueFAR < 0 ? 0 : valueFAR * valueFAR);
                        }

                        if (measureObstructions)
                        {
                            sumOfClosestValues += obstructedAreaPenalty;
                        }

                        objectives[0].Value = -1 * totalFlatsArea + sumOfClosestValues;
                       
                        #region nasł*przes
                        objectives[1].Value = -1 * passedPointsRatioDaylight;
                        objectives[2].Value = -1 * passedPointsRatioObstruction;
                        #endregion
                        break;
                    }
                case (int)EFitnessFunction.PUM_fullfils_sun_and_obstruction_max_penalty_percentage_PZ_and_PC:
                    {
                        // The neighbour penalty reduces the area before the pass ratios scale it.
                        totalFlatsArea -= totalNeighborsPenalty;

                        double sumOfClosestValues = 0;
                        for (int i = 0; i < checkZones.Count; i++)
                        {
                            var valueBCR = buildingCoverageRatio[i].Item1 - buildingCoverageRatio[i].Item2;
                            var valueFAR = floorAreaRatioAboveGround[i].Item1 - floorAreaRatioAboveGround[i].Item2;
                            sumOfClosestValues += Math.Abs(valueBCR < 0 ? 0 : valueBCR * valueBCR);
                            sumOfClosestValues += Math.Abs(valueFAR < 0 ? 0 : valueFAR);      // this bracket has a diferent inner operandation!
                        }

                        if (measureObstructions)
                        {
                            sumOfClosestValues += obstructedAreaPenalty;
                        }

                        // The area is scaled by the cube of the mean pass ratio of the analyses
                        // that ran: ratios 0.9 and 0.7 give 0.8³ = 0.512 of the area. With neither
                        // analysis run, the area is used as is.
                        if (daylightAnalysisWasDone & obstructionAnalysisWasDone)
                        {
                            objectives[0].Value = -1 * Math.Pow((passedPointsRatioDaylight + passedPointsRatioObstruction) / 2, 3) * totalFlatsArea +
                                                  sumOfClosestValues;
                        }
                        else if (daylightAnalysisWasDone & !obstructionAnalysisWasDone)
                        {
                            objectives[0].Value = -1 * Math.Pow(passedPointsRatioDaylight, 3) *
                                                  totalFlatsArea +
                                                  sumOfClosestValues;
                        }
                        else if (!daylightAnalysisWasDone && obstructionAnalysisWasDone)
                        {
                            objectives[0].Value = -1 * Math.Pow(passedPointsRatioObstruction, 3) * totalFlatsArea +
                                                  sumOfClosestValues;
                        }
                        else
                        {
                            objectives[0].Value = -1.0 * totalFlatsArea +
                                                  sumOfClosestValues;
                        }

                        break;
                    }
                default:
                    {
                        throw new ArgumentException("OptimizationSettings.FitnessFunction not recognized.");
                    }

            }
            #endregion

            // The report carries any distance, analysis or zone messages gathered above, including
            // when isValid is still true.
            report = stringBuilder.ToString();
            return objectives;
        }
    }
    #endregion
}
