/*
 * A set of Value2D samples forming a 2D map. The sample list is never empty and has no repeated
 * positions. On construction it copies and validates the samples, then derives the bounding
 * Interval2D of their positions and the Interval1D of their values. The map can be trimmed to a
 * sub-area, producing a new validated map, and can be queried for the nearest sample to a point.
 * Nearest-neighbour interpolation refuses points outside the bounding box.
 */
using NextDesignerMathematics.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NextDesignerMathematics.Data
{
    public class ValueMap2D : IMap2D, IClone<ValueMap2D>
    {
        private List<Value2D> _values2D;
        public List<Value2D> Values2D
        {
            get => _values2D;
            // The only assignment is in the constructor. It rejects an empty list and any list in
            // which Value2D.AreDuplicatePositions finds repeated positions.
            private set
            {
                if (value.Count == 0)
                {
                    throw new System.ArgumentException("Cannot create empty ValueMap2D");
                }

                if (Value2D.AreDuplicatePositions(value))
                {
                    throw new System.ArgumentException("Cannot have a ValueMap2D with duplicates on XY Plane");
                }

                _values2D = value;
            }
        }

        public Interval2D Interval2D { get; }
        public Interval1D ValueInterval { get; }

        /// <summary>
        /// ToList copies the caller's list, so later changes to that list do not reach the map.
        /// Values2D must be set, and so validated, before Interval2D and ValueInterval are derived
        /// from it.
        /// </summary>
        public ValueMap2D(List<Value2D> values2D)
        {
            Values2D = values2D.ToList();
            Interval2D = Value2D.CalculateInterval2D(Values2D);
            ValueInterval = new Interval1D(Values2D.Select(x => x.Value).ToList());
        }

        public override string ToString()
        {
            return "ValueMap2D -> Value2Ds: " + Values2D.Count;
        }

        /// <summary>
        /// The constructor copies the list again and re-runs validation, so the clone has its own
        /// list.
        /// </summary>
        public ValueMap2D Clone()
        {
            return new ValueMap2D(Values2D);
        }

        /// <summary>
        /// Compares item by item in stored order, so the same samples in a different order compare
        /// unequal.
        /// </summary>
        public bool NumericalToleranceEquals(ValueMap2D another)
        {
            if (Values2D.Count != another.Values2D.Count)
            {
                return false;
            }

            for (int i = 0; i < Values2D.Count; i++)
            {
                if (!Values2D[i].NumericalToleranceEquals(another.Values2D[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds a new ValueMap2D from the samples that cuttingArea contains, so the result is
        /// validated and gets its own bounds. It throws if no sample falls inside.
        /// </summary>
        public ValueMap2D GetTrimmed(Interval2D cuttingArea)
        {
            List<Value2D> trimmedValueMap2Ds = new List<Value2D>();

            foreach (Value2D value2D in Values2D)
            {
                if (cuttingArea.DoesContain(value2D.Position))
                {
                    trimmedValueMap2Ds.Add(value2D);
                }
            }

            if (trimmedValueMap2Ds.Count == 0)
            {
                throw new ArgumentException("0 values found after trimming, please change cutting area");
            }

            return new ValueMap2D(trimmedValueMap2Ds);
        }

        /// <summary>
        /// Linear scan over all samples. Values2D is never empty, so index 0 exists. Because the
        /// comparison is a strict &lt;, ties keep the earliest sample in list order.
        /// </summary>
        public Value2D GetNearestNeighbour(double x, double y)
        {
            Value2D nearestNeighbour = Values2D[0];
            double distanceToNearestNeighbour = Values2D[0].GetDistanceTo(x, y);

            for (int i = 1; i < Values2D.Count; i++)
            {
                double distance = Values2D[i].GetDistanceTo(x, y);
                if (distance < distanceToNearestNeighbour)
                {
                    nearestNeighbour = Values2D[i];
                    distanceToNearestNeighbour = distance;
                }
            }

            return nearestNeighbour;
        }

        /// <summary>
        /// Only the bounding box is checked, so a point inside the box but far from every sample
        /// still takes its nearest sample's value.
        /// </summary>
        public double InterpolateByNearestNeighbour(double x, double y)
        {
            if (!Interval2D.DoesContain((x, y)))
            {
                throw new System.ArgumentException("Interpolation position outside accepted range");
            }

            return GetNearestNeighbour(x, y).Value;
        }
    }
}
