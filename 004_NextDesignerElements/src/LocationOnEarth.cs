using NextDesignerMathematics.Interfaces;
using Newtonsoft.Json;
using NextDesignerMathematics.Converters;
using System;
using System.Collections.Generic;
using System.Globalization;
using NextDesignerElements.Extensions;

namespace NextDesignerElements
{
    /// <summary>
    /// Absolute location on Earth.
    /// </summary>
    public class LocationOnEarth : IJsonConvertable, IProperties, IClone <LocationOnEarth>
    {
        private double _latitude;
        /// <summary>
        /// Latitude - coordinate shows how much the point is located in the North or South of the equator [deg]. Latitude spans from -90 deg (South Pole), to +90 deg (North Pole).
        /// Latitude is positive for the Northern Hemisphere and negative for the Southern Hemisphere.
        /// </summary>
        public double Latitude
        {
            get
            {
                return _latitude;
            }
            set
            {
                // The bounds are inclusive, so exactly -90 and 90 are accepted; NaN fails both
                // comparisons and passes through unchecked.
                if (value < -90.0 || value > 90.0)
                {
                    throw new ArgumentException("Latitude value should be between -90 and 90 degrees");
                }
                _latitude = value;
            }
        }

        private double _longitude;
        /// <summary>
        /// Retrieves/sets longitude - coordinate shows how much the point is located in the East or West of the Greenwich meridian [deg].
        /// Longitude spans from -180 to 180 degrees. It is positive for the Eastern Hemisphere and negative for the Western Hemisphere.
        /// </summary>
        public double Longitude
        {
            get
            {
                return _longitude;
            }
            set
            {
                // Both -180 and 180 are accepted, so the same meridian can be stored either way
                // and the two do not compare equal.
                if (value < -180.0 || value > 180.0)
                {
                    throw new ArgumentException("Longitude value should be between -180 and 180 degrees");
                }
                _longitude = value;
            }
        }

        /// <summary>
        /// Constructs absolute location on Earth
        /// </summary>
        /// <param name="latitude"> Latitude - coordinate shows how much the point is located in the North or South of the equator [deg]. </param>
        /// <param name="longitude"> Longitude - coordinate shows how much the point is located in the East or West of the Greenwich meridian [deg]. </param>
        [JsonConstructor]
        public LocationOnEarth(double latitude, double longitude)
        {
            // Repeats the setter checks because the fields are assigned directly below, bypassing
            // the setters.
            if (latitude < -90.0 || latitude > 90.0)
            {
                throw new ArgumentException("Latitude value should be between -90 and 90 degrees");
            }
            if (longitude < -180.0 || longitude > 180.0)
            {
                throw new ArgumentException("Longitude value should be between -180 and 180 degrees");
            }

            _latitude = latitude;
            _longitude = longitude;
        }

        /// <summary>
        /// Creates a deep copy of the Location On Earth
        /// </summary>
        public LocationOnEarth Clone()
        {
            // Going through the constructor re-validates, which is harmless since stored values
            // are already in range.
            return new LocationOnEarth(Latitude, Longitude);
        }

        /// <summary>
        /// Casts the location on Earth to string.
        /// Overrides method defined in parent class.
        /// </summary>
        public override string ToString()
        {
            // Invariant culture keeps the decimal point a dot on any machine; six decimals is
            // roughly a tenth of a metre of latitude.
            return "Latitude: " + Latitude.ToString("0.000000", CultureInfo.InvariantCulture) + " [deg], Longitude: " + Longitude.ToString("0.000000", CultureInfo.InvariantCulture) + " [deg]";
        }

        public Dictionary<string, string> ToProperties()
        {
            Dictionary<string, string> result = new Dictionary<string, string>
            {
                { this.ToClassAndPropertyKey(nameof(Latitude)), Latitude.ToString("0.000000", CultureInfo.InvariantCulture) ?? "" },
                { this.ToClassAndPropertyKey(nameof(Longitude)), Longitude.ToString("0.000000", CultureInfo.InvariantCulture) ?? "" }
            };
            return result;
        }

        /// <summary>
        /// Serializes Location On Earth into JSON string.
        /// </summary>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Deserializes Location On Earth from JSON string.
        /// </summary>
        /// <returns> Returns deserialized Location On Earth. </returns>
        public static LocationOnEarth FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<LocationOnEarth>(jsonString);
        }

        /// <summary>
        /// Check if locations on Earth are equal with numerical tolerance
        /// </summary>
        /// <param name="another"> Another location on Earth to compare </param>
        /// <returns></returns>
        public bool NumericalToleranceEquals(LocationOnEarth another)
        {
            // Each coordinate is compared on its own, so 180 and -180 longitude count as different
            // places.
            if (!Latitude.NumericalToleranceEquals(another.Latitude)) return false;
            if (!Longitude.NumericalToleranceEquals(another.Longitude)) return false;

            return true;
        }

        /// <summary>
        /// Generates link for Google Maps that represents the location
        /// </summary>
        public string GenerateGoogleMapsLink()
        {
            // Invariant formatting matters here: a comma decimal separator would split the query
            // into wrong coordinates.
            return "https://maps.google.com/maps?q=" + Latitude.ToString("0.000000", CultureInfo.InvariantCulture) + "," + Longitude.ToString("0.000000", CultureInfo.InvariantCulture);
        }
    }
}
