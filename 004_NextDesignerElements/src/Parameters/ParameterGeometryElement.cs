/*
 * Parameter carrying a geometry element and a Guid, together with a derived key for its button
 * text.
 */
using NextDesignerElements.Attributes;
using NextDesignerElements.Enums;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Interfaces;
using System;

// ReSharper disable once CheckNamespace
namespace NextDesignerElements.Parameters
{
	public class ParameterGeometryElement : Parameter
	{
		public Guid ElementGUID { get; set; }

		public IGeometryElement Value
		{
			get; set;
		}

		/// <summary>
		/// Built from FullName, so "Site_Boundary" gives "Site_BoundaryButtonContent"; renaming the
		/// parameter changes this key too.
		/// </summary>
		public string ButtonContent => this.FullName + "ButtonContent";

		public ParameterGeometryElement(string name, UserMode visibility, UnitType? unitType = null) : base(name, visibility, unitType)
		{
		}

		public ParameterGeometryElement(IGeometryElement value, string name, UserMode visibility, UnitType? unitType = null) : base(name, visibility, unitType)
		{
			this.Value = value;
		}
	}
}
