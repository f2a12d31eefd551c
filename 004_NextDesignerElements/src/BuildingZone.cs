using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using NextDesignerElements.Attributes;
using NextDesignerElements.Enums;
using NextDesignerElements.Extensions;
using NextDesignerElements.Interfaces;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Interfaces;
using NextDesignerElements.Settings;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Wrappers;
using NextDesignerImportExport;
using NextDesignerMathematics.Converters;
using NextDesignerMathematics.Data;
using NextDesignerMathematics.Interfaces;

namespace NextDesignerElements
{
    /// <summary>
    /// Building zone class
    /// </summary>
    public class BuildingZone : Zone, IElementConvertable, IComparableWithinTolerance, IProperties, ICloneElementWithGuidOrWithout<BuildingZone>
    {
        /// <summary>
        /// These strings group properties under report headers, so renaming one changes the
        /// grouping shown to users.
        /// </summary>
        private const string HeaderLevels = "BuildingZone_Levels";
        private const string HeaderHeights = "BuildingZone_Heights";
        private const string HeaderRoofs = "BuildingZone_Roofs";
        private const string HeaderBuildingProperties = "BuildingZone_BuildingProperties";
        private const string HeaderBuildingRotation = "BuildingZone_BuildingRotation";

        #region Properties and construction

        /// <summary>
        /// Maximum building height as defined by law
        /// </summary>
        [PropertyAttributeOptional(UserMode.Advanced, HeaderHeights, UnitType.Length, true)]
        public double MaxRelativeBuildingHeight { get; set; } = 16;

        /// <summary>
        /// Maximum building eaves height as defined by law
        /// </summary>
        [PropertyAttributeOptional(UserMode.Advanced, UnitType.Length, true)]
        public double MaxEavesHeight { get; set; } = double.NaN;

        /// <summary>
        /// Minimum allowed ground floor level height according to various rules
        /// </summary>
        private const double MinimumLevelHeight = 2.8;

        /// <summary>
        /// Backing field starts at 3, above the 2.8 minimum, so a fresh instance never holds a
        /// value the setter would reject.
        /// </summary>
        private double _groundFloorLevelHeight = 3;

        /// <summary>
        /// Level height of ground  floor
        /// </summary>
        [Property(UserMode.Advanced, UnitType.Length)]
        public double GroundFloorLevelHeight
        {
            get => _groundFloorLevelHeight;
            set
            {
                // Values below 2.8 throw rather than clamp, so an invalid assignment leaves the
                // previous height in place.
                if (value < MinimumLevelHeight)
                {
                    throw new ArgumentException($"Building Level Height should be at least {MinimumLevelHeight.ToStringReport()} meters height");
                }
                _groundFloorLevelHeight = value;
            }
        }

        /// <summary>
        /// Starts at 3, which satisfies the same 2.8 minimum as the ground floor.
        /// </summary>
        private double _floorLevelHeight = 3;

        /// <summary>
        /// Level height of floors with same level height
        /// Assumption: Each floor in between ground floor and top floor has same FloorLevelHeight
        /// </summary>
        [Property(UserMode.Advanced, UnitType.Length)]
        public double FloorLevelHeight
        {
            get => _floorLevelHeight;
            set
            {
                // Same 2.8 lower bound as the ground floor; intermediate floors share one height,
                // so one check covers all of them.
                if (value < MinimumLevelHeight)
                {
                    throw new ArgumentException($"Building Level Height should be at least {MinimumLevelHeight.ToStringReport()} meters height");
                }
                _floorLevelHeight = value;
            }
        }

        /// <summary>
        /// Minimum allowed top floor level height according to various rules
        /// </summary>
        private const double MinimumTopLevelHeight = 0.0001; //not zero as a building may be a points

        /// <summary>
        /// Starts at 3; the top floor only has to exceed 0.0001, so it may be much lower than the
        /// other levels.
        /// </summary>
        private double _topFloorLevelHeight = 3;

        /// <summary>
        /// Level height of top floor
        /// </summary>
        [Property(UserMode.Advanced, UnitType.Length)]
        public double TopFloorLevelHeight
        {
            get => _topFloorLevelHeight;
            set
            {
                // The minimum is a tiny positive value rather than zero, so a zero-height top
                // level throws.
                if (value < MinimumTopLevelHeight)
                {
                    throw new ArgumentException($"Top Level Height should be at least {MinimumTopLevelHeight.ToStringReport()} meters height");
                }
                _topFloorLevelHeight = value;
            }
        }

        /// <summary>
        /// Building level heights
        /// </summary>
        public List<double> BuildingLevelHeights => new List<double> { GroundFloorLevelHeight, FloorLevelHeight, TopFloorLevelHeight };

        /// <summary>
        /// intervall of possible levels  (number of floors) 
        /// </summary>
        [Property(UserMode.Advanced, UnitType.None)]
        public IntervalInt1D BuildingNumberOfLevels { get; set; } = new IntervalInt1D(3, 5);

        /// <summary>
        /// Type of roof
        /// </summary>
        [PropertyAttributeOptional(UserMode.Advanced, HeaderRoofs, UnitType.Radians, false)]
        public RoofType RoofType { get; set; }

        /// <summary>
        /// Roof pitch
        /// </summary>
        [Property(UserMode.Advanced, UnitType.Radians)]
        public Interval1D RoofPitch { get; set; } = new Interval1D(0, 0);

        /// <summary>
        /// Building attic height in metres
        /// </summary>
        [Property(UserMode.Advanced, UnitType.Length)]
        public double BuildingAtticHeight { get; set; } = 1;

        /// <summary>
        /// Structure Ratio
        /// </summary>
        [Property(UserMode.Developer)]
        public StructureRatio StructureRatio { get; set; } = new StructureRatio(0.3, 0.3, 0.3, 0.1, 0);

        /// <summary>
        /// Structure Intervals
        /// </summary>
        [Property(UserMode.Developer)]
        public StructureIntervals StructureIntervals { get; set; } = new StructureIntervals(new Interval1D(25, 35), new Interval1D(26, 45), new Interval1D(46, 55), new Interval1D(56, 65), new Interval1D(66, 76));

        /// <summary>
        /// Parking Multiplier
        /// </summary>
        [Property(UserMode.Advanced)]
        public ParkingMultiplier ParkingMultiplier { get; set; } = new ParkingMultiplier(1.2, 1.2, 1.2, 1.2, 1.2, 1.2, 0, 35);

        /// <summary>
        /// The development of a building on a compact zone must take the form of a rectangle or a rhomb, with the following proportions, in metres:
        /// </summary>
        private Interval1D _buildingLength = new Interval1D(20, 120);

        /// <summary>
        /// The development of a building on a compact zone must take the form of a rectangle or a rhomb, with the following proportions, in metres:
        /// </summary>
        private Interval1D _buildingDepthNS = new Interval1D(13, 17);

        /// <summary>
        /// The development of a building on a compact zone must take the form of a rectangle or a rhomb, with the following proportions, in metres:
        /// </summary>
        private Interval1D _buildingDepthEW = new Interval1D(12, 14);

        /// <summary>
        /// The length of the access may be greater than 120 metres if the street concerned exceeds this distance.Likewise, a street of less than twenty (20) metres limits the development of a building according to the length of the street.
        /// </summary>
        [Property(UserMode.Advanced, HeaderBuildingProperties, UnitType.Length)]
        public Interval1D BuildingLength
        {
            get => _buildingLength;
            set
            {
                // Only the start of the interval is checked; the end has no upper bound here, and
                // 13 is lower than the default start of 20.
                if (value.Start < 13)
                {
                    throw new ArgumentException("Building Length should be at least 13.0 meters long");
                }
                _buildingLength = value;

            }
        }

        /// <summary>
        /// The development of a building on a compact zone must take the form of a rectangle or a rhomb, with the following proportions, in metres:
        /// </summary>
        [Property(UserMode.Advanced, false, UnitType.Length, 12, 20)]
        public Interval1D BuildingDepthNS
        {
            get => _buildingDepthNS;
            set
            {
                // Both ends are bounded, so any accepted depth lies within 12 to 20 metres,
                // matching the 12 and 20 passed to the attribute.
                if (value.Start < 12)
                {
                    throw new ArgumentException("Building Depth should be at least 12.0 meters");
                }
                if (value.End > 20)
                {
                    throw new ArgumentException("Building Depth cannot be longer than 20.0 meters");
                }
                _buildingDepthNS = value;

            }
        }

        /// <summary>
        /// The development of a building on a compact zone must take the form of a rectangle or a rhomb, with the following proportions, in metres:
        /// </summary>
        [Property(UserMode.Advanced, false, UnitType.Length, 12, 20)]
        public Interval1D BuildingDepthEW
        {
            get => _buildingDepthEW;
            set
            {
                // Same 12 to 20 metre bounds as the north-south depth.
                if (value.Start < 12)
                {
                    throw new ArgumentException("Building Depth should be at least 12.0 meters");
                }
                if (value.End > 20)
                {
                    throw new ArgumentException("Building Depth cannot be longer than 20.0 meters");
                }
                _buildingDepthEW = value;

            }
        }

        /// <summary>
        /// Building orientation angle. Defined in radians in the range [-Pi; Pi]. A zero angle value means building is oriented parallel to North axis.
        /// </summary>
        [Property(UserMode.Advanced, HeaderBuildingRotation, UnitType.Radians)]
        public double BuildingOrientationAngle { get; set; } = 0.0;

        /// <summary>
        /// A deviation from the main direction in which the building is oriented
        /// </summary>
        [Property(UserMode.Advanced, UnitType.Radians)]
        public double BuildingOrientationAngleDeviation { get; set; } = Math.PI;

        /// <summary>
        /// Create a clone of this object
        /// </summary>
        /// <returns></returns>
        public BuildingZone Clone(bool createNewGuid = false)
        {
            // Passing true gives the copy a fresh identity; otherwise the clone still compares
            // equal to the source under ToleranceEquals.
            Guid guid = createNewGuid ? Guid.NewGuid() : Guid;
            // Initializer order matters: the level heights and depth intervals go through
            // validating setters, so the source values must already satisfy them, and they do
            // because the source setters enforced the same bounds.
            return new BuildingZone
            {
                Name = Name,
                Boundary = Boundary.Clone(),
                Guid = guid,
                ParentGuid = ParentGuid,
                Color = Color,

                MaxRelativeBuildingHeight = MaxRelativeBuildingHeight,
                MaxEavesHeight = MaxEavesHeight,
                GroundFloorLevelHeight = GroundFloorLevelHeight,
                FloorLevelHeight = FloorLevelHeight,
                TopFloorLevelHeight = TopFloorLevelHeight,

                BuildingNumberOfLevels = BuildingNumberOfLevels.Clone(),

                RoofType = RoofType,
                RoofPitch = RoofPitch.Clone(),

                BuildingAtticHeight = BuildingAtticHeight,
                StructureRatio = StructureRatio.Clone(),
                StructureIntervals = StructureIntervals.Clone(),
                ParkingMultiplier = ParkingMultiplier.Clone(),

                BuildingLength = BuildingLength,
                BuildingDepthNS = BuildingDepthNS,
                BuildingDepthEW = BuildingDepthEW,
                BuildingOrientationAngle = BuildingOrientationAngle,
                BuildingOrientationAngleDeviation = BuildingOrientationAngleDeviation,

            };
        }

        #endregion

        #region Static

        /// <summary>
        /// Default bulding zone
        /// </summary>
        /// <returns></returns>
        public static BuildingZone GetDefault()
        {
            // Every call produces a new identity, so two defaults never compare equal under
            // ToleranceEquals, only under ToleranceEqualsWithoutGuid.
            var guid = Guid.NewGuid();
            var settingColor = ColorSettings.BuildingZoneColor;
            // Alpha is forced to 255, so the zone colour is always opaque whatever alpha the
            // setting holds.
            var color = Color.FromArgb(255, settingColor);

            // The boundary repeats its first point at the end, so the shape is closed.
            var boundary = Polyline.FromJson(
                                @"{""Points"":[{""X"":-80.405416093475651,""Y"":132.78072456014343,""Z"":0.0},{""X"":-102.11131568299606,""Y"":167.51902222761419,""Z"":0.0},{""X"":-122.29129857569933,""Y"":189.6152859973954,""Z"":0.0},{""X"":-130.84575962094823,""Y"":198.22754745511338,""Z"":0.0},{""X"":-77.370603042363655,""Y"":217.31628516700584,""Z"":0.0},{""X"":-49.59763142245356,""Y"":228.34612246742472,""Z"":0.0},{""X"":-5.5613773653749377,""Y"":159.63060392462648,""Z"":0.0},{""X"":-80.405416093475651,""Y"":132.78072456014343,""Z"":0.0}]}");

            // These values repeat the property initializers; a change to a default has to be made
            // in both places to keep them consistent.
            return new BuildingZone
            {
                Name = "BuildingZone",
                Color = color,
                Guid = guid,
                ParentGuid = Guid.Empty,
                BuildingLength = new Interval1D(20, 120),
                BuildingDepthEW = new Interval1D(12, 14),
                BuildingDepthNS = new Interval1D(13, 17),
                Boundary = boundary,
                StructureRatio = new StructureRatio(0.3, 0.3, 0.3, 0.1, 0),
                StructureIntervals = new StructureIntervals(new Interval1D(25, 35), new Interval1D(26, 45), new Interval1D(46, 55), new Interval1D(56, 65), new Interval1D(66, 76)),
                ParkingMultiplier = new ParkingMultiplier(1.2, 1.2, 1.2, 1.2, 1.2, 1.2, 0, 35),
                BuildingNumberOfLevels = new IntervalInt1D(3, 5),
                MaxRelativeBuildingHeight = 16,
                MaxEavesHeight = double.NaN,
                GroundFloorLevelHeight = 3,
                FloorLevelHeight = 3,
                TopFloorLevelHeight = 3,
                RoofType = RoofType.Flat,
                RoofPitch = new Interval1D(0, 0),
                BuildingAtticHeight = 1,
                BuildingOrientationAngle = 0.0,
                BuildingOrientationAngleDeviation = Math.PI
            };
        }

        /// <summary>
        /// Default bulding zone
        /// </summary>
        /// <returns></returns>
        public static BuildingZone GetDefault(Polyline polyline)
        {
            // The polyline is assigned without copying, so the zone shares it with the caller.
            var building = GetDefault();
            building.Boundary = polyline;
            return building;
        }

        #endregion


        #region IProperties
        /// <summary>
        /// Gets a collection of properties
        /// </summary>
        /// <returns>A dictionary of string values accessed by string keys</returns>
        public Dictionary<string, string> ToProperties()
        {
            // The section order fixes the report layout; Merge combines the sections into a single
            // dictionary.
            var results = new List<Dictionary<string, string>>()
            {
                new Dictionary<string, string>
                {
                    { this.ToClassAndPropertyKey(nameof(Name)), this.Name },
                    { this.ToClassAndPropertyKey(nameof(BuildingNumberOfLevels)), BuildingNumberOfLevels.ToString() },
                    { this.ToClassAndPropertyKey(nameof(MaxRelativeBuildingHeight)), this.MaxRelativeBuildingHeight.ToStringReport() },
                    { this.ToClassAndPropertyKey(nameof(MaxEavesHeight)), this.MaxEavesHeight.ToStringReport() },
                    { this.ToClassAndPropertyKey(nameof(GroundFloorLevelHeight)), this.GroundFloorLevelHeight.ToStringReport() },
                    { this.ToClassAndPropertyKey(nameof(FloorLevelHeight)), this.FloorLevelHeight.ToStringReport() },
                    { this.ToClassAndPropertyKey(nameof(TopFloorLevelHeight)), this.TopFloorLevelHeight.ToStringReport() },
                    { this.ToClassAndPropertyKey(nameof(RoofType)), Enum.GetName(typeof(RoofType), RoofType) },
                    { this.ToClassAndPropertyKey(nameof(RoofPitch)), RoofPitch.ToString() },
                    { this.ToClassAndPropertyKey(nameof(BuildingAtticHeight)), this.BuildingAtticHeight.ToStringReport() },
                },
                StructureRatio.ToProperties(),
                StructureIntervals.ToProperties(),
                ParkingMultiplier.ToProperties(),
                new Dictionary<string, string>
                {
                    { this.ToClassAndPropertyKey(nameof(BuildingLength)), this.BuildingLength.ToString() },
                    { this.ToClassAndPropertyKey(nameof(BuildingDepthNS)), this.BuildingDepthNS.ToString() },
                    { this.ToClassAndPropertyKey(nameof(BuildingDepthEW)), this.BuildingDepthEW.ToString() },
                    { this.ToClassAndPropertyKey(nameof(BuildingOrientationAngle)), BuildingOrientationAngle.ToStringReport() },
                    { this.ToClassAndPropertyKey(nameof(BuildingOrientationAngleDeviation)), BuildingOrientationAngleDeviation.ToStringReport() },
                    { this.ToClassAndPropertyKey(nameof(Guid)), this.Guid.ToString() },
                    { this.ToClassAndPropertyKey(nameof(ParentGuid)), this.ParentGuid.ToString() }
                }
            };
            // Merge decides how duplicate keys between the nested property sets are handled.
            var result = results.Merge();
            return result;
        }
        #endregion

        #region To Element

        /// <summary>
        /// The boundary is ear-clip triangulated for display, and the raw outline is kept as a
        /// polyline.
        /// </summary>
        public Element ToElement()
        {
            return new Element(
                 geometry: this.Boundary.TriangulateUsingEarClipping(true),
                color: this.Color, properties: this.ToProperties(),
                guid: this.Guid, name: this.GetType().Name,
                polylinesRepresentation: new List<Polyline> { this.Boundary });
        }

        public Polyline2DHierarchyElement ToPolyline2DHierarchyElement()
        {
            return new Polyline2DHierarchyElement(this.Boundary, Guid, ParentGuid);
        }

        #endregion

        #region Json

        /// <summary>
        /// Any other type compares unequal; for a BuildingZone, the Guid must also match.
        /// </summary>
        public bool ToleranceEquals(IComparableWithinTolerance another)
        {
            return another is BuildingZone otherB && ToleranceEquals(otherB);
        }

        public static BuildingZone FromJson(string jsonString)
        {
            var result = JsonConvert.DeserializeObject<BuildingZone>(jsonString);
            return result;
        }

        /// <summary>
        /// Two null lists are equal and one null list is not; items are compared pairwise in order,
        /// so the same zones in a different order count as different.
        /// </summary>
        public static bool ToleranceEquals(List<BuildingZone> a, List<BuildingZone> b)
        {
            if (a == null)
            {
                if (b == null)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            if (b == null)
            {
                return false;
            }
            if (a.Count != b.Count)
            {
                return false;
            }
            for (int i = 0; i < a.Count; i++)
            {
                if (!a[i].ToleranceEquals(b[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Excludes Checking Guid
        /// </summary>
        /// <param name="another"></param>
        /// <returns></returns>
        public bool ToleranceEqualsWithoutGuid(BuildingZone another)
        {
            // Checks run cheapest first: identity and colour before numeric and geometric
            // comparisons.
            if (this.ParentGuid != another.ParentGuid)
            {
                return false;
            }
            if (this.Color != another.Color)
            {
                return false;
            }
            if (this.Name != another.Name)
            {
                return false;
            }

            if (!this.BuildingNumberOfLevels.NumericalToleranceEquals(another.BuildingNumberOfLevels))
            {
                return false;
            }
            if (!this.GroundFloorLevelHeight.NumericalToleranceEquals(another.GroundFloorLevelHeight))
            {
                return false;
            }
            if (!this.FloorLevelHeight.NumericalToleranceEquals(another.FloorLevelHeight))
            {
                return false;
            }
            if (!this.TopFloorLevelHeight.NumericalToleranceEquals(another.TopFloorLevelHeight))
            {
                return false;
            }
            if (!this.MaxRelativeBuildingHeight.NumericalToleranceEquals(another.MaxRelativeBuildingHeight))
            {
                return false;
            }
            // MaxEavesHeight defaults to NaN, meaning unset, so this comparison treats two NaNs as
            // equal where a plain comparison would not.
            if (!this.MaxEavesHeight.NumericalToleranceEqualsWithNaNsEquality(another.MaxEavesHeight))
            {
                return false;
            }
            if (this.RoofType != another.RoofType)
            {
                return false;
            }
            if (!this.RoofPitch.NumericalToleranceEquals(another.RoofPitch))
            {
                return false;
            }
            if (!this.BuildingAtticHeight.NumericalToleranceEquals(another.BuildingAtticHeight))
            {
                return false;
            }
            if (!StructureRatio.NumericalToleranceEquals(another.StructureRatio))
            {
                return false;
            }
            if (!StructureIntervals.NumericalToleranceEquals(another.StructureIntervals))
            {
                return false;
            }
            if (!ParkingMultiplier.NumericalToleranceEquals(another.ParkingMultiplier))
            {
                return false;
            }

            // The boundary is compared by tolerance, with point order taken as given by
            // Polyline.ToleranceEquals.
            if (!this.Boundary.ToleranceEquals(another.Boundary))
            {
                return false;
            }
            if (!this.BuildingLength.NumericalToleranceEquals(another.BuildingLength))
            {
                return false;
            }
            if (!this.BuildingDepthNS.NumericalToleranceEquals(another.BuildingDepthNS))
            {
                return false;
            }
            if (!this.BuildingDepthEW.NumericalToleranceEquals(another.BuildingDepthEW))
            {
                return false;
            }
            if (!this.BuildingOrientationAngle.NumericalToleranceEquals(another.BuildingOrientationAngle))
            {
                return false;
            }
            if (!this.BuildingOrientationAngleDeviation.NumericalToleranceEquals(another.BuildingOrientationAngleDeviation))
            {
                return false;
            }


            return true;
        }

        /// <summary>
        /// Checks the Guid first, then delegates every remaining field to
        /// ToleranceEqualsWithoutGuid.
        /// </summary>
        private bool ToleranceEquals(BuildingZone another)
        {
            if (Guid != another.Guid)
            {
                return false;
            }

            return ToleranceEqualsWithoutGuid(another);
        }
        #endregion

    }
}
