/*
 * TrueNorth holds the angle in radians, limited to -π..π, between world Y and the true north
 * direction, and turns it back into a direction vector. Both the constructor and the property
 * setter check the range, and JSON, cloning and property output all go through that same value,
 * with reports shown in degrees as well. TimeRequirement passes it on to the sun position
 * calculation.
 */
using System;
using System.Collections.Generic;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry;
using NextDesignerMathematics.Interfaces;
using Newtonsoft.Json;
using NextDesignerMathematics;
using NextDesignerMathematics.Converters;

namespace NextDesignerElements
{
    public class TrueNorth : IJsonConvertable, IClone<TrueNorth>
    {
        #region Properties
        /// <summary>
        /// Assigned only after a range check, either in the constructor or in the setter.
        /// </summary>
        private double _angleBetweenWorldYAndTrueNorth;
        public double AngleBetweenWorldYAndTrueNorth
        {
            get => _angleBetweenWorldYAndTrueNorth;
            set
            {
                // Both ends are inclusive, and a rejected value leaves the previous angle in
                // place.
                if (value < -Math.PI || value > Math.PI)
                {
                    throw new ArgumentException("Angle for True North should be between -PI and PI");
                }

                _angleBetweenWorldYAndTrueNorth = value;
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Angle between world Y axis and True North direction.
        /// This angle should be specified in a way as if True North direction is rotated around World Z+ axis.
        /// </summary>
        [JsonConstructor]
        public TrueNorth(double angleBetweenWorldYAndTrueNorth)
        {
            // The constructor writes the field directly, so it repeats the setter's check; both
            // reject, for example, 4.0.
            if (angleBetweenWorldYAndTrueNorth < -Math.PI || angleBetweenWorldYAndTrueNorth > Math.PI)
            {
                throw new ArgumentException("Angle for True North should be between -PI and PI");
            }

            _angleBetweenWorldYAndTrueNorth = angleBetweenWorldYAndTrueNorth;
        }
        #endregion

        #region Extra features
        public TrueNorth Clone()
        {
            return new TrueNorth(AngleBetweenWorldYAndTrueNorth);
        }
        #endregion

        #region Override of ToString
        public override string ToString()
        {
            return $"{AngleBetweenWorldYAndTrueNorth.ToStringReport()} [rad] = {AngleBetweenWorldYAndTrueNorth.ToDegrees().ToStringReport()} [deg]";
        }
        #endregion

        #region Implementation of IJsonConvertable

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
        #endregion

        #region Implementation of IPropertySource

        public Dictionary<string, string> ToProperties()
        {
            return new Dictionary<string, string>
            {
                {"TrueNorth_AngleBetweenWorldYAndTrueNorth_InDegrees", $"{AngleBetweenWorldYAndTrueNorth.ToDegrees().ToStringReport()}"}
            };
        }
        #endregion


        public static TrueNorth FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<TrueNorth>(jsonString);
        }

        public bool NumericalToleranceEquals(TrueNorth another)
        {
            // The tolerance comes from the double extension NumericalToleranceEquals.
            if (!AngleBetweenWorldYAndTrueNorth.NumericalToleranceEquals(another.AngleBetweenWorldYAndTrueNorth))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Get True North direction representation
        /// </summary>
        public Vector GetDirection()
        {
            // World Y is rotated about the reversed Z axis (-Z) by the stored angle, so an angle
            // of 0 returns world Y itself.
            Vector worldY = Vector.CreateYUnit();
            Vector worldZ = Vector.CreateZUnit();
            return worldY.GetRotated(worldZ.GetReversed(), AngleBetweenWorldYAndTrueNorth);
        }
    }
}
