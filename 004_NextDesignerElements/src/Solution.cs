/*
 * Holds one design solution (its input, physical masses, analytic models and result models) and
 * derives planning figures from them. Those figures are coverage and floor area ratios with their
 * utilization against each check zone's limits, flat areas, flat structures and parking demand per
 * building zone. The figures feed DataTables, which ToMarkdownReport translates through a .resx
 * file and joins into one Markdown report, and element-scene properties built by ToElementScene.
 * Zone figures gather masses through HierarchyTools under a zone of this solution, while project
 * totals read PhysicalModel and Input directly, so both must be populated first. JSON reading is
 * gated on SchemaVersion.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Resources;
using System.Text;
using NextDesignerElements.Interfaces;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Interfaces;
using Newtonsoft.Json.Linq;
using NextDesignerElements.Extensions;
using NextDesignerMathematics.Converters;
using NextDesignerMathematics.GraphTheory;
using NextDesignerMathematics.Interfaces;
using NextDesignerMathematics.Optimization;
using NextDesignerImportExport;
using NextDesignerElements.Enums;

namespace NextDesignerElements
{
    /// <summary>
    /// Defines the <see cref="Solution" />
    /// </summary>
    public class Solution : IComparableWithinTolerance, IResult, IHierarchyGraph,
            IJsonConvertable, IElementSceneConvertable, IProperties, ICloneElementWithGuidOrWithout<Solution>
    {
        #region Properties
        /// <summary>
        /// The Schema Version
        /// Current schema version is: 1.3
        /// </summary>
        [JsonProperty]
        public const string SchemaVersion = "1.3";

        /// <summary>
        /// Gets or sets the Input
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Input Input { get; set; }

        /// <summary>
        /// Gets or sets the PhysicalModel
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public PhysicalModel PhysicalModel { get; set; }

        /// <summary>
        /// Gets or sets the AnalyticModels
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<AnalyticModel> AnalyticModels { get; set; }

        /// <summary>
        /// Gets or sets the ResultModels
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<ResultModel> ResultModels { get; set; }

        /// <summary>
        /// Gets or sets the Guid
        /// This allows to change any name or data and conclude that still it's the same element
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Guid Guid { get; set; }

        /// <summary>
        /// Gets or sets the Data
        /// Note that currently the semantic information is stored in the JSON format that is just inside the value of these dictionaries
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, string> Data { get; set; }

        /// <summary>
        /// Gets or sets the Name
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }

        #endregion
        /// <summary>
        /// Copies the solution part by part. Only the top-level Guid can be renewed, because the
        /// analytic and result models are always cloned with createNewGuid false and so keep their
        /// own Guids. Each part that is null stays null in the copy, and the Name string is shared.
        /// </summary>
        public Solution Clone(bool createNewGuid = false)
        {
            // With createNewGuid false the copy keeps this Guid, so ToleranceEquals can still
            // treat the two as the same solution. With true, only ToleranceEqualsWithoutGuid can
            // still match them.
            Guid guid = createNewGuid ? Guid.NewGuid() : Guid;
            Solution newSolution = new Solution()
            {
                Data = Data?.Clone(),
                Guid = guid,
                Input = Input?.Clone(),
                PhysicalModel = PhysicalModel?.Clone(),
                AnalyticModels = AnalyticModels?.Select(x => x.Clone(createNewGuid: false)).ToList(),
                ResultModels = ResultModels?.Select(x => x.Clone(createNewGuid: false)).ToList(),
                Name = Name
            };
            return newSolution;
        }

        /// <summary>
        /// Keeps Data, Input and the chosen Guid but sets PhysicalModel, AnalyticModels and
        /// ResultModels to null. ToResult, GetStructure and the area getters read PhysicalModel
        /// directly, so such a copy needs a new PhysicalModel before any of them is called.
        /// </summary>
        public Solution CloneWithEmptyOutputs(bool createNewGuid = false)
        {
            Guid guid = createNewGuid ? Guid.NewGuid() : Guid;
            Solution newSolution = new Solution
            {
                Data = Data?.Clone(),
                Guid = guid,
                Input = Input?.Clone(),
                PhysicalModel = null,
                AnalyticModels = null,
                ResultModels = null
            };
            return newSolution;
        }

        /// <summary>
        /// Identifies the solution only by Guid, so two clones made with createNewGuid false print
        /// the same text: "Solution " followed by the Guid in its default hyphenated form.
        /// </summary>
        public override string ToString()
        {
            return "Solution " + Guid.ToString();
        }
        /// <summary>
        /// Builds a Markdown report in a fixed order: title, translated project input, optional 2D
        /// and 3D images, project totals (areas, analyses, flat structure), a rule, then one
        /// subsection per check zone. pathToResources names the .resx file used for every heading
        /// and every table translation, and it is the only required argument. PhysicalModel itself
        /// must be non-null, as its mass lists are read directly; each section's body is skipped
        /// when the lists it needs are null.
        /// </summary>
        public string ToMarkdownReport(string pathTo2DBitmap = null, string pathTo3DBitmap = null, string pathToResources = null)
        {
            // Stops before any file access when no resource path is given, since every heading
            // below comes from that file.
            if (pathToResources == null)
                throw new ArgumentException("Please attach a proper path to resources for translation");

            string titleSolution, titleProperties, titlePropertyName, titlePropertyValue, titleProjectProperties, titleTotalProjectResults, titleAreas, titleAnalyses,
                titleFlatsStructure, titleCheckZoneResults, titleCheckZone, titleResult, titleInput, titleBuildingZone;

            // The resource set is read once inside the using block and disposed before the report
            // is built. GetString returns null for a missing key, and a null title then shows as
            // an empty string in the concatenations below.
            using (var resxSet = new ResXResourceSet(pathToResources))
            {
                titleSolution = resxSet.GetString("Solution");
                titleProperties = resxSet.GetString("Properties");
                titlePropertyName = resxSet.GetString("PropertyName");
                titlePropertyValue = resxSet.GetString("PropertyValue");
                titleProjectProperties = resxSet.GetString("ProjectProperties");
                titleTotalProjectResults = resxSet.GetString("TotalProjectResults");
                titleAreas = resxSet.GetString("Areas");
                titleAnalyses = resxSet.GetString("Analyses");
                titleFlatsStructure = resxSet.GetString("FlatsStructure");
                titleCheckZoneResults = resxSet.GetString("CheckZoneResults");
                titleCheckZone = resxSet.GetString("CheckZone");
                titleResult = resxSet.GetString("Result");
                titleInput = resxSet.GetString("Input");
                titleBuildingZone = resxSet.GetString("BuildingZone");
            }

            var stringBuilder = new StringBuilder();
            string titleMd;
            // Without a Name the top heading is only the translated word for the solution, e.g. "#
            // Solution". With Name "A1" it reads "# Solution: A1".
            if (Name == null)
                titleMd = "# " + titleSolution;
            else
                titleMd = "# " + titleSolution + ": " + Name;
            // Passing content as the {0} argument rather than as the format string copies braces
            // in names or translated text literally instead of parsing them as placeholders.
            stringBuilder.AppendFormat("{0}", titleMd);
            stringBuilder.AppendFormat("{0}", Environment.NewLine);
            stringBuilder.AppendFormat("{0}", Environment.NewLine);

            if (Input != null)
            {
                // The input is turned into an element scene and its properties are translated. The
                // tickedKeys set is passed in fresh and is not read afterwards.
                var dictionaryTranslated = Input.ToElementScene().GetTranslated(pathToResources);

                HashSet<string> tickedKeys = new HashSet<string>();
                var tableTranslatedInput = dictionaryTranslated.ToMarkdownReport(tickedKeys, titleProjectProperties, true, titleProperties, false, titlePropertyName, titlePropertyValue);
                // The input table goes through ShiftHeadings(1) before it joins the report, while
                // the per-zone property tables below use 4.
                stringBuilder.AppendFormat("{0}", tableTranslatedInput.ShiftHeadings(1));
            }

            // Image links are added only for the paths given, each followed by a blank line
            // written as a literal CRLF, while the rest of the report uses Environment.NewLine.
            if (pathTo2DBitmap != null)
                stringBuilder.Append("![2DBitmap](" + pathTo2DBitmap + ")\r\n\r\n");

            if (pathTo3DBitmap != null)
                stringBuilder.Append("![3DBitmap](" + pathTo3DBitmap + ")\r\n\r\n");

            // Titles are appended as plain text, so a translated title containing "{" or "}" is
            // kept as it is.
            stringBuilder.Append("## " + titleTotalProjectResults);
            stringBuilder.AppendFormat("{0}", Environment.NewLine);
            stringBuilder.AppendFormat("{0}", Environment.NewLine);

            stringBuilder.Append("### " + titleAreas);
            stringBuilder.AppendFormat("{0}", Environment.NewLine);
            stringBuilder.AppendFormat("{0}", Environment.NewLine);

            // Area totals need both mass lists, because GetAreasTable reads building masses for
            // floor and building area and space masses for flats area. The check is only for null,
            // so empty lists still reach GetAreasTable.
            if (PhysicalModel.BuildingMasses != null && PhysicalModel.SpaceMasses != null)
            {
                var areasTable = GetAreasTable().GetTranslated(pathToResources);
                stringBuilder.AppendFormat("{0}", areasTable.ToMarkdownUnorderedList());
                stringBuilder.AppendFormat("{0}", Environment.NewLine);
                stringBuilder.AppendFormat("{0}", Environment.NewLine);
            }

            // The Analyses heading is written even when ResultModels is null, in which case it
            // stays without a body.
            stringBuilder.Append("### " + titleAnalyses);
            stringBuilder.AppendFormat("{0}", Environment.NewLine);
            stringBuilder.AppendFormat("{0}", Environment.NewLine);

            // The analyses list uses the simplified table: one item per result model with its pass
            // rate in percent and a literal "%" column.
            if (ResultModels != null)
            {
                var resultModelsTable = GetResultModelsTableSimplified().GetTranslated(pathToResources);
                string resultModelsList = resultModelsTable.ToMarkdownUnorderedList();
                stringBuilder.AppendFormat("{0}", resultModelsList);
                stringBuilder.AppendFormat("{0}", Environment.NewLine);
                stringBuilder.AppendFormat("{0}", Environment.NewLine);
            }

            stringBuilder.Append("### " + titleFlatsStructure);
            stringBuilder.AppendFormat("{0}", Environment.NewLine);
            stringBuilder.AppendFormat("{0}", Environment.NewLine);

            // Unlike the areas section, the flat structure is written only when at least one space
            // mass exists.
            if (PhysicalModel.SpaceMasses != null && PhysicalModel.SpaceMasses.Count > 0)
            {
                var structureTable = GetStructure().GetTable().GetTranslated(pathToResources);
                var tableMarkdown = structureTable.ToMarkdownTable();
                stringBuilder.AppendFormat("{0}", tableMarkdown);
                stringBuilder.AppendFormat("{0}", Environment.NewLine);
                stringBuilder.AppendFormat("{0}", Environment.NewLine);
            }

            // A blank line, a "---" rule and another blank line separate the project totals from
            // the check-zone part. The rule has no arguments and no braces, so AppendFormat copies
            // it unchanged.
            stringBuilder.AppendFormat("{0}", Environment.NewLine);
            stringBuilder.AppendFormat("---");
            stringBuilder.AppendFormat("{0}", Environment.NewLine);
            stringBuilder.AppendFormat("{0}", Environment.NewLine);

            stringBuilder.Append("## " + titleCheckZoneResults);
            stringBuilder.AppendFormat("{0}", Environment.NewLine);
            stringBuilder.AppendFormat("{0}", Environment.NewLine);

            // Every per-zone figure needs building masses, space masses and check zones. The whole
            // section, summary table included, stays a bare heading unless all three are non-null
            // and non-empty.
            if (PhysicalModel.BuildingMasses != null && PhysicalModel.SpaceMasses != null 
                && Input != null && Input.InputModel != null
                && Input.InputModel.CheckZones != null && PhysicalModel.BuildingMasses.Count > 0 
                && PhysicalModel.SpaceMasses.Count > 0 && Input.InputModel.CheckZones.Count > 0)
            {
                //Check Zones Table
                var checkZoneTable = GetCheckZonesTable();
                string checkZonesTableOutput = checkZoneTable.GetTranslated(pathToResources).ToMarkdownTable();
                stringBuilder.AppendFormat("{0}", checkZonesTableOutput);
                stringBuilder.AppendFormat("{0}", Environment.NewLine);
                stringBuilder.AppendFormat("{0}", Environment.NewLine);

                // Each check zone gets the same fixed order: heading, result subheading, ratio
                // table with limits, area list, flat structure of its space masses, input
                // subheading, the zone's own properties, then the properties of each building zone
                // found under it.
                foreach (var checkZone in Input.InputModel.CheckZones)
                {
                    //Add Subtitle to the Check Zone
                    stringBuilder.Append("### " + titleCheckZone + " " + checkZone.Name);
                    stringBuilder.AppendFormat("{0}", Environment.NewLine);
                    stringBuilder.AppendFormat("{0}", Environment.NewLine);

                    stringBuilder.Append("#### " + titleResult);
                    stringBuilder.AppendFormat("{0}", Environment.NewLine);
                    stringBuilder.AppendFormat("{0}", Environment.NewLine);

                    //Add check zone Table
                    var checkZoneTableResults = GetCheckZoneTable(checkZone);
                    string checkZoneOutput = checkZoneTableResults.GetTranslated(pathToResources).ToMarkdownTable();
                    stringBuilder.AppendFormat("{0}", checkZoneOutput);
                    stringBuilder.AppendFormat("{0}", Environment.NewLine);
                    stringBuilder.AppendFormat("{0}", Environment.NewLine);

                    // The area list reuses the Area_* columns of GetAreasTable, so it renders as
                    // an unordered list just like the project totals.
                    var checkZoneNestedTable = GetCheckZoneListTable(checkZone);
                    string checkZoneNestedTableOutput = checkZoneNestedTable.GetTranslated(pathToResources).ToMarkdownUnorderedList();
                    stringBuilder.AppendFormat("{0}", checkZoneNestedTableOutput);
                    stringBuilder.AppendFormat("{0}", Environment.NewLine);
                    stringBuilder.AppendFormat("{0}", Environment.NewLine);

                    //Add Flats structure table
                    var structureTableBuildingZones = GetStructure(checkZone).GetTable().GetTranslated(pathToResources);
                    stringBuilder.AppendFormat("{0}", structureTableBuildingZones.ToMarkdownTable());
                    stringBuilder.AppendFormat("{0}", Environment.NewLine);
                    stringBuilder.AppendFormat("{0}", Environment.NewLine);

                    stringBuilder.Append("#### " + titleInput);
                    stringBuilder.AppendFormat("{0}", Environment.NewLine);
                    stringBuilder.AppendFormat("{0}", Environment.NewLine);

                    //Add check zone Properties Table
                    var checkZoneDataTable = checkZone.ToDataTableProperties();
                    var checkZoneDataTableTranslated = checkZoneDataTable.GetTranslated(pathToResources);
                    // Zone property tables use ShiftHeadings(4), against 1 for the project input
                    // table above.
                    stringBuilder.AppendFormat("{0}", checkZoneDataTableTranslated.ToMarkdownTable().ShiftHeadings(4));
                    stringBuilder.AppendFormat("{0}", Environment.NewLine);
                    stringBuilder.AppendFormat("{0}", Environment.NewLine);

                    //Add for each Building Zone properties table
                    var buildingZonesList = HierarchyTools.GetAllChildren<BuildingZone>(checkZone, this);
                    // Building zones come from the hierarchy under this check zone, not from
                    // Input.InputModel.BuildingZones, so a building zone lying under no check zone
                    // does not appear in this part of the report.
                    foreach (var buildingZone in buildingZonesList)
                    {
                        var buildingZoneTable = buildingZone.ToDataTableProperties();
                        var buildingZoneTableTranslated = buildingZoneTable.GetTranslated(pathToResources);
                        stringBuilder.AppendFormat("{0}", buildingZoneTableTranslated.ToMarkdownTable().ShiftHeadings(4));
                        stringBuilder.AppendFormat("{0}", Environment.NewLine);
                        stringBuilder.AppendFormat("{0}", Environment.NewLine);
                    }
                }
            }

            return stringBuilder.ToString();
        }
        #region Methods

        /// <summary>
        /// The ToJson
        /// </summary>
        /// <returns>The <see cref="string"/></returns>
        public string ToJson()
        {
            // Serializes with default Newtonsoft settings. Null parts are left out because of
            // NullValueHandling.Ignore on the properties.
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// The FromJson
        /// </summary>
        /// <param name="jsonString">The JSON string; it must contain the current SchemaVersion</param>
        /// <returns>The <see cref="Solution"/></returns>
        public static Solution FromJson(string jsonString)
        {
            // The text is parsed twice: once into a JObject only to read SchemaVersion, then again
            // by the typed deserializer. JObject.Parse throws on malformed JSON or on a root that
            // is not an object.
            var jObject = JObject.Parse(jsonString);
            // The key lookup is case-sensitive, so a property spelled "schemaVersion" counts as
            // missing.
            if (!jObject.TryGetValue("SchemaVersion", out var jTokenSchemaVersion))
            {
                throw new ArgumentException("Cannot parse a Solution from JSON that doesn't have SchemaVersion");
            }

            var schemaVersion = jTokenSchemaVersion.Value<string>();
            // The match is an exact string comparison, so "1.30" or "1.3 " is refused just like
            // "1.2". Any change to SchemaVersion makes all earlier JSON unreadable through this
            // method.
            if (schemaVersion != Solution.SchemaVersion)
            {
                throw new ArgumentException("Cannot parse a Solution from previous version. Current version is: " + Solution.SchemaVersion + ". This file has version: " + schemaVersion);
            }

            // Properties absent from the JSON, such as skipped null parts, keep their default
            // values in the new object.
            return JsonConvert.DeserializeObject<Solution>(jsonString);
        }

        /// <summary>
        /// The ToleranceEquals
        /// </summary>
        /// <param name="another">Another<see cref="IComparableWithinTolerance"/></param>
        /// <returns>The <see cref="bool"/></returns>
        public bool ToleranceEquals(IComparableWithinTolerance another)
        {
            // Null or any other implementation gives false. A Solution goes to the private
            // overload, which also requires equal Guids.
            return another is Solution s && ToleranceEquals(s);
        }

        /// <summary>
        /// The ToProperties
        /// </summary>
        /// <returns>The <see cref="Dictionary{string, string}"/></returns>
        public Dictionary<string, string> ToProperties()
        {
            // Joins the project data properties with the flattened merged result.
            // Input.ProjectData and PhysicalModel must therefore both be set, and key clashes are
            // settled by TextTools.Merge.
            var dictionaryInput = Input.ProjectData.ToProperties();
            var dictionaryResult = ToResult().ToProperties();
            var dictionaryTotal = TextTools.Merge(new List<Dictionary<string, string>>() { dictionaryInput, dictionaryResult });
            return dictionaryTotal;
        }

        /// <summary>
        /// The ToResult
        /// </summary>
        /// <returns>The <see cref="Result"/></returns>
        public Result ToResult()
        {
            // Gathers one Result for the building masses as a group, one for the space masses as a
            // group evaluated against Input, then one per result model, and merges them. A null
            // mass list or a null ResultModels skips that source.
            var results = new List<Result>();
            if (PhysicalModel.BuildingMasses != null)
            {
                var buildingMassesGroup = new BuildingMassesGroup(PhysicalModel.BuildingMasses);
                results.Add(buildingMassesGroup.ToResult());
            }
            if (PhysicalModel.SpaceMasses != null)
            {
                var spaceMassesGroup = new SpaceMassesGroup(PhysicalModel.SpaceMasses);
                results.Add(spaceMassesGroup.ToResult(Input));
            }
            if (ResultModels != null)
            {
                foreach (var resultModel in ResultModels)
                {
                    results.Add(resultModel.ToResult());
                }
            }
            var result = Result.Merge(results);
            return result;
        }

        /// <summary>
        /// The ToCardResult
        /// </summary>
        /// <returns>The <see cref="Result"/></returns>
        public Result ToCardResult()
        {
            // Starts from the three project area totals, keyed by ToClassAndOutputKey just like
            // the rows of GetAreasTable.
            var factorsCalculated = new SortedDictionary<string, double>
            {
                [this.ToClassAndOutputKey(nameof(Solution.GetFlatsAreaWithRatio))] = GetFlatsAreaWithRatio(),
                [this.ToClassAndOutputKey(nameof(Solution.GetTotalFloorArea))] = GetTotalFloorArea(),
                [this.ToClassAndOutputKey(nameof(Solution.GetTotalBuildingArea))] = GetTotalBuildingArea(),
            };
            // Analysis factors are added only when result models exist. SortedDictionary.Add
            // throws on a key already present, so no analysis factor may reuse one of the three
            // area keys or repeat another factor's key.
            if (ResultModels != null)
            {
                foreach (var factor in GetResultFromAnalyses().Factors)
                {
                    factorsCalculated.Add(factor.Key, factor.Value);
                }
            }
            // The card result carries the solution Name, which may be null.
            var result = new Result(factorsCalculated, Name);
            return result;
        }

        /// <summary>
        /// The GetFloorAreaRatioAboveGround
        /// </summary>
        /// <param name="checkZone">The <see cref="CheckZone"/></param>
        /// <returns>The <see cref="double"/></returns>
        public double GetFloorAreaRatioAboveGround(CheckZone checkZone, out double utilization)
        {
            // Both the ratio and its limit check use only the building masses HierarchyTools finds
            // under the check zone, measured over the zone's area on the XY plane.
            var buildingMassesGroup = new BuildingMassesGroup(HierarchyTools.GetAllChildren<BuildingMass>(checkZone, this));
            var floorAreaRatioAboveGround = buildingMassesGroup.GetFloorAreaRatio(checkZone.GetAreaOnXY());
            // Utilization is the ratio over the zone's allowed maximum: a ratio of 1.8 against a
            // maximum of 2.4 gives 0.75, and any value above 1 exceeds the limit. Being doubles, a
            // zero maximum yields infinity or NaN rather than an exception.
            utilization = floorAreaRatioAboveGround / checkZone.MaxFloorAreaRatioAboveGround;
            return floorAreaRatioAboveGround;
        }

        /// <summary>
        /// The GetBuildingCoverageRatio
        /// </summary>
        /// <param name="checkZone">The <see cref="CheckZone"/></param>
        /// <returns>The <see cref="double"/></returns>
        public double GetBuildingCoverageRatio(CheckZone checkZone, out double utilization)
        {
            var buildingMassesGroup = new BuildingMassesGroup(HierarchyTools.GetAllChildren<BuildingMass>(checkZone, this));
            var buildingCoverageRatio = buildingMassesGroup.GetBuildingCoverageRatio(checkZone.GetAreaOnXY());
            // Uses the same scheme as the floor area ratio: a coverage of 0.3 with
            // MaxBuildingCoverageRatio 0.4 yields 0.75.
            utilization = buildingCoverageRatio / checkZone.MaxBuildingCoverageRatio;
            return buildingCoverageRatio;
        }

        /// <summary>
        /// The GetStructure
        /// </summary>
        /// <param name="buildingZone">The <see cref="BuildingZone"/></param>
        /// <returns>The <see cref="Structure"/></returns>
        public Structure GetStructure(BuildingZone buildingZone)
        {
            // Builds the structure from the space masses found under one building zone. The
            // check-zone overload collects them under a check zone instead.
            var spaceMassesGroup = new SpaceMassesGroup(HierarchyTools.GetAllChildren<SpaceMass>(buildingZone, this));
            return spaceMassesGroup.GetStructure();
        }

        /// <summary>
        /// The GetStructure
        /// </summary>
        /// <param name="checkZone">The <see cref="CheckZone"/></param>
        /// <returns>The <see cref="Structure"/></returns>
        public Structure GetStructure(CheckZone checkZone)
        {
            var spaceMassesGroup = new SpaceMassesGroup(HierarchyTools.GetAllChildren<SpaceMass>(checkZone, this));
            return spaceMassesGroup.GetStructure();
        }

        /// <summary>
        /// The GetStructure
        /// </summary>
        /// <returns>The <see cref="Structure"/></returns>
        public Structure GetStructure()
        {
            // Uses every space mass in PhysicalModel, whatever zone it lies in. This feeds the
            // flat structure section of the report and GetAllOutputTables.
            var spaceMassesGroup = new SpaceMassesGroup(PhysicalModel.SpaceMasses);
            return spaceMassesGroup.GetStructure();
        }

        /// <summary>
        /// The GetFlatsAreaWithRatio
        /// </summary>
        /// <returns>The <see cref="double"/></returns>
        public double GetFlatsAreaWithRatio()
        {
            var spaceMassesGroup = new SpaceMassesGroup(PhysicalModel.SpaceMasses);
            // Applies the project-wide FlatsAreaRatio from Input.ProjectData, so Input and its
            // ProjectData must be set.
            return spaceMassesGroup.GetFlatsArea(Input.ProjectData.FlatsAreaRatio);
        }

        /// <summary>
        /// The GetFlatsAreaWithRatio
        /// </summary>
        /// <param name="checkZone">The <see cref="CheckZone"/></param>
        /// <returns>The <see cref="double"/></returns>
        public double GetFlatsAreaWithRatio(CheckZone checkZone)
        {
            // Counts only the space masses under the check zone, but with the same project-wide
            // ratio as the total.
            var spaceMassesGroup = new SpaceMassesGroup(HierarchyTools.GetAllChildren<SpaceMass>(checkZone, this));
            return spaceMassesGroup.GetFlatsArea(Input.ProjectData.FlatsAreaRatio);
        }

        /// <summary>
        /// The GetTotalFloorArea
        /// </summary>
        /// <returns>The <see cref="double"/></returns>
        public double GetTotalFloorArea()
        {
            // This total and GetTotalBuildingArea both use every building mass in PhysicalModel,
            // not only those inside check zones.
            var buildingMassesGroup = new BuildingMassesGroup(PhysicalModel.BuildingMasses);
            return buildingMassesGroup.GetTotalFloorArea();
        }

        /// <summary>
        /// The GetTotalBuildingArea
        /// </summary>
        /// <returns>The <see cref="double"/></returns>
        public double GetTotalBuildingArea()
        {
            var buildingMassesGroup = new BuildingMassesGroup(PhysicalModel.BuildingMasses);
            return buildingMassesGroup.GetTotalBuildingArea();
        }

        /// <summary>
        /// The GetResultFromAnalyses
        /// </summary>
        /// <returns>The <see cref="Result"/></returns>
        public Result GetResultFromAnalyses()
        {
            // Expects ResultModels to be non-null, which ToCardResult checks before calling. An
            // empty list is handed to Result.Merge as it is.
            var results = new List<Result>();
            foreach (var resultModel in ResultModels)
            {
                results.Add(resultModel.ToResult());
            }
            var result = Result.Merge(results);
            return result;
        }
        /// <summary>
        /// Parking places for one building zone: the zone's flat structure is combined with its
        /// ParkingMultiplier through the * operator, summed, then AdditionalPlaces is added. If the
        /// combined values sum to 40 and AdditionalPlaces is 5, the zone needs 45 places.
        /// </summary>
        public int GetNumberOfParkingPlacesRequired(BuildingZone buildingZone)
        {
            var multiplier = GetStructure(buildingZone) * buildingZone.ParkingMultiplier;
            return multiplier.Sum() + buildingZone.ParkingMultiplier.AdditionalPlaces;
        }

        public int GetNumberOfParkingPlacesRequired(CheckZone checkZone)
        {
            // Totals over the building zones found under the check zone. Each zone's structure is
            // rebuilt on every call.
            var buildingZonesList = HierarchyTools.GetAllChildren<BuildingZone>(checkZone, this);
            var sum = 0;
            foreach (var buildingZone in buildingZonesList)
            {
                sum += GetNumberOfParkingPlacesRequired(buildingZone);
            }

            return sum;
        }

        public int GetNumberOfParkingPlacesRequired()
        {
            var sum = 0;
            // The project total runs over Input.InputModel.BuildingZones directly, so it also
            // counts zones that lie under no check zone. BuildingZones must be non-null.
            foreach (var buildingZone in Input.InputModel.BuildingZones)
            {
                sum += GetNumberOfParkingPlacesRequired(buildingZone);
            }

            return sum;
        }

        public double GetParkingAreaRequired(BuildingZone buildingZone)
        {
            // Area is the whole number of places times the zone's area per place: 45 places at 25
            // m2 give 1125 m2.
            double requiredArea =
                GetNumberOfParkingPlacesRequired(buildingZone) * buildingZone.ParkingMultiplier.AreaOfOneParkingPlace;
            return requiredArea;
        }

        public double GetParkingAreaRequired(CheckZone checkZone)
        {
            // Sums zone by zone, so building zones with different areas per place each keep their
            // own factor.
            var buildingZonesList = HierarchyTools.GetAllChildren<BuildingZone>(checkZone, this);
            double sum = 0;
            foreach (var buildingZone in buildingZonesList)
            {
                sum += GetParkingAreaRequired(buildingZone);
            }

            return sum;
        }

        public double GetParkingAreaRequired()
        {
            double sum = 0;
            // Like the project-wide place count, this loops over every listed building zone,
            // whether or not it lies under a check zone.
            foreach (var buildingZone in Input.InputModel.BuildingZones)
            {
                sum += GetParkingAreaRequired(buildingZone);
            }

            return sum;
        }

        public int GetNumberOfParkingLevelsRequired(BuildingZone buildingZone)
        {
            // Levels are the required parking area over the zone's footprint, rounded up: 1125 m2
            // over a 500 m2 zone is 2.25, giving 3 levels.
            var requiredArea = GetParkingAreaRequired(buildingZone);
            double numberOfLevels = requiredArea / buildingZone.GetAreaOnXY();
            return (int) Math.Ceiling(numberOfLevels);
        }

        /// <summary>
        /// The GetTotalFloorArea
        /// </summary>
        /// <param name="checkZone">The <see cref="CheckZone"/></param>
        /// <returns>The <see cref="double"/></returns>
        public double GetTotalFloorArea(CheckZone checkZone)
        {
            // Counts the floor area of only the building masses found under the check zone. The
            // parameterless overload covers all of them.
            var buildingMassesGroup = new BuildingMassesGroup(HierarchyTools.GetAllChildren<BuildingMass>(checkZone, this));
            return buildingMassesGroup.GetTotalFloorArea();
        }
        
        /// <summary>
        /// The GetFloorAreaRatioUnderground
        /// </summary>
        /// <param name="checkZone">The <see cref="CheckZone"/></param>
        /// <returns>The <see cref="double"/></returns>
        public double GetFloorAreaRatioUnderground(CheckZone checkZone, out double utilization)
        {
            // The underground ratio is not measured from modelled geometry. It is the parking area
            // the zone's building zones require over the check zone's XY area: 3000 m2 of parking
            // on 2000 m2 gives 1.5, and with a maximum of 2.0 the utilization is 0.75.
            var floorAreaRatioUnderground = GetParkingAreaRequired(checkZone) / checkZone.GetAreaOnXY();
            utilization = floorAreaRatioUnderground / checkZone.MaxFloorAreaRatioUnderground;
            return floorAreaRatioUnderground;
        }


        /// <summary>
        /// The GetCalculatedPropertiesFor
        /// </summary>
        /// <param name="checkZone">The <see cref="CheckZone"/></param>
        /// <returns>The <see cref="Dictionary{string, string}"/></returns>
        public Dictionary<string, string> GetCalculatedPropertiesFor(CheckZone checkZone)
        {
            // Computes each ratio once together with its utilization. Keys are the class name, an
            // underscore and the method name, with "Utilization" appended for the second value of
            // each pair.
            var value1 = GetBuildingCoverageRatio(checkZone, out var utilization1);
            var value2 = GetFloorAreaRatioAboveGround(checkZone, out var utilization2);
            var value3 = GetFloorAreaRatioUnderground(checkZone, out var utilization3);

            // Values are stored as strings from ToStringReport, so callers of this dictionary
            // receive formatted text rather than numbers.
            var properties = new Dictionary<string, string>()
            {
                [nameof(CheckZone) + "_GetAreaOnXY"] = checkZone.GetAreaOnXY().ToStringReport(),
                [nameof(CheckZone) + "_" + nameof(GetBuildingCoverageRatio)] = value1.ToStringReport(),
                [nameof(CheckZone) + "_" + nameof(GetBuildingCoverageRatio) + "Utilization"] = utilization1.ToStringReport(),
                [nameof(CheckZone) + "_" + nameof(GetFloorAreaRatioAboveGround)] = value2.ToStringReport(),
                [nameof(CheckZone) + "_" + nameof(GetFloorAreaRatioAboveGround) + "Utilization"] = utilization2.ToStringReport(),
                [nameof(CheckZone) + "_" + nameof(GetFloorAreaRatioUnderground)] = value3.ToStringReport(),
                [nameof(CheckZone) + "_" + nameof(GetFloorAreaRatioUnderground) + "Utilization"] = utilization3.ToStringReport()
            };
            return properties;
        }

        /// <summary>
        /// The GetCalculatedPropertiesFor
        /// </summary>
        /// <param name="buildingZone">The <see cref="BuildingZone"/></param>
        /// <returns>The <see cref="Dictionary{string, string}"/></returns>
        public Dictionary<string, string> GetCalculatedPropertiesFor(BuildingZone buildingZone)
        {
            // Structure ratios of the zone's space masses are copied with a suffix, so a ratio key
            // K appears as K_Calculated.
            var structure = GetStructure(buildingZone);
            var structureRatio = structure.ToStructureRatio();
            var propertiesStructureRatio = structureRatio.ToProperties();
            var calculatedProperties = new Dictionary<string, string>();
            foreach (var property in propertiesStructureRatio)
            {
                calculatedProperties.Add(property.Key + "_Calculated", property.Value);
            }
            var value1 = GetParkingAreaRequired(buildingZone);
            var value2 = GetNumberOfParkingLevelsRequired(buildingZone);
            var properties = new Dictionary<string, string>()
            {
                [nameof(BuildingZone) + "_GetAreaOnXY"] = buildingZone.GetAreaOnXY().ToStringReport(),
                [nameof(BuildingZone) + "_" + nameof(GetParkingAreaRequired)] = value1.ToStringReport(),
                [nameof(BuildingZone) + "_" + nameof(GetNumberOfParkingLevelsRequired)] = value2.ToString(),
            };
            // The fixed properties come first in the list handed to TextTools.Merge, followed by
            // the calculated ratios.
            var propertiesTotal = TextTools.Merge(new List<Dictionary<string, string>>() { properties, calculatedProperties });
            return propertiesTotal;
        }

        /// <summary>
        /// The GetAllOutputTables
        /// </summary>
        /// <returns>The <see cref="List{ValueTuple{string, DataTable}}"/></returns>
        public List<(string, DataTable)> GetAllOutputTables()
        {
            // Titles here are fixed English and are not translated. Project tables come first,
            // then one table per check zone in list order. ResultModels, PhysicalModel and
            // Input.InputModel.CheckZones are all read without a guard, so each must be set.
            var valuesToReturn = new List<(string, DataTable)>()
            {
                ("Result Models", GetResultModelsTable()),
                ("Areas", GetAreasTable()),
                ("Flat structure", GetStructure().GetTable()),
            };

            foreach (var checkZone in Input.InputModel.CheckZones)
            {
                valuesToReturn.Add(("Check Zone " + checkZone.Name, GetCheckZoneTable(checkZone)));
            }

            return valuesToReturn;
        }
        /// <summary>
        /// Builds one row per result model with its accepted, rejected and unknown conclusion
        /// counts and its pass rate scaled by 100, so 0.75 becomes 75. Column names built with
        /// nameof equal the literal names added here, which the row indexers rely on.
        /// </summary>
        public DataTable GetResultModelsTable()
        {
            var resultModelsTable = new DataTable();
            resultModelsTable.Columns.Add("ResultModel_NameOfAnalysisUsed", typeof(string));
            resultModelsTable.Columns.Add("ResultModel_AcceptedCount", typeof(int));
            resultModelsTable.Columns.Add("ResultModel_RejectedCount", typeof(int));
            resultModelsTable.Columns.Add("ResultModel_UnknownCount", typeof(int));
            resultModelsTable.Columns.Add("ResultModel_HowManyPassed", typeof(double));

            foreach (var resultModel in ResultModels)
            {
                var (acceptedCount, rejectedCount, unknownCount) = resultModel.SumResultConclusions();
                var resultModelRow = resultModelsTable.NewRow();
                resultModelRow[nameof(ResultModel) + "_" + nameof(ResultModel.NameOfAnalysisUsed)] = resultModel.NameOfAnalysisUsed;
                resultModelRow["ResultModel_AcceptedCount"] = acceptedCount;
                resultModelRow["ResultModel_RejectedCount"] = rejectedCount;
                resultModelRow["ResultModel_UnknownCount"] = unknownCount;
                resultModelRow[nameof(ResultModel) + "_" + nameof(ResultModel.HowManyPassed)] = resultModel.HowManyPassed() * 100;
                resultModelsTable.Rows.Add(resultModelRow);
            }
            return resultModelsTable;
        }

        /// <summary>
        /// Keeps only the analysis name and the percentage. A third column always holds "%", so the
        /// unit sits next to the number when the table is rendered as a list.
        /// </summary>
        public DataTable GetResultModelsTableSimplified()
        {
            var resultModelsTableSimplified = new DataTable();
            resultModelsTableSimplified.Columns.Add("ResultModel_NameOfAnalysisUsed", typeof(string));
            resultModelsTableSimplified.Columns.Add("ResultModel_HowManyPassed", typeof(double));
            resultModelsTableSimplified.Columns.Add("%", typeof(string));

            foreach (var resultModel in ResultModels)
            {
                var resultModelRow = resultModelsTableSimplified.NewRow();
                resultModelRow[nameof(ResultModel) + "_" + nameof(ResultModel.NameOfAnalysisUsed)] = resultModel.NameOfAnalysisUsed;
                resultModelRow[nameof(ResultModel) + "_" + nameof(ResultModel.HowManyPassed)] = resultModel.HowManyPassed() * 100;
                resultModelRow["%"] = "%";
                resultModelsTableSimplified.Rows.Add(resultModelRow);
            }
            return resultModelsTableSimplified;
        }

        /// <summary>
        /// Builds three fixed rows in square metres: total floor area, total building area and
        /// flats area. Their names come from ToClassAndOutputKey, the same keys ToCardResult uses
        /// for its factors.
        /// </summary>
        public DataTable GetAreasTable()
        {
            var areasTable = new DataTable()
            {
                Columns =
                {
                    {"Area_Name", typeof(string)},
                    {"Area_Value", typeof(double)},
                    {"Area_Unit", typeof(string)}
                }
            };

            var rowOut1 = areasTable.NewRow();
            var getTotalFloorAreaKey = this.ToClassAndOutputKey(nameof(Solution.GetTotalFloorArea));
            rowOut1["Area_Name"] = getTotalFloorAreaKey;
            rowOut1["Area_Value"] = GetTotalFloorArea();
            rowOut1["Area_Unit"] = "[m2]";
            areasTable.Rows.Add(rowOut1);

            var rowOut2 = areasTable.NewRow();
            var getTotalBuildingAreaKey = this.ToClassAndOutputKey(nameof(Solution.GetTotalBuildingArea));
            rowOut2["Area_Name"] = getTotalBuildingAreaKey;
            rowOut2["Area_Value"] = GetTotalBuildingArea();
            rowOut2["Area_Unit"] = "[m2]";
            areasTable.Rows.Add(rowOut2);

            var rowOut3 = areasTable.NewRow();
            var getFlatsAreaWithRatioKey = this.ToClassAndOutputKey(nameof(Solution.GetFlatsAreaWithRatio));
            rowOut3["Area_Name"] = getFlatsAreaWithRatioKey;
            rowOut3["Area_Value"] = GetFlatsAreaWithRatio();
            rowOut3["Area_Unit"] = "[m2]";
            areasTable.Rows.Add(rowOut3);

            return areasTable;
        }

        /// <summary>
        /// Builds one summary row per check zone with coverage, both floor area ratios and flats
        /// area. Utilizations are discarded here because GetCheckZoneTable shows them per zone.
        /// </summary>
        public DataTable GetCheckZonesTable()
        {
            var checkZonesTable = new DataTable();
            checkZonesTable.Columns.Add(nameof(CheckZone) + "_" + nameof(CheckZone.Name), typeof(string));
            checkZonesTable.Columns.Add(nameof(CheckZone) + "_" + nameof(GetBuildingCoverageRatio), typeof(double));
            checkZonesTable.Columns.Add(nameof(CheckZone) + "_" + nameof(GetFloorAreaRatioAboveGround), typeof(double));
            checkZonesTable.Columns.Add(nameof(CheckZone) + "_" + nameof(GetFloorAreaRatioUnderground), typeof(double));
            checkZonesTable.Columns.Add(nameof(CheckZone) + "_" + nameof(Solution.GetFlatsAreaWithRatio), typeof(double));
            
            // Requires Input.InputModel.CheckZones to be set; ToMarkdownReport calls this only
            // after checking that the list is non-empty.
            foreach (var checkZone in Input.InputModel.CheckZones)
            {
                var checkZoneRow = checkZonesTable.NewRow();
                checkZoneRow[nameof(CheckZone) + "_" + nameof(CheckZone.Name)] = checkZone.Name;
                checkZoneRow[nameof(CheckZone) + "_" + nameof(GetBuildingCoverageRatio)] = GetBuildingCoverageRatio(checkZone, out _);
                checkZoneRow[nameof(CheckZone) + "_" + nameof(GetFloorAreaRatioAboveGround)] = GetFloorAreaRatioAboveGround(checkZone, out _);
                checkZoneRow[nameof(CheckZone) + "_" + nameof(GetFloorAreaRatioUnderground)] = GetFloorAreaRatioUnderground(checkZone, out _);
                checkZoneRow[nameof(CheckZone) + "_" + nameof(Solution.GetFlatsAreaWithRatio)] = GetFlatsAreaWithRatio(checkZone);

                checkZonesTable.Rows.Add(checkZoneRow);
            }

            return checkZonesTable;
        }


        /// <summary>
        /// The GetCheckZoneTable
        /// </summary>
        /// <param name="checkZone">The <see cref="CheckZone"/></param>
        /// <returns>The <see cref="DataTable"/></returns>
        public DataTable GetCheckZoneTable(CheckZone checkZone)
        {
            // Builds three rows, one per limit, each with value, allowed maximum and utilization
            // (value over maximum), in the order coverage, floor area ratio above ground,
            // underground.
            var checkZoneTable = new DataTable()
            {
                Columns =
                {
                    {"CheckZone_Parameter", typeof(string)},
                    {"CheckZone_Value", typeof(double)},
                    {"CheckZone_MaxValue", typeof(double)},
                    {"CheckZone_Utilization", typeof(double)}
                }
            };

            var value1 = GetBuildingCoverageRatio(checkZone, out var utilization1);
            var rowOut1 = checkZoneTable.NewRow();
            rowOut1["CheckZone_Parameter"] = nameof(CheckZone) + "_" + nameof(GetBuildingCoverageRatio);
            rowOut1["CheckZone_Value"] = value1;
            rowOut1["CheckZone_MaxValue"] = checkZone.MaxBuildingCoverageRatio;
            rowOut1["CheckZone_Utilization"] = utilization1;
            checkZoneTable.Rows.Add(rowOut1);

            var value2 = GetFloorAreaRatioAboveGround(checkZone, out var utilization2);
            var rowOut2 = checkZoneTable.NewRow();
            rowOut2["CheckZone_Parameter"] = nameof(CheckZone) + "_" + nameof(GetFloorAreaRatioAboveGround);
            rowOut2["CheckZone_Value"] = value2;
            rowOut2["CheckZone_MaxValue"] = checkZone.MaxFloorAreaRatioAboveGround;
            rowOut2["CheckZone_Utilization"] = utilization2;
            checkZoneTable.Rows.Add(rowOut2);

            var value3 = GetFloorAreaRatioUnderground(checkZone, out var utilization3);

            var rowOut3 = checkZoneTable.NewRow();
            rowOut3["CheckZone_Parameter"] = nameof(CheckZone) + "_" + nameof(GetFloorAreaRatioUnderground);
            rowOut3["CheckZone_Value"] = value3;
            rowOut3["CheckZone_MaxValue"] = checkZone.MaxFloorAreaRatioUnderground;
            rowOut3["CheckZone_Utilization"] = utilization3;
            checkZoneTable.Rows.Add(rowOut3);

            return checkZoneTable;
        }

        /// <summary>
        /// Builds the area list for one check zone: flats area with the project ratio, and total
        /// floor area of the masses under the zone. Keys are "CheckZone_" plus the method name
        /// rather than ToClassAndOutputKey output, so they differ from the project-level area keys.
        /// </summary>
        public DataTable GetCheckZoneListTable(CheckZone checkZone)
        {
            var checkZoneListTable = new DataTable()
            {
                Columns =
                {
                    {"Area_Name", typeof(string)},
                    {"Area_Value", typeof(double)},
                    {"Area_Unit", typeof(string)}
                }
            };


            var rowOut1 = checkZoneListTable.NewRow();
            var getFlatsAreaWithRatioKey = nameof(CheckZone) + "_" + nameof(Solution.GetFlatsAreaWithRatio);
            rowOut1["Area_Name"] = getFlatsAreaWithRatioKey;
            rowOut1["Area_Value"] = GetFlatsAreaWithRatio(checkZone);
            rowOut1["Area_Unit"] = "[m2]";
            checkZoneListTable.Rows.Add(rowOut1);

            var rowOut2 = checkZoneListTable.NewRow();
            var getTotalFloorAreaKey = nameof(CheckZone) + "_" + nameof(Solution.GetTotalFloorArea);
            rowOut2["Area_Name"] = getTotalFloorAreaKey;
            rowOut2["Area_Value"] = GetTotalFloorArea(checkZone);
            rowOut2["Area_Unit"] = "[m2]";
            checkZoneListTable.Rows.Add(rowOut2);

            return checkZoneListTable;
        }

        /// <summary>
        /// The ToHierarchyElements
        /// </summary>
        /// <returns>The <see cref="List{IHierarchyElement}"/></returns>
        public List<IHierarchyElement> ToHierarchyElements()
        {
            // Collects elements in a fixed order: input model, physical model, each analytic
            // model, each result model. Null parts are skipped, so a solution from
            // CloneWithEmptyOutputs yields only its input-model elements.
            var hierarchyElements = new List<IHierarchyElement>();
            if (Input != null && Input.InputModel != null)
                hierarchyElements.AddRange(Input.InputModel.ToHierarchyElements());
            if (PhysicalModel != null)
                hierarchyElements.AddRange(PhysicalModel.ToHierarchyElements());
            if (AnalyticModels != null)
            {
                foreach (var analyticModel in AnalyticModels)
                {
                    hierarchyElements.AddRange(analyticModel.ToHierarchyElements());
                }
            }

            if (ResultModels != null)
            {
                foreach (var resultModel in ResultModels)
                {
                    hierarchyElements.AddRange(resultModel.ToHierarchyElements());
                }
            }

            return hierarchyElements;
        }

        /// <summary>
        /// The ToHierarchyGraph
        /// </summary>
        /// <returns>The <see cref="Graph{IHierarchyElement, object}"/></returns>
        public Graph<IHierarchyElement, object> ToHierarchyGraph()
        {
            // Nothing is cached, so the graph is rebuilt from the current models on every call.
            return HierarchyTools.ToGraph(this.ToHierarchyElements());
        }

        /// <summary>
        /// The ToElementScene
        /// </summary>
        /// <returns>The <see cref="ElementScene"/></returns>
        public ElementScene ToElementScene()
        {
            // Puts input-model and physical-model elements into one scene with the solution's
            // properties, then adds per-zone figures and filters the scene. ToProperties reads
            // Input.ProjectData and PhysicalModel, so these must be present even though the
            // element lists are guarded.
            var elements = new List<Element>();
            if (Input != null && Input.InputModel != null)
            {
                var elementsInput = Input.InputModel.ToElements();
                elements.AddRange(elementsInput);
            }
            if (PhysicalModel != null)
            {
                var elementsPhysical = PhysicalModel.ToElements();
                elements.AddRange(elementsPhysical);
            }

            var properties = this.ToProperties();
            var elementScene = new ElementScene(elements, properties);
            return GetPreprocessedElementScene(elementScene);
        }

        /// <summary>
        /// The ToAnalyticModel
        /// </summary>
        /// <returns>The <see cref="AnalyticModel"/></returns>
        public AnalyticModel ToAnalyticModel()
        {
            // An analytic model is built only when neighbour samples exist; otherwise the method
            // returns null, which callers must handle. Input.InputModel itself must be set.
            if (Input.InputModel.NeighbourSamples != null && Input.InputModel.NeighbourSamples.Count > 0)
            {
                var analyticElements = new List<AnalyticElement>();
                foreach (var neighbourSample in Input.InputModel.NeighbourSamples)
                {
                    analyticElements.Add(neighbourSample.ToAnalyticElement());
                }

                // Render meshes are added in order: terrain, then each surrounding, both through
                // Mesh.Clone, then each building mass through ToRenderMesh.
                var renderMeshes = new List<Mesh>();
                if (Input.InputModel.Terrain != null)
                {
                    renderMeshes.Add(Input.InputModel.Terrain.Mesh.Clone());
                }
                if (Input.InputModel.Surroundings != null)
                {
                    foreach (var surrounding in Input.InputModel.Surroundings)
                    {
                        renderMeshes.Add(surrounding.Mesh.Clone());
                    }
                }
                if (PhysicalModel != null && PhysicalModel.BuildingMasses != null)
                {
                    foreach (var building in PhysicalModel.BuildingMasses)
                    {
                        renderMeshes.Add(building.ToRenderMesh());
                    }
                }
                var analyticModel = new AnalyticModel(analyticElements, renderMeshes);
                return analyticModel;
            }

            return null;
        }

        /// <summary>
        /// Places every building mass on the terrain with offset 0.0 and the Average method, moving
        /// it through HierarchyTools.MoveWithChildren. Nothing happens unless terrain and building
        /// masses both exist. Masses are handled one at a time in list order.
        /// </summary>
        public void SetOnTerrain()
        {
            if (Input != null && Input.InputModel != null && Input.InputModel.Terrain != null
                && PhysicalModel != null && PhysicalModel.BuildingMasses != null)
            {
                foreach (var buildingMass in PhysicalModel.BuildingMasses)
                {
                    var vectorToMoveOnTerrain =
                        buildingMass.GetVectorToMoveOnTerrain(Input.InputModel.Terrain, 
                        0.0, MoveOnTerrainMethod.Average);
                    HierarchyTools.MoveWithChildren(buildingMass, this, vectorToMoveOnTerrain);
                }
            }
        }
        /// <summary>
        /// Appends calculated properties to the check zones and building zones and filters the scene
        /// </summary>
        private ElementScene GetPreprocessedElementScene(ElementScene elementScene)
        {
            // Calculated properties are added only when both mass lists are non-empty and the
            // input model exists, since every per-zone figure reads them. The filter at the end
            // runs either way.
            if (PhysicalModel != null && PhysicalModel.BuildingMasses != null && PhysicalModel.SpaceMasses != null
                && Input != null && Input.InputModel != null
                && PhysicalModel.BuildingMasses.Count > 0 && PhysicalModel.SpaceMasses.Count > 0)
            {
                if (Input.InputModel.CheckZones != null)
                {
                    foreach (var checkZone in Input.InputModel.CheckZones)
                    {
                        var calculatedPropertiesFor = GetCalculatedPropertiesFor(checkZone);

                        // Properties are attached to the scene element that carries the zone's
                        // Guid.
                        elementScene.AppendPropertiesToElement(checkZone.Guid, calculatedPropertiesFor);
                    }
                }
                if (Input.InputModel.BuildingZones != null)
                {
                    foreach (var buildingZone in Input.InputModel.BuildingZones)
                    {
                        var calculatedPropertiesFor = GetCalculatedPropertiesFor(buildingZone);

                        elementScene.AppendPropertiesToElement(buildingZone.Guid, calculatedPropertiesFor);
                    }
                }
            }
            // Filters the scene by the seven type names listed; the set is built fresh on each
            // call.
            return elementScene.GetFiltered(new HashSet<string> { "CheckZone", "BuildingZone", "ExcludedZone", "BuildingLine", "Terrain", "Surrounding", "SpaceMass" });
        }
        #endregion

        /// <summary>
        /// Compares every part except Guid, stopping at the first difference, in the order name,
        /// input, physical model, analytic models, result models, data. another must not be null.
        /// </summary>
        public bool ToleranceEqualsWithoutGuid(Solution another)
        {
            if (!AreBothNamesSame(Name, another.Name)) return false;
            if (!AreBothInputsSameWithinTolerance(Input, another.Input)) return false;
            if (!AreBothPhysicalModelsSameWithinTolerance(PhysicalModel, another.PhysicalModel)) return false;
            if (!AreAllAnalyticModelsSameWithinTolerance(AnalyticModels, another.AnalyticModels)) return false;
            if (!AreAllResultModelsSameWithinTolerance(ResultModels, another.ResultModels)) return false;
            if (!AreBothDataSame(Data, another.Data)) return false;
            return true;
        }

        private bool ToleranceEquals(Solution another)
        {
            // Guid is checked first, so two clones made with createNewGuid true never match here
            // even when all their content does.
            if (Guid != another.Guid) return false;
            return ToleranceEqualsWithoutGuid(another);
        }

        #region FastMethod
        /// <summary>
        /// Every helper below follows one rule: two nulls are equal, exactly one null is unequal,
        /// and otherwise the values decide. Names use string.Equals, an ordinal, case-sensitive
        /// comparison, so "A" and "a" differ.
        /// </summary>
        private bool AreBothNamesSame(string a, string b)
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
            else
            {
                if (b == null)
                {
                    return false;
                }
                else
                {
                    if (!a.Equals(b))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Once both inputs are present, Input.ToleranceEquals decides.
        /// </summary>
        private bool AreBothInputsSameWithinTolerance(Input a, Input b)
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
            else
            {
                if (b == null)
                {
                    return false;
                }
                else
                {
                    if (!a.ToleranceEquals(b))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Once both physical models are present, PhysicalModel.ToleranceEquals decides.
        /// </summary>
        private bool AreBothPhysicalModelsSameWithinTolerance(PhysicalModel a, PhysicalModel b)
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
            else
            {
                if (b == null)
                {
                    return false;
                }
                else
                {
                    if (!a.ToleranceEquals(b))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Lists must have the same length and match element by element at the same index. The same
        /// models in another order count as different, and two empty lists are equal.
        /// </summary>
        private bool AreAllAnalyticModelsSameWithinTolerance(List<AnalyticModel> a, List<AnalyticModel> b)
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
            else
            {
                if (b == null)
                {
                    return false;
                }
                else
                {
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
                }
            }
            return true;
        }
        /// <summary>
        /// Uses the same positional rule as for analytic models, with each pair compared by
        /// ResultModel.ToleranceEquals.
        /// </summary>
        private bool AreAllResultModelsSameWithinTolerance(List<ResultModel> a, List<ResultModel> b)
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
            else
            {
                if (b == null)
                {
                    return false;
                }
                else
                {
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
                }
            }
            return true;
        }
        /// <summary>
        /// Once both dictionaries exist, the CheckEquality extension decides, not a tolerance
        /// comparison.
        /// </summary>
        private bool AreBothDataSame(Dictionary<string, string> a, Dictionary<string, string> b)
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
            else
            {
                if (b == null)
                {
                    return false;
                }
                else
                {
                    if (!a.CheckEquality(b))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        #endregion
    }
}
