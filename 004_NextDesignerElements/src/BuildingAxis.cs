/*
 * Holds a planar polyline that serves as a building's axis, together with a BuildingPosition, its
 * own Guid and a parent Guid. Every assignment of the shape goes through a setter that checks the
 * polyline lies on one XY plane and passes a hole-count test. Constructors accept a polyline,
 * which is cloned, or a line, which becomes a two-point polyline. The parent is given either as a
 * Guid or as a hierarchy element that may be null. The axis converts to points, bounds, a render
 * mesh, an Element, properties and JSON, and can be compared within tolerance one by one or as
 * ordered lists.
 */
using NextDesignerElements.Enums;
using NextDesignerElements.Extensions;
using NextDesignerElements.Interfaces;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics.Data;
using NextDesignerMathematics.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NextDesignerElements
{
    public class BuildingAxis : IElementConvertable, IHierarchyElement, IGuid, IJsonConvertable, IProperties, IComparableWithinTolerance, ICloneElementWithGuidOrWithout<BuildingAxis>
    {
        private Polyline _shape;
        
        public Polyline Shape
        {
            get
            {
                return _shape;
            }

            // Every constructor passes through this check, so a stored shape always lies on one XY
            // plane.
            private set
            {
                if (!value.IsOnOneXYPlane())
                {
                    throw new ArgumentException("BuildingAxis should be 2D");
                }

                var XYPlane = value.GetXYPlane();

                var holesCount = value.GetHolesCount(XYPlane);

                // A closed polyline may report up to one hole, while an open one must report none.
                // For example, an open shape with a count of 1 or a closed shape with a count of 2
                // throws.
                if ((holesCount > 1 && value.IsClosed()) || (holesCount > 0 && !value.IsClosed()) )
                {
                    throw new ArgumentException("BuildingAxis shouldn't self-intersect");
                }

                _shape = value;
            }
        }

        /// <summary>
        /// Middle unless a constructor is given a position.
        /// </summary>
        public BuildingPosition BuildingPosition { get; }

        public Guid Guid { get; }

        public Guid ParentGuid { get; }

        /// <summary>
        /// The shape is cloned, so moving the caller's polyline later does not move the axis.
        /// </summary>
        public BuildingAxis(Polyline shape, Guid guid, Guid parentGuid)
        {
            Shape = shape.Clone();
            BuildingPosition = BuildingPosition.Middle;
            Guid = guid;
            ParentGuid = parentGuid;
        }

        [JsonConstructor]
        public BuildingAxis(Polyline shape, BuildingPosition buildingPosition, Guid guid, Guid parentGuid)
        {
            Shape = shape.Clone();
            BuildingPosition = buildingPosition;
            Guid = guid;
            ParentGuid = parentGuid;
        }

        /// <summary>
        /// A null parent gives Guid.Empty as ParentGuid instead of throwing.
        /// </summary>
        public BuildingAxis(Polyline shape, IHierarchyElement parent)
        {
            Shape = shape.Clone();
            BuildingPosition = BuildingPosition.Middle;
            Guid = Guid.NewGuid();
            ParentGuid = parent != null ? parent.Guid : Guid.Empty;
        }

        public BuildingAxis(Polyline shape, BuildingPosition buildingPosition, IHierarchyElement parent)
        {
            Shape = shape.Clone();
            BuildingPosition = buildingPosition;
            Guid = Guid.NewGuid();
            ParentGuid = parent != null ? parent.Guid : Guid.Empty;
        }

        /// <summary>
        /// The line's points become a new polyline. The result still goes through the planarity and
        /// hole checks in the setter.
        /// </summary>
        public BuildingAxis(Line line, Guid guid, Guid parentGuid)
        {
            Shape = new Polyline(line.ToPoints());
            BuildingPosition = BuildingPosition.Middle;
            Guid = guid;
            ParentGuid = parentGuid;
        }

        public BuildingAxis(Line line, BuildingPosition buildingPosition, Guid guid, Guid parentGuid)
        {
            Shape = new Polyline(line.ToPoints());
            BuildingPosition = buildingPosition;
            Guid = guid;
            ParentGuid = parentGuid;
        }

        public BuildingAxis(Line line, IHierarchyElement parent)
        {
            Shape = new Polyline(line.ToPoints());
            BuildingPosition = BuildingPosition.Middle;
            Guid = Guid.NewGuid();
            ParentGuid = parent != null ? parent.Guid : Guid.Empty;
        }

        public BuildingAxis(Line line, BuildingPosition buildingPosition, IHierarchyElement parent)
        {
            Shape = new Polyline(line.ToPoints());
            BuildingPosition = buildingPosition;
            Guid = Guid.NewGuid();
            ParentGuid = parent != null ? parent.Guid : Guid.Empty;
        }

        /// <summary>
        /// Moves the shape in place.
        /// </summary>
        public void Move(Vector translationVector)
        {
            Shape.Move(translationVector);
        }

        public override string ToString()
        {
            return $"Building Axis defined by {Shape.Points.Count} Points";
        }

        /// <summary>
        /// Returns a new list of the shape's points.
        /// </summary>
        public List<Point> ToPoints()
        {
            return Shape.Points.ToList<Point>();
        }

        public Interval3D ToInterval3D()
        {
            return Shape.ToInterval3D();
        }

        public Mesh ToRenderMesh()
        {
            return Shape.ToRenderMesh();
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static BuildingAxis FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<BuildingAxis>(jsonString);
        }

        public Dictionary<string, string> ToProperties()
        {
            return new Dictionary<string, string>
            {
                { this.ToClassAndPropertyKey(nameof(BuildingPosition)), BuildingPosition.ToString() },
                { this.ToClassAndPropertyKey(nameof(ParentGuid)), ParentGuid.ToString() },
            };
        }

        public Element ToElement()
        {
            // The shape is passed both as the element's geometry and as its only outline.
            return new Element(Shape, Settings.ColorSettings.BuildingAxisColor, ToProperties(), Guid, GetType().Name, new List<Polyline> { Shape });
        }

        public bool ToleranceEquals(IComparableWithinTolerance another)
        {
            BuildingAxis anotherBuildingAxis = another as BuildingAxis;

            return (anotherBuildingAxis != null && ToleranceEquals(anotherBuildingAxis));
        }

        /// <summary>
        /// Ignores only the Guid. Shape, position and ParentGuid must all match.
        /// </summary>
        public bool ToleranceEqualsWithoutGuid(BuildingAxis another)
        {
            return another.Shape.ToleranceEquals(Shape) && another.BuildingPosition == BuildingPosition && another.ParentGuid == ParentGuid;
        }

        /// <summary>
        /// By default the copy keeps this Guid, and the shape is cloned again by the constructor it
        /// calls.
        /// </summary>
        public BuildingAxis Clone(bool createNewGuid=false)
        {
            Guid guid = createNewGuid ? Guid.NewGuid() : Guid;
            return new BuildingAxis(Shape.Clone(), BuildingPosition, guid, ParentGuid);
        }

        public double GetLength()
        {
            return Shape.GetLength();
        }

        /// <summary>
        /// Two null lists are equal and a single null list is not. Otherwise both lists must have
        /// the same length and match pair by pair in order.
        /// </summary>
        public static bool ToleranceEquals(List<BuildingAxis> a, List<BuildingAxis> b)
        {
            if (a == null)
            {
                if (b == null)
                {
                    return true;
                }
                return false;
            }
            else
            {
                if (b == null)
                {
                    return false;
                }

                if (a.Count != b.Count)
                {
                    return false;
                }

                for (int i = 0; i < a.Count; i++)
                {
                    // Within this class the call resolves to the private overload, so each pair
                    // must also share a Guid.
                    if (!a[i].ToleranceEquals(b[i]))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The Guid is checked first, and the remaining fields are compared only when the Guids
        /// match.
        /// </summary>
        private bool ToleranceEquals(BuildingAxis another)
        {
            if (Guid != another.Guid)
            {
                return false;
            }

            return ToleranceEqualsWithoutGuid(another);
        }
    }
}
