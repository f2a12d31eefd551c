/*
 * Holds site and planning inputs as a parameter group whose properties are marked with the
 * Property attribute at Basic user mode. The parameterless constructor sets a site area of 10.0
 * and a location of (50.0, 50.0), leaving the other numbers at zero and Country null. The
 * six-argument constructor sets the areas, ratios and location, and sets Country to Poland.
 */
using NextDesignerElements.Parameters;
using NextDesignerElements;
using System.Threading.Tasks;
using NextDesignerElements.Attributes;
using NextDesignerElements.Enums;

namespace NextDesignerConnector.DataModels
{
    public class SiteData : ParameterGroup
    {
        [Property(UserMode.Basic)] public Task AddParcel { get; set; }
        [Property(UserMode.Basic)] public double SiteArea { get; set; }
        [Property(UserMode.Basic)] public LocationOnEarth LocationOnEarth { get; set; }
        [Property(UserMode.Basic)] public string Country  { get; set; }
        [Property(UserMode.Basic)] public bool WinterIsComming { get; set; }
        [Property(UserMode.Basic)] public bool IsDowntown { get; set; }
        /// <summary>
        /// A read-only fixed text with no Property attribute, unlike the properties around it.
        /// </summary>
        public string PlanningData => "Planning Data";
        [Property(UserMode.Basic)] public double TotalFloorAreaRequired { get; set; }
        [Property(UserMode.Basic)] public double TotalBuildingAreaRequired { get; set; }
        [Property(UserMode.Basic)] public double FloorAreaRatioRequired { get; set; }
        [Property(UserMode.Basic)] public double BuildingCoverageRatioRequired { get; set; }

        public SiteData()
        {
            this.SiteArea = 10.0;
            this.LocationOnEarth = new LocationOnEarth(50.0, 50.0);
        }
        public SiteData(double siteArea, double totalFloorAreaRequired, double totalBuildingAreaRequired, double floorAreaRatioRequired, double buildingCoverageRatioRequired, LocationOnEarth locationOnEarth)
        {
            this.SiteArea = siteArea;
            this.TotalFloorAreaRequired = totalFloorAreaRequired;
            this.TotalBuildingAreaRequired = totalBuildingAreaRequired;
            this.FloorAreaRatioRequired = floorAreaRatioRequired;
            this.BuildingCoverageRatioRequired = buildingCoverageRatioRequired;
            this.LocationOnEarth = locationOnEarth;
            // Under either constructor, AddParcel stays null and both flags stay false.
            this.Country = "Poland";
        }


    }
    }
