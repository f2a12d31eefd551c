/*
 * Classifies spaces: flats by bedroom count, apartment kinds, circulation and core types, service
 * areas, and placeholder states such as None, NotAssigned and NotValid. StringEnumConverter stores
 * member names, so renaming a member changes the JSON text, while reordering changes only the
 * numeric values.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace NextDesignerElements.Enums
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SpaceType
    {
        OtherFlat,
        Flat0Bedroom,
        Flat1Bedroom,
        Flat2Bedrooms,
        Flat3Bedrooms,
        Flat4Bedrooms,
        NotFlat,
        Circulation,
        Core,
        Apartment,
        TouristicApartment,
        SharedApartment,
        FamilyApartment,
        BusinessApartment,
        CirculationCore,
        InteriorSharedCore,
        CirculationVertical,
        Residential,
        CoreProto,
        None,
        NotAssigned,
        NotValid,
        Gang_Halle,
        Lingenberg,
        Treppenhaus,
        PROJECTION,
        TERRACE,
        Service,
        Shafts,
        Storage
    }
}
