/*
 * Converts stored doubles to display units and back, and defines the double-valued parameter that
 * CreateFrom fills with values it has already converted. For each unit, Convert and ConvertBack
 * undo each other: Radians go through ToDegrees and ToRadians, Ratio is scaled by 100, and any
 * other unit passes through unchanged.
 */
using System;
using NextDesignerElements.Attributes;
using NextDesignerElements.Enums;
using NextDesignerGeometry.Geometry;
using NextDesignerMathematics.Converters;
using NextDesignerMathematics.Data;
using SunCalcNet.Model;

// ReSharper disable once CheckNamespace
namespace NextDesignerElements.Parameters
{
	public static class ParameterConverter
	{
		public static double Convert(double value, UnitType unitType)
		{
			switch(unitType)
			{
				case UnitType.Radians:
					return value.ToDegrees();
				case UnitType.Ratio:
					// A ratio of 0.25 shows as 25, and ConvertBack turns 25 back into 0.25.
					return value * 100;
				default:
					return value;
			}
		}

		public static double ConvertBack(double value, UnitType unitType)
		{
			switch (unitType)
			{
				case UnitType.Radians:
					return value.ToRadians();
				case UnitType.Ratio:
					return value / 100;
				default:
					return value;
			}
		}
	}

	public class ParameterDouble : Parameter
	{
		public double Value
		{
			get; set;
		}

		public bool Optional { get; set; }
		public bool IsValueEnabled { get; set; }

		public ParameterDouble(string name, bool optional, UserMode visibility, UnitType? unitType = null) : base(name, visibility, unitType)
		{
			this.Value = double.NaN;
			this.Optional = optional;
			// IsValueEnabled is computed only in the constructors; here Value is NaN, so it starts
			// false.
			this.IsValueEnabled = !double.IsNaN(this.Value);
		}

		public ParameterDouble(double value, string name, UserMode visibility, UnitType? unitType = null) : base(name, visibility, unitType)
		{
			this.Value = value;
			// This overload always marks the parameter as not optional.
			this.Optional = false;
			this.IsValueEnabled = !double.IsNaN(this.Value);
		}

		public ParameterDouble(double value, bool optional, string name, UserMode visibility, UnitType? unitType = null) : base(name, visibility, unitType)
		{
			this.Value = value;
			this.Optional = optional;
			this.IsValueEnabled = !double.IsNaN(this.Value);
		}
	}
}
