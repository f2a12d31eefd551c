/*
 * Builds fixed sample site data in memory: physical models whose elements are parsed from JSON
 * literals, and terrains that pair a triangle-index mesh with a two-dimensional value map.
 * Elements form a tree through Guid strings, where each element's ParentGuid repeats the Guid of
 * an element one level up: parcel, rail, axis, building mass, space mass. CreateExampleA repeats
 * the parcels and first rail of CreateWith3ParcelsAnd1Rail and adds the deeper levels under them.
 * In both terrain factories the value map holds the same points as the mesh vertices, with Z
 * stored as the value. The classes have no fields, so no state is shared between calls.
 */
using NextDesignerElements;
using NextDesignerGeometry.Geometry;
using NextDesignerMathematics.Data;
using System;
using System.Collections.Generic;

namespace NextDesignerConnector.DataModels
{
    /// <summary>
    /// Static factories only; each call parses its literals again instead of handing out objects
    /// kept from an earlier call.
    /// </summary>
    public static class DummyPhysicalModel
    {
        /// <summary>
        /// Returns a model with just two levels of the tree: three parcels and one rail. Parcels
        /// and BuildingRails are the only properties set, so every other collection keeps whatever
        /// default PhysicalModel gives it.
        /// </summary>
        public static PhysicalModel CreateWith3ParcelsAnd1Rail()
        {
            var parcels = new List<Parcel>();
            // Nine boundary points whose last one repeats the first, so the outline is closed with
            // eight distinct corners. This Guid is the ParentGuid of the other two parcels.
            parcels.Add(Parcel.FromJson("{\"Boundary\":{\"Points\":[{\"X\":-24.7532567291302,\"Y\":17.582429729900184,\"Z\":0.0},{\"X\":-26.198312730928922,\"Y\":-15.135650950552568,\"Z\":0.0},{\"X\":-13.331585346153428,\"Y\":-30.50416509818902,\"Z\":0.0},{\"X\":7.1795181558191263,\"Y\":-35.714256168140494,\"Z\":0.0},{\"X\":27.035394978607009,\"Y\":-25.060181856352216,\"Z\":0.0},{\"X\":30.821486814398554,\"Y\":-6.3751467625345093,\"Z\":0.0},{\"X\":23.151912317312252,\"Y\":13.491903360358419,\"Z\":0.0},{\"X\":10.363724999686919,\"Y\":35.965893007743119,\"Z\":0.0},{\"X\":-24.7532567291302,\"Y\":17.582429729900184,\"Z\":0.0}]},\"ParcelType\":0,\"Guid\":\"2e140720-2cc3-43e0-bf1d-579bba9df0c0\",\"ParentGuid\":\"00000000-0000-0000-0000-000000000000\"}"));
            // A closed outline of four corners whose ParentGuid is the first parcel's Guid, which
            // places it under that parcel.
            parcels.Add(Parcel.FromJson("{\"Boundary\":{\"Points\":[{\"X\":-14.340266188361504,\"Y\":14.23022802424898,\"Z\":0.0},{\"X\":3.00747932701495,\"Y\":-10.268673964773324,\"Z\":0.0},{\"X\":20.87248376191188,\"Y\":2.3080058894379487,\"Z\":0.0},{\"X\":5.8011204700243431,\"Y\":26.117137021309,\"Z\":0.0},{\"X\":-14.340266188361504,\"Y\":14.23022802424898,\"Z\":0.0}]},\"ParcelType\":0,\"Guid\":\"a0abb290-e43d-467e-97f1-2777faef4513\",\"ParentGuid\":\"2e140720-2cc3-43e0-bf1d-579bba9df0c0\"}"));
            // Also a child of the first parcel; it has four corners, closed like the others.
            parcels.Add(Parcel.FromJson("{\"Boundary\":{\"Points\":[{\"X\":-18.6582712823052,\"Y\":-12.832858480807388,\"Z\":0.0},{\"X\":-0.18264776981492142,\"Y\":-29.106250116359796,\"Z\":0.0},{\"X\":8.215216160174224,\"Y\":-20.573163345041504,\"Z\":0.0},{\"X\":-10.155042489980428,\"Y\":-2.30585768418114,\"Z\":0.0},{\"X\":-18.6582712823052,\"Y\":-12.832858480807388,\"Z\":0.0}]},\"ParcelType\":0,\"Guid\":\"c0b750e1-7e8e-43f9-b423-3d0ce7a7c716\",\"ParentGuid\":\"2e140720-2cc3-43e0-bf1d-579bba9df0c0\"}"));
            var strips = new List<BuildingRail>();
            // Unlike the parcel boundaries, the shape is an open polyline of three points, since
            // the first and last differ. ParentGuid is the second parcel's Guid.
            strips.Add(BuildingRail.FromJson("{\"Shape\":{\"Points\":[{\"X\":-7.2495994168331173,\"Y\":12.305186041286337,\"Z\":0.0},{\"X\":6.0811392770682815,\"Y\":20.000371106573812,\"Z\":0.0},{\"X\":14.651941981550181,\"Y\":5.02405508755262,\"Z\":0.0}]},\"BuildingPosition\":0,\"Guid\":\"764a5f4b-f986-4f8c-be1b-9bde2b781055\",\"ParentGuid\":\"a0abb290-e43d-467e-97f1-2777faef4513\"}"));
            // The list is named strips but goes into BuildingRails, so consumers see it only as
            // rails.
            return new PhysicalModel()
            {
                Parcels = parcels,
                BuildingRails = strips
            };
        }

        /// <summary>
        /// Builds the full five-level tree. Three parcels carry three rails: two under the second
        /// parcel and one under the third. Five axes sit under the rails, five building masses sit
        /// under the axes, and two space masses sit under one building mass. Guids link each child
        /// to its parent, so editing a Guid here means editing every ParentGuid that repeats it.
        /// </summary>
        public static PhysicalModel CreateExampleA()
        {
            var parcels = new List<Parcel>();
            // These three parcel literals are copies of the ones in CreateWith3ParcelsAnd1Rail, so
            // a change made to one method does not carry over to the other.
            parcels.Add(Parcel.FromJson("{\"Boundary\":{\"Points\":[{\"X\":-24.7532567291302,\"Y\":17.582429729900184,\"Z\":0.0},{\"X\":-26.198312730928922,\"Y\":-15.135650950552568,\"Z\":0.0},{\"X\":-13.331585346153428,\"Y\":-30.50416509818902,\"Z\":0.0},{\"X\":7.1795181558191263,\"Y\":-35.714256168140494,\"Z\":0.0},{\"X\":27.035394978607009,\"Y\":-25.060181856352216,\"Z\":0.0},{\"X\":30.821486814398554,\"Y\":-6.3751467625345093,\"Z\":0.0},{\"X\":23.151912317312252,\"Y\":13.491903360358419,\"Z\":0.0},{\"X\":10.363724999686919,\"Y\":35.965893007743119,\"Z\":0.0},{\"X\":-24.7532567291302,\"Y\":17.582429729900184,\"Z\":0.0}]},\"ParcelType\":0,\"Guid\":\"2e140720-2cc3-43e0-bf1d-579bba9df0c0\",\"ParentGuid\":\"00000000-0000-0000-0000-000000000000\"}"));
            parcels.Add(Parcel.FromJson("{\"Boundary\":{\"Points\":[{\"X\":-14.340266188361504,\"Y\":14.23022802424898,\"Z\":0.0},{\"X\":3.00747932701495,\"Y\":-10.268673964773324,\"Z\":0.0},{\"X\":20.87248376191188,\"Y\":2.3080058894379487,\"Z\":0.0},{\"X\":5.8011204700243431,\"Y\":26.117137021309,\"Z\":0.0},{\"X\":-14.340266188361504,\"Y\":14.23022802424898,\"Z\":0.0}]},\"ParcelType\":0,\"Guid\":\"a0abb290-e43d-467e-97f1-2777faef4513\",\"ParentGuid\":\"2e140720-2cc3-43e0-bf1d-579bba9df0c0\"}"));
            parcels.Add(Parcel.FromJson("{\"Boundary\":{\"Points\":[{\"X\":-18.6582712823052,\"Y\":-12.832858480807388,\"Z\":0.0},{\"X\":-0.18264776981492142,\"Y\":-29.106250116359796,\"Z\":0.0},{\"X\":8.215216160174224,\"Y\":-20.573163345041504,\"Z\":0.0},{\"X\":-10.155042489980428,\"Y\":-2.30585768418114,\"Z\":0.0},{\"X\":-18.6582712823052,\"Y\":-12.832858480807388,\"Z\":0.0}]},\"ParcelType\":0,\"Guid\":\"c0b750e1-7e8e-43f9-b423-3d0ce7a7c716\",\"ParentGuid\":\"2e140720-2cc3-43e0-bf1d-579bba9df0c0\"}"));
            var buildingRails = new List<BuildingRail>();
            // Same rail literal and Guid as in the smaller model, so its axes can point at a Guid
            // both examples share.
            buildingRails.Add(BuildingRail.FromJson("{\"Shape\":{\"Points\":[{\"X\":-7.2495994168331173,\"Y\":12.305186041286337,\"Z\":0.0},{\"X\":6.0811392770682815,\"Y\":20.000371106573812,\"Z\":0.0},{\"X\":14.651941981550181,\"Y\":5.02405508755262,\"Z\":0.0}]},\"BuildingPosition\":0,\"Guid\":\"764a5f4b-f986-4f8c-be1b-9bde2b781055\",\"ParentGuid\":\"a0abb290-e43d-467e-97f1-2777faef4513\"}"));
            // The only rail under the third parcel; the next two axes are built from its geometry.
            buildingRails.Add(BuildingRail.FromJson("{\"Shape\":{\"Points\":[{\"X\":-13.636776146700768,\"Y\":-13.092437551635188,\"Z\":0.0},{\"X\":-9.60451350870813,\"Y\":-6.6634174018441206,\"Z\":0.0},{\"X\":3.5066624336417753,\"Y\":-19.137004164585473,\"Z\":0.0}]},\"BuildingPosition\":0,\"Guid\":\"e557d80e-b33d-4e51-95bb-cc55798004ae\",\"ParentGuid\":\"c0b750e1-7e8e-43f9-b423-3d0ce7a7c716\"}"));
            buildingRails.Add(BuildingRail.FromJson("{\"Shape\":{\"Points\":[{\"X\":-6.6651082549486862,\"Y\":8.230687542053321,\"Z\":0.0},{\"X\":2.8923021597041982,\"Y\":-3.4388770454638298,\"Z\":0.0},{\"X\":9.7978242617854647,\"Y\":0.9730861250494236,\"Z\":0.0}]},\"BuildingPosition\":0,\"Guid\":\"e6810436-220d-4076-a2eb-8727df246024\",\"ParentGuid\":\"a0abb290-e43d-467e-97f1-2777faef4513\"}"));
            var buildingAxes = new List<BuildingAxis>();
            // The first two points equal this rail's first two vertices. The third point lies on
            // the rail's second segment: both offsets from the segment start have a slope of about
            // -0.9514.
            buildingAxes.Add(BuildingAxis.FromJson("{\"Shape\":{\"Points\":[{\"X\":-13.636776146700768,\"Y\":-13.092437551635188,\"Z\":0.0},{\"X\":-9.60451350870813,\"Y\":-6.6634174018441206,\"Z\":0.0},{\"X\":-6.5735947131145291,\"Y\":-9.5469443054487932,\"Z\":0.0}]},\"BuildingPosition\":0,\"Guid\":\"474427d8-8747-44c7-ac5f-d6c274b15649\",\"ParentGuid\":\"e557d80e-b33d-4e51-95bb-cc55798004ae\"}"));
            // Starts further along that same segment, at x about -4.458 versus -6.574 where the
            // previous axis stops, and ends at the rail's last vertex. Together the two axes cover
            // the rail apart from that gap.
            buildingAxes.Add(BuildingAxis.FromJson("{\"Shape\":{\"Points\":[{\"X\":-4.4576298474859728,\"Y\":-11.560010978826043,\"Z\":0.0},{\"X\":3.5066624336417753,\"Y\":-19.137004164585473,\"Z\":0.0}]},\"BuildingPosition\":0,\"Guid\":\"be4388af-25d3-4599-aedf-437dfea531dd\",\"ParentGuid\":\"e557d80e-b33d-4e51-95bb-cc55798004ae\"}"));
            // The middle point is the middle vertex of the first rail. Each end lies on one of the
            // rail's segments; for example the start's offset from (-7.2496, 12.3052) has the same
            // slope, about 0.577, as the first segment.
            buildingAxes.Add(BuildingAxis.FromJson("{\"Shape\":{\"Points\":[{\"X\":-1.7093117718398534,\"Y\":15.503323798097446,\"Z\":0.0},{\"X\":6.0811392770682815,\"Y\":20.000371106573812,\"Z\":0.0},{\"X\":11.435956662587586,\"Y\":10.643553530111618,\"Z\":0.0}]},\"BuildingPosition\":0,\"Guid\":\"c1cfefa9-1b6d-4ef2-8310-34a5cd42e92e\",\"ParentGuid\":\"764a5f4b-f986-4f8c-be1b-9bde2b781055\"}"));
            // Lies inside the first segment of rail e6810436; both ends have an offset slope of
            // about -1.221 from (-6.6651, 8.2307).
            buildingAxes.Add(BuildingAxis.FromJson("{\"Shape\":{\"Points\":[{\"X\":-5.933133174362581,\"Y\":7.3369485365318283,\"Z\":0.0},{\"X\":-0.87224702056618009,\"Y\":1.1576242970648871,\"Z\":0.0}]},\"BuildingPosition\":0,\"Guid\":\"93108d74-cdd9-4c8e-94d1-10f6d2b35304\",\"ParentGuid\":\"e6810436-220d-4076-a2eb-8727df246024\"}"));
            // Lies inside the same rail's second segment, with slope about 0.639. The rail vertex
            // (2.8923, -3.4389) between the two axes belongs to neither of them.
            buildingAxes.Add(BuildingAxis.FromJson("{\"Shape\":{\"Points\":[{\"X\":3.7346531708257302,\"Y\":-2.9006959227659963,\"Z\":0.0},{\"X\":7.9428352990924083,\"Y\":-0.21207306554149741,\"Z\":0.0}]},\"BuildingPosition\":0,\"Guid\":\"1cc871fb-b70f-4d73-9ff5-357adcb5b804\",\"ParentGuid\":\"e6810436-220d-4076-a2eb-8727df246024\"}"));
            var buildingMasses = new List<BuildingMass>();
            // Each building mass has a closed outline and a single LevelHeights entry of 3.0. Its
            // ParentGuid repeats the Guid of one of the five axes, one mass per axis.
            buildingMasses.Add(BuildingMass.FromJson("{\"BottomOutline\":{\"Points\":[{\"X\":5.3420000000000005,\"Y\":17.264,\"Z\":0.0},{\"X\":-0.709,\"Y\":13.771,\"Z\":0.0},{\"X\":-2.709,\"Y\":17.235,\"Z\":0.0},{\"X\":5.8,\"Y\":22.147000000000002,\"Z\":0.0},{\"X\":7.404,\"Y\":21.714000000000002,\"Z\":0.0},{\"X\":13.171000000000001,\"Y\":11.636000000000001,\"Z\":0.0},{\"X\":9.699,\"Y\":9.65,\"Z\":0.0},{\"X\":5.3420000000000005,\"Y\":17.264,\"Z\":0.0}]},\"LevelHeights\":[3.0],\"Guid\":\"445394a5-e974-4688-b783-1fc23e8673b4\",\"ParentGuid\":\"474427d8-8747-44c7-ac5f-d6c274b15649\"}"));
            buildingMasses.Add(BuildingMass.FromJson("{\"BottomOutline\":{\"Points\":[{\"X\":-7.48,\"Y\":6.069,\"Z\":0.0},{\"X\":-4.386,\"Y\":8.603,\"Z\":0.0},{\"X\":0.675,\"Y\":2.424,\"Z\":0.0},{\"X\":-2.419,\"Y\":-0.11,\"Z\":0.0},{\"X\":-7.48,\"Y\":6.069,\"Z\":0.0}]},\"LevelHeights\":[3.0],\"Guid\":\"dacaa4ac-3acd-4aa1-b186-04bcd01f5e2b\",\"ParentGuid\":\"be4388af-25d3-4599-aedf-437dfea531dd\"}"));
            buildingMasses.Add(BuildingMass.FromJson("{\"BottomOutline\":{\"Points\":[{\"X\":2.657,\"Y\":-1.215,\"Z\":0.0},{\"X\":6.865,\"Y\":1.473,\"Z\":0.0},{\"X\":9.019,\"Y\":-1.897,\"Z\":0.0},{\"X\":4.811,\"Y\":-4.585,\"Z\":0.0},{\"X\":2.657,\"Y\":-1.215,\"Z\":0.0}]},\"LevelHeights\":[3.0],\"Guid\":\"bf4ebd11-9c9a-4712-a04e-710760a6f28c\",\"ParentGuid\":\"c1cfefa9-1b6d-4ef2-8310-34a5cd42e92e\"}"));
            buildingMasses.Add(BuildingMass.FromJson("{\"BottomOutline\":{\"Points\":[{\"X\":-15.33,\"Y\":-12.029,\"Z\":0.0},{\"X\":-10.795,\"Y\":-4.797,\"Z\":0.0},{\"X\":-8.913,\"Y\":-4.5600000000000005,\"Z\":0.0},{\"X\":-5.195,\"Y\":-8.097,\"Z\":0.0},{\"X\":-7.9510000000000005,\"Y\":-10.995000000000001,\"Z\":0.0},{\"X\":-9.209,\"Y\":-9.798,\"Z\":0.0},{\"X\":-11.942,\"Y\":-14.155000000000001,\"Z\":0.0},{\"X\":-15.33,\"Y\":-12.029,\"Z\":0.0}]},\"LevelHeights\":[3.0],\"Guid\":\"4dab0929-4bfa-4845-8d45-c62264286639\",\"ParentGuid\":\"93108d74-cdd9-4c8e-94d1-10f6d2b35304\"}"));
            buildingMasses.Add(BuildingMass.FromJson("{\"BottomOutline\":{\"Points\":[{\"X\":-5.836,\"Y\":-13.009,\"Z\":0.0},{\"X\":-3.078,\"Y\":-10.111,\"Z\":0.0},{\"X\":4.885,\"Y\":-17.688,\"Z\":0.0},{\"X\":2.1270000000000002,\"Y\":-20.586000000000002,\"Z\":0.0},{\"X\":-5.836,\"Y\":-13.009,\"Z\":0.0}]},\"LevelHeights\":[3.0],\"Guid\":\"621819ee-95ab-4432-8938-0a500e33205c\",\"ParentGuid\":\"1cc871fb-b70f-4d73-9ff5-357adcb5b804\"}"));
            var spaceMasses = new List<SpaceMass>();
            // Both space masses name the fifth building mass as their parent and split its outline
            // in two. The shared corner (0.9035, -13.8995) is the midpoint of (-3.078, -10.111)
            // and (4.885, -17.688). (-1.8542, -16.7977) lies close to the midpoint (-1.8545,
            // -16.7975) of the opposite long edge.
            spaceMasses.Add(SpaceMass.FromJson("{\"SpaceType\":3,\"BottomOutline\":{\"Points\":[{\"X\":-5.836,\"Y\":-13.009,\"Z\":0.0},{\"X\":-3.078,\"Y\":-10.111,\"Z\":0.0},{\"X\":0.9035,\"Y\":-13.8995,\"Z\":0.0},{\"X\":-1.8542490230987525,\"Y\":-16.797738810998464,\"Z\":0.0},{\"X\":-5.836,\"Y\":-13.009,\"Z\":0.0}]},\"LevelHeights\":[3.0],\"Guid\":\"a1cfc2c2-19ee-4d65-bd49-92794a826be6\",\"ParentGuid\":\"621819ee-95ab-4432-8938-0a500e33205c\"}"));
            // Uses the same two dividing points as the previous space, with the other two corners
            // of the parent outline.
            spaceMasses.Add(SpaceMass.FromJson("{\"SpaceType\":3,\"BottomOutline\":{\"Points\":[{\"X\":2.1270000000000002,\"Y\":-20.586000000000002,\"Z\":0.0},{\"X\":4.885,\"Y\":-17.688,\"Z\":0.0},{\"X\":0.9035,\"Y\":-13.8995,\"Z\":0.0},{\"X\":-1.8542490230987525,\"Y\":-16.797738810998464,\"Z\":0.0},{\"X\":2.1270000000000002,\"Y\":-20.586000000000002,\"Z\":0.0}]},\"LevelHeights\":[3.0],\"Guid\":\"613d2028-2ea8-46a4-a4cb-962ecfcac9e7\",\"ParentGuid\":\"621819ee-95ab-4432-8938-0a500e33205c\"}"));
            var surroundings = new List<Surrounding>();
            // The mesh has twenty vertices over a rectangular footprint, with x from about -42.27
            // to -26.43 and y from about -60.65 to -48.18. That footprint lies entirely below the
            // first parcel's lowest y of about -35.71. Z takes the values 0, 16.3236 and 32.6472,
            // so the middle level is exactly half the top. The largest index is 19, which matches
            // the vertex count. Unlike the other elements it has no ParentGuid.
            surroundings.Add(Surrounding.FromJson("{\"Mesh\":{\"Vertices\":[{\"X\":-26.428773880004883,\"Y\":-48.184410095214844,\"Z\":32.647212982177734},{\"X\":-26.428773880004883,\"Y\":-48.184410095214844,\"Z\":16.323606491088867},{\"X\":-26.428773880004883,\"Y\":-48.184410095214844,\"Z\":0.0},{\"X\":-26.428773880004883,\"Y\":-54.419414520263672,\"Z\":32.647212982177734},{\"X\":-26.428773880004883,\"Y\":-54.419414520263672,\"Z\":0.0},{\"X\":-26.428773880004883,\"Y\":-60.654422760009766,\"Z\":32.647212982177734},{\"X\":-26.428773880004883,\"Y\":-60.654422760009766,\"Z\":16.323606491088867},{\"X\":-26.428773880004883,\"Y\":-60.654422760009766,\"Z\":0.0},{\"X\":-34.351882934570313,\"Y\":-48.184410095214844,\"Z\":32.647212982177734},{\"X\":-34.351882934570313,\"Y\":-48.184410095214844,\"Z\":0.0},{\"X\":-34.351882934570313,\"Y\":-60.654422760009766,\"Z\":32.647212982177734},{\"X\":-34.351882934570313,\"Y\":-60.654422760009766,\"Z\":0.0},{\"X\":-42.274990081787109,\"Y\":-48.184410095214844,\"Z\":32.647212982177734},{\"X\":-42.274990081787109,\"Y\":-48.184410095214844,\"Z\":16.323606491088867},{\"X\":-42.274990081787109,\"Y\":-48.184410095214844,\"Z\":0.0},{\"X\":-42.274990081787109,\"Y\":-54.419414520263672,\"Z\":32.647212982177734},{\"X\":-42.274990081787109,\"Y\":-54.419414520263672,\"Z\":0.0},{\"X\":-42.274990081787109,\"Y\":-60.654422760009766,\"Z\":32.647212982177734},{\"X\":-42.274990081787109,\"Y\":-60.654422760009766,\"Z\":16.323606491088867},{\"X\":-42.274990081787109,\"Y\":-60.654422760009766,\"Z\":0.0}],\"Indices\":[18,19,11,18,10,17,6,18,11,18,6,10,6,5,10,7,6,11,6,7,4,6,3,5,1,6,4,6,1,3,1,0,3,2,1,4,13,8,1,1,8,0,9,1,2,13,9,14,13,12,8,9,13,1,13,14,16,13,15,12,15,13,16,16,18,15,18,17,15,19,18,16,11,16,9,16,14,9,11,19,16,4,7,11,4,9,2,11,9,4,10,8,15,15,8,12,10,15,17,3,10,5,3,0,8,10,3,8]},\"Guid\":\"8da17f31-2d78-4533-9029-3bd3fb07b7fd\"}"));
            // Sixteen vertices with x from about 34.63 to 50.50, which is beyond the first
            // parcel's largest x of about 30.82. The heights are 0, 12.1212 and 24.2424, and the
            // largest index is 15.
            surroundings.Add(Surrounding.FromJson("{\"Mesh\":{\"Vertices\":[{\"X\":50.502090454101563,\"Y\":9.411778450012207,\"Z\":24.242406845092773},{\"X\":50.502090454101563,\"Y\":9.411778450012207,\"Z\":12.121203422546387},{\"X\":50.502090454101563,\"Y\":9.411778450012207,\"Z\":0.0},{\"X\":50.502090454101563,\"Y\":-0.92323696613311768,\"Z\":24.242406845092773},{\"X\":50.502090454101563,\"Y\":-0.92323696613311768,\"Z\":12.121203422546387},{\"X\":50.502090454101563,\"Y\":-0.92323696613311768,\"Z\":0.0},{\"X\":42.568092346191406,\"Y\":9.411778450012207,\"Z\":24.242406845092773},{\"X\":42.568092346191406,\"Y\":9.411778450012207,\"Z\":0.0},{\"X\":42.568092346191406,\"Y\":-0.92323696613311768,\"Z\":24.242406845092773},{\"X\":42.568092346191406,\"Y\":-0.92323696613311768,\"Z\":0.0},{\"X\":34.634090423583984,\"Y\":9.411778450012207,\"Z\":24.242406845092773},{\"X\":34.634090423583984,\"Y\":9.411778450012207,\"Z\":12.121203422546387},{\"X\":34.634090423583984,\"Y\":9.411778450012207,\"Z\":0.0},{\"X\":34.634090423583984,\"Y\":-0.92323696613311768,\"Z\":24.242406845092773},{\"X\":34.634090423583984,\"Y\":-0.92323696613311768,\"Z\":12.121203422546387},{\"X\":34.634090423583984,\"Y\":-0.92323696613311768,\"Z\":0.0}],\"Indices\":[14,15,9,14,8,13,4,14,9,14,4,8,4,5,2,3,4,1,1,2,7,1,6,0,11,1,7,1,11,6,11,10,6,12,11,7,11,12,15,10,11,14,12,7,9,5,9,7,10,13,8,3,0,6,4,9,5,4,3,8,4,2,1,3,1,0,11,15,14,10,14,13,12,9,15,5,7,2,10,8,6,3,6,8]},\"Guid\":\"746d7df8-b21e-409f-8f5b-219aea32e3a4\"}"));
            var terrain = GetWith17Values();

            return new PhysicalModel()
            {
                Parcels = parcels,
                BuildingRails = buildingRails,
                BuildingAxes = buildingAxes,
                BuildingMasses = buildingMasses,
                SpaceMasses = spaceMasses
            };
        }

        /// <summary>
        /// Builds a terrain from a mesh and a ValueMap2D that hold the same seventeen points,
        /// together with a fixed Guid. Repeated calls therefore produce terrains with equal Guids.
        /// The points span x from about -45.2 to 31.6 and y from about -43.1 to 36.7, which is
        /// wider than the first parcel's corners.
        /// </summary>
        public static Terrain GetWith17Values()
        {
            // 66 indices, or 22 groups of three, each referring to one of the 17 vertices. The
            // largest index is 16.
            var mesh = Mesh.FromJson("{\"Vertices\":[{\"X\":-26.954980850219727,\"Y\":-34.272258758544922,\"Z\":1.5276323556900024},{\"X\":23.846958160400391,\"Y\":23.352218627929688,\"Z\":0.72037798166275024},{\"X\":-39.321392059326172,\"Y\":36.429584503173828,\"Z\":1.5785869359970093},{\"X\":26.958061218261719,\"Y\":-35.860927581787109,\"Z\":2.4614670276641846},{\"X\":-11.295178413391113,\"Y\":8.7596950531005859,\"Z\":2.3265795707702637},{\"X\":31.618301391601563,\"Y\":-4.7961039543151855,\"Z\":2.9559395313262939},{\"X\":-45.225738525390625,\"Y\":1.2496998310089111,\"Z\":0.76109474897384644},{\"X\":2.5698206424713135,\"Y\":-16.816829681396484,\"Z\":1.3226553201675415},{\"X\":1.3731569051742554,\"Y\":-43.061176300048828,\"Z\":1.8318449258804321},{\"X\":-25.454195022583008,\"Y\":-11.141927719116211,\"Z\":0.97961562871932983},{\"X\":-13.43831729888916,\"Y\":36.718093872070313,\"Z\":0.1515498161315918},{\"X\":8.1566839218139648,\"Y\":34.431064605712891,\"Z\":2.1992788314819336},{\"X\":24.754816055297852,\"Y\":-20.474037170410156,\"Z\":0.11074918508529663},{\"X\":-28.229171752929688,\"Y\":19.022354125976563,\"Z\":2.6038479804992676},{\"X\":-44.252719879150391,\"Y\":-18.342887878417969,\"Z\":0.51549267768859863},{\"X\":0.47116652131080627,\"Y\":-1.7457786798477173,\"Z\":0.49610301852226257},{\"X\":-10.206375122070313,\"Y\":-25.041057586669922,\"Z\":1.2915326356887817}],\"Indices\":[6,13,2,6,14,9,14,0,9,6,9,13,2,13,10,13,9,4,0,16,9,13,4,10,9,15,4,0,8,16,9,16,15,16,7,15,10,4,11,16,8,7,4,15,11,15,1,11,8,3,7,7,3,12,15,7,12,15,12,5,15,5,1,12,3,5]}");


            // Entries follow the mesh vertex order. Each uses the vertex's X and Y as the position
            // and its Z as the value, agreeing to within about 1e-6. For example, vertex 0
            // (-26.95498085, -34.27225876, 1.52763236) becomes ((-26.954981, -34.272259),
            // 1.527632). A vertex edited in the mesh literal must be edited here too, or the two
            // sources will disagree.
            return new Terrain(new ValueMap2D(new List<Value2D>
            {
                new Value2D((-26.954981, -34.272259), 1.527632),
                new Value2D((23.846958, 23.352219), 0.720378),
                new Value2D((-39.321393, 36.429585), 1.578587),
                new Value2D((26.958061, -35.860929), 2.461467),
                new Value2D((-11.295179, 8.759695), 2.32658),
                new Value2D((31.618302, -4.796104), 2.95594),
                new Value2D((-45.225738, 1.2497), 0.761095),
                new Value2D((2.569821, -16.81683), 1.322655),
                new Value2D((1.373157, -43.061176), 1.831845),
                new Value2D((-25.454194, -11.141927), 0.979616),
                new Value2D((-13.438317, 36.718092), 0.15155),
                new Value2D((8.156684, 34.431066), 2.199279),
                new Value2D((24.754816, -20.474038), 0.110749),
                new Value2D((-28.229171, 19.022354), 2.603848),
                new Value2D((-44.252721, -18.342889), 0.515493),
                new Value2D((0.471167, -1.745779), 0.496103),
                new Value2D((-10.206375, -25.041057), 1.291533)
            }), mesh, System.Guid.Parse("2e137005-0d6a-4be2-a8bc-6a6fb13a2cf1"));
        }
    }

    /// <summary>
    /// Holds a smaller ten-point terrain whose points all lie between 0 and 10 in x and y.
    /// </summary>
    public static class DummyTerain
    {
        /// <summary>
        /// Pairs a ten-vertex mesh with a value map built from CreateListWith10Values and gives the
        /// terrain a fixed Guid, unlike the one used for the seventeen-point terrain.
        /// </summary>
        public static Terrain GetWith10ValuesDifferentMesh()
        {
            // 33 indices, or 11 groups of three, all between 0 and 9.
            var mesh = Mesh.FromJson("{\"Vertices\":[{\"X\":8.7582149505615234,\"Y\":7.9614429473876953,\"Z\":0.44045200943946838},{\"X\":0.9600449800491333,\"Y\":9.5168981552124023,\"Z\":0.965175986289978},{\"X\":9.14228343963623,\"Y\":0.91847902536392212,\"Z\":1.5049840211868286},{\"X\":4.41989803314209,\"Y\":6.2257709503173828,\"Z\":1.4225120544433594},{\"X\":9.7175922393798828,\"Y\":4.6134090423583984,\"Z\":1.8073140382766724},{\"X\":0.23115000128746033,\"Y\":5.3325128555297852,\"Z\":0.46534699201583862},{\"X\":6.1315398216247559,\"Y\":3.1836330890655518,\"Z\":0.80869501829147339},{\"X\":5.9838109016418457,\"Y\":0.062063001096248627,\"Z\":1.1200220584869385},{\"X\":2.6719589233398438,\"Y\":3.8586208820343018,\"Z\":0.59895402193069458},{\"X\":2.4866859912872314,\"Y\":1.1074399948120117,\"Z\":0.93402099609375}],\"Indices\":[5,8,9,5,3,8,5,1,3,9,8,6,8,3,6,9,6,7,7,6,2,1,0,3,3,0,6,6,0,4,6,4,2]}");

            // The value list holds the same points as the mesh vertices but in a different order,
            // so matching values to vertices by position in the list would pair the wrong points.
            return new Terrain(new ValueMap2D(CreateListWith10Values()), mesh, System.Guid.Parse("5977d2ca-878d-456f-a7cb-fe1bdd22f16e"));
        }

        /// <summary>
        /// Returns a new list on each call, so a caller that edits the list does not change later
        /// terrains. The entries are the mesh vertices in the order 9, 0, 1, …, 8. For example, the
        /// first entry ((2.486686, 1.10744), 0.934021) is vertex 9 (2.48668599, 1.10743999,
        /// 0.93402100), and the last is vertex 8.
        /// </summary>
        public static List<Value2D> CreateListWith10Values()
        {
            return new List<Value2D>
            {
                new Value2D((2.486686, 1.10744),0.934021),
                new Value2D((8.758215, 7.961443),0.440452),
                new Value2D((0.960045, 9.516898),0.965176),
                new Value2D((9.142283, 0.918479),1.504984),
                new Value2D((4.419898, 6.225771),1.422512),
                new Value2D((9.717592, 4.613409),1.807314),
                new Value2D((0.23115, 5.332513),0.465347),
                new Value2D((6.13154, 3.183633),0.808695),
                new Value2D((5.983811, 0.062063),1.120022),
                new Value2D((2.671959, 3.858621),0.598954)
            };
        }
    }
}
