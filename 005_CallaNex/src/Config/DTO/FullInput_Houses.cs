/*
 * Bundles the building zone, access roads, and parcel and house settings that make up one
 * house-generation input, and moves it to and from indented JSON. The parameterless constructor
 * fills every member with defaults. The copy constructor and Clone give a deep copy. IsValid only
 * checks that none of the four members is null, not what they contain.
 */
using Newtonsoft.Json;
using NextDesignerElements;
using NextDesignerGeometry.Geometry;
using CallaNex.Config.Settings;
using CallaNex.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace CallaNex.Config.DTO
{
    public class FullInput_Houses
    {
        public BuildingZone BuildingZone { get; set; }

        public List<Polyline> AccessRoads { get; set; }

        public ParcelSettings ParcelSettings { get; set; }

        public HousesSettings HousesSettings { get; set; }

        public FullInput_Houses()
        {
            BuildingZone = new BuildingZone();
            AccessRoads = new List<Polyline>();
            ParcelSettings = ParcelSettings.GetDefault();
            HousesSettings = HousesSettings.GetDefault();
        }

        public FullInput_Houses(FullInput_Houses other)
        {
            this.BuildingZone = other.BuildingZone.Clone();
            // Each road polyline is cloned; a null other or a null road list yields an empty list
            // instead.
            this.AccessRoads = other?.AccessRoads?.Select(road => road.Clone())?.ToList() ?? new List<Polyline>();
            this.ParcelSettings = other.ParcelSettings.CloneParcelSettings();
            this.HousesSettings = other.HousesSettings.CloneHousesSettings();
        }

        public bool IsValid() =>
            this.BuildingZone != null && this.AccessRoads != null && this.ParcelSettings != null && this.HousesSettings != null;

        public FullInput_Houses Clone() => new FullInput_Houses(this);

        public string ToJson()
        {
            // WritableOnlyForSettingsResolver is used only for writing; FromJson below passes no
            // settings.
            var settings = new JsonSerializerSettings { ContractResolver = new WritableOnlyForSettingsResolver() };
            return JsonConvert.SerializeObject(this, Formatting.Indented, settings);
        }

        /// <summary>
        /// Newtonsoft calls the parameterless constructor first, so members absent from the JSON
        /// keep the defaults set there.
        /// </summary>
        public static FullInput_Houses FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<FullInput_Houses>(jsonString);
        }
    }
}
