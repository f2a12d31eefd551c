/*
 * Holds a two-dimensional polyline rail with a building position, linked to a parent by Guid.
 * Every constructor validates its shape through the Shape setter. Polyline arguments are cloned
 * first, and line arguments are turned into a new polyline from their points. The constructors
 * differ by input geometry, by whether a position is given (Middle otherwise) and by whether the
 * Guid is supplied or generated. The rail is exported as an Element or JSON and compared within
 * tolerance on Guid, shape, position and parent.
 */
using Newtonsoft.Json;
using NextDesignerElements.Enums;
using NextDesignerElements.Interfaces;
using NextDesignerElements.Extensions;
using NextDesignerElements.Settings;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NextDesignerElements
{
    public class BuildingRail : IHierarchyElement, IElementConvertable, ICloneElementWithGuidOrWithout<BuildingRail>,
        IComparableWithinTolerance
    {
        #region Private Fields
        private Polyline _shape;
        #endregion

        #region Public Properties

        public Polyline Shape
        {
            get => _shape;
            // Runs the same checks as the building line setter: one XY plane is required, with at
            // most one hole for a closed shape and none for an open one. Unlike that setter, this
            // one stores the value itself; each constructor passes it a fresh polyline, so the
            // rail does not share its shape with the caller.
            private set
            {
                if (!value.IsOnOneXYPlane())
                    throw new ArgumentException("BuildingRail should be 2D");

                var plane = value.GetXYPlane();
                int holeCount = value.GetHolesCount(plane);
                if ((holeCount > 1 && value.IsClosed()) || (holeCount > 0 && !value.IsClosed()))
                    throw new ArgumentException("BuildingRail shouldn't self-intersect");

                _shape = value;
            }
        }
        /// <summary>
        /// Set only by the constructors; those without a position argument use Middle.
        /// </summary>
        public BuildingPosition BuildingPosition { get; }
        public Guid Guid { get; }
        /// <summary>
        /// Read-only after construction, unlike the settable parent link on BuildingLine.
        /// </summary>
        public Guid ParentGuid { get; }
        #endregion

        #region Constructors

        public BuildingRail(Polyline shape, Guid guid, Guid parentGuid)
        {
            Shape = shape.Clone();
            BuildingPosition = BuildingPosition.Middle;
            Guid = guid;
            ParentGuid = parentGuid;
        }

        /// <summary>
        /// Json.NET uses this constructor, so a deserialized rail keeps its stored position instead
        /// of the Middle default.
        /// </summary>
        [JsonConstructor]
        public BuildingRail(Polyline shape, BuildingPosition buildingPosition, Guid guid, Guid parentGuid)
        {
            Shape = shape.Clone();
            BuildingPosition = buildingPosition;
            Guid = guid;
            ParentGuid = parentGuid;
        }

        /// <summary>
        /// Generates a new Guid; a null parent gives ParentGuid the value Guid.Empty.
        /// </summary>
        public BuildingRail(Polyline shape,  IHierarchyElement parent)
        {
            Shape = shape.Clone();
            BuildingPosition = BuildingPosition.Middle;
            Guid = Guid.NewGuid();
            ParentGuid = parent != null ? parent.Guid : Guid.Empty;
        }

        public BuildingRail(Polyline shape, BuildingPosition buildingPosition, IHierarchyElement parent)
        {
            Shape = shape.Clone();
            BuildingPosition = buildingPosition;
            Guid = Guid.NewGuid();
            ParentGuid = parent != null ? parent.Guid : Guid.Empty;
        }

        /// <summary>
        /// Builds the polyline from the line's points, and that polyline then goes through the same
        /// validation as any other shape.
        /// </summary>
        public BuildingRail(Line line, Guid guid, Guid parentGuid)
        {
            Shape = new Polyline(line.ToPoints());
            BuildingPosition = BuildingPosition.Middle;
            Guid = guid;
            ParentGuid = parentGuid;
        }

        public BuildingRail(Line line, BuildingPosition buildingPosition, Guid guid, Guid parentGuid)
        {
            Shape = new Polyline(line.ToPoints());
            BuildingPosition = buildingPosition;
            Guid = guid;
            ParentGuid = parentGuid;
        }

        public BuildingRail(Line line, IHierarchyElement parent)
        {
            Shape = new Polyline(line.ToPoints());
            BuildingPosition = BuildingPosition.Middle;
            Guid = Guid.NewGuid();
            ParentGuid = parent != null ? parent.Guid : Guid.Empty;
        }

        public BuildingRail(Line line, BuildingPosition buildingPosition, IHierarchyElement parent)
        {
            Shape = new Polyline(line.ToPoints());
            BuildingPosition = buildingPosition;
            Guid = Guid.NewGuid();
            ParentGuid = parent != null ? parent.Guid : Guid.Empty;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Moves the stored polyline itself, since the getter returns the field rather than a copy.
        /// </summary>
        public void Move(Vector translationVector)
        {
            Shape.Move(translationVector);
        }

        public override string ToString()
        {
            return $"Building Rail defined by {Shape.Points.Count} Points";
        }

        /// <summary>
        /// Returns a new list, so adding or removing items does not change the shape's point list.
        /// </summary>
        public List<Point> ToPoints()
        {
            return Shape.Points.ToList();
        }

        public Interval3D ToInterval3D()
        {
            return Shape.ToInterval3D();
        }

        public Mesh ToRenderMesh()
        {
            return Shape.ToRenderMesh();
        }

        #region File I/O

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static BuildingRail FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<BuildingRail>(jsonString);
        }
        #endregion

        /// <summary>
        /// Lists only the position and the parent; the Guid is passed separately in ToElement.
        /// </summary>
        public Dictionary<string, string> ToProperties()
        {
            return new Dictionary<string, string>
            {
                {this.ToClassAndPropertyKey(nameof(BuildingPosition)), BuildingPosition.ToString() },
                {this.ToClassAndPropertyKey(nameof(ParentGuid)), ParentGuid.ToString() }
            };
        }

        public Element ToElement()
        {
            return new Element(Shape, ColorSettings.BuildingRailColor, ToProperties(), Guid, GetType().Name, new List<Polyline> {Shape});
        }

        public bool ToleranceEquals(IComparableWithinTolerance another)
        {
            // Resolves to the private BuildingRail overload as the more specific match, which
            // checks the Guid before the rest.
            return another is BuildingRail buildingRail && ToleranceEquals(buildingRail);
        }

        /// <summary>
        /// Compares the shape within tolerance and the position and parent Guid exactly; the rail's
        /// own Guid is ignored.
        /// </summary>
        public bool ToleranceEqualsWithoutGuid(BuildingRail another)
        {
            return another.Shape.ToleranceEquals(Shape) && another.BuildingPosition == BuildingPosition && another.ParentGuid == ParentGuid;
        }

        /// <summary>
        /// Keeps the position and the parent; with createNewGuid false the copy also keeps this
        /// Guid and compares equal to the original.
        /// </summary>
        public BuildingRail Clone(bool createNewGuid = false)
        {
            var guid = createNewGuid ? Guid.NewGuid() : Guid;
            return new BuildingRail(Shape.Clone(), BuildingPosition, guid, ParentGuid);
        }

        public double GetLength()
        {
            return Shape.GetLength();
        }

        /// <summary>
        /// Null lists are equal only to each other. Otherwise the counts must match and each pair
        /// at the same index must be equal, so reordered rails compare unequal.
        /// </summary>
        public static bool ToleranceEquals(List<BuildingRail> a, List<BuildingRail> b)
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

        private bool ToleranceEquals(BuildingRail another)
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
