/*
 * Parameter holding a bool Value. Both constructors pass the name, visibility and unit straight to
 * Parameter, and the one without a value leaves Value false.
 */
using NextDesignerElements.Attributes;
using NextDesignerElements.Enums;
using NextDesignerMathematics.Data;

// ReSharper disable once CheckNamespace
namespace NextDesignerElements.Parameters
{
	public class ParameterBool : Parameter
	{
		public bool Value
		{
			get; set;
		}

		public ParameterBool(string name, UserMode visibility, UnitType? unitType = null) : base(name, visibility, unitType)
		{
		}

		public ParameterBool(bool value, string name, UserMode visibility, UnitType? unitType = null) : base(name, visibility, unitType)
		{
			this.Value = value;
		}
	}
}
