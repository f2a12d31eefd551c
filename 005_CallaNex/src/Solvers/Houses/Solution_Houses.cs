using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics;
using NextDesignerMathematics.Data;
using Clipper1 = ClipperLib.Clipper;
using CallaNex.Solvers.Houses;
using NextDesignerElements;

using Newtonsoft.Json.Linq;
using System.IO;

namespace CallaNex.Solvers.Houses
{
    /// <summary>
    /// Container class for the Houses solution with all generated house parcels, streets, and 3D models
    /// </summary>
    public class Solution_Houses : IElementSceneConvertable
    {
        #region JSON-serializable properties

        /// <summary>
        /// Base zone object with boundary and additional properties
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public BuildingZone BaseZone { get; set; }

        /// <summary>
        /// Existing access roads that houses should have frontage to
        /// </summary>
        public List<Polyline> AccessRoads { get; set; } = new List<Polyline>();

        /// <summary>
        /// Typical width of a house plot
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [System.ComponentModel.DefaultValue(10.0d)]
        public double HouseSize { get; set; } = 10.0d;

        /// <summary>
        /// The limit of the size of a parcel
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public IntervalInt1D ParcelSizeLimits { get; set; } = new IntervalInt1D(700, 1000);

        /// <summary>
        /// Minimum distance from house to parcel border
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [System.ComponentModel.DefaultValue(4.0d)]
        public double MinimumDistanceHouseToParcelBorder { get; set; } = 4.0d;

        /// <summary>
        /// Final generated contents - result after all transformations
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public HousesGeneratedContents Generated { get; private set; } = new HousesGeneratedContents();

        /// <summary>
        /// Metadata for solution tracking
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, string> Data { get; private set; } = new Dictionary<string, string>();

        /// <summary>
        /// Unique identifier of this solution
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Guid Guid { get; set; } = Guid.NewGuid();

        #endregion

        #region Constructors

        public Solution_Houses()
        {
            // The parameterless constructor starts from the default zone rather than null, so a
            // new solution is usable before any input is set.
            BaseZone = BuildingZone.GetDefault();
            AccessRoads = new List<Polyline>();
            Generated = new HousesGeneratedContents();
            Data = new Dictionary<string, string>();
        }

        public Solution_Houses(BuildingZone originalZone, List<Polyline> existingStreets)
        {
            // BaseZone is stored by reference, not cloned, so later changes to the caller's zone
            // show up here.
            BaseZone = originalZone;
            // A null street list becomes an empty one, so AccessRoads is never null after this
            // constructor.
            AccessRoads = existingStreets ?? new List<Polyline>();
        }

        /// <summary>
        /// Newtonsoft.Json uses this constructor when deserializing. Properties that are not
        /// constructor parameters, such as Generated, Data and Guid, are filled in afterwards.
        /// </summary>
        [JsonConstructor]
        public Solution_Houses(BuildingZone originalZone,
            List<Polyline> existingStreets,
            double houseSize,
            IntervalInt1D? parcelSizeLimits,
            double minimumDistanceHouseToParcelBorder) : this(originalZone, existingStreets)
        {
            HouseSize = houseSize;
            // A missing interval falls back to the same 700 to 1000 default as the property
            // initializer.
            ParcelSizeLimits = parcelSizeLimits ?? new IntervalInt1D(700, 1000);
            MinimumDistanceHouseToParcelBorder = minimumDistanceHouseToParcelBorder;
        }

        /// <summary>
        /// Copy constructor with configurable deep cloning
        /// </summary>
        /// <param name="other">Object to copy</param>
        /// <param name="createEmpty">Whether to create an empty result structure</param>
        /// <param name="newGuid">Whether to generate a new GUID for this object</param>
        public Solution_Houses(Solution_Houses other, bool createEmpty = false, bool newGuid = false)
        {
            // The zone is cloned with the false flag. Road polylines are cloned one by one, and a
            // null entry in AccessRoads would throw here.
            BaseZone = other.BaseZone?.Clone(false);
            AccessRoads = other.AccessRoads?.Select(s => s.Clone()).ToList();
            HouseSize = other.HouseSize;
            // ParcelSizeLimits is a struct, so assigning it copies the value.
            ParcelSizeLimits = other.ParcelSizeLimits;
            MinimumDistanceHouseToParcelBorder = other.MinimumDistanceHouseToParcelBorder;

            // By default the copy keeps the source identity. With newGuid, the Guid created by the
            // property initializer is kept instead.
            if (!newGuid)
            {
                Guid = other.Guid;
            }

            // With createEmpty, Generated and Data stay as the fresh empty instances from the
            // initializers, so only the inputs are carried over.
            if (!createEmpty)
            {
                // This can be null if the source's Generated is null. Data is copied into a new
                // dictionary so the two solutions do not share metadata.
                Generated = other.Generated?.Clone();
                Data = new Dictionary<string, string>(other.Data);
            }
        }

        #endregion

        /// <summary>
        /// Create a complete deep copy of this solution
        /// </summary>
        /// <returns>Deep clone of this object</returns>
        public Solution_Houses Clone()
        {
            return new Solution_Houses(this);
        }

        /// <summary>
        /// Create a copy without generated result (for reuse as input)
        /// </summary>
        /// <returns>Clone without result data</returns>
        public Solution_Houses CloneEmpty(bool newGuid)
        {
            // This gives an input-only copy for another run. Pass newGuid true if the copy must
            // not overwrite the source file when saved.
            return new Solution_Houses(this, true, newGuid);
        }

        /// <summary>
        /// Exports the entire Solution_Houses object as a JSON string
        /// </summary>
        /// <returns>JSON string representation of this object</returns>
        public string ToJson()
        {
            var jsonString = JsonConvert.SerializeObject(this);
            return jsonString;
        }

        /// <summary>
        /// Imports an entire Solution_Houses from JSON string
        /// </summary>
        /// <param name="jsonString">Valid JSON string representing Solution_Houses object</param>
        /// <returns>Deserialized Solution_Houses object</returns>
        /// <exception cref="Exception">If deserialization fails</exception>
        public static Solution_Houses FromJson(string jsonString)
        {
            // Non-object JSON fails here with a parse error before typed deserialization runs.
            JObject.Parse(jsonString);
            var res = JsonConvert.DeserializeObject<Solution_Houses>(jsonString);
            return res;
        }

        /// <summary>
        /// Convert to ElementScene for visualization - includes all generated geometry, visualization elements, and metadata
        /// </summary>
        /// <returns>ElementScene with all housing layout elements and metadata</returns>
        public ElementScene ToElementScene()
        {
            var elements = new List<Element>();

            if (Generated != null)
            {
                // Only generated results are rendered. BaseZone and AccessRoads do not appear in
                // the scene.
                elements.AddRange(Generated.ToRenderElements());
            }

            // Create ElementScene from the generated elements
            var elementScene = new ElementScene(elements);

            // Add statistics
            double totalHousesArea = Generated.HousesOutlines.Sum(h => h.CalculateArea());
            // The count and the total area are taken from the 2D outlines, not the meshes. The
            // area is in squared model units.
            int totalCount = Generated.HousesOutlines.Count;
            // A solution is marked valid as soon as it holds at least one house outline. No other
            // check is made.
            bool isValid = totalCount > 0;

            elementScene.Properties.Add("HousesCount", totalCount.ToString());
            elementScene.Properties.Add("TotalHousesArea", totalHousesArea.ToString());
            elementScene.Properties.Add("IsValidSolution", isValid.ToString());

            return elementScene;
        }

        /// <summary>
        /// Get preprocessed ElementScene filtered to only checker-relevant elements
        /// </summary>
        /// <returns>ElementScene with only checker-relevant elements</returns>
        private ElementScene GetPreprocessedElementScene(ElementScene elementScene)
        {
            // Element types outside this set are dropped, so new checker-relevant categories must
            // be added here.
            var relevantElements = new HashSet<string> {
                "CheckZone", "BuildingZone", "ExcludedZone", "BuildingLine", 
                "Terrain", "Surrounding", "SpaceMass"
            };
            return elementScene.GetFiltered(relevantElements);
        }

        /// <summary>
        /// Save the complete solution – both layout and settings – to file in JSON format
        /// </summary>
        /// <param name="directory">Existing target directory</param>
        /// <returns>The final full file path</returns>
        /// <exception cref="ArgumentException">If directory path is invalid</exception>
        public string SaveToFile(string directory)
        {
            if (string.IsNullOrWhiteSpace(directory))
            {
                throw new ArgumentException("Directory not provided.", nameof(directory));
            }

            // A separator is appended when missing, so "out" and "out" plus a separator give the
            // same file path.
            var finalDirectory = string.Copy(directory);
            if (!finalDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                finalDirectory += Path.DirectorySeparatorChar;
            }

            if (!Directory.Exists(finalDirectory))
            {
                throw new ArgumentException("Directory does not exist – use only existing directories", nameof(directory));
            }

            // The name is an eight-digit yyyyMMdd local date, then a fixed tag, then the Guid.
            // Saving the same solution twice on the same day writes to the same file.
            var stringDate = DateTime.Now.ToString("yyyyMMdd");
            var name = $"{stringDate}_HousesSolution_{Guid}";
            var path = finalDirectory + name + ".json";

            // Append is false, so an existing file with that name is overwritten.
            using (var outFile = new StreamWriter(path, false))
            {
                var content = ToJson();
                outFile.Write(content);
            }

            return path;
        }

        /// <summary>
        /// Read Houses Solution from JSON file
        /// </summary>
        /// <param name="solutionFilePath">Full path to JSON file</param>
        /// <param name="json">Output parameter for JSON content</param>
        /// <returns>Deserialized Solution_Houses object</returns>
        /// <exception cref="ArgumentException">If file path is invalid</exception>
        public static Solution_Houses ReadSolutionFromFile(string solutionFilePath, out string json)
        {
            if (string.IsNullOrWhiteSpace(solutionFilePath))
            {
                throw new ArgumentException("File path not provided.", nameof(solutionFilePath));
            }

            if (!File.Exists(solutionFilePath))
            {
                throw new ArgumentException("File does not exist.", nameof(solutionFilePath));
            }

            // A default solution is built first, but it is replaced on success and never returned
            // on failure.
            var solution = new Solution_Houses();
            json = string.Empty;

            try
            {
                using (StreamReader sr = new StreamReader(solutionFilePath))
                {
                    json = sr.ReadToEnd();
                    solution = Solution_Houses.FromJson(json);
                }
            }
            catch (Exception e)
            {
                // Any read or parse error is rethrown as InvalidOperationException. The message
                // includes the path and the full text of the inner exception.
                throw new InvalidOperationException($"Failed to parse Houses Solution from JSON: {solutionFilePath}\nReason: {e}");
            }

            return solution;
        }
    }
}
