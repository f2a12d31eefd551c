/*
 * Enumerated-choice parameter: Value holds the selected entry and Values the available entries,
 * while name, visibility and optional unit type go to the Parameter base.
 */
using System.Collections.Generic;
using NextDesignerElements.Enums;

namespace NextDesignerElements.Parameters
{
    public class ParameterEnum : Parameter
    {
        public string Value { get; set; }
        public List<string> Values { get; set; }

        /// <summary>
        /// Leaves both Value and Values null.
        /// </summary>
        public ParameterEnum(string name, UserMode visibility, UnitType? unitType = null) : base(name, visibility, unitType) { }

        public ParameterEnum(string value, string name, UserMode visibility, UnitType? unitType = null) : base(name, visibility, unitType)
        {
            Value = value;
            Values = new List<string>();
        }

        public ParameterEnum(string value, List<string> values, string name, UserMode visibility, UnitType? unitType = null) : base(name, visibility, unitType)
        {
            Value = value;
            // Keeps the caller's list itself rather than a copy, and nothing checks that Value is
            // one of its entries.
            Values = values;
        }
    }
}
