/*
 * Parameter types for values richer than a single number: a true-north angle, an interval, a place
 * on Earth and a list of time requirements. ParameterGroup.TrySetParameter converts them back into
 * the group's properties. WrappedInterval1D is the editable interval that ParameterInterval
 * carries. Its setters check the new bound against the other bound and, when the interval has a
 * range of nonzero length, against that range.
 */
using NextDesignerElements.Attributes;
using NextDesignerElements.Enums;
using NextDesignerGeometry;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics.Converters;
using NextDesignerMathematics.Data;
using NextDesignerMathematics.Interfaces;
using NextDesignerMathematics.Optimization;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace NextDesignerElements.Parameters
{
    /// <summary>
    /// Shows a TrueNorth angle in degrees while keeping the TrueNorth value it was built from.
    /// </summary>
    public class ParameterTrueNorth : Parameter
    {
        private double _value;
        private TrueNorth realValue;
        public double Value
        {
            get
            {
                return _value;
            }
            // Accepts -180 to 180 inclusive. A rejected value changes neither _value nor the
            // TrueNorth.
            set
            {
                if (value < -180 || value > 180)
                    throw new ArgumentException("Angle for True North should be between -180 and 180");
                _value = value;
                // Writes the angle back in radians to the stored TrueNorth, so that value follows
                // the degrees shown here.
                realValue.AngleBetweenWorldYAndTrueNorth = value.ToRadians();
            }
        }

        public ParameterTrueNorth(string name, UserMode visibility, UnitType? unitType = null) : base(name, visibility, unitType)
        {
        }
        public ParameterTrueNorth(TrueNorth value, string name, UserMode visibility, UnitType? unitType = null) : base(name, visibility, unitType)
        {
            realValue = value;
            // Converts radians to degrees through the setter, so the range check applies. Example:
            // an angle of π/2 gives Value 90; an angle of 4 radians, about 229°, throws.
            Value = value.AngleBetweenWorldYAndTrueNorth.ToDegrees();
        }
    }

    public class ParameterInterval : Parameter
    {
        public WrappedInterval1D Value { get; set; }


        public ParameterInterval(string name, UserMode visibility, UnitType? unitType = null) : base(name, visibility, unitType)
        {
        }
        public ParameterInterval(WrappedInterval1D value, string name, UserMode visibility, UnitType? unitType = null) : base(name, visibility, unitType)
        {
            Value = value;
        }
    }

    public class ParameterLocationOnEarth : Parameter
    {
        public LocationOnEarth Value { get; set; }
        public ParameterLocationOnEarth(string name, UserMode visibility, UnitType? unitType = null) : base(name, visibility, unitType)
        {
        }
        public ParameterLocationOnEarth(LocationOnEarth value, string name, UserMode visibility, UnitType? unitType = null) : base(name, visibility, unitType)
        {
            Value = value;
        }
    }

    /// <summary>
    /// Interval with start and end that can be changed one bound at a time. Neither constructor
    /// checks the bounds against the range.
    /// </summary>
    public class WrappedInterval1D
    {
        private double _start;
        private double _end;
        private Interval1D _range;

        public double Start
        {
            get
            {
                return _start;
            }
            set
            {
                // Each bound is checked against the other one's current value, so the order of
                // updates matters. To move [2,4] to [5,7], set End = 7 first, then Start = 5.
                // Setting Start first throws because 5 > 4.
                if (value > _end)
                    throw new ArgumentException("Start for Interval1D should be <= End");
                // A range of length 0 turns off the range check.
                if (_range.GetLength() != 0)
                    if (!_range.DoesContain(value))
                        throw new ArgumentException($"Value out of range. Min: {_range.Start} Max: {_range.End}");
                _start = value;
            }
        }
        public double End
        {
            get
            {
                return _end;
            }
            set
            {
                if (value < _start)
                    throw new ArgumentException("End for Interval1D should be >= Start");
                if (_range.GetLength() != 0)
                    if (!_range.DoesContain(value))
                        throw new ArgumentException($"Value out of range. Min: {_range.Start} Max: {_range.End}");
                _end = value;
            }
        }
        public WrappedInterval1D(double start, double end, Interval1D range)
        {
            if (start > end)
                throw new ArgumentException("Interval cannot have Start > End");
            _start = start;
            _end = end;
            _range = range;
        }
        /// <summary>
        /// No range is stored here.
        /// </summary>
        public WrappedInterval1D(double start, double end)
        {
            if (start > end)
                throw new ArgumentException("Interval cannot have Start > End");
            _start = start;
            _end = end;
        }
    }

    /// <summary>
    /// Holds the requirement list that TrySetParameter assigns to the matching property as it is,
    /// without copying.
    /// </summary>
    public class ParameterTimeRequirement : Parameter
    {
        public List<TimeRequirement> Value { get; set; }
        public ParameterTimeRequirement(string name, UserMode visibility, UnitType? unitType = null) : base(name, visibility, unitType)
        {
        }
        public ParameterTimeRequirement(List<TimeRequirement> value, string name, UserMode visibility, UnitType? unitType = null) : base(name, visibility, unitType)
        {
            Value = value;
        }
    }
}
