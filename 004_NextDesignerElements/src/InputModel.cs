/*
 * Holds a site model as separate lists of zones, lines, surroundings, symbols and neighbour
 * samples, plus one optional terrain. Every property assignment rechecks that GUIDs are unique
 * across all lists. Most operations first flatten the lists, skipping null ones, either into
 * Element objects (scene bounds and the GUID check) or into IHierarchyElement objects (moving,
 * parent lookup and the hierarchy graph). Models come from JSON or from a DXF file whose layer
 * names pick the element kind, optionally with an Esri terrain. The notification methods compare
 * stored parent GUIDs with element types and XY containment.
 */
using NextDesignerElements.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Interfaces;
using NextDesignerGeometry.Wrappers;
using NextDesignerImportExport;
using NextDesignerImportExport.Wrappers;
using NextDesignerMathematics;
using NextDesignerMathematics.Data;
using NextDesignerMathematics.GraphTheory;
using NextDesignerMathematics.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace NextDesignerElements
{
    /// <summary>
    /// Represents a model that contains all elements
    /// </summary>
    public class InputModel : IComparableWithinTolerance, IHierarchyGraph, IJsonConvertable, IElementSceneConvertable, IClone<InputModel>
    {
        /// <summary>
        /// Backing field. The setter stores the value first and only then validates, so when the
        /// GUID check throws, the new list is still held.
        /// </summary>
        private List<CheckZone> _checkZones;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<CheckZone> CheckZones
        {
            get => _checkZones;
            set
            {
                _checkZones = value;

                // Rebuilds elements from every list, including this new one, and compares their
                // GUIDs. Null lists are skipped, so assigning lists one by one in an object
                // initializer works. Adding items to the list later does not rerun this check.
                if (!AreAllGuidsUnique())
                {
                    throw new ArgumentException("All GUIDs in InputModel should be unique");
                }
            }
        }

        private List<BuildingZone> _buildingZones;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<BuildingZone> BuildingZones
        {
            get => _buildingZones;
            set
            {
                _buildingZones = value;

                if (!AreAllGuidsUnique())
                {
                    throw new ArgumentException("All GUIDs in InputModel should be unique");
                }
            }
        }

        private List<BuildingLine> _buildingLines;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<BuildingLine> BuildingLines
        {
            get => _buildingLines;
            set
            {
                _buildingLines = value;

                if (!AreAllGuidsUnique())
                {
                    throw new ArgumentException("All GUIDs in InputModel should be unique");
                }
            }
        }

        private List<ExcludedZone> _excludedZones;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<ExcludedZone> ExcludedZones
        {
            get => _excludedZones;
            set
            {
                _excludedZones = value;

                if (!AreAllGuidsUnique())
                {
                    throw new ArgumentException("All GUIDs in InputModel should be unique");
                }
            }
        }

        private List<Surrounding> _surroundings;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<Surrounding> Surroundings
        {
            get => _surroundings;
            set
            {
                _surroundings = value;

                if (!AreAllGuidsUnique())
                {
                    throw new ArgumentException("All GUIDs in InputModel should be unique");
                }
            }
        }

        private Terrain _terrain;
        /// <summary>
        /// Mesh representation of the terrain on 2d xy grid
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Terrain Terrain
        {
            get => _terrain;
            set
            {
                // Terrain adds a single element to the GUID check, so its GUID must differ from
                // those of every zone, line, symbol and sample.
                _terrain = value;

                if (!AreAllGuidsUnique())
                {
                    throw new ArgumentException("All GUIDs in InputModel should be unique");
                }
            }
        }

        private List<Symbol> _symbols;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<Symbol> Symbols
        {
            get => _symbols;
            set
            {
                _symbols = value;

                if (!AreAllGuidsUnique())
                {
                    throw new ArgumentException("All GUIDs in InputModel should be unique");
                }
            }
        }

        private List<NeighbourSample> _neighbourSamples;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<NeighbourSample> NeighbourSamples
        {
            get => _neighbourSamples;
            set
            {
                _neighbourSamples = value;

                if (!AreAllGuidsUnique())
                {
                    throw new ArgumentException("All GUIDs in InputModel should be unique");
                }
            }
        }

        /// <summary>
        /// Daylight and obstruction standard points; runtime only, cleared by the solution evaluator.
        /// </summary>
        [JsonIgnore]
        public List<Point> DaylightPoints { get; set; } = new List<Point>();

        /// <summary>
        /// Runtime-only list like DaylightPoints: it is not serialized, starts empty, is not moved
        /// by Move and is not copied by Clone.
        /// </summary>
        [JsonIgnore]
        public List<Point> ObstructionPoints { get; set; } = new List<Point>();

        /// <summary>
        /// Moves every hierarchy element by the same vector. The daylight and obstruction point
        /// lists are not hierarchy elements, so they stay where they are.
        /// </summary>
        public void Move(Vector vector)
        {
            foreach (IHierarchyElement element in ToHierarchyElements())
            {
                element.Move(vector);
            }
        }

        /// <summary>
        /// Moves all InputModel to 0,0
        /// </summary>
        /// <param name="vectorXYFromCenterToOrigin">Vector from input model center to origin</param>
        public void MoveByXYToCenter(out Vector vectorXYFromCenterToOrigin)
        {
            // The center is taken from the bounding box of all elements, terrain included.
            Point oldCenter = ToElementScene().ToInterval3D().GetCenter();
            Point oldCenterWithZZeroZ = new Point(oldCenter.X, oldCenter.Y, 0);
            // The vector runs from the center with Z flattened to the origin. For example, a
            // center at (120, -40, 15) gives the vector (-120, 40, 0), so heights are kept.
            vectorXYFromCenterToOrigin = new NextDesignerGeometry.Geometry.Vector(oldCenterWithZZeroZ,
               new NextDesignerGeometry.Geometry.Point(0, 0, 0));
            Move(vectorXYFromCenterToOrigin);
        }

        /// <summary>
        /// Each list is cloned item by item and assigned through the setters, so the GUID check
        /// runs eight times. Null lists stay null, and the clone's runtime point lists start empty.
        /// </summary>
        public InputModel Clone()
        {
            InputModel clone = new InputModel();

            clone.CheckZones = CheckZones?.Select(x => x.Clone(false)).ToList();
            clone.BuildingZones = BuildingZones?.Select(x => x.Clone(false)).ToList();
            clone.BuildingLines = BuildingLines?.Select(x => x.Clone(false)).ToList();
            clone.ExcludedZones = ExcludedZones?.Select(x => x.Clone(false)).ToList();
            clone.Surroundings = Surroundings?.Select(x => x.Clone(false)).ToList();
            clone.Terrain = Terrain?.Clone(false);
            clone.Symbols = Symbols?.Select(x => x.Clone(false)).ToList();
            clone.NeighbourSamples = NeighbourSamples?.Select(x => x.Clone(false)).ToList();

            return clone;
        }

        /// <summary>
        /// Null lists and a null terrain are left out of the output, and the two runtime point
        /// lists are never written.
        /// </summary>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static InputModel FromJson(string jsonString)
        {
            // Properties missing from the JSON stay null. Values that are present go through the
            // public setters, so duplicate GUIDs across lists end in an ArgumentException.
            return JsonConvert.DeserializeObject<InputModel>(jsonString);
        }

        public List<Element> ToElements()
        {
            // Order is check zones, building zones, excluded zones, building lines, surroundings,
            // terrain, symbols, neighbour samples. Both the GUID check and the scene bounds use
            // this list.
            List<Element> result = new List<Element>();

            if (CheckZones != null)
            {
                foreach (CheckZone checkZone in CheckZones)
                {
                    result.Add(checkZone.ToElement());
                }
            }

            if (BuildingZones != null)
            {
                foreach (BuildingZone buildingZone in BuildingZones)
                {
                    result.Add(buildingZone.ToElement());
                }
            }

            if (ExcludedZones != null)
            {
                foreach (ExcludedZone excludedZone in ExcludedZones)
                {
                    result.Add(excludedZone.ToElement());
                }
            }

            if (BuildingLines != null)
            {
                foreach (BuildingLine buildingLine in BuildingLines)
                {
                    result.Add(buildingLine.ToElement());
                }
            }

            if (Surroundings != null)
            {
                foreach (Surrounding surrounding in Surroundings)
                {
                    result.Add(surrounding.ToElement());
                }
            }

            if (Terrain != null)
            {
                result.Add(Terrain.ToElement());
            }

            if (Symbols != null)
            {
                foreach (Symbol symbol in Symbols)
                {
                    result.Add(symbol.ToElement());
                }
            }

            if (NeighbourSamples != null)
            {
                foreach (NeighbourSample neighbourSample in NeighbourSamples)
                {
                    result.Add(neighbourSample.ToElement());
                }
            }

            return result;
        }

        public ElementScene ToElementScene()
        {
            List<Element> elements = ToElements();
            // The scene's 3D interval is the bounding box used for centering, for the size check
            // and for terrain trimming.
            return new ElementScene(elements);
        }

        public AnalyticModel ToAnalyticModel()
        {
            // A model is built only when at least one neighbour sample exists. Otherwise null is
            // returned, even if terrain or surroundings are present, so callers must handle null.
            if (NeighbourSamples != null && NeighbourSamples.Count > 0)
            {
                List<AnalyticElement> analyticElements = new List<AnalyticElement>();

                foreach (NeighbourSample neighbourSample in NeighbourSamples)
                {
                    analyticElements.Add(neighbourSample.ToAnalyticElement());
                }

                List<Mesh> meshes = new List<Mesh>();

                if (Terrain != null)
                {
                    // The terrain mesh comes first, then one mesh per surrounding, each passed
                    // through Clone. Zones, building lines and symbols play no part in the
                    // analytic model.
                    meshes.Add(Terrain.Mesh.Clone());
                }

                if (Surroundings != null)
                {
                    foreach (Surrounding surrounding in Surroundings)
                    {
                        meshes.Add(surrounding.Mesh.Clone());
                    }
                }

                return new AnalyticModel(analyticElements, meshes);
            }

            return null;
        }

        /// <summary>
        /// Checks if any of the InputModel dimensions are longer than 5km/5000m or further than 5000m
        /// </summary>
        /// <param name="max">Maximum distance of model in each direction. By default it is 5000 meters.</param>
        /// <returns></returns>
        public bool IsTooLarge(double max = 5000)
        {
            // Bounding box of all elements, terrain included.
            Interval3D interval3D = ToElementScene().ToInterval3D();
            double negativeMax = -max;

            // Both ends of each axis are tested against +max and -max, so this limits coordinates
            // rather than extent. With max 5000, an X range from -3000 to 3000 spans 6000 yet
            // passes, while an X range from 4990 to 5010 fails on its end.
            if (interval3D.IntervalX.Start > max || interval3D.IntervalY.Start > max || interval3D.IntervalZ.Start > max)
            {
                return true;
            }

            if (interval3D.IntervalX.End > max || interval3D.IntervalY.End > max || interval3D.IntervalZ.End > max)
            {
                return true;
            }

            if (interval3D.IntervalX.End < negativeMax || interval3D.IntervalY.End < negativeMax || interval3D.IntervalZ.End < negativeMax)
            {
                return true;
            }

            if (interval3D.IntervalX.Start < negativeMax || interval3D.IntervalY.Start < negativeMax || interval3D.IntervalZ.Start < negativeMax)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if InputModel is empty
        /// </summary>
        /// <returns></returns>
        public bool IsEmpty()
        {
            // Null lists count as zero and the runtime point lists are not counted. A model from
            // GetWithEmptyLists is empty, while one holding only a terrain is not.
            int count = (CheckZones?.Count ?? 0) + (BuildingZones?.Count ?? 0) + (ExcludedZones?.Count ?? 0) + (BuildingLines?.Count ?? 0) + (Surroundings?.Count ?? 0) + (Symbols?.Count ?? 0) + (NeighbourSamples?.Count ?? 0);

            if (Terrain != null)
            {
                count++;
            }

            return count == 0;
        }

        public bool ToleranceEquals(IComparableWithinTolerance another)
        {
            // Any argument that is not an InputModel, null included, gives false. Otherwise the
            // private overload compares the models kind by kind.
            return another is InputModel antherModel && ToleranceEquals(antherModel);
        }

        public List<IHierarchyElement> ToHierarchyElements()
        {
            // Order differs from ToElements: here building lines come before excluded zones. Move,
            // the hierarchy graph and the parent lookups used by the notification methods all work
            // from this list.
            List<IHierarchyElement> result = new List<IHierarchyElement>();

            if (CheckZones != null)
            {
                result.AddRange(CheckZones);
            }

            if (BuildingZones != null)
            {
                result.AddRange(BuildingZones);
            }

            if (BuildingLines != null)
            {
                result.AddRange(BuildingLines);
            }

            if (ExcludedZones != null)
            {
                result.AddRange(ExcludedZones);
            }

            if (Surroundings != null)
            {
                result.AddRange(Surroundings);
            }

            if (Terrain != null)
            {
                result.Add(Terrain);
            }

            if (Symbols != null)
            {
                result.AddRange(Symbols);
            }

            if (NeighbourSamples != null)
            {
                result.AddRange(NeighbourSamples);
            }

            return result;
        }

        public Graph<IHierarchyElement, object> ToHierarchyGraph()
        {
            // Every element kind takes part in the graph, including surroundings, terrain, symbols
            // and samples, not only the zones and lines.
            return HierarchyTools.ToGraph(ToHierarchyElements());
        }

        public void TryGeometricallyReplaceParentGuids()
        {
            // Only check zones, building zones and building lines are wrapped, so parents of the
            // other element kinds are left untouched.
            List<Polyline2DHierarchyElement> polyline2DHierarchyElements = new List<Polyline2DHierarchyElement>();

            if (CheckZones != null)
            {
                polyline2DHierarchyElements.AddRange(CheckZones.Select(x => x.ToPolyline2DHierarchyElement()));
            }

            if (BuildingZones != null)
            {
                polyline2DHierarchyElements.AddRange(BuildingZones.Select(x => x.ToPolyline2DHierarchyElement()));
            }

            if (BuildingLines != null)
            {
                polyline2DHierarchyElements.AddRange(BuildingLines.Select(x => x.ToPolyline2DHierarchyElement()));
            }

            // Computes parent GUIDs among the wrappers from their 2D geometry. The results are
            // then copied back to the model's own elements below.
            Polyline2DHierarchyElement.UpdateParentGuids(polyline2DHierarchyElements);

            if (CheckZones != null)
            {
                foreach (CheckZone checkZone in CheckZones)
                {
                    // Matching by GUID relies on the uniqueness the setters enforce. First throws
                    // if no wrapper carries the GUID.
                    Polyline2DHierarchyElement polyline2DHierarchyElement = polyline2DHierarchyElements.First(x => x.Guid == checkZone.Guid);
                    checkZone.ParentGuid = polyline2DHierarchyElement.ParentGuid;
                }
            }

            if (BuildingZones != null)
            {
                foreach (BuildingZone buildingZone in BuildingZones)
                {
                    Polyline2DHierarchyElement polyline2DHierarchyElement = polyline2DHierarchyElements.First(x => x.Guid == buildingZone.Guid);
                    buildingZone.ParentGuid = polyline2DHierarchyElement.ParentGuid;
                }
            }

            if (BuildingLines != null)
            {
                foreach (BuildingLine buildingLine in BuildingLines)
                {
                    Polyline2DHierarchyElement polyline2DHierarchyElement = polyline2DHierarchyElements.First(x => x.Guid == buildingLine.Guid);
                    buildingLine.ParentGuid = polyline2DHierarchyElement.ParentGuid;
                }
            }
        }

        ///<summary>
        /// Moves surroundings to terrain
        ///  </summary>
        public void SetSurroundingsOnTerrain()
        {
            // Does nothing without a terrain or without surroundings.
            if (Terrain != null)
            {
                if (Surroundings != null)
                {
                    foreach (Surrounding surrounding in Surroundings)
                    {
                        Vector vectorToMoveOnTerrain = surrounding.GetVectorToMoveOnTerrain(Terrain, 0, Enums.MoveOnTerrainMethod.Average);
                        // Each surrounding gets its own vector from the terrain. Passing this
                        // model lets MoveWithChildren also move the elements below the surrounding
                        // in the hierarchy.
                        HierarchyTools.MoveWithChildren(surrounding, this, vectorToMoveOnTerrain);
                    }
                }
            }
        }

        /// <summary>
        /// Returns notifications for all IHierarchyElements
        /// </summary>
        /// <returns></returns>
        public List<ElementNotification> ToElementNotifications(HashSet<Enums.ElementNotificationType> typesToIgnore)
        {
            List<ElementNotification> result = new List<ElementNotification>();

            // typesToIgnore must not be null. Each notification type runs one check for check
            // zones and one for building zones; other element kinds never produce notifications
            // here.
            if (!typesToIgnore.Contains(Enums.ElementNotificationType.InvalidTypeOfParent))
            {
                result.AddRange(CreateNotificationsForCheckZoneWithInvalidTypeOfParent());
                result.AddRange(CreateNotificationsForBuildingZoneWithInvalidTypeOfParent());
            }

            if (!typesToIgnore.Contains(Enums.ElementNotificationType.GeometricallyNotInsideParent))
            {
                result.AddRange(CreateNotificationsForCheckZoneGeometricallyNotInsideCorrectParents());
                result.AddRange(CreateNotificationsForBuildingZoneGeometricallyNotInsideCorrectParents());
            }

            return result;
        }

        /// <summary>
        /// Returns notifications for all CheckZones with invalid type of parent.
        /// </summary>
        /// <returns></returns>
        public List<ElementNotification> CreateNotificationsForCheckZoneWithInvalidTypeOfParent()
        {
            // Check zones without a parent are accepted as roots. A check zone with a parent is
            // flagged when the first entry returned by GetAllParents is not a check zone.
            List<ElementNotification> result = new List<ElementNotification>();

            //check for all check zones
            foreach (CheckZone checkZone in CheckZones ?? Enumerable.Empty<CheckZone>())
            {
                //that have parentGuid
                if (checkZone.ParentGuid != Guid.Empty)
                {
                    //which parent is not other check zone
                    if (!(HierarchyTools.GetAllParents(checkZone, this)[0] is CheckZone))
                    {
                        ElementNotification elementNotification = new ElementNotification(checkZone,
                           Enums.ElementNotificationType.InvalidTypeOfParent);

                        result.Add(elementNotification);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns notifications for all BuildingZones with invalid type of parent.
        /// </summary>
        /// <returns></returns>
        public List<ElementNotification> CreateNotificationsForBuildingZoneWithInvalidTypeOfParent()
        {
            List<ElementNotification> result = new List<ElementNotification>();

            //check for all building zones
            foreach (BuildingZone buildingZone in BuildingZones ?? Enumerable.Empty<BuildingZone>())
            {
                // Unlike a check zone, a building zone must have a parent, so an empty ParentGuid
                // alone is flagged. The continue skips the parent lookup for such a zone.
                if (buildingZone.ParentGuid == Guid.Empty)
                {
                    //building zone has no parent
                    ElementNotification elementNotification = new ElementNotification(buildingZone,
                       Enums.ElementNotificationType.InvalidTypeOfParent);

                    result.Add(elementNotification);
                    continue;
                }

                // Only the first returned parent decides the type. Any parent other than a check
                // zone, including another building zone, is reported.
                if (!(HierarchyTools.GetAllParents(buildingZone, this)[0] is CheckZone))
                {
                    //building zone has invalid type of parent
                    ElementNotification elementNotification = new ElementNotification(buildingZone,
                       Enums.ElementNotificationType.InvalidTypeOfParent);

                    result.Add(elementNotification);
                }
            }

            return result;
        }

        public List<ElementNotification> CreateNotificationsForCheckZoneGeometricallyNotInsideCorrectParents()
        {
            List<ElementNotification> result = new List<ElementNotification>();

            //check for all check zones
            foreach (CheckZone checkZone in CheckZones ?? Enumerable.Empty<CheckZone>())
            {
                //that have any of direct parents of proper type
                List<CheckZone> parents = HierarchyTools.GetAllParents<CheckZone>(checkZone, this);

                // Zones without a check-zone parent are skipped here, because the type check
                // reports them.
                if (parents.Count > 0)
                {
                    //any of direct parents is proper type
                    CheckZone proppertType = parents.First();
                    //but still is not inside it geometrically
                    if (!checkZone.Boundary.IsInsideOnXY(proppertType.Boundary, 1e-1))
                    {
                        ElementNotification elementNotification = new ElementNotification(checkZone,
                           Enums.ElementNotificationType.GeometricallyNotInsideParent);

                        result.Add(elementNotification);
                    }
                }
            }

            return result;
        }

        public List<ElementNotification> CreateNotificationsForBuildingZoneGeometricallyNotInsideCorrectParents()
        {
            List<ElementNotification> result = new List<ElementNotification>();

            //check for all building zones
            foreach (BuildingZone checkZone in BuildingZones ?? Enumerable.Empty<BuildingZone>())
            {
                //that have any of direct parents of proper type
                List<CheckZone> parents = HierarchyTools.GetAllParents<CheckZone>(checkZone, this);

                // Same rule as for check zones. The loop variable holds a building zone despite
                // its name.
                if (parents.Count > 0)
                {
                    //any of direct parents is proper type
                    CheckZone proppertType = parents.First();
                    //but still is not inside it geometrically
                    if (!checkZone.Boundary.IsInsideOnXY(proppertType.Boundary, 1e-1))
                    {
                        ElementNotification elementNotification = new ElementNotification(checkZone,
                           Enums.ElementNotificationType.GeometricallyNotInsideParent);

                        result.Add(elementNotification);
                    }
                }
            }

            return result;
        }

        public static InputModel GetWithEmptyLists()
        {
            // Terrain stays null. Each initializer assignment runs the GUID check, which passes on
            // empty lists.
            return new InputModel
            {
                CheckZones = new List<CheckZone>(),
                BuildingZones = new List<BuildingZone>(),
                BuildingLines = new List<BuildingLine>(),
                ExcludedZones = new List<ExcludedZone>(),
                Surroundings = new List<Surrounding>(),
                Symbols = new List<Symbol>(),
                NeighbourSamples = new List<NeighbourSample>()
            };
        }

        public static InputModel GetFromDxfAndEsri(string pathToDxf, string pathToEsri, out List<string> errorReport, bool tryClose = false, bool trimTerrain = false)
        {
            //get DXF geometry
            InputModel result = GetFromDxf(pathToDxf, out errorReport, tryClose, false);
            //Get Esri terrain
            result.Terrain = NextDesignerElements.Terrain.FromEsri(pathToEsri);

            //move
            result.MoveByXYToCenter(out Vector vector);

            if (trimTerrain)
            {
                //trim terrain to the geometry size
                InputModel resultWithoutTerrain = result.Clone();
                resultWithoutTerrain.Terrain = null;

                Interval2D interval2D = resultWithoutTerrain.ToElementScene().ToInterval3D().ToXY().GetWithOffset(20);

                result.Terrain = result.Terrain.GetTrimmed(interval2D, false);
            }

            // The model is centered by now, so this fails when the data itself is too wide. For
            // example, a 20 m site drawn in millimetres spans 20000 units and centers to ±10000.
            if (result.IsTooLarge(5000))
            {
                throw new ArgumentException("Imported Input Model is too large." +
                                            "Please check the units of a model." +
                                            "Model should be in meters.");
            }

            return result;
        }

        public static InputModel GetFromDxf(string path, out List<string> errorReport, bool tryClose = false, bool checkIfIsTooFar = true)
        {
            //get geometry
            List<DxfGeometryObject> dxfGeometryObjects = DxfTools.TryGetGeometriesFromDxfFile(path, out List<string> errors);
            // The reader's error list is returned as it is. Later validation failures throw
            // instead of being added to it.
            errorReport = errors;

            //split into lists
            List<DxfGeometryObject> dxfLines = new List<DxfGeometryObject>();
            List<DxfGeometryObject> dxfPolylines = new List<DxfGeometryObject>();

            // Only lines and polylines are kept. Every other geometry kind read from the file is
            // dropped without an entry in errorReport.
            foreach (DxfGeometryObject dxfGeometryObject in dxfGeometryObjects)
            {
                if (dxfGeometryObject.GeometryElement is NextDesignerGeometry.Geometry.Line)
                {
                    dxfLines.Add(dxfGeometryObject);
                }
                else if (dxfGeometryObject.GeometryElement is NextDesignerGeometry.Geometry.Polyline)
                {
                    dxfPolylines.Add(dxfGeometryObject);
                }
            }

            //map lines (all the elements supported by Designer are in polyline representation and can be joined into one polyline)

            HashSet<string> prefixes = new HashSet<string>()
            {
                "buildingline",
                "buildingzone",
                "checkzone",
                "excludedzone",
                "neighboursample"
            };

            //dictionary of layerNAmes and polylines so there is faster search
            Dictionary<string, List<Polyline>> dictionary = new Dictionary<string, List<Polyline>>();

            foreach (DxfGeometryObject dxfLine in dxfLines)
            {
                // Layer names are lower-cased, so 'CheckZone' and 'CHECKZONE' feed the same list.
                // A layer is kept only when its whole name is one of the prefixes or it starts
                // with 'building_'.
                string layerName = dxfLine.LayerName.ToLowerInvariant();
                if (prefixes.Contains(layerName) || layerName.StartsWith("building_"))
                {
                    var line = (NextDesignerGeometry.Geometry.Line)dxfLine.GeometryElement;
                    // A single line becomes a two-point polyline. All lines of a layer are added
                    // before that layer's polylines.
                    AddToDictionary(dictionary, layerName, line);
                }
            }

            foreach (DxfGeometryObject dxfPolyline in dxfPolylines)
            {
                string layerName = dxfPolyline.LayerName.ToLowerInvariant();
                if (prefixes.Contains(layerName) || layerName.StartsWith("building_"))
                {
                    var polyline = (NextDesignerGeometry.Geometry.Polyline)dxfPolyline.GeometryElement;
                    AddToDictionary(dictionary, layerName, polyline);
                }
            }

            //try to fix geometry
            HashSet<string> tryToFixPrefixes = new HashSet<string>()
            {
                "buildingzone",
                "checkzone",
                "excludedzone",
            };

            Dictionary<string, List<Polyline>> dictionaryFixed = new Dictionary<string, List<Polyline>>();

            if (tryClose)
            {
                foreach (KeyValuePair<string, List<Polyline>> keyValuePair in dictionary)
                {
                    // Zone layers and surrounding layers are repaired. Building lines and
                    // neighbour samples are copied unchanged.
                    dictionaryFixed.Add(keyValuePair.Key, tryToFixPrefixes.Contains(keyValuePair.Key) || keyValuePair.Key.StartsWith("building_")
                       ? TryToFix(keyValuePair.Value)
                       : keyValuePair.Value);
                }
            }
            else
            {
                // Without tryClose the same dictionary is used, so open zone outlines pass through
                // as drawn.
                dictionaryFixed = dictionary;
            }

            //map all keyValuePairs to polylines
            List<BuildingLine> buildingLines = new List<BuildingLine>();
            List<BuildingZone> buildingZones = new List<BuildingZone>();
            List<ExcludedZone> excludedZones = new List<ExcludedZone>();
            List<CheckZone> checkZones = new List<CheckZone>();
            List<Surrounding> surroundings = new List<Surrounding>();
            List<NeighbourSample> neighbourSamples = new List<NeighbourSample>();

            foreach (KeyValuePair<string, List<Polyline>> keyValuePair in dictionaryFixed)
            {
                //use prefixes first
                switch (keyValuePair.Key)
                {
                    case "buildingline":
                        foreach (Polyline polyline in keyValuePair.Value)
                        {
                            // Each building line gets a fresh GUID and Guid.Empty as its parent.
                            // TryGeometricallyReplaceParentGuids can fill in parents later.
                            buildingLines.Add(new BuildingLine(polyline, Guid.NewGuid(), Guid.Empty));
                        }

                        break;

                    case "buildingzone":
                        foreach (Polyline polyline in keyValuePair.Value)
                        {
                            buildingZones.Add(BuildingZone.GetDefault(polyline));
                        }

                        break;
                    case "excludedzone":
                        foreach (Polyline polyline in keyValuePair.Value)
                        {
                            excludedZones.Add(ExcludedZone.GetDefault(polyline));
                        }

                        break;

                    case "checkzone":
                        foreach (Polyline polyline in keyValuePair.Value)
                        {
                            checkZones.Add(CheckZone.GetDefault(polyline));
                        }

                        break;

                    case "neighboursample":
                        foreach (Polyline polyline in keyValuePair.Value)
                        {
                            // Only polylines that IsLine accepts become samples, each turned into
                            // a ray. Other shapes on this layer are dropped silently.
                            if (polyline.IsLine())
                            {
                                Ray neighbourSample = polyline.ToLine().ToRay();
                                neighbourSamples.Add(new NeighbourSample(neighbourSample));
                            }
                        }

                        break;
                }

                //use surrounding next
                if (keyValuePair.Key.StartsWith("building_"))
                {
                    // Example: layer 'building_12.5m' passes both checks and splits on '_' and 'm'
                    // into 'building', '12.5' and an empty string, so element 1 gives height 12.5.
                    // 'building_12,5m' fails the comma check and 'building_1_5m' fails the
                    // underscore count.
                    if (keyValuePair.Key.Contains(","))
                    {
                        throw new ArgumentException("Decimal separator should be a dot.");
                    }

                    if (keyValuePair.Key.Count(t => t == '_') > 1)
                    {
                        throw new ArgumentException("There is more than one _ symbols. Make sure there is a dot as a decimal separator.");
                    }

                    foreach (Polyline polyline in keyValuePair.Value)
                    {
                        char[] split = new[] { '_', 'm' };
                        // The invariant culture makes the dot the decimal separator. A layer such
                        // as 'building_m' leaves element 1 empty and throws. The height is parsed
                        // again for each polyline of the layer.
                        if (double.TryParse(keyValuePair.Key.Split(split)[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double height))
                        {
                            surroundings.Add(new Surrounding(polyline, height));
                        }
                        else
                        {
                            throw new ArgumentException("Couldn't take a height out of layer name for a Surrounding.");
                        }
                    }
                }
            }

            //correlate using lists

            InputModel inputModel = new InputModel()
            {
                BuildingLines = buildingLines,
                BuildingZones = buildingZones,
                ExcludedZones = excludedZones,
                CheckZones = checkZones,
                Surroundings = surroundings,
                NeighbourSamples = neighbourSamples
            };

            // Terrain and Symbols are never set from DXF, so they stay null here. The distance
            // check compares raw file coordinates, since nothing has been centered yet.
            if (checkIfIsTooFar && inputModel.IsTooLarge(5000))
            {
                throw new ArgumentException("Imported Input Model from .dxf file is far from origin or too large." +
                                                "Please move it closer to 0,0,0 or check the units of a model." +
                                                "Model should be in meters.");
            }

            return inputModel;
        }

        private bool ToleranceEquals(InputModel another)
        {
            // Compares kind by kind in a fixed order and stops at the first mismatch. Each list
            // comparison goes to the element type's static ToleranceEquals, which may receive null
            // lists.
            if (!CheckZone.ToleranceEquals(CheckZones, another.CheckZones))
            {
                return false;
            }

            if (!BuildingZone.ToleranceEquals(BuildingZones, another.BuildingZones))
            {
                return false;
            }

            if (!BuildingLine.ToleranceEquals(BuildingLines, another.BuildingLines))
            {
                return false;
            }

            if (!ExcludedZone.ToleranceEquals(ExcludedZones, another.ExcludedZones))
            {
                return false;
            }

            if (!Surrounding.ToleranceEquals(Surroundings, another.Surroundings))
            {
                return false;
            }

            if (!AreBothTerrainsSameWithinTolerance(Terrain, another.Terrain))
            {
                return false;
            }

            if (!Symbol.ToleranceEquals(Symbols, another.Symbols))
            {
                return false;
            }

            return NeighbourSample.ToleranceEquals(NeighbourSamples, another.NeighbourSamples);
        }

        private bool AreBothTerrainsSameWithinTolerance(Terrain a, Terrain b)
        {
            // Two null terrains are equal and exactly one null is unequal. Otherwise the terrain's
            // own tolerance comparison decides.
            if (a == null)
            {
                return b == null;
            }

            if (b == null)
            {
                return false;
            }

            return a.ToleranceEquals(b);
        }

        private bool AreAllGuidsUnique()
        {
            // Converts every element on each call, so each property assignment costs a full model
            // conversion.
            List<Guid> guids = ToElements().Select(x => x.Guid).ToList();

            HashSet<Guid> uniqueLines = new HashSet<Guid>(guids);

            // Duplicates shrink the set, so the counts differ. For example, GUIDs A, B, A give 3
            // in the list but 2 in the set, which returns false.
            if (guids.Count() != uniqueLines.Count())
            {
                //some of the lines are the same
                return false;
            }

            return true;
        }

        #region DXFImport

        private static void AddToDictionary(Dictionary<string, List<Polyline>> dictionary, string layerName, NextDesignerGeometry.Geometry.Line line)
        {
            if (dictionary.ContainsKey(layerName))
            {
                // Converting the line to a polyline lets lines and polylines of one layer share a
                // list keyed by the lower-cased layer name.
                dictionary[layerName].Add(line.ToPolyline());
            }
            else
            {
                dictionary.Add(layerName, new List<Polyline>() { line.ToPolyline() });
            }
        }

        private static void AddToDictionary(Dictionary<string, List<Polyline>> dictionary, string layerName, Polyline polyline)
        {
            if (dictionary.ContainsKey(layerName))
            {
                dictionary[layerName].Add(polyline);
            }
            else
            {
                dictionary.Add(layerName, new List<Polyline>() { polyline });
            }
        }

        private static List<Polyline> TryToFix(List<Polyline> toFix)
        {
            // Closed polylines are kept as they are and listed first. The open ones go together to
            // JoinPolylines, whose output follows, so the count and order may differ from the
            // input.
            List<Polyline> result = toFix.Where(x => x.IsClosed()).ToList();

            List<Polyline> notClosedPolylines = toFix.Where(x => !x.IsClosed()).ToList();

            result.AddRange(NextDesignerGeometry.Geometry.Polyline.JoinPolylines(notClosedPolylines));

            return result;
        }

        #endregion DXFImport
    }
}
