/*
 * Holds the angle in radians, limited to −π..π, between the world Y axis and true north.
 * PositionInSky adds it to every azimuth to get the model azimuth. Both the constructor, which
 * JSON also uses, and the setter enforce the range. Text output shows the angle in radians and
 * degrees, while the properties show degrees only.
 */
using NextDesignerGeometry.Geometry;
using NextDesignerMathematics.Converters;
using NextDesignerMathematics.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
namespace NextDesignerNature
{
	public struct TrueNorth : IJsonConvertable
	{
		[Required, Range(-3.141592653589793, 3.141592653589793)]
		public double AngleBetweenWorldYAndTrueNorth
		{
			get
			{
				return this._angleBetweenWorldYAndTrueNorth;
			}
			set
			{
				if (value < -3.141592653589793 || value > 3.141592653589793)
				{
					throw new ArgumentException("Angle for True North should be between -PI and PI");
				}
				this._angleBetweenWorldYAndTrueNorth = value;
			}
		}

		[JsonConstructor]
		public TrueNorth(double angleBetweenWorldYAndTrueNorth)
		{
			if (angleBetweenWorldYAndTrueNorth < -3.141592653589793 || angleBetweenWorldYAndTrueNorth > 3.141592653589793)
			{
				throw new ArgumentException("Angle for True North should be between -PI and PI");
			}
			this._angleBetweenWorldYAndTrueNorth = angleBetweenWorldYAndTrueNorth;
		}

		public override string ToString()
		{
			return this.AngleBetweenWorldYAndTrueNorth.ToStringReport() + " [rad] = " + this.AngleBetweenWorldYAndTrueNorth.ToDegrees().ToStringReport() + " [deg]";
		}

		public string ToJson()
		{
			return JsonConvert.SerializeObject(this);
		}

		public Dictionary<string, string> ToProperties()
		{
			return new Dictionary<string, string>
			{
				{
					"True North [deg]",
					this.AngleBetweenWorldYAndTrueNorth.ToDegrees().ToStringReport()
				}
			};
		}

		public static TrueNorth FromJson(string jsonString)
		{
			return JsonConvert.DeserializeObject<TrueNorth>(jsonString);
		}

		/// <summary>
		/// Equal when the angles agree within the tolerance of the double NumericalToleranceEquals
		/// extension.
		/// </summary>
		public bool NumericalToleranceEquals(TrueNorth another)
		{
			return this.AngleBetweenWorldYAndTrueNorth.NumericalToleranceEquals(another.AngleBetweenWorldYAndTrueNorth);
		}

		public Vector GetDirection()
		{
			// Rotates world Y by the angle about the downward Z axis, so an angle of 0 gives world
			// Y itself.
			Vector vector = Vector.CreateYUnit();
			return vector.GetRotated(Vector.CreateZUnit().GetReversed(), this.AngleBetweenWorldYAndTrueNorth);
		}

		private double _angleBetweenWorldYAndTrueNorth;
	}
}
