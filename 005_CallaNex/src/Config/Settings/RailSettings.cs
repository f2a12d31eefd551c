/*
 * Holds the parameters that decide where buildings can be placed, each starting as a new parameter
 * instance with its own defaults. Cloning and JSON handling follow the same pattern as the other
 * settings classes: CloneSettings is narrowed with an as-cast, and JSON is written through
 * WritablePropertiesOnlyResolver and read back with default settings.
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
    public class RailSettings : SettingsBase
    {
        public override string DisplayName => GetType().Name.ToWordsFromCamelCase(true);
        public override string ShortName => GetType().Name;
        public override string Description => "Contains parameters required to determine where the buildings can be placed.";
        public override Guid Guid => new Guid("01c6c841-b81d-4ad2-9603-befb21fc7c7c");

        public RailFitOffset RailFitOffset { get; set; } = new RailFitOffset();
        public RailFitSampleSpacing RailFitSampleSpacing { get; set; } = new RailFitSampleSpacing();
        public RailLinearSplitCornerAngle RailLinearSplitCornerAngle { get; set; } = new RailLinearSplitCornerAngle();
        public RailPerimeterCornerAngleLimit RailPerimeterCornerAngleLimit { get; set; } = new RailPerimeterCornerAngleLimit();
        public RailRowLength RailRowLength { get; set; } = new RailRowLength();
        public RailRowOrientationAngle RailRowOrientationAngle { get; set; } = new RailRowOrientationAngle();
        public RailRowSpacing RailRowSpacing { get; set; } = new RailRowSpacing();
        /// <summary>
        /// The property name differs from its type name, so JSON output and reflection-based
        /// listings see this entry as Tolerance rather than RailSimplificationTolerance.
        /// </summary>
        public RailSimplificationTolerance Tolerance { get; set; } = new RailSimplificationTolerance();
        public MinimumParcelWidthForPerimeterLayout MinimumParcelWidthForPerimeterLayout { get; set; } = new MinimumParcelWidthForPerimeterLayout();

        public static RailSettings GetDefault() => new RailSettings();

        public RailSettings CloneRailSettings() => CloneSettings() as RailSettings;

        public string ToJson() => JsonConvert.SerializeObject(
            value: this,
            formatting: Formatting.Indented,
            settings: new JsonSerializerSettings
            {
                ContractResolver = new WritablePropertiesOnlyResolver()
            });

        public static RailSettings FromJson(string jsonString) => JsonConvert.DeserializeObject<RailSettings>(jsonString);

        /// <summary>
        /// Produces one newline-separated entry per parameter returned by GetParameters, and an
        /// empty string when there are none.
        /// </summary>
        public override string ToString() => string.Join("\n", GetParameters().Select(p => p.ToString()).ToArray());
    }
}
