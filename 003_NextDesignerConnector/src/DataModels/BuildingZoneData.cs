/*
 * Holds the planning inputs for one building zone as a ParameterGroup: site area, location,
 * country, two yes/no flags, and the required floor and building totals and ratios. Each settable
 * value carries a Property attribute. The two required totals are marked for expert mode, and the
 * two required ratios use the default mode.
 */
using NextDesignerElements;
using NextDesignerElements.Attributes;
using NextDesignerElements.Enums;
using NextDesignerElements.Parameters;
using NextDesignerGeometry.Geometry;

namespace NextDesignerConnector.DataModels
{
    public class BuildingZoneData : ParameterGroup
    {
        [Property()]
        public double SiteArea { get; set; }

        [Property()]
        public LocationOnEarth LocationOnEarth { get; set; }

        [Property()]
        public string Country { get; set; }

        [Property()]
        public bool WinterIsComming { get; set; }

        [Property()]
        public bool IsDowntown { get; set; }

        /// <summary>
        /// Fixed text with no setter and, as the only member here, no Property attribute; every
        /// instance returns the same string.
        /// </summary>
        public string PlanningData => "Planning Data";

        [Property(UserMode.Expert)]
        public double TotalFloorAreaRequired { get; set; }

        [Property(UserMode.Expert)]
        public double TotalBuildingAreaRequired { get; set; }

        [Property()]
        public double FloorAreaRatioRequired { get; set; }

        [Property()]
        public double BuildingCoverageRatioRequired { get; set; }

        /// <summary>
        /// Only site area and location get starting values; Country stays null, both flags false
        /// and the four required values 0.
        /// </summary>
        public BuildingZoneData()
        {
            SiteArea = 10;
            LocationOnEarth = new LocationOnEarth(50,50);
        }

        public BuildingZoneData(double siteArea, double totalFloorAreaRequired,
            double totalBuildingAreaRequired, double floorAreaRatioRequired,
            double buildingCoverageRatioRequired, LocationOnEarth locationOnEarth)
        {
            SiteArea = siteArea;
            TotalFloorAreaRequired = totalFloorAreaRequired;
            TotalBuildingAreaRequired = totalBuildingAreaRequired;
            FloorAreaRatioRequired = floorAreaRatioRequired;
            BuildingCoverageRatioRequired = buildingCoverageRatioRequired;
            LocationOnEarth = locationOnEarth;
            // Country is set to a constant here instead of coming from a parameter, while both
            // flags keep their default false.
            Country = "Poland";
        }
    }
}
