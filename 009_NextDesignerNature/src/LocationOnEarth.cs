/*
 * Holds an observer's position as latitude and longitude in degrees. Values outside −90..90 and
 * −180..180 throw an ArgumentException, both in the constructor and in the property setters. The
 * text form, the property dictionary and the map link all use six decimals in the invariant
 * culture, so the decimal separator is always a point. SunPath passes these coordinates to
 * SunCalc.
 */
using NextDesignerMathematics.Converters;
using NextDesignerMathematics.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
namespace NextDesignerNature
{
	public struct LocationOnEarth : IJsonConvertable
	{
		[Required, Range(-90, 90)]
		public double Latitude
		{
			get
			{
				return this._latitude;
			}
			set
			{
				if (value < -90.0 || value > 90.0)
				{
					throw new ArgumentException("Latitude value should be between -90 and 90 degrees");
				}
				this._latitude = value;
			}
		}

		[Required, Range(-180, 180)]
		public double Longitude
		{
			get
			{
				return this._longitude;
			}
			set
			{
				if (value < -180.0 || value > 180.0)
				{
					throw new ArgumentException("Longitude value should be between -180 and 180 degrees");
				}
				this._longitude = value;
			}
		}

		/// <summary>
		/// Marked as the JSON constructor so deserialization goes through the range checks; a JSON
		/// latitude of 91 throws instead of producing a struct.
		/// </summary>
		[JsonConstructor]
		public LocationOnEarth(double latitude, double longitude)
		{
			if (latitude < -90.0 || latitude > 90.0)
			{
				throw new ArgumentException("Latitude value should be between -90 and 90 degrees");
			}
			if (longitude < -180.0 || longitude > 180.0)
			{
				throw new ArgumentException("Longitude value should be between -180 and 180 degrees");
			}
			this._latitude = latitude;
			this._longitude = longitude;
		}

		public override string ToString()
		{
			return "Latitude: " + this.Latitude.ToString("0.000000", CultureInfo.InvariantCulture) + " [deg], Longitude: " + this.Longitude.ToString("0.000000", CultureInfo.InvariantCulture) + " [deg]";
		}

		/// <summary>
		/// Example: a latitude of 51.5 is stored as "51.500000" under the key "Latitude [deg]".
		/// </summary>
		public Dictionary<string, string> ToProperties()
		{
			return new Dictionary<string, string>
			{
				{
					"Latitude [deg]",
					this.Latitude.ToString("0.000000", CultureInfo.InvariantCulture)
				},
				{
					"Longitude [deg]",
					this.Longitude.ToString("0.000000", CultureInfo.InvariantCulture)
				}
			};
		}

		public string ToJson()
		{
			return JsonConvert.SerializeObject(this);
		}

		public static LocationOnEarth FromJson(string jsonString)
		{
			return JsonConvert.DeserializeObject<LocationOnEarth>(jsonString);
		}

		/// <summary>
		/// Both coordinates must agree within the tolerance of the double NumericalToleranceEquals
		/// extension; if either axis differs, the result is false.
		/// </summary>
		public bool NumericalToleranceEquals(LocationOnEarth another)
		{
			return this.Latitude.NumericalToleranceEquals(another.Latitude) && this.Longitude.NumericalToleranceEquals(another.Longitude);
		}

		/// <summary>
		/// Builds a map query whose q parameter is "latitude,longitude", both at six decimals.
		/// </summary>
		public string GenerateGoogleMapsLink()
		{
			return "https://maps.google.com/maps?q=" + this.Latitude.ToString("0.000000", CultureInfo.InvariantCulture) + "," + this.Longitude.ToString("0.000000", CultureInfo.InvariantCulture);
		}

		private double _latitude;

		private double _longitude;
	}
}
