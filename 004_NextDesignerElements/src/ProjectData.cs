/*
 * Holds project-wide settings (name, location, true north, analysis switches, building spacing,
 * flats area ratio and an optional list of daylight time requirements) and turns them into JSON, a
 * flat string dictionary, a copy, or a tolerance comparison. Clone, ToProperties and
 * NumericalToleranceEqualsWithoutGuid each walk the same set of fields, so a new setting has to be
 * added to all three to be copied, reported and compared. NumericalToleranceEquals checks the Guid
 * first and then hands off to the Guid-free comparison. GetDefault builds a ready-made starting
 * instance without time requirements.
 */
using Newtonsoft.Json;
using NextDesignerElements.Attributes;
using NextDesignerElements.Enums;
using NextDesignerElements.Extensions;
using NextDesignerElements.Interfaces;
using NextDesignerElements.Parameters;
using NextDesignerMathematics.Converters;
using NextDesignerMathematics.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace NextDesignerElements
{
    public class ProjectData : ParameterGroup, IJsonConvertable, IProperties, ICloneElementWithGuidOrWithout<ProjectData>
    {
        #region PROPERTIES

        /// <summary>
        /// Group header keys built from the class name, so for example HeaderSimulationsSettings is
        /// "ProjectData_SimulationsSettings"; they are passed to Property attributes to place
        /// settings under a group.
        /// </summary>
        private const string HeaderLocation = nameof(ProjectData) + "_Location";
        private const string HeaderAnalysis = nameof(ProjectData) + "_Analysis";
        private const string HeaderFlatSettings = nameof(ProjectData) + "_FlatSettings";
        private const string HeaderSimulationsSettings = nameof(ProjectData) + "_SimulationsSettings";

        public string ProjectName { get; set; } 

        [Property(UserMode.Basic, UnitType.LocationDegree)]
        public LocationOnEarth LocationOnEarth { get; set; }

        public TrueNorth TrueNorth { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(true)]
        [Property(UserMode.Basic, HeaderSimulationsSettings)]
        public double MinimumDistanceBetweenBuildings { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(true)]
        [Property(UserMode.Basic)]
        public bool AnalyzeObstruction { get; set; } = true;

        [Property(UserMode.Basic)]
        public bool IsDowntown { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(0.0)]
        [Range(0, int.MaxValue, ErrorMessage = "Minimum Distance Between Buildings must be positive")]
        [Property(UserMode.Basic)]
        public bool AnalyzeDaylight { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [Property(UserMode.Basic)]
        public List<TimeRequirement> DaylightTimeRequirements { get; set; }

        /// <summary>
        /// Only values above 1.0 are rejected: 1.0 itself is accepted, and no lower bound is
        /// checked here.
        /// </summary>
        [Property(UserMode.Basic, HeaderFlatSettings)]
        public double FlatsAreaRatio
        {
            get
            {
                return _flatsAreaRatio;
            }
            set
            {
                // The check also runs when Clone and GetDefault assign through the setter, so a
                // copy of an instance can never hold a ratio above 1.0.
                if(value > 1.0)
                {
                    throw new ArgumentException("Flats area ratio should be <= 1.0");
                }

                _flatsAreaRatio = value;
            }
        }
        private double _flatsAreaRatio;

        public Guid Guid { get; set; }
        #endregion

        #region METHODS

        /// <summary>
        /// Copies every setting, cloning location, true north and each time requirement so the copy
        /// shares no mutable parts with the source. A null requirement list stays null because of
        /// the null-conditional Select.
        /// </summary>
        public ProjectData Clone(bool createNewGuid = false)
        {
            // With createNewGuid false the copy keeps the same Guid, so NumericalToleranceEquals
            // can still match it against the source.
            var guid = createNewGuid ? Guid.NewGuid() : this.Guid;
            return new ProjectData
            {
                ProjectName = ProjectName,
                IsDowntown = IsDowntown,
                LocationOnEarth = LocationOnEarth.Clone(),
                TrueNorth = TrueNorth.Clone(),
                AnalyzeObstruction = AnalyzeObstruction,
                AnalyzeDaylight = AnalyzeDaylight,
                MinimumDistanceBetweenBuildings = MinimumDistanceBetweenBuildings,
                DaylightTimeRequirements = DaylightTimeRequirements?.Select(x => x.Clone()).ToList(),
                FlatsAreaRatio = FlatsAreaRatio,
                Guid = guid,
            };
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static ProjectData FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<ProjectData>(jsonString);
        }

        /// <summary>
        /// Produces one entry per scalar setting under keys from ToClassAndPropertyKey, then one
        /// extra entry per time requirement.
        /// </summary>
        public Dictionary<string, string> ToProperties()
        {
            var dictionary =  new Dictionary<string, string>
            {
               { this.ToClassAndPropertyKey(nameof(ProjectName)), ProjectName },
               { this.ToClassAndPropertyKey(nameof(TrueNorth)), TrueNorth.ToString() },
               { this.ToClassAndPropertyKey(nameof(LocationOnEarth)), LocationOnEarth.ToString() },
               { this.ToClassAndPropertyKey(nameof(IsDowntown)), IsDowntown.ToString() },
               { this.ToClassAndPropertyKey(nameof(AnalyzeDaylight)), AnalyzeDaylight.ToString() },
               { this.ToClassAndPropertyKey(nameof(AnalyzeObstruction)), AnalyzeObstruction.ToString() },
               { this.ToClassAndPropertyKey(nameof(MinimumDistanceBetweenBuildings)), MinimumDistanceBetweenBuildings.ToString() },
               { this.ToClassAndPropertyKey(nameof(FlatsAreaRatio)), FlatsAreaRatio.ToStringReport() },
            };

            //add time requirements
            if (DaylightTimeRequirements != null)
            {
                // Requirement keys are numbered from one and built directly from the class name,
                // not through ToClassAndPropertyKey; two requirements give
                // "ProjectData_TimeRequirementNr1" and "ProjectData_TimeRequirementNr2".
                for (var index = 0; index < DaylightTimeRequirements.Count; index++)
                {
                    var timeRequirement = DaylightTimeRequirements[index];

                    dictionary.Add(nameof(ProjectData) + "_TimeRequirementNr" + (index + 1).ToString(), timeRequirement.ToString());
                }
            }

            return dictionary;
        }

        public bool NumericalToleranceEquals(ProjectData another)
        {
            // Differing Guids short-circuit to false before any field is compared.
            if (this.Guid != another.Guid)
            {
                return false;
            }

            return NumericalToleranceEqualsWithoutGuid(another);
        }

        /// <summary>
        /// Returns false at the first difference found. The name and boolean flags must match
        /// exactly, while numeric and geometric values only need to match within tolerance.
        /// </summary>
        public bool NumericalToleranceEqualsWithoutGuid(ProjectData another)
        {
            if(ProjectName != another.ProjectName)
            {
                return false;
            }

            if (!TrueNorth.NumericalToleranceEquals(another.TrueNorth))
            {
                return false;
            }

            if (!LocationOnEarth.NumericalToleranceEquals(another.LocationOnEarth))
            {
                return false;
            }

            if (IsDowntown != another.IsDowntown)
            {
                return false;
            }

            if (AnalyzeDaylight != another.AnalyzeDaylight)
            {
                return false;
            }

            if (AnalyzeObstruction != another.AnalyzeObstruction)
            {
                return false;
            }

            if (!MinimumDistanceBetweenBuildings.NumericalToleranceEquals(another.MinimumDistanceBetweenBuildings))
            {
                return false;
            }

            if (!FlatsAreaRatio.NumericalToleranceEquals(another.FlatsAreaRatio))
            {
                return false;
            }

            // Comparing the requirement lists is left to TimeRequirement.ToleranceEquals, which
            // receives both lists even when either is null.
            if (!TimeRequirement.ToleranceEquals(DaylightTimeRequirements, another.DaylightTimeRequirements))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns a fresh instance on every call. DaylightTimeRequirements is left null and Guid
        /// is not assigned, and 0.9 passes the FlatsAreaRatio check.
        /// </summary>
        public static ProjectData GetDefault()
        {
            return new ProjectData
            {
                ProjectName = "New Project Data",
                LocationOnEarth = new LocationOnEarth(54.4463, 18.5567),
                TrueNorth = new TrueNorth(0.0),
                IsDowntown = false,
                AnalyzeDaylight = true,
                AnalyzeObstruction = true,
                MinimumDistanceBetweenBuildings = 0.0,
                FlatsAreaRatio = 0.9,
            };
        }
        #endregion
    }
}
