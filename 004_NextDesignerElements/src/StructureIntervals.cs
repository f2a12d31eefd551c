/*
 * Groups one Interval1D per flat size, from zero to four bedrooms, and offers a copy, a readable
 * summary, a property dictionary and a comparison within tolerance. Each method handles the five
 * intervals in the same fixed order, so a new size has to be added to the constructors, Clone,
 * ToString, ToProperties and NumericalToleranceEquals together.
 */
using System.Collections.Generic;
using NextDesignerMathematics.Data;
using NextDesignerMathematics.Interfaces;
using Newtonsoft.Json;
using NextDesignerElements.Extensions;

namespace NextDesignerElements
{
    public class StructureIntervals : IClone<StructureIntervals>, IProperties
    {
        #region PROPERTIES

        public Interval1D Flat0Bedroom { get; set; }

        public Interval1D Flat1Bedroom { get; set; }

        public Interval1D Flat2Bedrooms { get; set; }

        public Interval1D Flat3Bedrooms { get; set; }

        public Interval1D Flat4Bedrooms { get; set; }

        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// Gives every interval the default value of Interval1D; all five slots are assigned
        /// explicitly.
        /// </summary>
        public StructureIntervals()
        {
            Flat0Bedroom = default(Interval1D);
            Flat1Bedroom = default(Interval1D);
            Flat2Bedrooms = default(Interval1D);
            Flat3Bedrooms = default(Interval1D);
            Flat4Bedrooms = default(Interval1D);
        }

        /// <summary>
        /// Newtonsoft.Json matches these parameter names to the serialized property names, so
        /// renaming a parameter without its property breaks deserialization.
        /// </summary>
        [JsonConstructor]
        public StructureIntervals(Interval1D flat0Bedroom, Interval1D flat1Bedroom, Interval1D flat2Bedrooms, Interval1D flat3Bedrooms, Interval1D flat4Bedrooms)
        {
            Flat0Bedroom = flat0Bedroom;
            Flat1Bedroom = flat1Bedroom;
            Flat2Bedrooms = flat2Bedrooms;
            Flat3Bedrooms = flat3Bedrooms;
            Flat4Bedrooms = flat4Bedrooms;
        }

        #endregion

        #region METHODS

        /// <summary>
        /// Clones each interval and passes the copies through the full constructor, so the copy and
        /// the source share no interval instances.
        /// </summary>
        public StructureIntervals Clone()
        {
            return new StructureIntervals(Flat0Bedroom.Clone(), Flat1Bedroom.Clone(), Flat2Bedrooms.Clone(), Flat3Bedrooms.Clone(), Flat4Bedrooms.Clone());
        }

        /// <summary>
        /// Joins the five intervals into one comma-separated line, each labelled with its bedroom
        /// count.
        /// </summary>
        public override string ToString()
        {
            return "0-bedroom flat: " + Flat0Bedroom.ToString() + ", " +
                   "1-bedroom flat: " + Flat1Bedroom.ToString() + ", " +
                   "2-bedrooms flat: " + Flat2Bedrooms.ToString() + ", " +
                   "3-bedrooms flat: " + Flat3Bedrooms.ToString() + ", " +
                   "4-bedrooms flat: " + Flat4Bedrooms.ToString();
        }

        /// <summary>
        /// Produces one entry per interval under keys from ToClassAndPropertyKey, with values from
        /// Interval1D.ToString.
        /// </summary>
        public Dictionary<string, string> ToProperties()
        {
            var dictionary = new Dictionary<string, string>
            {
               { this.ToClassAndPropertyKey(nameof(Flat0Bedroom)), Flat0Bedroom.ToString() },
               { this.ToClassAndPropertyKey(nameof(Flat1Bedroom)), Flat1Bedroom.ToString() },
               { this.ToClassAndPropertyKey(nameof(Flat2Bedrooms)), Flat2Bedrooms.ToString() },
               { this.ToClassAndPropertyKey(nameof(Flat3Bedrooms)), Flat3Bedrooms.ToString() },
               { this.ToClassAndPropertyKey(nameof(Flat4Bedrooms)), Flat4Bedrooms.ToString() }
            };

            return dictionary;
        }

        /// <summary>
        /// Compares the intervals pair by pair, from zero to four bedrooms, and returns false at
        /// the first pair that falls outside tolerance.
        /// </summary>
        public bool NumericalToleranceEquals(StructureIntervals another)
        {
            if (!Flat0Bedroom.NumericalToleranceEquals(another.Flat0Bedroom))
            {
                return false;
            }

            if (!Flat1Bedroom.NumericalToleranceEquals(another.Flat1Bedroom))
            {
                return false;
            }

            if (!Flat2Bedrooms.NumericalToleranceEquals(another.Flat2Bedrooms))
            {
                return false;
            }

            if (!Flat3Bedrooms.NumericalToleranceEquals(another.Flat3Bedrooms))
            {
                return false;
            }

            if (!Flat4Bedrooms.NumericalToleranceEquals(another.Flat4Bedrooms))
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}
