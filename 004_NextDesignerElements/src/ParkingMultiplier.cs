using NextDesignerMathematics.Interfaces;
using Newtonsoft.Json;
using NextDesignerMathematics.Converters;
using System;
using System.Collections.Generic;
using NextDesignerElements.Extensions;

namespace NextDesignerElements
{
    /// <summary>
    /// Parking Muiltiplier structure contains multipliers, which help to calculate suitable amount of parking spaces for different types of flats.
    /// </summary>
    public class ParkingMultiplier : IJsonConvertable, IProperties, IClone <ParkingMultiplier>
    {
        /// <summary>
        /// Multiplier for 0-bedroom flat.
        /// </summary>
        public double Flat0Bedroom { get; set; }

        /// <summary>
        /// Multiplier for 1-bedroom flat.
        /// </summary>
        public double Flat1Bedroom { get; set; }

        /// <summary>
        /// Multiplier for 2-bedroom flat.
        /// </summary>
        public double Flat2Bedrooms { get; set; }

        /// <summary>
        /// Multiplier for 3-bedroom flat.
        /// </summary>
        public double Flat3Bedrooms { get; set; }

        /// <summary>
        /// Multiplier for 4-bedroom flat.
        /// </summary>
        public double Flat4Bedrooms { get; set; }

        /// <summary>
        /// Multiplier for other flats.
        /// </summary>
        public double OtherFlat { get; set; }

        /// <summary>
        /// Additional parking spaces per building
        /// </summary>
        public int AdditionalPlaces { get; set; }

        /// <summary>
        /// Recommended area of parking space
        /// </summary>
        public double AreaOfOneParkingPlace { get; set; }

        /// <summary>
        /// Creates parking muiltiplier structure.
        /// </summary>
        public ParkingMultiplier()
        {
            // The parameterless constructor yields an all-zero set, which gives no parking until
            // values are filled in.
            Flat0Bedroom = 0.0;
            Flat1Bedroom = 0.0;
            Flat2Bedrooms = 0.0;
            Flat3Bedrooms = 0.0;
            Flat4Bedrooms = 0.0;
            OtherFlat = 0.0;
            AdditionalPlaces = 0;
            AreaOfOneParkingPlace = 0.0;
        }

        /// <summary>
        /// Creates parking muiltiplier structure.
        /// </summary>
        /// <param name="flat0Bedroom"> Multiplier for 0-bedroom flat. Should be greater or equal to 0. </param>
        /// <param name="flat1Bedroom"> Multiplier for 1-bedroom flat. Should be greater or equal to 0. </param>
        /// <param name="flat2Bedrooms"> Multiplier for 2-bedroom flat. Should be greater or equal to 0. </param>
        /// <param name="flat3Bedrooms"> Multiplier for 3-bedroom flat. Should be greater or equal to 0. </param>
        /// <param name="flat4Bedrooms"> Multiplier for 4-bedroom flat. Should be greater or equal to 0. </param>
        /// <param name="otherFlat"> Multiplier for other type of flat. </param>
        /// <param name="additionalPlaces"> Additional parking spaces per building </param>
        /// <param name="areaOfOneParkingPlace"> Recommended area of parking space </param>
        [JsonConstructor]
        public ParkingMultiplier(double flat0Bedroom, double flat1Bedroom, double flat2Bedrooms, double flat3Bedrooms, double flat4Bedrooms,
            double otherFlat, int additionalPlaces, double areaOfOneParkingPlace)
        {
            // Only the five bedroom multipliers are checked; otherFlat, additionalPlaces and
            // areaOfOneParkingPlace accept negative values.
            if (flat0Bedroom < 0.0 || flat1Bedroom < 0.0 || flat2Bedrooms < 0.0 || flat3Bedrooms < 0.0 || flat4Bedrooms < 0.0)
            {
                throw new ArgumentException("All multipliers should be >= 0.0 for Parking Multiplier");
            }

            // The checks live only in this constructor; the public setters accept any value,
            // including negative multipliers.
            Flat0Bedroom = flat0Bedroom;
            Flat1Bedroom = flat1Bedroom;
            Flat2Bedrooms = flat2Bedrooms;
            Flat3Bedrooms = flat3Bedrooms;
            Flat4Bedrooms = flat4Bedrooms;
            OtherFlat = otherFlat;
            AdditionalPlaces = additionalPlaces;
            AreaOfOneParkingPlace = areaOfOneParkingPlace;
        }

        /// <summary>
        /// Creates a copy of this Parking Multiplier
        /// </summary>
        public ParkingMultiplier Clone()
        {
            // Cloning goes through the checked constructor, so a clone of an instance given
            // negative values through its setters throws.
            return new ParkingMultiplier(Flat0Bedroom, Flat1Bedroom, Flat2Bedrooms, Flat3Bedrooms, Flat4Bedrooms, OtherFlat, AdditionalPlaces, AreaOfOneParkingPlace);
        }

        /// <summary>
        /// Casts Parking Muiltiplier to string.
        /// Overrides method defined in parent class.
        /// </summary>
        public override string ToString()
        {
            // Unlike the property keys, this report labels AreaOfOneParkingPlace as the parking
            // hall area per space.
            return "0-bedroom flat: " + Flat0Bedroom.ToStringReport() + ", 1-bedroom flat: " + Flat1Bedroom.ToStringReport()
                + ", 2-bedrooms flat: " + Flat2Bedrooms.ToStringReport() + ", 3-bedrooms flat: " + Flat3Bedrooms.ToStringReport() + ", 4-bedrooms flat: " + Flat4Bedrooms.ToStringReport()
                + ", other flats: " + OtherFlat.ToStringReport() + ", Additional spaces: " + AdditionalPlaces.ToString() + ", Area of parking hall per one space: " + AreaOfOneParkingPlace.ToStringReport();
        }

        public Dictionary<string, string> ToProperties()
        {
            Dictionary<string, string> result = new Dictionary<string, string>
            {
                { this.ToClassAndPropertyKey(nameof(Flat0Bedroom)), Flat0Bedroom.ToStringReport() },
                { this.ToClassAndPropertyKey(nameof(Flat1Bedroom)), Flat1Bedroom.ToStringReport() },
                { this.ToClassAndPropertyKey(nameof(Flat2Bedrooms)), Flat2Bedrooms.ToStringReport() },
                { this.ToClassAndPropertyKey(nameof(Flat3Bedrooms)), Flat3Bedrooms.ToStringReport() },
                { this.ToClassAndPropertyKey(nameof(Flat4Bedrooms)), Flat4Bedrooms.ToStringReport() },
                { this.ToClassAndPropertyKey(nameof(OtherFlat)), OtherFlat.ToStringReport() },
                { this.ToClassAndPropertyKey(nameof(AdditionalPlaces)), AdditionalPlaces.ToString() },
                { this.ToClassAndPropertyKey(nameof(AreaOfOneParkingPlace)), AreaOfOneParkingPlace.ToStringReport() }
            };
            return result;
        }

        /// <summary>
        /// Check if Parking Muiltipliers are equal with numerical tolerance
        /// </summary>
        /// <param name="another"> Another parking muiltiplier to compare </param>
        /// <returns></returns>
        public bool NumericalToleranceEquals(ParkingMultiplier another)
        {
            if (!another.Flat0Bedroom.NumericalToleranceEquals(Flat0Bedroom)) return false;
            if (!another.Flat1Bedroom.NumericalToleranceEquals(Flat1Bedroom)) return false;
            if (!another.Flat2Bedrooms.NumericalToleranceEquals(Flat2Bedrooms)) return false;
            if (!another.Flat3Bedrooms.NumericalToleranceEquals(Flat3Bedrooms)) return false;
            if (!another.Flat4Bedrooms.NumericalToleranceEquals(Flat4Bedrooms)) return false;
            if (!another.OtherFlat.NumericalToleranceEquals(OtherFlat)) return false;

            // The integer count must match exactly; only the double values get numerical
            // tolerance.
            if (AdditionalPlaces != another.AdditionalPlaces) return false;            
            if (!AreaOfOneParkingPlace.NumericalToleranceEquals(another.AreaOfOneParkingPlace)) return false;

            return true;
        }

        /// <summary>
        /// Serializes Parking Multiplier into JSON string.
        /// </summary>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Deserializes Parking Multiplier from JSON string.
        /// </summary>
        /// <returns> Returns deserialized Parking Multiplier. </returns>
        public static ParkingMultiplier FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<ParkingMultiplier>(jsonString);
        }
    }
}
