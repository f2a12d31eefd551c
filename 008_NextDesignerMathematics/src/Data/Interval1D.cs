/*
 * Represents a closed range [Start, End] on the number line with Start <= End, and provides
 * membership, clamping, ratio and parameter mapping, subdivision and pattern layout on it. Ratio
 * methods map a value inside the range to [0, 1]. Parameter methods go the other way, turning a
 * number in [0, 1] into a value or an end of the range, and they throw outside that range.
 * Step-count and step-length helpers size equal divisions, which Interval2D and GridMap2D use to
 * build grids. Static helpers combine several intervals or interpolate between bare start and end
 * numbers.
 */
using Newtonsoft.Json;
using NextDesignerMathematics.Converters;
using NextDesignerMathematics.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NextDesignerMathematics.Data
{
    public struct Interval1D : IInterval, IJsonConvertable, IClone<Interval1D>
    {
        private double _start;
        public double Start
        {
            get
            {
                return _start;
            }

            set
            {
                // Each setter checks against the other current end, so shifting an interval
                // through the setters needs the right order. Moving [0, 1] to [5, 6] must set End
                // before Start, or Start = 5 throws.
                if (value > _end)
                {
                    throw new ArgumentException("Start for Interval1D should be <= End");
                }
                _start = value;
            }
        }

        private double _end;
        public double End
        {
            get
            {
                return _end;
            }

            set
            {
                if (value < _start)
                {
                    throw new ArgumentException("End for Interval1D should be >= Start");
                }

                _end = value;
            }
        }

        [JsonConstructor]
        public Interval1D(double start, double end)
        {
            // Equal ends are allowed and give an empty interval of length 0.
            if (start > end)
            {
                throw new ArgumentException("Interval cannot have Start > End");
            }

            _start = start;
            _end = end;
        }

        public Interval1D(List<double> values)
        {
            if (values.Count == 0)
            {
                throw new ArgumentException("Interval cannot be created from empty list of values");
            }

            // The interval spans the smallest and largest entries, so order and duplicates in the
            // list do not matter: {3, 1, 2} gives [1, 3].
            _start = values.Min();
            _end = values.Max();
        }

        public Interval1D Clone()
        {
            return new Interval1D(Start, End);
        }

        public override string ToString()
        {
            return $"{Start.ToStringReport()} <-> {End.ToStringReport()}";
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static Interval1D FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<Interval1D>(jsonString);
        }

        public bool IsValid()
        {
            return Start <= End;
        }

        public bool NumericalToleranceEquals(Interval1D another)
        {
            if (!Start.NumericalToleranceEquals(another.Start))
            {
                return false;
            }

            if (!End.NumericalToleranceEquals(another.End))
            {
                return false;
            }

            return true;
        }

        public bool DoesContain(double value)
        {
            // Both ends are included, so Start and End themselves are contained.
            if (value < Start)
            {
                return false;
            }

            if (value > End)
            {
                return false;
            }

            return true;
        }

        public bool IsEmpty()
        {
            // The comparison is exact: only a length of exactly 0 counts as empty, with no
            // tolerance.
            return GetLength() == 0;
        }

        public double GetLength()
        {
            return Math.Abs(End - Start);
        }

        public double GetAverage()
        {
            return (Start + End) / 2;
        }

        /// <summary>
        /// For the given value x, for given Interval1D finds the closest value within the Interval1D
        /// </summary>
        public double Clamp(double x)
        {
            // Values below the range snap to Start and values above it snap to End: [2, 5] clamps
            // 7 to 5 and 1 to 2.
            if (x < Start)
            {
                return Start;
            }
            else if (x > End)
            {
                return End;
            }
            else
            {
                return x;
            }
        }

        /// <summary>
        /// For the given value x, for given Interval1D clamps it to the Interval1D in any situation value is withing NumericalTolerance distance to Interval1D
        /// Otherwise exception is thrown
        /// </summary>
        public double ClampOrThrowForNumericalTolerance(double x, string exceptionMessage)
        {
            // The tolerance test is delegated to IsInsideWithinNumericalTolerance. A value it
            // accepts is then clamped, so a slight overshoot returns the nearer end.
            if (x.IsInsideWithinNumericalTolerance(this))
            {
                return Clamp(x);
            }

            throw new ArgumentException(exceptionMessage);
        }

        /// <summary>
        /// For the given value x, for the Interval1D calculate ratio of the position of x inside the Interval1D
        /// Exception is thrown when value is outside of Iterval1D
        /// </summary>
        public double GetRatio(double value)
        {
            if (!DoesContain(value))
            {
                throw new ArgumentException("Cannot get the proper ratio for value outside of Interval");
            }

            // An empty interval has zero length, so the ratio would divide by zero; any value it
            // contains is reported as the middle, 0.5. Otherwise [2, 6] gives 4 a ratio of 0.5.
            if (IsEmpty())
            {
                return 0.5;
            }

            return Math.Abs(value - Start) / GetLength();
        }

        public int GetMaxStepCountInside(double stepLength)
        {
            if (stepLength <= 0)
            {
                throw new ArgumentException("Step length should be <= 0");
            }

            // Counts the whole steps that fit, truncated: length 10 and step 3 give 3.
            return (int)(GetLength() / stepLength);
        }

        public int GetMinStepCountToFill(double stepLength)
        {
            // An empty interval is counted as needing one step rather than zero.
            if (IsEmpty())
            {
                return 1;
            }

            int maxStepCountInside = GetMaxStepCountInside(stepLength);

            // A remainder below 1e-08 means the steps fit exactly; otherwise one extra step covers
            // the rest. Length 10 and step 3 give 3 + 1 = 4, while length 9 and step 3 give 3.
            if (GetLength() % stepLength < 1e-08)
            {
                return maxStepCountInside;
            }

            return maxStepCountInside + 1;
        }

        public double GetStepLength(int stepCount)
        {
            if (stepCount < 1)
            {
                throw new ArgumentException("Step count should be >= 1 to get step length");
            }
            return GetLength() / stepCount;
        }

        /// <summary>
        /// Divides the Interval1D into the specified number of equal-length intervals
        /// All generated values lie within the Interval, including its boundaries
        /// </summary>
        /// <param name="stepCount">The number of desired equal division parts, should be at least 1</param>
        /// <returns>List of values that divides the Interval</returns>
        public List<double> DivideByStepCount(int stepCount)
        {
            if (stepCount < 1)
            {
                throw new ArgumentException("Step count should be >= 1 to divide by step");
            }

            // Returns stepCount + 1 values with both ends included: [0, 1] divided by 4 gives 0,
            // 0.25, 0.5, 0.75, 1. The last value is computed as Start + step * stepCount, so it
            // matches End up to rounding.
            double step = GetLength() / stepCount;

            List<double> result = new List<double>();
            for (int stepIndex = 0; stepIndex < stepCount + 1; stepIndex++)
            {
                result.Add(Start + step * stepIndex);
            }

            return result;
        }


        /// <summary>
        /// Returns linearly interpolated value for a given parameter (0.0- Start,  1.0 - End)
        /// </summary>
        public double InterpolateLinearlyForParameter(double parameter)
        {
            if (parameter < 0 || parameter > 1)
            {
                throw new ArgumentException("Parameter should be between 0.0 and 1.0 to calculate value for Interval");
            }

            // Parameter 0.25 on [2, 6] gives 2 + 4 * 0.25 = 3.
            return Start + GetLength() * parameter;
        }

        /// <summary>
        /// Returns vertex Start if parameter is closer to 0.0 (then to 0.5), otherwise returns End if parameter is equal or closer to 1.0
        /// </summary>
        public Enums.Interval1DVertex GetNearestNeighbourForParameter(double parameter)
        {
            if (parameter < 0 || parameter > 1)
            {
                throw new ArgumentException("Parameter should be between 0.0 and 1.0 to find nearest neighbour for Interval");
            }

            // A parameter of exactly 0.5 goes to Start.
            if (parameter <= 0.5)
            {
                return Enums.Interval1DVertex.Start;
            }

            return Enums.Interval1DVertex.End;
        }

        /// <summary>
        /// Returns Start value if parameter is closer to 0.0 (then to 0.5), otherwise returns End value if parameter is equal or closer to 1.0
        /// </summary>
        public double GetNearestNeighbourValueForParameter(double parameter)
        {
            if (parameter < 0 || parameter > 1)
            {
                throw new ArgumentException("Parameter should be between 0.0 and 1.0 to calculate value for Interval");
            }

            if (parameter <= 0.5)
            {
                return Start;
            }

            return End;
        }

        public Interval1D GetWithOffset(double offset)
        {
            // The offset widens both sides. A negative offset shrinks the interval and throws once
            // it exceeds half the length, since Start would pass End.
            return new Interval1D(Start - offset, End + offset);
        }

        public Interval1D GetWithChangedLength(double destinedLenght)
        {
            // Keeps the midpoint and replaces the length: [0, 10] with length 4 becomes [3, 7].
            return Interval1D.CreateCentered(GetAverage(), destinedLenght);
        }


        public Interval1D GetSubInterval(Interval1D ratioInterval)
        {
            // The ratio interval is read in parameter space, so its ends must lie in [0, 1] or the
            // interpolation throws: [0, 10] with ratios [0.2, 0.5] gives [2, 5].
            double subStart = this.InterpolateLinearlyForParameter(ratioInterval.Start);
            double subEnd = this.InterpolateLinearlyForParameter(ratioInterval.End);

            return new Interval1D(subStart, subEnd);
        }

        /// <summary>
        /// Returns list of Intervals with lengths matching the (repeatable) pattern of given length from the middle of Interval1D
        /// Each Interval is symmetric in respect to the middle point of Interval1D
        /// If the pattern is longer than Interval1D then empty list is returned
        /// </summary>
        public List<Interval1D> GetPatternFromMiddle(List<double> lengths)
        {
            if (lengths.Count == 0)
            {
                throw new ArgumentException("Pattern should contain at least one length");
            }

            foreach (double length in lengths)
            {
                if (length <= 0)
                {
                    throw new ArgumentException("Pattern should have all lengths positive");
                }
            }

            List<Interval1D> result = new List<Interval1D>();

            int patternIndex = 0;
            int lastIndex = lengths.Count - 1;
            double totalLenght = GetLength();
            // currentUsedLength tracks the total width covered so far. The centre piece counts
            // once, and each later pattern length counts twice because it is placed on both sides.
            double currentUsedLength = lengths[patternIndex];

            if (currentUsedLength > totalLenght)
            {
                return result;
            }

            // The first pattern length is centred on the interval's midpoint. The pattern index
            // then wraps back to 0 when it passes the last length, so the pattern repeats.
            Interval1D baseInterval = this.GetWithChangedLength(lengths[patternIndex]);
            result.Add(baseInterval);
            patternIndex++;
            if (patternIndex > lastIndex)
            {
                patternIndex = 0;
            }

            double currentLeftX = baseInterval.Start;
            double currentRightX = baseInterval.End;

            while (true)
            {
                double currentLenght = lengths[patternIndex];
                // Adding a pair stops as soon as its total would exceed the interval length.
                // Example: [0, 10] with lengths {2, 3} gives [4, 6], then [1, 4] and [6, 9] (used
                // 8); the next 2 would make 12, so those three are returned, with the left piece
                // before the right piece in each pair.
                currentUsedLength += 2 * currentLenght;
                if (currentUsedLength > totalLenght)
                {
                    return result;
                }

                double newLeftX = currentLeftX - currentLenght;
                double newRightX = currentRightX + currentLenght;

                result.Add(new Interval1D(newLeftX, currentLeftX));
                result.Add(new Interval1D(currentRightX, newRightX));

                currentLeftX = newLeftX;
                currentRightX = newRightX;

                patternIndex++;
                if (patternIndex > lastIndex)
                {
                    patternIndex = 0;
                }
            }

        }

        public Enums.IntervalType GetIntervalType()
        {
            if (IsEmpty())
            {
                return Enums.IntervalType.Empty;
            }

            return Enums.IntervalType.LineX;
        }

        public static Interval1D operator +(Interval1D interval1D, double number)
        {
            return new Interval1D(interval1D.Start + number, interval1D.End + number);
        }

        public static Interval1D operator -(Interval1D interval1D, double number)
        {
            return new Interval1D(interval1D.Start - number, interval1D.End - number);
        }

        public static bool DoOverlap(Interval1D a, Interval1D b)
        {
            // Both ends are inclusive, so intervals that only touch overlap: [0, 1] and [1, 2]
            // return true.
            if (a.Start <= b.Start)
            {
                return b.Start <= a.End;
            }
            else
            {
                return a.Start <= b.End;
            }
        }

        public static bool NumericalToleranceEquals(List<Interval1D> a, List<Interval1D> b)
        {
            // The lists must have the same count and match element by element in the same order.
            if (a.Count != b.Count)
            {
                return false;
            }

            for (int index = 0; index < a.Count; index++)
            {
                if (!a[index].NumericalToleranceEquals(b[index]))
                {
                    return false;
                }
            }

            return true;
        }



        public static Interval1D CreateCentered(double center, double length)
        {
            return new Interval1D(center - length / 2.0, center + length / 2.0);
        }
        
        public static Interval1D Connect(List<Interval1D> interval1Ds)
        {
            if (interval1Ds.Count == 0)
            {
                throw new ArgumentException("Cannot connect empty list of Interval1Ds");
            }

            // Returns the smallest Start and largest End of all inputs, so gaps between them are
            // covered: [0, 1] and [3, 4] connect to [0, 4].
            double minStart = interval1Ds[0].Start;
            double maxEnd = interval1Ds[0].End;

            for (int index = 1; index < interval1Ds.Count; index++)
            {
                if (interval1Ds[index].Start < minStart)
                {
                    minStart = interval1Ds[index].Start;
                }

                if (interval1Ds[index].End > maxEnd)
                {
                    maxEnd = interval1Ds[index].End;
                }
            }

            return new Interval1D(minStart, maxEnd);
        }

        public static double GetNearestNeighbourValueForParameter(double parameter, double start, double end)
        {
            if (parameter < 0 || parameter > 1)
            {
                throw new ArgumentException("Parameter should be between 0.0 and 1.0 to calculate nearest neighbour value");
            }

            if (parameter <= 0.5)
            {
                return start;
            }

            return end;
        }

        /// <summary>
        /// Returns linearly interpolated value for a parameter and (start, end) interval extremes
        /// </summary>
        public static double InterpolateLinearlyForParameter(double parameter, double start, double end)
        {
            if (parameter < 0 || parameter > 1)
            {
                throw new ArgumentException("Parameter should be between 0.0 and 1.0 to interpolate linearly value");
            }

            // Unlike the instance method, start may exceed end here, so this also interpolates
            // downward: parameter 0.25 from 8 to 4 gives 7.
            return start + (end - start) * parameter;
        }
    }
}
