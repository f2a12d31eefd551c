/*
 * Holds the floor-area ranges that classify a flat by bedroom count and answers which flat types
 * an area falls in. The ranges live in a static dictionary shared by every instance, so each
 * constructor replaces the table that Instance and all other objects read. The singleton is built
 * first with the defaults from SetDefault. GetByType looks up one range and GetByArea scans all of
 * them. Before any range is tried, IsValidGoal rejects areas at or below the minimum of 25.
 */
using CallaNex.Buildings.Kernel.Graph;
using CallaNex.Buildings.Kernel.Goals;
using NextDesignerGeometry.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NextDesignerElements;
using NextDesignerMathematics.Interfaces;
using NextDesignerMathematics.Data;
using NextDesignerElements.Enums;

namespace CallaNex.Buildings.Kernel.Goals
{
    public class FlatGoalArea : GoalBase
    {
        protected static Dictionary<SpaceType, IInterval> _data = null;

        public static FlatGoalArea Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Lower limit for any flat: areas of 25 or less are reported as NotFlat. The five-number
        /// constructor also uses it as the start of the Flat0Bedroom range.
        /// </summary>
        private double _minimumGoalValue = 25;

        public Dictionary<SpaceType, IInterval> Goal
        {
            get { return _data; }
            protected set { _data = value; }
        }

        public FlatGoalArea() { 
            _data = SetDefault(); 
        }

        public FlatGoalArea(double minimumM1, double minimumM2, double minimumM3, double minimumM4, double minimumM5)
        {
            _data = new Dictionary<SpaceType, IInterval>();
            // Each bound must be strictly greater than the previous one, so equal or descending
            // values throw. If this throws, the shared table has already been replaced by the
            // empty dictionary above.
            if (!(minimumM1 < minimumM2) || !(minimumM2 < minimumM3) || !(minimumM3 < minimumM4) || !(minimumM4 < minimumM5))
                throw new ArgumentException("It should be M1 < M2 < M3 < M4 < M5");

            _data = new Dictionary<SpaceType, IInterval>();

            // Adjacent ranges share bounds: with 30, 40, 60, 80 and 120 the ranges are 25–30,
            // 30–40, 40–60, 60–80 and 80–120.
            _data.Add(SpaceType.Flat0Bedroom, new Interval1D(_minimumGoalValue, minimumM1));
            _data.Add(SpaceType.Flat1Bedroom, new Interval1D(minimumM1, minimumM2));
            _data.Add(SpaceType.Flat2Bedrooms, new Interval1D(minimumM2, minimumM3));
            _data.Add(SpaceType.Flat3Bedrooms, new Interval1D(minimumM3, minimumM4));
            _data.Add(SpaceType.Flat4Bedrooms, new Interval1D(minimumM4, minimumM5));
            // Assigning through Instance sets the same static field, so Instance and this object
            // share the new table.
            Instance.Goal = _data;

        }

       

        /// <summary>
        /// Takes the five ranges as given, with no ordering or overlap check, and makes them the
        /// shared table.
        /// </summary>
        public FlatGoalArea(Interval1D minimumM1, Interval1D minimumM2, Interval1D minimumM3, Interval1D minimumM4, Interval1D minimumM5)
        {
            _data = new Dictionary<SpaceType, IInterval>();
            _data = new Dictionary<SpaceType, IInterval>();
            _data.Add(SpaceType.Flat0Bedroom, minimumM1);
            _data.Add(SpaceType.Flat1Bedroom, minimumM2);
            _data.Add(SpaceType.Flat2Bedrooms, minimumM3);
            _data.Add(SpaceType.Flat3Bedrooms, minimumM4);
            _data.Add(SpaceType.Flat4Bedrooms, minimumM5);
            Instance.Goal = _data;

        }


        public Interval1D GetByType(SpaceType SpaceType)
        {
            // Single throws if the type has no entry, and the cast throws if its range is not an
            // Interval1D.
            return (Interval1D) Goal.Where(x => x.Key == SpaceType).Select(y => y.Value).Single();
        }

        /// <summary>
        /// Can return several types when an area sits on a bound that two neighbouring intervals
        /// share and DoesContain includes it. Returns NotFlat when the area is at or below the
        /// minimum, and NotValid when no interval matches.
        /// </summary>
        public List<SpaceType> GetByArea(double area)
        {
            List<SpaceType> SpaceTypes = new List<SpaceType>();
            if (!IsValidGoal(area))
            {
                SpaceTypes.Add(SpaceType.NotFlat);
                return SpaceTypes;
            }

            // With the default table, an area of 55 is a bound of both Flat1Bedroom and
            // Flat2Bedrooms, so both can be added.
            foreach (var kvp in Goal)
            {
                Interval1D value = (Interval1D)kvp.Value;
                if (value.DoesContain(area))
                {
                    SpaceTypes.Add(kvp.Key);
                }
            }

            if (SpaceTypes.Count == 0)
            {
                SpaceTypes.Add(SpaceType.NotValid);
            }

                return SpaceTypes;
        }

        [Obsolete]
        public SpaceType GetByAreaObsolete(double area)
        {
            // Unlike GetByArea, returns only the first matching type in dictionary order.
            if (!IsValidGoal(area))
                return SpaceType.NotFlat;

            foreach (var kvp in Goal)
            {
                Interval1D value = (Interval1D)kvp.Value;
                if (value.DoesContain(area))
                {
                    return kvp.Key;
                }
            }

            return SpaceType.NotValid;
        }

        public override Dictionary<SpaceType, IInterval> SetDefault()
        {
            // Neighbouring ranges share their bounds, for example 35 ends Flat0Bedroom and starts
            // Flat1Bedroom.
            Interval1D intervalStudio = new Interval1D(25, 35);
            Interval1D intervalOne = new Interval1D(35, 55);
            Interval1D intervalTwo = new Interval1D(55, 75);
            Interval1D intervalTree = new Interval1D(75, 95);
            Interval1D intervalFour = new Interval1D(95, 150);

            return new Dictionary<SpaceType, IInterval>()
            {
            {SpaceType.Flat0Bedroom, intervalStudio },
            {SpaceType.Flat1Bedroom, intervalOne },
            {SpaceType.Flat2Bedrooms, intervalTwo },
            {SpaceType.Flat3Bedrooms, intervalTree },
            {SpaceType.Flat4Bedrooms, intervalFour },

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
        /// The comparison is strict, so an area of exactly 25 is not valid.
        /// </summary>
        public bool IsValidGoal(double value)
        {
            if (value > _minimumGoalValue)
                return true;

            return false;
        }

        private static readonly FlatGoalArea _instance = new FlatGoalArea();
	}
}
