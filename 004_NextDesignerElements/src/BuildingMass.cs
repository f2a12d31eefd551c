/*
 * Represents a building as a base outline extruded through a list of level heights, optionally
 * topped by a roof mesh and linked to a parent by Guid. The constructors copy the outline, heights
 * and roof so the mass does not share them with the caller. The mass is rendered by extruding the
 * outline and joining the roof, and it is exported with its computed areas as an Element. It is
 * compared within tolerance on Guid, parent, heights, outline and roof, in that order. A static
 * filter drops masses whose outlines intersect any parcel boundary.
 */
using Newtonsoft.Json;
using NextDesignerElements.Interfaces;
using NextDesignerElements.Extensions;
using NextDesignerElements.Settings;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Geometry.Intersection;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics.Converters;

using System;
using System.Collections.Generic;
using System.Linq;

namespace NextDesignerElements
{
    public class BuildingMass : Mass, IElementConvertable, ICloneElementWithGuidOrWithout<BuildingMass>,
        IComparableWithinTolerance
    {
        /// <summary>
        /// Omitted from the JSON when null; deserializing such JSON then passes null to the
        /// constructor, which leaves the mass without a roof.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Mesh RoofRepresentation { get; set; }

        #region Constructors
        /// <summary>
        /// Json.NET uses this constructor. The roof is cloned only when present, and the level
        /// heights are copied into a new list.
        /// </summary>
        [JsonConstructor]
        public BuildingMass(Polyline bottomOutline, List<double> levelHeights, Guid guid, Guid parentGuid,
            Mesh roofRepresentation)
        {
            BottomOutline = bottomOutline.Clone();
            LevelHeights = levelHeights.ToList();
            Guid = guid;
            ParentGuid = parentGuid;
            RoofRepresentation = roofRepresentation?.Clone();
        }

        public BuildingMass(Polyline bottomOutline, List<double> levelHeights, Guid guid, Guid parentGuid)
        {
            BottomOutline = bottomOutline.Clone();
            LevelHeights = levelHeights.ToList();
            Guid = guid;
            ParentGuid = parentGuid;
            RoofRepresentation = null;
        }

        /// <summary>
        /// Creates a new identity; a null parent leaves ParentGuid as Guid.Empty.
        /// </summary>
        public BuildingMass(Polyline bottomOutline, List<double> levelHeights,  IHierarchyElement parent,
            Mesh roofRepresentation = null)
        {
            BottomOutline = bottomOutline.Clone();
            LevelHeights = levelHeights.ToList();
            Guid = Guid.NewGuid();
            ParentGuid = parent != null ? parent.Guid : Guid.Empty;
            RoofRepresentation = roofRepresentation?.Clone();
        }
        #endregion

        public override string ToString()
        {
            return $"Building Mass with {LevelHeights.Count} levels";
        }

        #region File I/O
        public static BuildingMass FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<BuildingMass>(jsonString);
        }
        #endregion

        #region Public Methods
        public bool ToleranceEquals(IComparableWithinTolerance another)
        {
            return another is BuildingMass buildingMass && ToleranceEquals(buildingMass);
        }

        /// <summary>
        /// The checks run cheapest first: parent Guid, level count, then each height by index
        /// within numerical tolerance, then the outline and finally the roof. For example, heights
        /// [3.0, 3.5] against [3.0, 3.5, 3.5] fail on the count before any value is compared.
        /// </summary>
        public bool ToleranceEqualsWithoutGuid(BuildingMass another)
        {
            if (another.ParentGuid != ParentGuid)
                return false;
            if (another.LevelHeights.Count != LevelHeights.Count)
                return false;
            for (int i = 0; i < LevelHeights.Count; i++)
                if (!another.LevelHeights[i].NumericalToleranceEquals(LevelHeights[i]))
                    return false;
            if (!another.BottomOutline.ToleranceEquals(BottomOutline))
                return false;
            if (!AreBothRoofRepresentationsSameWithinTolerance(RoofRepresentation, another.RoofRepresentation))
                return false;
            return true;
        }

        /// <summary>
        /// The constructor clones the roof, so the copy shares no roof mesh with this mass; with
        /// createNewGuid false it keeps this Guid.
        /// </summary>
        public BuildingMass Clone(bool createNewGuid = false)
        {
            var guid = createNewGuid ? Guid.NewGuid() : Guid;
            var heights = new List<double>();
            foreach (var height in LevelHeights)
                heights.Add(height);
            return new BuildingMass(BottomOutline.Clone(), heights, guid, ParentGuid, RoofRepresentation);
        }

        public double GetBuildingArea()
        {
            return BottomOutline.CalculateArea();
        }

        /// <summary>
        /// Mixes stored inputs (level heights, parent Guid) with values computed on each call; the
        /// mass's own Guid is passed separately in ToElement.
        /// </summary>
        public Dictionary<string, string> ToProperties()
        {
            return new Dictionary<string, string>
            {
                {this.ToClassAndPropertyKey(nameof(BuildingMass.LevelHeights)), LevelHeights.ToStringReport() },
                {this.ToClassAndPropertyKey(nameof(ParentGuid)), ParentGuid.ToString() },
                {this.ToClassAndOutputKey(nameof(BuildingMass.GetOverallHeight)), GetOverallHeight().ToStringReport() },
                {this.ToClassAndOutputKey(nameof(BuildingMass.GetBuildingArea)), GetBuildingArea().ToStringReport() },
                {this.ToClassAndOutputKey(nameof(BuildingMass.GetTotalFloorArea)), GetTotalFloorArea().ToStringReport() }
            };
        }

        public override Mesh ToRenderMesh()
        {
            // Extrudes and caps the outline by GetBottomToTopOutlineHeight, then joins the roof
            // mesh, if there is one, into a single mesh.
            var mesh = Mesh.ExtrudeAndCapPolyline(BottomOutline, GetBottomToTopOutlineHeight());
            var meshes = new List<Mesh> { mesh };
            // The cast to object makes this a plain reference null check that bypasses any
            // equality operator Mesh may define.
            if ((object)RoofRepresentation != null)
                meshes.Add(RoofRepresentation);
            return Mesh.JoinMeshes(meshes);
        }

        public Element ToElement()
        {
            return new Element(ToRenderMesh(), ColorSettings.BuildingMassColor, ToProperties(), Guid, GetType().Name, new List<Polyline> {BottomOutline});
        }

        /// <summary>
        /// Keeps the masses whose outlines intersect no parcel boundary, in their original order;
        /// the inner loop stops at the first parcel that hits. With an empty parcel list every mass
        /// is kept.
        /// </summary>
        public static List<BuildingMass> CleanFromIntersectedWithParcels(List<BuildingMass> buildingMassesToClean, List<Parcel> parcels)
        {
            var returnList = new List<BuildingMass>();
            foreach (var buildingMass in buildingMassesToClean)
            {
                bool doesntIntersect = true;
                foreach (var parcel in parcels)
                {
                    if (buildingMass.DoesIntersectWithParcel(parcel))
                    {
                        doesntIntersect = false;
                        break;
                    }
                }
                if (doesntIntersect)
                    returnList.Add(buildingMass);
            }
            return returnList;
        }

        /// <summary>
        /// Two null lists are equal and one null list is unequal; otherwise masses are compared
        /// pairwise by index, Guids included, so reordered lists compare unequal.
        /// </summary>
        public static bool ToleranceEquals(List<BuildingMass> a, List<BuildingMass> b)
        {
            if (a == null)
            {
                if (b == null)
                    return true;
                return false;
            }
            if (b == null)
                return false;

            if (a.Count != b.Count)
                return false;
            for (int i = 0; i < a.Count; i++)
                if (!a[i].ToleranceEquals(b[i]))
                    return false;
            return true;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Both curves are projected onto world XY first, so only their plan positions decide the
        /// result; the intersection records are discarded.
        /// </summary>
        private bool DoesIntersectWithParcel(Parcel parcel)
        {
            return TryIntersect.PolylinePolyline(
                BottomOutline.CreateProjection(Plane.CreateWorldXY()),
                parcel.Boundary.CreateProjection(Plane.CreateWorldXY()),
                out List<CurveIntersectionRecord> _);
        }

        private bool ToleranceEquals(BuildingMass another)
        {
            if (another.Guid != Guid) 
                return false;
            return ToleranceEqualsWithoutGuid(another);
        }

        /// <summary>
        /// Two missing roofs count as equal and one missing roof as unequal; the mesh tolerance
        /// comparison runs only when both exist.
        /// </summary>
        private bool AreBothRoofRepresentationsSameWithinTolerance(Mesh a, Mesh b)
        {
            if ((object)a == null)
            {
                if ((object)b == null)
                    return true;
                return false;
            }
            if ((object)b == null)
                return false;
            if (!a.ToleranceEquals(b))
                return false;
            return true;
        }
        #endregion
    }
}
