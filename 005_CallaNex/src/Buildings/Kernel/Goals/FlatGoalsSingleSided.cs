/*
 * Holds width and depth ranges for flat types Flat0Bedroom to Flat4Bedrooms and checks measured
 * flat sizes against them. The ranges live in one static dictionary that every instance shares,
 * including the Instance singleton, so any constructor call replaces the ranges all callers see.
 * GetByType looks up a type's ranges after rejecting None, TERRACE and PROJECTION. The three Check
 * methods use it and return the assigned type when the size fits, or None when it does not.
 */
using NextDesignerMathematics.Data;
using NextDesignerMathematics.Interfaces;
using System.Collections.Generic;

namespace CallaNex.Buildings.Kernel.Goals
{
    public class FlatGoalsSingleSided : GoalBase
    {
        /// <summary>
        /// Created when the type is first used, through the parameterless constructor, so the
        /// shared ranges start as SetDefault's values.
        /// </summary>
        private static readonly FlatGoalsSingleSided _instance = new FlatGoalsSingleSided();

        /// <summary>
        /// Static, so every instance reads and writes the same dictionary. Keys are flat types, and
        /// each value holds a width range (X) and a depth range (Y).
        /// </summary>
        protected static Dictionary<NextDesignerElements.Enums.SpaceType, IInterval> _data;

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>
        /// The instance.
        /// </value>
        public static FlatGoalsSingleSided Instance => _instance;

        /// <summary>
        /// Gets or sets the goal.
        /// </summary>
        /// <value>
        /// The goal.
        /// </value>
        public Dictionary<NextDesignerElements.Enums.SpaceType, IInterval> Goal
        {
            get
            {
                return _data;
            }
            protected set
            {
                _data = value;
            }
        }

        /// <summary>
        /// Initializes the <see cref="FlatGoalsSingleSided"/> class.
        /// </summary>
        public FlatGoalsSingleSided()
        {
            // Also resets the shared ranges, so creating any further default instance discards
            // custom ranges set earlier.
            _data = SetDefault();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FlatGoalsSingleSided"/> class.
        /// </summary>
        /// <param name="minimumM1">The m1.</param>
        /// <param name="minimumM2">The m2.</param>
        /// <param name="minimumM3">The m3.</param>
        /// <param name="minimumM4">The m4.</param>
        /// <param name="minimumM5">The m5.</param>
        public FlatGoalsSingleSided(Interval2D minimumM1, Interval2D minimumM2, Interval2D minimumM3, Interval2D minimumM4, Interval2D minimumM5)
        {
            // Builds a new dictionary from Flat0Bedroom to Flat4Bedrooms and makes it the one
            // shared by Instance and every other instance.
            _data = new Dictionary<NextDesignerElements.Enums.SpaceType, IInterval>();
            _data.Add(NextDesignerElements.Enums.SpaceType.Flat0Bedroom, minimumM1);
            _data.Add(NextDesignerElements.Enums.SpaceType.Flat1Bedroom, minimumM2);
            _data.Add(NextDesignerElements.Enums.SpaceType.Flat2Bedrooms, minimumM3);
            _data.Add(NextDesignerElements.Enums.SpaceType.Flat3Bedrooms, minimumM4);
            _data.Add(NextDesignerElements.Enums.SpaceType.Flat4Bedrooms, minimumM5);
            FlatGoalsSingleSided.Instance.Goal = _data;
        }

        public Interval2D GetByType(NextDesignerElements.Enums.SpaceType flatType)
        {
            // These types have no ranges, so they throw before the lookup.
            if (flatType == NextDesignerElements.Enums.SpaceType.None || flatType == NextDesignerElements.Enums.SpaceType.TERRACE || flatType == NextDesignerElements.Enums.SpaceType.PROJECTION)
            {
                throw new System.Exception("not valid flat type for Dimension Check");
            }

            // If the type is missing from the dictionary, result is left null before the cast.
            _data.TryGetValue(flatType, out IInterval result);
            return (Interval2D)result;
        }

        /// <summary>
        /// Returns the assigned type if the width lies in its X range, otherwise None. With the
        /// defaults, width 6.0 for Flat1Bedroom (6.4 to 7.4) gives None.
        /// </summary>
        public NextDesignerElements.Enums.SpaceType CheckWidthRequirements(NextDesignerElements.Enums.SpaceType assignedFlatType, double width)
        {
            var emptyResult = NextDesignerElements.Enums.SpaceType.None;

            var typedInterval = GetByType(assignedFlatType);
            if (!typedInterval.IntervalX.DoesContain(width))
            {
                return emptyResult;
            }

            return assignedFlatType;
        }

        /// <summary>
        /// Works like the width check but tests depth against the Y range. With the defaults,
        /// Flat2Bedrooms at depth 7.0 lies within 6.4 to 8.0, so it comes back unchanged.
        /// </summary>
        public NextDesignerElements.Enums.SpaceType CheckDepthRequirements(NextDesignerElements.Enums.SpaceType assignedFlatType, double depth)
        {
            var emptyResult = NextDesignerElements.Enums.SpaceType.None;

            var typedInterval = GetByType(assignedFlatType);
            if (!typedInterval.IntervalY.DoesContain(depth))
            {
                return emptyResult;
            }

            return assignedFlatType;
        }

        /// <summary>
        /// Reads Position.Item1 as width and Item2 as depth. The terrace test runs before
        /// GetByType, so a narrow size returns TERRACE even when the assigned type is None, which
        /// would otherwise throw.
        /// </summary>
        public NextDesignerElements.Enums.SpaceType CheckDimensionsRequirements(NextDesignerElements.Enums.SpaceType assignedFlatType, Value2D values)
        {
            var emptyResult = NextDesignerElements.Enums.SpaceType.None;
            // Any width below the smallest allowed width of Flat0Bedroom (3.7 by default) is
            // classed as TERRACE, whatever type was assigned, e.g. width 3.0.
            if (values.Position.Item1 < this.GetByType(NextDesignerElements.Enums.SpaceType.Flat0Bedroom).IntervalX.Start)
            {
                return NextDesignerElements.Enums.SpaceType.TERRACE;
            }
            // With the defaults, Flat2Bedrooms at 9.0 by 7.0 already lies inside 8.8 to 11 by 6.4
            // to 8.0, so it passes and Flat2Bedrooms is returned.
            var typedInterval = GetByType(assignedFlatType);

            // Each bound is widened by 0.5 before the check, so by default Flat1Bedroom
            // accepts widths near 5.9 to 7.9 rather than 6.4 to 7.4.
            typedInterval = typedInterval.GetWithOffset(0.5);

            if (typedInterval.IntervalX.DoesContain(values.Position.Item1) && typedInterval.IntervalY.DoesContain(values.Position.Item2))
            {
                return assignedFlatType;
            }

            return emptyResult;
        }

        /// <summary>
        /// Returns a new dictionary without storing it, so the caller must assign it. X ranges are
        /// widths and Y ranges are depths.
        /// </summary>
        public override Dictionary<NextDesignerElements.Enums.SpaceType, IInterval> SetDefault()
        {
            var m1 = new Interval2D(new Interval1D(3.7, 7.0), new Interval1D(5.0, 8.0));
            var m2 = new Interval2D(new Interval1D(6.4, 7.4), new Interval1D(6.0, 8.0));
            var m3 = new Interval2D(new Interval1D(8.8, 11), new Interval1D(6.4, 8.0));
            // Zero-size ranges mean Flat3Bedrooms and Flat4Bedrooms match almost nothing in the checks.
            var m4 = new Interval2D(new Interval1D(0, 0), new Interval1D(0, 0));
            var m5 = new Interval2D(new Interval1D(0, 0), new Interval1D(0, 0));

            return new Dictionary<NextDesignerElements.Enums.SpaceType, IInterval>()
            {
                {NextDesignerElements.Enums.SpaceType.Flat0Bedroom, m1},
                {NextDesignerElements.Enums.SpaceType.Flat1Bedroom, m2},
                {NextDesignerElements.Enums.SpaceType.Flat2Bedrooms, m3},
                {NextDesignerElements.Enums.SpaceType.Flat3Bedrooms, m4},
                {NextDesignerElements.Enums.SpaceType.Flat4Bedrooms, m5}
            };
        }

        /// <summary>
        /// Writes one line per dictionary entry, in KeyValuePair's bracketed key-and-value form.
        /// </summary>
        public override string ToString()
        {
            var result = new System.Text.StringBuilder();

            foreach (var item in Goal)
            {
                result.AppendLine(item.ToString());
            }

            return result.ToString();
        }
    }
}
