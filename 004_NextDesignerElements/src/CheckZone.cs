/*
 * Models a planning zone that carries three density limits (building coverage ratio, above-ground
 * floor area ratio and underground floor area ratio) on top of the boundary, name, color and
 * identifiers it inherits from Zone. GetDefault builds a ready-made zone with a hard-coded outline
 * and typical ratio values, and its overload swaps in a caller's outline. Clone copies a zone and
 * can optionally give the copy a new identity. ToProperties flattens the name, ratios and
 * identifiers into string pairs, which ToElement packs together with the boundary and color. The
 * tolerance comparisons match identity exactly and the geometry and ratios within tolerance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Newtonsoft.Json;
using NextDesignerElements.Interfaces;
using NextDesignerElements.Extensions;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Interfaces;
using NextDesignerGeometry.Wrappers;
using NextDesignerMathematics.Converters;
using NextDesignerMathematics.Interfaces;
using NextDesignerElements.Attributes;
using NextDesignerElements.Enums;
using NextDesignerElements.Settings;

namespace NextDesignerElements
{
    /// <summary>
    /// CheckZone defines the territory, where constructions are obliged by the rules of planning and building together with <see cref="SetBack"/>.
    /// These rules restrict Max Floor Area Ratio and Building Coverage Ratio, which are indicators of used land efficiency.
    /// </summary>
    public class CheckZone : Zone, IElementConvertable, IComparableWithinTolerance, IProperties, ICloneElementWithGuidOrWithout<CheckZone>
    {
        /// <summary>
        /// Maximum Building Coverage Ratio for the Zone defines the ratio of the surface covered with constructions to the whole area,
        /// where constructions are allowed.
        /// </summary>
        [Property(UserMode.Basic, HeaderCoverage, UnitType.None)] // 0.30
        public double MaxBuildingCoverageRatio { get; set; }

        /// <summary>
        /// Maximum Floor Area Ratio for the Zone defines the ratio between the summarized floor area, which includes the floor area of constructions above the ground and underground, to the whole area,
        /// where constructions are allowed.
        /// </summary>
        [Property(UserMode.Basic, HeaderFloorAreaRatio, UnitType.None)] // 2.00
        public double MaxFloorAreaRatioAboveGround { get; set; }

        /// <summary>
        /// Maximum Floor Area Ratio Underground for the Zone defines the ratio between the summarized floor area of constructions underground to the area,
        /// where constructions are allowed.
        /// </summary>
        [Property(UserMode.Advanced)] // 1.50
        public double MaxFloorAreaRatioUnderground { get; set; }

        /// <summary>
        /// Header keys handed to the Property attributes of the two basic-mode ratios; the
        /// underground ratio is declared without a header.
        /// </summary>
        private const string HeaderCoverage = "CheckZone_BuildingCoverageRatio";
        private const string HeaderFloorAreaRatio = "CheckZone_MaxFloorAreaRatio";

        public CheckZone Clone(bool createNewGuid = false)
        {
            // With createNewGuid false the copy keeps this Guid, so the ToleranceEquals overloads,
            // which require matching Guids, can still report the copy as equal to its source.
            Guid guid = createNewGuid ? Guid.NewGuid() : Guid;

            // The boundary is copied through Clone rather than shared, so later edits to the
            // copy's outline are separate from this zone's.
            return new CheckZone
            {
                Name = Name,
                Boundary = Boundary.Clone(),
                Guid = guid,
                ParentGuid = ParentGuid,
                Color = Color,
                MaxBuildingCoverageRatio = MaxBuildingCoverageRatio,
                MaxFloorAreaRatioAboveGround = MaxFloorAreaRatioAboveGround,
                MaxFloorAreaRatioUnderground = MaxFloorAreaRatioUnderground
            };
        }

        public static CheckZone GetDefault()
        {
            Guid guid = Guid.NewGuid();

            Color newColor = ColorSettings.CheckZoneColor;
            // The alpha channel is forced to 255, so the default color is fully opaque whatever
            // alpha the settings color has, while its RGB values are kept.
            Color finalColor = Color.FromArgb(255, newColor);

            // The outline is parsed on every call, so each default zone gets its own Polyline
            // instance; its first and last points repeat, closing the outline.
            Polyline bp = Polyline.FromJson("{\"Points\":[{\"X\":-31.40203011862468,\"Y\":6.79864726215601,\"Z\":0.0},{\"X\":-53.933083791227546,\"Y\":60.97113717906177,\"Z\":0.0},{\"X\":-73.549842664098833,\"Y\":109.58217807020992,\"Z\":0.0},{\"X\":-86.72640620265156,\"Y\":133.43665406189393,\"Z\":0.0},{\"X\":-107.39459047681885,\"Y\":166.01350382505916,\"Z\":0.0},{\"X\":-136.037755524565,\"Y\":196.37418873026036,\"Z\":0.0},{\"X\":-77.370603042363655,\"Y\":217.31628516700584,\"Z\":0.0},{\"X\":-49.59763142245356,\"Y\":228.34612246742472,\"Z\":0.0},{\"X\":68.8835004750872,\"Y\":43.464538186206482,\"Z\":0.0},{\"X\":66.828936368401628,\"Y\":37.357812656438909,\"Z\":0.0},{\"X\":-24.587406801816542,\"Y\":4.2347295784857124,\"Z\":0.0},{\"X\":-31.40203011862468,\"Y\":6.79864726215601,\"Z\":0.0}]}");

            // The ratio values match the examples noted on the properties above (0.30, 2.00,
            // 1.50), and an empty ParentGuid marks the zone as having no parent.
            return new CheckZone
            {
                Name = "CheckZone",
                Color = finalColor,
                Guid = guid,
                ParentGuid = Guid.Empty,
                MaxBuildingCoverageRatio = 0.30,
                MaxFloorAreaRatioAboveGround = 2.00,
                MaxFloorAreaRatioUnderground = 1.50,
                Boundary = bp
            };
        }

        public static CheckZone GetDefault(Polyline polyline)
        {
            CheckZone result = GetDefault();
            // The default outline is replaced by the given polyline as passed, without Clone, so
            // the zone and the caller share that instance.
            result.Boundary = polyline;

            return result;
        }

        public Dictionary<string, string> ToProperties()
        {
            // Only the name, the three ratios and the two identifiers are exported; Color and
            // Boundary are not part of these properties.
            Dictionary<string, string> result = new Dictionary<string, string>
            {
                { this.ToClassAndPropertyKey(nameof(Name)), Name },
                { this.ToClassAndPropertyKey(nameof(MaxBuildingCoverageRatio)), MaxBuildingCoverageRatio.ToStringReport() },
                { this.ToClassAndPropertyKey(nameof(MaxFloorAreaRatioAboveGround)), MaxFloorAreaRatioAboveGround.ToStringReport() },
                { this.ToClassAndPropertyKey(nameof(MaxFloorAreaRatioUnderground)), MaxFloorAreaRatioUnderground.ToStringReport() },
                { this.ToClassAndPropertyKey(nameof(Guid)), Guid.ToString() },
                { this.ToClassAndPropertyKey(nameof(ParentGuid)), ParentGuid.ToString() }
            };
            return result;
        }

        public Element ToElement()
        {
            // Boundary is passed twice, once as the element's main geometry and once as the only
            // entry of the polyline list.
            return new Element(Boundary, Color, ToProperties(), Guid, GetType().Name, new List<Polyline>() { Boundary });
        }

        public Polyline2DHierarchyElement ToPolyline2DHierarchyElement()
        {
            return new Polyline2DHierarchyElement(Boundary, Guid, ParentGuid);
        }

        public static CheckZone FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<CheckZone>(jsonString);
        }

        public bool ToleranceEquals(IComparableWithinTolerance another)
        {
            // Any other type, or null, fails the is check and yields false; a CheckZone goes to
            // the private overload, which first demands the same Guid.
            return another is CheckZone && ToleranceEquals((CheckZone)another);
        }

        public bool ToleranceEqualsWithoutGuid(CheckZone another)
        {
            // Every field except Guid takes part: identifiers, color and name must match exactly,
            // the ratios within numerical tolerance, and the boundary comparison runs last, after
            // the cheaper checks.
            if (ParentGuid != another.ParentGuid) return false;
            if (Color != another.Color) return false;
            if (Name != another.Name) return false;
            if (!MaxBuildingCoverageRatio.NumericalToleranceEqualsWithNaNsEquality(another.MaxBuildingCoverageRatio)) return false;
            if (!MaxFloorAreaRatioAboveGround.NumericalToleranceEqualsWithNaNsEquality(another.MaxFloorAreaRatioAboveGround)) return false;
            if (!MaxFloorAreaRatioUnderground.NumericalToleranceEqualsWithNaNsEquality(another.MaxFloorAreaRatioUnderground)) return false;
            if (!Boundary.ToleranceEquals(another.Boundary)) return false;

            return true;
        }

        public static bool ToleranceEquals(List<CheckZone> a, List<CheckZone> b)
        {
            // Two null lists count as equal, and exactly one null list as unequal.
            if (a == null)
            {
                if (b == null) return true;
                else return false;
            }
            else
            {
                if (b == null) return false;
                else
                {
                    if (a.Count != b.Count) return false;
                    else
                    {
                        // Zones are matched by index, so [A, B] against [B, A] fails at i = 0 even
                        // though both lists hold the same zones.
                        for (int i = 0; i < a.Count; i++)
                        {
                            if (!a[i].ToleranceEquals(b[i])) return false;
                        }
                        return true;
                    }
                }
            }
        }

        private bool ToleranceEquals(CheckZone another)
        {
            // The Guid check comes first so zones with different identities are rejected before
            // any geometry is compared.
            if (Guid != another.Guid) return false;

            return ToleranceEqualsWithoutGuid(another);
        }
    }
}
