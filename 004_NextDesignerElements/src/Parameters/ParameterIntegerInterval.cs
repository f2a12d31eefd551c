/*
 * Parameter whose value is a WrappedIntegerInterval1D; name, visibility and optional unit type go
 * to the Parameter base.
 */
using NextDesignerElements.Enums;
using NextDesignerElements.Parameters;

namespace NextDesignerElements.Parameters
{
    public class ParameterIntegerInterval : Parameter
    {
        public WrappedIntegerInterval1D Value { get; set; }

        /// <summary>
        /// Leaves Value null.
        /// </summary>
        public ParameterIntegerInterval(string name, UserMode visibility, UnitType? unitType = null) : base(name, visibility, unitType) { }

        public ParameterIntegerInterval(WrappedIntegerInterval1D value, string name, UserMode visibility, UnitType? unitType = null) : base(name, visibility, unitType)
        {
            Value = value;
        }
    }
}
