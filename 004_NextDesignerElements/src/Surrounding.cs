/*
 * Represents surrounding context geometry: a mesh with a name, its own Guid, a parent Guid and
 * optional outline polylines. It can be built from a mesh, from an extruded footprint, from an
 * ESRI grid file, from dotbim elements, or from JSON. Every constructor copies the incoming mesh,
 * and Move changes the mesh and the polylines in place. Equality within tolerance checks the Guid
 * first and then ParentGuid, Name, Mesh and the polylines in order. ToElement and ToProperties
 * turn it into a scene element.
 */
using Newtonsoft.Json;
using NextDesignerElements.Attributes;
using NextDesignerElements.Enums;
using NextDesignerElements.Extensions;
using NextDesignerElements.Interfaces;
using NextDesignerElements.Parameters;
using NextDesignerElements.Settings;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Interfaces;
using NextDesignerImportExport;
using NextDesignerMathematics.Converters;
using NextDesignerMathematics.Data;
using NextDesignerMathematics.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NextDesignerElements
{
    public class Surrounding : ParameterGroup, IElementConvertable, 
                               IComparableWithinTolerance, IHierarchyElement, 
                               IGuid, IJsonConvertable, ICloneElementWithGuidOrWithout<Surrounding>
    {
        [Property(UserMode.Basic, UnitType.None)]
        public string Name { get; set; }

        public Mesh Mesh { get; }

        public Guid Guid { get; }

        public Guid ParentGuid { get; }

        /// <summary>
        /// Null only when the JSON constructor receives no list, or when a clone is made from such
        /// an instance; every other constructor starts with a list.
        /// </summary>
        public List<Polyline> Polylines { get; private set; }

        #region MANUAL_CONSTRUCTORS

        /// <summary>
        /// Gets a freshly generated Guid. ParentGuid is not assigned, so it keeps its default
        /// value.
        /// </summary>
        public Surrounding(Mesh mesh)
        {
            Name = "Surrounding";
            // The mesh is cloned so the caller can keep changing its own mesh without affecting
            // this instance.
            Mesh = mesh.Clone();
            Guid = Guid.NewGuid();
            Polylines = new List<Polyline>();
        }

        public Surrounding(Mesh mesh, Guid guid)
        {
            Name = "Surrounding";
            Mesh = mesh.Clone();
            Guid = guid;
            ParentGuid = Guid.Empty;
            Polylines = new List<Polyline>();
        }

        public Surrounding(Mesh mesh, string name, Guid guid)
        {
            Name = name;
            Mesh = mesh.Clone();
            Guid = guid;
            ParentGuid = Guid.Empty;
            Polylines = new List<Polyline>();
        }

        public Surrounding(Mesh mesh, Guid guid, Guid parentGuid)
        {
            Name = "Surrounding";
            Mesh = mesh.Clone();
            Guid = guid;
            ParentGuid = parentGuid;
            Polylines = new List<Polyline>();
        }

        public Surrounding(Mesh mesh, string name, Guid guid, Guid parentGuid)
        {
            Name = name;
            Mesh = mesh.Clone();
            Guid = guid;
            ParentGuid = parentGuid;
            Polylines = new List<Polyline>();
        }

        /// <summary>
        /// Builds the mesh by extruding and capping the footprint to the given height, and keeps a
        /// clone of the footprint as the only polyline.
        /// </summary>
        public Surrounding(Polyline polyline, double height)
        {
            Name = "Surrounding";
            Mesh = Mesh.ExtrudeAndCapPolyline(polyline, height);
            Guid = Guid.NewGuid();
            ParentGuid = Guid.Empty;
            Polylines = new List<Polyline> { polyline.Clone() };
        }
        #endregion

        #region JSON_CONSTRUCTORS

        /// <summary>
        /// Copies the incoming list into a new list, so adding or removing items on the caller's
        /// list does not affect this one; a null list stays null.
        /// </summary>
        [JsonConstructor]
        public Surrounding(Mesh mesh, string name, Guid guid, Guid parentGuid, List<Polyline> polylines = null)
        {
            Name = name;
            Mesh = mesh.Clone();
            Guid = guid;
            ParentGuid = parentGuid;
            Polylines = polylines != null ? polylines.ToList() : null;
        }

        #endregion

        #region METHODS

        /// <summary>
        /// Deep-copies the polylines and keeps Polylines null on the copy when it is null on the
        /// source. With createNewGuid false the copy keeps the same Guid and still passes the Guid
        /// check in ToleranceEquals.
        /// </summary>
        public Surrounding Clone(bool createNewGuid = false)
        {
            var guid = createNewGuid ? Guid.NewGuid() : Guid;

            var polylines = Polylines != null ? new List<Polyline>() : null;

            if (polylines != null)
            {
                foreach (var polyline in Polylines)
                {
                    polylines.Add(polyline.Clone());
                }
            }

            return new Surrounding(Mesh.Clone(), Name, guid, ParentGuid, polylines);
        }

        /// <summary>
        /// Moves the mesh and every polyline in place by the same vector, so the outlines stay
        /// lined up with the mesh.
        /// </summary>
        public void Move(Vector translationVector)
        {
            Mesh.Move(translationVector);

            if (Polylines != null)
            {
                foreach (var polyline in Polylines)
                {
                    polyline.Move(translationVector);
                }
            }
        }

        public override string ToString()
        {
            return nameof(Surrounding);
        }
        public Interval3D ToInterval3D()
        {
            return Mesh.ToInterval3D();
        }

        public List<Point> ToPoints()
        {
            return Mesh.ToPoints();
        }

        /// <summary>
        /// Returns a copy so that callers cannot change this instance's mesh.
        /// </summary>
        public Mesh ToRenderMesh()
        {
            return Mesh.Clone();
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static Surrounding FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<Surrounding>(jsonString);
        }

        /// <summary>
        /// Reads the grid file, turns it into a result-grid mesh, and wraps that mesh with a new
        /// Guid and the default name.
        /// </summary>
        public static Surrounding FromEsri(string filePath)
        {
            var esriGrid = EsriGridTools.CreateFromEsriGridFile(filePath);
            var mesh = Mesh.CreateResultGrid(esriGrid);

            return new Surrounding(mesh);
        }

        public bool ToleranceEquals(IComparableWithinTolerance another)
        {
            if (another is Surrounding anotherSurrounding)
            {
                return this.ToleranceEquals(anotherSurrounding);
            }

            return false;
        }

        /// <summary>
        /// Returns false at the first difference. ParentGuid and Name must match exactly, while the
        /// mesh and polylines only need to match within tolerance.
        /// </summary>
        public bool ToleranceEqualsWithoutGuid(Surrounding another)
        {
            if (ParentGuid != another.ParentGuid)
            {
                return false;
            }

            if (Name != another.Name)
            {
                return false;
            }

            if (!Mesh.ToleranceEquals(another.Mesh))
            {
                return false;
            }

            if (!AreBothPolylinesSame(Polylines, another.Polylines))
            {
                return false;
            }

            return true;
        }

        public Dictionary<string, string> ToProperties()
        {
            return new Dictionary<string, string>()
            {
                { this.ToClassAndPropertyKey(nameof(Name)), Name },
                { this.ToClassAndPropertyKey(nameof(Guid)), Guid.ToString() }
            };
        }

        /// <summary>
        /// Replaces a null Polylines with an empty list on this instance itself, so the change
        /// outlasts the call, and the same list object is handed to the element.
        /// </summary>
        public Element ToElement()
        {
            Polylines = Polylines ?? new List<Polyline>();

            return new Element(Mesh, ColorSettings.SurroundingsColor, ToProperties(), Guid, this.GetType().Name, Polylines);
        }

        /// <summary>
        /// Creates one Surrounding per element in the dotbim scene, in scene order, through the
        /// ToSurrounding extension.
        /// </summary>
        public static List<Surrounding> GetFromDotbim(string path)
        {
            var surroundings = new List<Surrounding>();

            var scene = DotbimTools.CreateFromDotbimFile(path);

            foreach (var element in scene.Elements)
            {
                surroundings.Add(element.ToSurrounding());
            }

            return surroundings;
        }

        /// <summary>
        /// Two null lists are equal, and one null list is not. Otherwise the lists are compared
        /// pairwise by position, so [A, B] against [B, A] fails unless A and B match each other.
        /// </summary>
        public static bool ToleranceEquals(List<Surrounding> a, List<Surrounding> b)
        {
            if (a == null)
            {
                if(b == null)
                {
                    return true;
                }

                return false;
            }

            if (b == null)
            {
                return false;
            }

            if (a.Count() != b.Count())
            {
                return false;
            }

            for (int i = 0; i < a.Count(); i++)
            {
                if (!a[i].ToleranceEquals(b[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Passes every mesh point and the lowest Z of the mesh's bounding box to the terrain,
        /// which computes the translation; Max is used unless another method is given.
        /// </summary>
        public Vector GetVectorToMoveOnTerrain (Terrain terrain, double distanceBetweenLevels, MoveOnTerrainMethod moveOnTerrainMethod = MoveOnTerrainMethod.Max)
        {
            var points = this.Mesh.ToPoints();

            var minimumZ = this.Mesh.ToInterval3D().IntervalZ.Start;

            return terrain.GetVectorToMoveOnTerrain(points, minimumZ, distanceBetweenLevels, moveOnTerrainMethod);
        }

        #endregion

        #region HELPERS

        /// <summary>
        /// Follows the same null, count and positional rules as the static list comparison, applied
        /// to polylines.
        /// </summary>
        private bool AreBothPolylinesSame(List<Polyline> a, List<Polyline> b)
        {
            if (a == null)
            {
                if (b == null)
                {
                    return true;
                }

                return false;
            }

            if (b == null)
            {
                return false;
            }

            if (a.Count() != b.Count())
            {
                return false;
            }

            for (int i = 0; i < a.Count(); i++)
            {
                if (!a[i].ToleranceEquals(b[i]))
                {
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// Differing Guids end the comparison before any geometry is checked.
        /// </summary>
        private bool ToleranceEquals(Surrounding another)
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
