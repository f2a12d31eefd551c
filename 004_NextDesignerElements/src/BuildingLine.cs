/*
 * Holds a two-dimensional polyline element tied to a parent by Guid, validating each shape before
 * storing a copy of it. Instances are created directly or through FromJson, and both paths run the
 * Shape setter's checks. They are then exported as an Element, a hierarchy element or JSON.
 * Equality within tolerance goes from the public interface method through a private Guid check to
 * the shape and parent comparison, and the static list form applies it pairwise.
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
using NextDesignerGeometry.Geometry.Intersection;
using NextDesignerGeometry.Interfaces;
using NextDesignerGeometry.Wrappers;

using System;
using System.Collections.Generic;
using System.Linq;

using ParamGroup = NextDesignerElements.Parameters.ParameterGroup;

namespace NextDesignerElements
{
    public class BuildingLine : ParamGroup, IElementConvertable, IComparableWithinTolerance, IHierarchyElement,
        ICloneElementWithGuidOrWithout<BuildingLine>
    {
        private Polyline _shape;

        [Property(UserMode.Basic)]
        public Polyline Shape
        {
            get => _shape;
            // Rejects a polyline that is not on one XY plane, then counts holes on that plane: a
            // closed outline may report at most one and an open one none, and anything else
            // throws. A polyline that passes is stored as a clone, so later changes to the
            // caller's polyline do not reach this element.
            private set
            {
                if (!value.IsOnOneXYPlane())
                    throw new ArgumentException("BuildingLine should be 2D");

                var plane = value.GetXYPlane();
                int holeCount = value.GetHolesCount(plane);
                if ((holeCount > 1 && value.IsClosed()) || (holeCount > 0 && !value.IsClosed()))
                    throw new ArgumentException("BuildingLine shouldn't self-intersect");

                _shape = value.Clone();
            }
        }

        public Guid Guid { get; }

        public Guid ParentGuid { get; set; }

        /// <summary>
        /// Json.NET builds instances through this constructor, so deserialized shapes pass the same
        /// validation as hand-built ones.
        /// </summary>
        [JsonConstructor]
        public BuildingLine(Polyline shape, Guid guid, Guid parentGuid)
        {
            Shape = shape.Clone();
            Guid = guid;
            ParentGuid = parentGuid;
        }

        /// <summary>
        /// Moves the stored polyline itself, since the getter returns the field rather than a copy.
        /// </summary>
        public void Move(Vector translationVector)
        {
            Shape.Move(translationVector);
        }

        /// <summary>
        /// With createNewGuid false the copy keeps this Guid, so it still equals the original under
        /// ToleranceEquals; pass true to get a distinct identity with the same shape and parent.
        /// </summary>
        public BuildingLine Clone(bool createNewGuid = false)
        {
            var guid = createNewGuid ? Guid.NewGuid() : Guid;
            return new BuildingLine(Shape.Clone(), guid, ParentGuid);
        }

        public override string ToString()
        {
            return $"Building Line defined by {Shape.Points.Count} Points";        
        }

        public Dictionary<string, string> ToProperties()
        {
            return new Dictionary<string, string>
            {
                {this.ToClassAndPropertyKey(nameof(Guid)), Guid.ToString() },
                {this.ToClassAndPropertyKey(nameof(ParentGuid)), ParentGuid.ToString() }
            };
        }

        public Element ToElement()
        {
            return new Element(Shape, ColorSettings.BuildingLineColor, ToProperties(), Guid, GetType().Name, new List<Polyline> {Shape});
        }

        public Polyline2DHierarchyElement ToPolyline2DHierarchyElement()
        {
            return new Polyline2DHierarchyElement(Shape, Guid, ParentGuid);
        }

        #region File I/O

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static BuildingLine FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<BuildingLine>(jsonString);
        }
        #endregion

        public bool ToleranceEquals(IComparableWithinTolerance another)
        {
            // The call resolves to the private BuildingLine overload because it is the more
            // specific match, so it does not recurse into this method.
            return another is BuildingLine buildingLine && ToleranceEquals(buildingLine);
        }

        public bool ToleranceEqualsWithoutGuid(BuildingLine another)
        {
            return another.Shape.ToleranceEquals(Shape) && another.ParentGuid == ParentGuid;
        }

        /// <summary>
        /// Two null lists count as equal and a single null as unequal. Otherwise the lists match
        /// only when their counts are equal and each pair at the same index matches, so the same
        /// lines in another order compare unequal.
        /// </summary>
        public static bool ToleranceEquals(List<BuildingLine> a, List<BuildingLine> b)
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

        #region Private Methods
        private bool ToleranceEquals(BuildingLine another)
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
