/*
 * Groups the building-generation parameters into one settings object, and each property starts as
 * a fresh parameter instance holding that parameter's own defaults. Labels and the Guid come from
 * SettingsBase overrides, and the display name is derived from the runtime type name. Copies go
 * through the base class's CloneSettings and are narrowed back to this type. Persistence uses
 * Newtonsoft.Json: ToJson writes indented JSON through WritablePropertiesOnlyResolver, and
 * FromJson reads it back into a new instance.
 */
using CallaNex.Config.Parameters;
using CallaNex.Extensions;
using NextDesignerMathematics.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Drawing.Drawing2D;

namespace CallaNex.Config.Settings
{
    public class BuildingSettings : SettingsBase, IJsonConvertable
    {
        /// <summary>
        /// Because GetType is used, a subclass gets a label built from its own type name rather
        /// than from BuildingSettings.
        /// </summary>
        public override string DisplayName => GetType().Name.ToWordsFromCamelCase(true);
        public override string ShortName => GetType().Name;
        public override string Description => "Contains parameters required to position and generate buildings.";
        public override Guid Guid => new Guid("814553bc-94b6-48c3-a9b6-034fa651340b");

        /// <summary>
        /// Each initializer creates a new parameter object, so two settings instances share a
        /// parameter object only if a setter assigns the same one to both.
        /// </summary>
        public BuildingDepthNS BuildingDepthNS { get; set; } = new BuildingDepthNS();
        public BuildingDepthEW BuildingDepthEW { get; set; } = new BuildingDepthEW();
        public BuildingEndFlatWidth BuildingEndFlatWidth { get; set; } = new BuildingEndFlatWidth();
        public BuildingEndSunFlatWidth BuildingEndSunFlatWidth { get; set; } = new BuildingEndSunFlatWidth();
        public BuildingDivisionLengthNS BuildingDivisionLengthNS { get; set; } = new BuildingDivisionLengthNS();
        public BuildingDivisionLengthEW BuildingDivisionLengthEW { get; set; } = new BuildingDivisionLengthEW();
        public BuildingFloorCount BuildingFloorCount { get; set; } = new BuildingFloorCount();
        public BuildingGroundFloorHeight BuildingGroundFloorHeight { get; set; } = new BuildingGroundFloorHeight();
        public BuildingTopFloorHeight BuildingTopFloorHeight { get; set; } = new BuildingTopFloorHeight();
        public BuildingFloorHeight BuildingFloorHeight { get; set; } = new BuildingFloorHeight();
        public BuildingGapWidth BuildingGapWidth { get; set; } = new BuildingGapWidth();
        public BuildingLengthMinimum BuildingLengthMinimum { get; set; } = new BuildingLengthMinimum();
        public BuildingLengthMaximum BuildingLengthMaximum { get; set; } = new BuildingLengthMaximum();
        public BuildingPlacementVariance BuildingPlacementVariance { get; set; } = new BuildingPlacementVariance();
        public BuildingKneeWallHeight BuildingKneeWallHeight { get; set; } = new BuildingKneeWallHeight();
        public BuildingGenerateSamplesOnTheGableWalls BuildingGenerateSamplesOnTheGableWalls { get; set; } =
            new BuildingGenerateSamplesOnTheGableWalls();
        public BuildingTryRemoveInvalidSamples BuildingTryRemoveInvalidSamples { get; set; } =
            new BuildingTryRemoveInvalidSamples();
        public BuildingRoofType BuildingRoofType { get; set; } = new BuildingRoofType();
        public BuildingRoofPitchMinimumDeg BuildingRoofPitchMinimumDeg { get; set; } = new BuildingRoofPitchMinimumDeg();
        public BuildingRoofPitchMaximumDeg BuildingRoofPitchMaximumDeg { get; set; } = new BuildingRoofPitchMaximumDeg();

        /// <summary>
        /// Returns a brand-new instance, so the result holds only the defaults from the property
        /// initializers.
        /// </summary>
        public static BuildingSettings GetDefault() => new BuildingSettings();

        /// <summary>
        /// The as cast yields null instead of throwing if CloneSettings returns something that is
        /// not a BuildingSettings.
        /// </summary>
        public BuildingSettings CloneBuildingSettings() => CloneSettings() as BuildingSettings;

        /// <summary>
        /// The custom contract resolver decides which properties are written, and indented
        /// formatting puts each property on its own line.
        /// </summary>
        public string ToJson() => JsonConvert.SerializeObject(
            value: this,
            formatting: Formatting.Indented,
            settings: new JsonSerializerSettings
            {
                ContractResolver = new WritablePropertiesOnlyResolver()
            });

        /// <summary>
        /// Uses default serializer settings, not the resolver from ToJson. The object is
        /// constructed first, so any property missing from the JSON keeps the default set by its
        /// initializer.
        /// </summary>
        public static BuildingSettings FromJson(string jsonString) => JsonConvert.DeserializeObject<BuildingSettings>(jsonString);
    }
}
