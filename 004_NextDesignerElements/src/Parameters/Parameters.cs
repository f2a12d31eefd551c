/*
 * Parameter types that each wrap a single plain value. As with the other parameters, the name-only
 * constructor leaves Value at its default, and the other constructor sets it.
 */
using NextDesignerElements.Attributes;
using NextDesignerElements.Enums;
using NextDesignerGeometry;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics.Converters;
using NextDesignerMathematics.Data;
using System.Collections.Generic;

namespace NextDesignerElements.Parameters
{
    public class ParameterInteger : Parameter
    {
        public int Value { get; set; }

        public ParameterInteger(string name, UserMode visibility, UnitType? unitType = null) : base(name, visibility, unitType)
        {
        }
        public ParameterInteger(int value, string name, UserMode visibility, UnitType? unitType = null) : base(name, visibility, unitType)
        {
            Value = value;
        }
    }
    /// <summary>
    /// GetParameters uses a label as the heading of each group and passes only a name, so Value
    /// stays null. TrySetParameter has no branch for labels and returns false for them.
    /// </summary>
    public class ParameterLabel : Parameter
    {
        public string Value { get; set; }
        public ParameterLabel(string name, UserMode visibility, UnitType? unitType = null) : base(name, visibility, unitType)
        {
        }
        public ParameterLabel(string value, string name, UserMode visibility, UnitType? unitType = null) : base(name, visibility, unitType)
        {
            Value = value;
        }
    }
    public class ParameterString : Parameter
    {
        public string Value { get; set; }
        public ParameterString(string name, UserMode visibility, UnitType? unitType = null) : base(name, visibility, unitType)
        {
        }
        public ParameterString(string value, string name, UserMode visibility, UnitType? unitType = null) : base(name, visibility, unitType)
        {
            Value = value;
        }
    }

    /// <summary>
    /// Holds the flattened BuildingZone structure data. TrySetParameter splits it back into the
    /// StructureRatio, StructureIntervals and ParkingMultiplier properties.
    /// </summary>
    public class ParameterStructure : Parameter
    {
        public List<FlatTypeData> Value { get; set; }
        public ParameterStructure(string name, UserMode visibility, UnitType? unitType = null) : base(name, visibility, unitType)
        {
        }
        public ParameterStructure(List<FlatTypeData> value, string name, UserMode visibility, UnitType? unitType = null) : base(name, visibility, unitType)
        {
            Value = value;
        }
    }
}
