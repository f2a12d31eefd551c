/*
 * Base description of one editable parameter: a full name, a localization key, an optional unit
 * and the lowest user mode in which it is shown.
 */
using NextDesignerElements.Attributes;
using NextDesignerElements.Enums;
using NextDesignerMathematics.Data;
using System.Linq;

// ReSharper disable once CheckNamespace

namespace NextDesignerElements.Parameters
{
	public class Parameter
	{
		public string FullName { get; set; }
		/// <summary>
		/// Takes the text after the last underscore: "Wall_Height" gives "Height", and a name with
		/// no underscore is returned whole.
		/// </summary>
		public string PropertyName => this.GetName();
		public string LocalizationKey { get; set; }
		public UnitType? UnitType { get; set; }
		public UserMode Exposure { get; set; }

		public Parameter(string name, UserMode visibility, UnitType? unitType = null)
		{
			this.FullName = name;
			this.Exposure = visibility;
			this.UnitType = unitType;
		}

		private string GetName()
		{
			return this.FullName.Split('_').Last();
		}

		/// <summary>
		/// Compares enum values, so the parameter shows in the mode equal to Exposure and in every
		/// mode ordered above it.
		/// </summary>
		public bool ShouldBeExposed(UserMode uiMode)
		{
			return uiMode >= Exposure;
		}
		public virtual Parameter GetClone()
		{
			// MemberwiseClone copies fields shallowly, so reference-typed values stay shared with
			// the original.
			return (Parameter)this.MemberwiseClone();
		}
	}
}
