/*
 * Splits a straight axis into candidate sets of equal-length members. Generate copies the
 * building's NS and EW division bounds into the shared AxisDivisionsSetup instance and works out a
 * span of division counts from the axis length. It keeps only the counts whose member length falls
 * strictly inside the bounds for the axis orientation, then turns each kept length into a divided
 * polyline. AxisDivisionsSetup uses the NS bounds for north-oriented axes and the WE bounds
 * otherwise, and results come back ordered by segment count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NextDesignerGeometry.Geometry;
using CallaNex.Buildings.Kernel.Elements;
using CallaNex.Buildings.Kernel.Settings;
using CallaNex.Buildings.Kernel.Extensions;
using CallaNex.Config.Settings;

namespace CallaNex.Buildings.Kernel
{
    /// <summary>
    /// Holds member length bounds per orientation and the step used when stepping through division
    /// counts; the field defaults apply until Generate overwrites the bounds on the shared
    /// instance.
    /// </summary>
    public class AxisDivisionsSetup
    {
  
        public double MinMemberSizeNS = 25;
        public double MaxMemberSizeNS = 50;

        public double MinMemberSizeWE = 15.5;
        public double MaxMemberSizeWE = 23;

        public double GenerationStep = 0.5;
        /// <summary>
        /// Single shared instance read by PolylineShatterByNoOfDivisions; values written to it
        /// persist across Generate calls.
        /// </summary>
        public static AxisDivisionsSetup Instance
        {
            get { return _instance;}
        } 
     
        private static readonly AxisDivisionsSetup _instance = new AxisDivisionsSetup();
        public AxisDivisionsSetup()
        {
        }

        public double GetMinimumLength(Line axis)
        {
            return Axis.IsNorthOriented(axis)
                ? MinMemberSizeNS
                : MinMemberSizeWE;
        }

        public double GetMaxiumLength(Line axis)
        {
            return Axis.IsNorthOriented(axis)
                ? MaxMemberSizeNS
                : MaxMemberSizeWE;
        }

        public AxisDivisionsSetup(double minMemberSizeNS, double maxMemberSizeNS, double minMemberSizeWE, double maxMemberSizeWE, double generationStep)
        {
            MinMemberSizeNS = minMemberSizeNS;
            MaxMemberSizeNS = maxMemberSizeNS;
            MinMemberSizeWE = minMemberSizeWE;
            MaxMemberSizeWE = maxMemberSizeWE;
            GenerationStep = generationStep;
        }
    }

    public class AxisDivisionsGenerator
    {
        public Polyline AxisToGenerate;

        /// <summary>
        /// For each test length, cuts the axis at that step and joins the pieces, collecting the
        /// joined result for every length in one list. A trailing piece shorter than
        /// SegmentMinWidth is folded into the previous piece by moving that piece's last point to
        /// the axis end.
        /// </summary>
        private static List<Polyline> GenerateAxisPolylinesWithGivenLengths(Line line, List<double> testLengts)
        {
            var polyline = new Polyline(new List<Point>{line.StartPoint,line.EndPoint});

            var uniquePolylines = new List<Polyline>();
         
            foreach (var length in testLengts)
            {
                var dividedPoints = polyline.DivideByStepLength(length);

                var pointParameters = dividedPoints.Select(pt => polyline.GetParameterAtClosestPoint(pt)).ToList();

                var intermidiatePolylines = polyline.Shatter(pointParameters);
                
                var lastPolyline = intermidiatePolylines.Last();

                // The count check keeps a lone short piece, since there is no earlier piece to
                // absorb it.
                if (lastPolyline.GetLength() < BuildingGeneratorSettings.Instance.SegmentMinWidth && intermidiatePolylines.Count > 1)
                {
                    intermidiatePolylines.Remove(lastPolyline); // remove small segment
                    var newPoints = new List<Point>(intermidiatePolylines.Last().Points);
                    newPoints[newPoints.Count() - 1] = lastPolyline.Points.Last();
                    intermidiatePolylines[intermidiatePolylines.Count() - 1] = new Polyline(newPoints);
                }


                uniquePolylines.AddRange(Polyline.JoinPolylines(intermidiatePolylines));

            }

            return uniquePolylines;
        }


        /// <summary>
        /// Tries lengths from minRange to maxRange in stepSize increments and rounds the number of
        /// members each gives. For each rounded count it keeps the length leaving the smallest
        /// remainder among lengths longer than twice SegmentMinWidth; First throws
        /// InvalidOperationException if a group has no such length.
        /// </summary>
        static List<Polyline> PolylineShatter(Line line, double minRange, double maxRange, double stepSize = 1)
        {
            //0.5. Define segment len
            var lowerBoundary = minRange;
            var upperBoundary = maxRange;

      
            var axisRange = Extensions.Numeric.Range(lowerBoundary, upperBoundary, stepSize).ToList();


            var possibleLengths = new List<(double divLen,int divs)>();
            foreach (var testLength in axisRange)
            {
                var noOfDivs = (int) Math.Round(line.GetLength() / testLength);
                possibleLengths.Add((testLength, noOfDivs));
            }

            var keptVals = new List<(double divLen, int divNo)>();
            foreach (var itemsGroup in possibleLengths.GroupBy(x => x.divs).ToList())
                /*Pass to divisions we can have full segments*/
                keptVals.Add(itemsGroup.OrderBy(x => line.GetLength() % x.divLen).Where(x=>x.divLen>BuildingGeneratorSettings.Instance.SegmentMinWidth*2).First());

            var testLengts = keptVals.Select(x => x.divLen).ToList();
            // generate unqie polylines based on point indexes

            return GenerateAxisPolylinesWithGivenLengths(line, testLengts);
        }

        /// <summary>
        /// Treats the range as division counts, truncated to integers, and keeps length/count only
        /// when it lies strictly between the orientation's bounds. Example: a 100-long north axis
        /// with bounds 25 and 50 gets counts 2 to 4 from Generate; 2 yields 50 and 4 yields 25,
        /// both rejected by the strict test, so only 33.33 survives.
        /// </summary>
        static List<Polyline> PolylineShatterByNoOfDivisions(Line line, double minRange, double maxRange,double stepSize = 1)
        {


            var lowerBoundary = minRange;
            var upperBoundary = maxRange+1;

        
            var axisRange = Extensions.Numeric.Range(lowerBoundary, upperBoundary, stepSize).ToList();

            //3. Get possible no of divisions and its corresponding length
            var testLengthWithNoOfDivs = new List<double>();

            foreach (var noOfDivision in axisRange)
            {
                var divsNo = (int)noOfDivision;
                var contenedColumnLength = line.GetLength() / divsNo;

                if (contenedColumnLength > AxisDivisionsSetup.Instance.GetMinimumLength(line) && contenedColumnLength < AxisDivisionsSetup.Instance.GetMaxiumLength(line))
                {
                    testLengthWithNoOfDivs.Add(line.GetLength() / divsNo);
                }
            }

            return GenerateAxisPolylinesWithGivenLengths(line, testLengthWithNoOfDivs);
        }

        public static List<Polyline> Generate(Line axis, BuildingSettings buildinngSettings)
        {
          
            // Overwrites the shared bounds, so the search below checks lengths against this
            // building's values; GenerationStep keeps its current value.
            AxisDivisionsSetup.Instance.MinMemberSizeNS = buildinngSettings.BuildingDivisionLengthNS.LowerBound;
            AxisDivisionsSetup.Instance.MaxMemberSizeNS = buildinngSettings.BuildingDivisionLengthNS.UpperBound;
            AxisDivisionsSetup.Instance.MinMemberSizeWE = buildinngSettings.BuildingDivisionLengthEW.LowerBound;
            AxisDivisionsSetup.Instance.MaxMemberSizeWE = buildinngSettings.BuildingDivisionLengthEW.UpperBound;

            var orderer = 1;
            // minDivs is the fewest members that keep each at or below the maximum length, and
            // maxDivs is the count at which members reach the minimum, both rounded up.
            var minDivs = (int)Math.Ceiling(axis.GetLength() / AxisDivisionsSetup.Instance.GetMaxiumLength(axis));
            var maxDivs = (int)Math.Ceiling(axis.GetLength() / AxisDivisionsSetup.Instance.GetMinimumLength(axis));
            var uniformPolylines = PolylineShatterByNoOfDivisions(axis, minDivs, maxDivs, AxisDivisionsSetup.Instance.GenerationStep);

            // With orderer set to 1, candidates are returned from most to fewest segments.
            if (orderer == 0)
                uniformPolylines = uniformPolylines.OrderBy(x => x.GetSegments().Count()).ToList();
            else
                uniformPolylines = uniformPolylines.OrderByDescending(x => x.GetSegments().Count()).ToList();


            return uniformPolylines;
        }
        

    }
}
