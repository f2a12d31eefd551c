/*
 * Describes how an element property should appear in the user interface: the user mode it shows
 * in, whether it is a label, its unit, an optional numeric range and an optional custom header.
 * Each constructor fills a different subset of these get-only values, so anything a constructor
 * skips keeps its type default. PropertyAttributeOptional reuses two of the base constructors and
 * adds an Optional flag.
 */
using NextDesignerElements.Extensions;
using NextDesignerElements.Enums;
using System;
using System.ComponentModel.DataAnnotations;
using NextDesignerMathematics.Data;


namespace NextDesignerElements.Attributes
{
    /// <summary>
    /// Metadata about ToolElement properties.
    /// Use to create user interface for the properties.
    /// </summary>
    public class PropertyAttribute : Attribute
    {

        // by default the field is normal property field (not label).
        public bool IsLabel = false;

        /// <summary>
        /// User Mode
        /// </summary>
        public UserMode Visibility { get; }

        /// <summary>
        /// unitsType
        /// /// </summary>

        public UnitType UnitType { get; }

        /// <summary>
        /// Range of property. Used while adding range slider. Could be null if range does not matter for the property.
        /// </summary>
        public Interval1D Range { get;}

        /// <summary>
        /// Null unless one of the constructors that takes a customHeader string is used.
        /// </summary>
        public string CustomHeader { get;}

        /// <summary>
        /// With no arguments, the property is shown in UserMode.Basic.
        /// </summary>
        public PropertyAttribute() : this(UserMode.Basic) { }

        //constructor
        public PropertyAttribute(UserMode visibility)
        {
            // Only Visibility is set here, so UnitType stays at its default, None (the enum's
            // first member, value 0), IsLabel stays false and CustomHeader stays null.
            this.Visibility = visibility;
        }

        /// <summary>
        /// IsLabel is a public field, so it can also be given as a named argument with any
        /// constructor; this overload sets it positionally.
        /// </summary>
        public PropertyAttribute(UserMode visibility, bool isLabel)
        {
            this.Visibility = visibility;
            this.IsLabel = isLabel;
            this.UnitType = UnitType.None;
            this.CustomHeader = null;
        }


        public PropertyAttribute(UserMode visibility, bool isLabel, UnitType unitType, double rangeMin, double rangeMax)
        {
            this.Visibility = visibility;
            this.IsLabel = isLabel;
            this.UnitType= unitType;
            this.CustomHeader = null;
            // Attribute arguments must be compile-time constants, so the range arrives as two
            // doubles and is built into an Interval1D here; every other constructor leaves Range
            // at its default.
            this.Range = new Interval1D(rangeMin, rangeMax);
        }

        public PropertyAttribute(UserMode visibility, bool isLabel, UnitType unitType)
        {
            this.Visibility = visibility;
            this.IsLabel = isLabel;
            this.UnitType = unitType;
            this.CustomHeader = null;
        }

        public PropertyAttribute(UserMode visibility, UnitType unitType)
        {
            this.Visibility = visibility;
            this.IsLabel = false;
            this.UnitType = unitType;
            this.CustomHeader = null;
        }

        public PropertyAttribute(UserMode visibility, string customHeader)
        {
            this.Visibility = visibility;
            this.IsLabel = false;
            this.UnitType = UnitType.None;
            this.CustomHeader = customHeader;
        }

        public PropertyAttribute(UserMode visibility, string customHeader, UnitType unitType)
        {
            this.Visibility = visibility;
            this.IsLabel = false;
            this.UnitType = UnitType.None;
            this.CustomHeader = customHeader;
            // This later assignment is the one that holds, so the stored UnitType is the value
            // passed in.
            this.UnitType = unitType;
        }
    }




    /// <summary>
    /// Both constructors chain to base overloads that set IsLabel to false and leave Range unset,
    /// so an optional property is never a label and has no range.
    /// </summary>
    public class PropertyAttributeOptional : PropertyAttribute
    {
        /// <summary>
        /// Unlike the base values, Optional has a setter, so it can be changed after construction.
        /// </summary>
        public bool Optional { get; set; }

        //constructor
        public PropertyAttributeOptional(UserMode visibility, UnitType unitType, bool optional)
            : base(visibility, unitType)
        {
            this.Optional = optional;
        }
        public PropertyAttributeOptional(UserMode visibility, string customHeader, UnitType unitType, bool optional)
            : base(visibility, customHeader, unitType)
        {
            this.Optional = optional;
        }
    }
}
