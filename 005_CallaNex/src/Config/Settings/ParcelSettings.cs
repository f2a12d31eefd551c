/*
 * Holds the parameters used to divide a site into parcels, with each property starting as a new
 * parameter instance carrying its own defaults. Labels and identity come from SettingsBase
 * overrides. Cloning goes through CloneSettings with an as-cast back to this type, which gives
 * null rather than an exception on a mismatch. JSON is written indented through
 * WritablePropertiesOnlyResolver and read back with default serializer settings.
 */
using CallaNex.Config.Parameters;
using CallaNex.Extensions;
using NextDesignerMathematics.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Linq;

namespace CallaNex.Config.Settings
{
    public class ParcelSettings : SettingsBase
    {
        public override string DisplayName => GetType().Name.ToWordsFromCamelCase(true);
        public override string ShortName => GetType().Name;
        public override string Description => "Contains parameters required to divide the site into parcels.";
        public override Guid Guid => new Guid("61261cab-f8f5-4ace-9490-0158317fffc6");

        public ParcelWidth ParcelWidth { get; set; } = new ParcelWidth();
        public ParcelLength ParcelLength { get; set; } = new ParcelLength();
        public ParcelDivisionAngle ParcelDivisionAngle { get; set; } = new ParcelDivisionAngle();
        public ParcelGridShiftX ParcelGridShiftX { get; set; } = new ParcelGridShiftX();
        public ParcelGridShiftY ParcelGridShiftY { get; set; } = new ParcelGridShiftY();
        public ParcelGridCenterMiddleCell ParcelGridCenterMiddleCell { get; set; } = new ParcelGridCenterMiddleCell();
        public ParcelDivisionAngleDeviation ParcelDivisionAngleDeviation { get; set; } = new ParcelDivisionAngleDeviation();
        public ParcelDivisionSampleCount ParcelDivisionSampleCount { get; set; } = new ParcelDivisionSampleCount();
        public ParcelDivisionSampleSpacing ParcelDivisionSampleSpacing { get; set; } = new ParcelDivisionSampleSpacing();
        public ParcelAreaMaximum ParcelAreaMaximum { get; set; } = new ParcelAreaMaximum();
        public ParcelAreaMinimum ParcelAreaMinimum { get; set; } = new ParcelAreaMinimum();
        public StreetWidth StreetWidth { get; set; } = new StreetWidth();

        /// <summary>
        /// Each call builds a fresh object, so a caller can change the result without affecting any
        /// other settings instance.
        /// </summary>
        public static ParcelSettings GetDefault() => new ParcelSettings();

        public ParcelSettings CloneParcelSettings() => CloneSettings() as ParcelSettings;

        public string ToJson() => JsonConvert.SerializeObject(
            value: this,
            formatting: Formatting.Indented,
            settings: new JsonSerializerSettings
            {
                ContractResolver = new WritablePropertiesOnlyResolver()
            });

        /// <summary>
        /// Properties absent from the JSON keep the values created by their initializers, because
        /// the object is constructed before it is populated.
        /// </summary>
        public static ParcelSettings FromJson(string jsonString) => JsonConvert.DeserializeObject<ParcelSettings>(jsonString);

        /// <summary>
        /// Joins the ToString of every parameter from GetParameters with newline characters. If
        /// GetParameters returns no parameters, the result is an empty string.
        /// </summary>
        public override string ToString() => string.Join("\n", GetParameters().Select(p => p.ToString()).ToArray());
    }
}
