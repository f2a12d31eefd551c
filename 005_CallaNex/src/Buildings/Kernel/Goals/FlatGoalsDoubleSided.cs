/*
 * Stores, per flat type, a 2D range of allowed width (X) and depth (Y) for double-sided layouts,
 * and checks measured dimensions against it. Like FlatGoalArea, the table is a static dictionary
 * shared by all instances, so a constructor call replaces what Instance returns. Each Check method
 * goes through GetByType. It returns the assigned type when the measure fits its range and
 * NotValid otherwise.
 */
using CallaNex.Buildings.Kernel.Graph;
using CallaNex.Buildings.Kernel.Goals;
using NextDesignerGeometry.Extensions;
using System;
using System.Collections.Generic;
using System.Text;
using NextDesignerElements;
using NextDesignerMathematics.Interfaces;
using NextDesignerMathematics.Data;
using NextDesignerElements.Enums;

namespace CallaNex.Buildings.Kernel.Goals
{
    public class FlatGoalsDoubleSided : GoalBase
    {
        protected static Dictionary<SpaceType, IInterval> _data = null;

        public static FlatGoalsDoubleSided Instance
        {
            get
            {
                return _instance;
            }
        }

        public Dictionary<SpaceType,IInterval> Goal
        {
            get { return _data; }
            protected set { _data = value; }
        }
  
        public FlatGoalsDoubleSided() { 
            _data = SetDefault(); 
        }

        /// <summary>
        /// The five ranges are stored as given under Flat0Bedroom to Flat4Bedrooms, without
        /// validation.
        /// </summary>
        public FlatGoalsDoubleSided(Interval2D minimumM1, Interval2D minimumM2, Interval2D minimumM3, Interval2D minimumM4, Interval2D minimumM5)
        {
            _data = new Dictionary<SpaceType, IInterval>();
            _data.Add( SpaceType.Flat0Bedroom, minimumM1);
            _data.Add( SpaceType.Flat1Bedroom, minimumM2);
            _data.Add( SpaceType.Flat2Bedrooms, minimumM3);
            _data.Add( SpaceType.Flat3Bedrooms, minimumM4);
            _data.Add( SpaceType.Flat4Bedrooms, minimumM5 );
            Instance.Goal = _data;

        }

        public Interval2D GetByType(SpaceType SpaceType)
        {
            // NotValid, NotFlat and Circulation are refused before lookup, so callers must pass a
            // flat type.
            switch (SpaceType)
            {
                case SpaceType.NotValid:
                case SpaceType.NotFlat:
                case SpaceType.Circulation:
                    throw new Exception("not valid flat type for Dimension Check");
                default:
                    break;
            }

			// The result of TryGetValue is not checked; a type missing from the table leaves
			// intervalObj at its default.
			_data.TryGetValue(SpaceType, out var intervalObj);

			var intervalValue = (Interval2D)intervalObj;

			return intervalValue;
        }

        /// <summary>
        /// Checks only the width axis; CheckDepthRequirements below does the same for depth alone.
        /// </summary>
        public SpaceType CheckWidthRequirements(SpaceType assignedSpaceType, double width)
        {
            SpaceType spaceTypesResult = SpaceType.NotValid;
            if (GetByType(assignedSpaceType).IntervalX.DoesContain(width))
                return assignedSpaceType;
            return spaceTypesResult;
        }

        public SpaceType CheckDepthRequirements(SpaceType assignedSpaceType, double depth)
        {
            SpaceType spaceTypesResult = SpaceType.NotValid;
            if (GetByType(assignedSpaceType).IntervalY.DoesContain(depth))
                return assignedSpaceType;
            return spaceTypesResult;
        }

        /// <summary>
        /// Both axes must fit: Item1 is tested as width against X, then Item2 as depth against Y.
        /// </summary>
        public SpaceType CheckDimensionsRequirements(SpaceType assignedSpaceType, Value2D values)
        {
            SpaceType spaceTypesResult = SpaceType.NotValid;
            Interval2D interval = GetByType(assignedSpaceType);
            if (interval.IntervalX.DoesContain(values.Position.Item1))
            {
                if (interval.IntervalY.DoesContain(values.Position.Item2))
                    return assignedSpaceType;
            }
            return spaceTypesResult;
        }

        public override Dictionary<SpaceType, IInterval> SetDefault()
        {
            //Double side:  x,y;

            Interval2D intervalUndefiend = new Interval2D(new Interval1D(0, 0),
                new Interval1D(0, 0));
            Interval2D intervalStudio = new Interval2D(new Interval1D(3.7, 6.7),
                new Interval1D(6, 18));
            Interval2D intervalOne = new Interval2D(new Interval1D(5.5, 8),
                new Interval1D(6, 18));
            Interval2D intervalTwo = new Interval2D(new Interval1D(6, 9),
                new Interval1D(6, 18));
            Interval2D intervalTree = new Interval2D(new Interval1D(8.4, 11),
                new Interval1D(6, 18));

            // Keys are paired with the ranges one type up from the variable names. Flat0Bedroom
            // gets the all-zero range and Flat1Bedroom the 3.7–6.7 width range, up to
            // Flat4Bedrooms with 8.4–11. Every depth range is 6–18.
            return new Dictionary<SpaceType, IInterval>()
            {
                {SpaceType.Flat0Bedroom, intervalUndefiend },
                {SpaceType.Flat1Bedroom, intervalStudio },
                {SpaceType.Flat2Bedrooms, intervalOne },
                {SpaceType.Flat3Bedrooms, intervalTwo },
                {SpaceType.Flat4Bedrooms, intervalTree }

            };

        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var kvp in Goal)
            {
                sb.AppendLine($"{kvp.ToString()}");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Runs after the null initializer of _data, which is declared earlier, so the defaults
        /// fill the shared table when the class is first used.
        /// </summary>
        private static readonly FlatGoalsDoubleSided _instance = new FlatGoalsDoubleSided();
	}
}
