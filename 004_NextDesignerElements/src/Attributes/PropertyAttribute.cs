/*
 * Attribute that ParameterGroup looks for to choose which properties become parameters. It holds a
 * name, the user mode the property is shown in, and an optional unit.
 */
using NextDesignerElements.Enums;
using System;

namespace NextDesignerElements.Attributes
{
    public class PropertyAttribute : Attribute
    {
        public string FullName { get; }
        public UserMode Visibility { get; }
        public UnitType? UnitType { get; }

        public PropertyAttribute(string name, UserMode visibility, UnitType? unitType = null)
        {
            FullName = name;
            Visibility = visibility;
            UnitType = unitType;
        }
    }
}
