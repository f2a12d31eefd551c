/*
 * Terrain pairs a sampled height field (ValueMap2D) with the mesh used to render it, and every
 * constructor clones both so the caller's objects are never shared. It can be read from an ESRI
 * grid file, serialised to and from JSON, turned into a coloured Element, compared within
 * tolerance, moved, cloned and trimmed to an XY area. The main calculation,
 * GetVectorToMoveOnTerrain, reads heights under a set of points, reduces them by maximum or
 * average, rounds the result up to a level grid and returns the vertical vector that places an
 * object's bottom on that level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NextDesignerElements.Attributes;
using NextDesignerElements.Enums;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Interfaces;
using NextDesignerImportExport;
using NextDesignerElements.Parameters;
using NextDesignerElements.Settings;
using NextDesignerMathematics.Data;
using NextDesignerMathematics.Interfaces;
using Newtonsoft.Json;
using NextDesignerElements.Interfaces;
using NextDesignerElements.Extensions;

namespace NextDesignerElements
{
    public class Terrain : ParameterGroup, IElementConvertable, IComparableWithinTolerance, IHierarchyElement, IGuid, IJsonConvertable, ICloneElementWithGuidOrWithout<Terrain>
    {
        [Property(UserMode.Basic, UnitType.None)]
        public string Name { get; set; }
        /// <summary>
        /// The setter is private because Move replaces this map with a moved copy instead of
        /// changing it in place.
        /// </summary>
        public ValueMap2D ValueMap2D { get; private set; }
        /// <summary>
        /// The property is get-only, but the Mesh object is still mutable: Move shifts it in place
        /// and ToRenderMesh hands out this same instance.
        /// </summary>
        public Mesh Mesh { get; }
        
        #region IGuid implementation
                
        public Guid Guid { get; }
        #endregion
        /// <summary>
        /// Stays Guid.Empty unless a constructor that takes a parent Guid is used; both tolerance
        /// comparisons require it to match.
        /// </summary>
        public Guid ParentGuid { get; }

        #region Constructor
        public Terrain(ValueMap2D valueMap2D, Mesh mesh)
        {
            Name = "Terrain";
            // Cloning here means later changes to the caller's map or mesh do not reach this
            // terrain.
            ValueMap2D = valueMap2D.Clone();
            Mesh = mesh.Clone();
            // Every terrain built with this constructor gets a fresh identity.
            Guid = Guid.NewGuid();
            ParentGuid = Guid.Empty;
        }

        /// <summary>
        /// You're manually setting a Guid here, be careful
        /// </summary>
        public Terrain(ValueMap2D valueMap2D, Mesh mesh, Guid guid)
        {
            Name = "Terrain";
            ValueMap2D = valueMap2D.Clone();
            Mesh = mesh.Clone();
            Guid = guid;
            ParentGuid = Guid.Empty;
        }

        /// <summary>
        /// You're manually setting a Guid here, be careful
        /// </summary>
        public Terrain(ValueMap2D valueMap2D, Mesh mesh, string name, Guid guid)
        {
            Name = name;
            ValueMap2D = valueMap2D.Clone();
            Mesh = mesh.Clone();
            Guid = guid;
            ParentGuid = Guid.Empty;
        }

        /// <summary>
        /// You're manually setting a Guid here, be careful
        /// </summary>
        public Terrain(ValueMap2D valueMap2D, Mesh mesh, Guid guid, Guid parentGuid)
        {
            Name = "Terrain";
            ValueMap2D = valueMap2D.Clone();
            Mesh = mesh.Clone();
            Guid = guid;
            ParentGuid = parentGuid;
        }
        
        /// <summary>
        /// You're manually setting a Guid here, be careful
        /// </summary>
        [JsonConstructor]
        public Terrain(ValueMap2D valueMap2D, Mesh mesh, string name, Guid guid, Guid parentGuid)
        {
            // Json.NET calls this constructor, matching the serialised Name, Guid and ParentGuid
            // to these parameters, so a ToJson/FromJson round trip keeps the identity.
            Name = name;
            ValueMap2D = valueMap2D.Clone();
            Mesh = mesh.Clone();
            Guid = guid;
            ParentGuid = parentGuid;
        }
        #endregion

        #region Implement ISpatialInstance
        public void Move(Vector translationVector)
        {
            // Both parts must move together, or height sampling and rendering would no longer line
            // up; the mesh moves in place while the map is swapped for a moved copy.
            Mesh.Move(translationVector);
            ValueMap2D = ValueMap2D.GetMoved(translationVector);
        }
        #endregion

        #region Override ToString()

        public override string ToString()
        {
            return $"Terrain with {ValueMap2D.Values2D.Count} values";
        }
        #endregion

        #region Implementation of IJsonConvertable

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static Terrain FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<Terrain>(jsonString);
        }

        public static Terrain FromEsri(string filePath)
        {
            // The parsed grid feeds both parts: its values become the height map and
            // Mesh.CreateResultGrid builds the render mesh from it.
            GridMap2D gridMap2D=EsriGridTools.CreateFromEsriGridFile(filePath);
            // Uses the two-argument constructor, so the result is named "Terrain", gets a new Guid
            // and has an empty ParentGuid.
            return new Terrain(gridMap2D.ToValueMap2D(), Mesh.CreateResultGrid(gridMap2D));
        }
        #endregion

        #region Implementation of IPropertySource

        public Dictionary<string, string> ToProperties()
        {
            return new Dictionary<string, string>
            {
                { this.ToClassAndPropertyKey(nameof(Name)), Name },
                { this.ToClassAndPropertyKey(nameof(Guid)), Guid.ToString() },
                { this.ToClassAndPropertyKey(nameof(ParentGuid)), ParentGuid.ToString() }
            };
        }
        #endregion

        #region Implementation of IElementConvertable
        public Element ToElement()
        {
            // The element reuses this terrain's Guid, its class name as the type label and the
            // shared TerrainColor.
            Element element = new Element(Mesh, ColorSettings.TerrainColor, ToProperties(), Guid, GetType().Name);
            return element;
        }
        #endregion

        #region Implementation of IComparableWithinTolerance
        public bool ToleranceEquals(IComparableWithinTolerance another)
        {
            if (!(another is Terrain terrain))
            {
                return false;
            }

            // Hands off to the private typed overload, which also requires equal Guids; any object
            // that is not a Terrain gives false.
            return ToleranceEquals(terrain);
        }
        
        /// <summary>
        /// Runs the same checks as the private ToleranceEquals but skips the Guid, so a clone made
        /// with a new Guid still matches; ParentGuid and Name must still be exactly equal.
        /// </summary>
        public bool ToleranceEqualsWithoutGuid(Terrain another)
        {
            if (ParentGuid != another.ParentGuid)
            {
                return false;
            }

            if (Name != another.Name)
            {
                return false;
            }
            
            if (!ValueMap2D.NumericalToleranceEquals(another.ValueMap2D))
            {
                return false;
            }

            if (!Mesh.ToleranceEquals(another.Mesh))
            {
                return false;
            }

            return true;
        }
        #endregion

        #region Implementation of ISampleableArea

        public List<Point> ToPoints()
        {
            return ValueMap2D.ToPoints();
        }
        public Interval3D ToInterval3D()
        {
            // The bounding box comes from the value-map points, not from the mesh.
            return Point.CalculateInterval3D(ToPoints());
        }

        public Mesh ToRenderMesh()
        {
            // Returns the stored mesh itself, so any change the caller makes to it also changes
            // this terrain.
            return Mesh;
        }
        #endregion
        
        #region Extra features
        public Terrain Clone(bool createNewGuid = false)
        {
            // By default the clone keeps the Guid and so stands for the same element; pass true to
            // get an independent identity.
            Guid guidToSet = createNewGuid ? Guid.NewGuid() : Guid;
            return new Terrain(ValueMap2D.Clone(), Mesh.Clone(), Name, guidToSet, ParentGuid);
        }

        public Terrain GetTrimmed(Interval2D cuttingArea, bool createNewGuid = false)
        {
            // The map is trimmed in 2D but the mesh needs a 3D box, so Z is left unbounded from -∞
            // to +∞ and only the XY extent decides which faces remain.
            ValueMap2D trimmedValueMap2D = ValueMap2D.GetTrimmed(cuttingArea);
            Interval3D cuttingArea3D = new Interval3D(cuttingArea.IntervalX, cuttingArea.IntervalY, new Interval1D(double.NegativeInfinity, double.PositiveInfinity));
            Mesh trimmedMesh = Mesh.GetWithFacesInside(cuttingArea3D);

            Guid guidToSet = createNewGuid ? Guid.NewGuid() : Guid;
            return new Terrain(trimmedValueMap2D, trimmedMesh, Name, guidToSet, ParentGuid);
        }

        /// <summary>
        /// Calculate Vector which should be used to move other mass on terrain.
        /// </summary>
        /// <param name="bottomValue"> Sample Points will be moved to this height after applying this Vector. </param>
        public Vector GetVectorToMoveOnTerrain(List<Point> samplePoints, double bottomValue, double distanceBetweenLevels, MoveOnTerrainMethod moveOnTerrainMethod = MoveOnTerrainMethod.Max)
        {
            // Example: samples reading 12.3 and 13.7 with Max give 13.7; with levels every 3.0
            // this snaps to 15.0, and with bottomValue 2.0 the vector is (0, 0, 13).
            double terrainValue = GetZValue(samplePoints, moveOnTerrainMethod);
            double rise = SnapToLevel(terrainValue, distanceBetweenLevels);

            return new Vector(0, 0, rise - bottomValue);
        }

        private double GetZValue(List<Point> samplePoints, MoveOnTerrainMethod moveOnTerrainMethod)
        {
            // Each point takes the value of its nearest map sample, with no blending between
            // samples, and only X and Y are used; an empty point list makes Max or Average throw
            // InvalidOperationException.
            List<double> zValues = samplePoints.Select(x => ValueMap2D.InterpolateByNearestNeighbour(x.X, x.Y)).ToList();
            switch (moveOnTerrainMethod)
            {
                case MoveOnTerrainMethod.Max:
                    return zValues.Max();
                case MoveOnTerrainMethod.Average:
                    return zValues.Average();
                default:
                    throw new ArgumentException("Not recognized MoveOnTerrainMethod");
            }
        }
        private static double SnapToLevel(double valueToSnap, double distanceBetweenLevels)
        {
            // Zero is allowed and handled below; only negative spacing is rejected.
            if (distanceBetweenLevels < 0)
            {
                throw new ArgumentException("Distance between levels cannot be < 0 while moving Building Mass");
            }

            double result;

            // A spacing of zero means there is no level grid, so the height is used unchanged.
            if (distanceBetweenLevels == 0)
            {
                result = valueToSnap;
            }
            else
            {
                // The cast truncates toward zero, and the remainder check then adds one level for
                // any value that is not exactly on a level, which gives a ceiling. Example: 13.7 /
                // 3.0 truncates to 4, the remainder 1.7 > 0 makes it 5, giving 15.0; 6.0 stays
                // 6.0; -4.5 truncates to -1 with remainder -1.5, which is not added, giving -3.0,
                // still the level above.
                int partOfSingleLevel = (int)(valueToSnap / distanceBetweenLevels);

                if (valueToSnap % distanceBetweenLevels > 0)
                {
                    partOfSingleLevel++;
                }

                result = partOfSingleLevel * distanceBetweenLevels;
            }

            return result;
        }
        #endregion
        #region Private methods

        private bool ToleranceEquals(Terrain another)
        {
            // The Guid is checked first, so terrains with equal content but different identities
            // are not equal here; ToleranceEqualsWithoutGuid is the variant that ignores it.
            if (Guid != another.Guid)
            {
                return false;
            }
            if (ParentGuid != another.ParentGuid)
            {
                return false;
            }

            if (Name != another.Name)
            {
                return false;
            }

            if (!ValueMap2D.NumericalToleranceEquals(another.ValueMap2D))
            {
                return false;
            }
            
            if (!Mesh.ToleranceEquals(another.Mesh))
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}
