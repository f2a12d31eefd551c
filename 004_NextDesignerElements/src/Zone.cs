/*
 * Zone is a named, coloured 2D polygon with its own Guid and parent Guid; it is created empty and
 * filled in through settable properties. The Boundary setter is the single entry point for
 * geometry: it copies the given polyline, requires a valid 2D polygon and turns it
 * counter-clockwise seen from the top. Area, points, bounds and the render mesh are all read from
 * that stored polygon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using NextDesignerElements.Attributes;
using NextDesignerMathematics;
using NextDesignerMathematics.Converters;
using NextDesignerMathematics.Data;
using NextDesignerMathematics.Interfaces;
using System.Drawing;
using NextDesignerElements.Parameters;
using NextDesignerElements.Enums;
using NextDesignerElements.Interfaces;
using NextDesignerGeometry.Geometry;
using Point = NextDesignerGeometry.Geometry.Point;

namespace NextDesignerElements
{
    public class Zone : ParameterGroup, IHierarchyElement, IGuid, IJsonConvertable
    {
        #region Properties
        [Property(UserMode.Basic)]
        public string Name { get; set; }

        private Polyline _boundary;
        public Polyline Boundary
        {
            get => _boundary;
            set
            {
                // Cloning keeps the caller's polyline from being shared, and keeps the Reverse
                // below from changing the caller's object.
                Polyline newBoundary = value.Clone();

                if (!newBoundary.IsValid2DPolygon())
                {
                    throw new ArgumentException("Zone should be a valid 2D polygon");
                }

                if (!newBoundary.IsCounterClockwiseFromTop())
                {
                    // Orientation is normalised so that all later code can rely on
                    // counter-clockwise order.
                    newBoundary.Reverse();
                }

                _boundary = newBoundary;
            }
        }

        [Property(UserMode.Advanced)]
        public Color Color { get; set; }
        #endregion

        #region Implementation of IGuid
        public Guid Guid { get; set; }
        #endregion

        #region Implementation of IHierarchyElement

        public Guid ParentGuid { get; set; }

        #endregion

        #region Implementation of ISpatialInstance

        public void Move(Vector translationVector)
        {
            // Moves the stored polyline in place without going through the setter; a pure
            // translation keeps both validity and orientation, so no recheck is needed.
            Boundary.Move(translationVector);
        }
        #endregion

        #region Override of ToString

        public override string ToString()
        {
            return $"{GetType().Name} defined by {Boundary.Points.Count} Points";
        }
        #endregion

        #region Implementation of ISampleableArea

        public List<Point> ToPoints()
        {
            // ToList returns a new list, so adding to or removing from it leaves the boundary
            // unchanged.
            return Boundary.Points.ToList();
        }

        public Interval3D ToInterval3D()
        {
            return Boundary.ToInterval3D();
        }

        public Mesh ToRenderMesh()
        {
            return Boundary.TriangulateUsingEarClipping(true);
        }
        #endregion

        #region Additional functionality
        /// <summary>
        /// Does not take z coordinate into consideration! XY Plane only is taken into consideration.
        /// </summary>
        public double GetAreaOnXY()
        {
            return Boundary.CalculateArea();
        }
        #endregion

        #region Implementation of IJsonConvertable

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
        #endregion

        /// <summary>
        /// Leaves Boundary null and Guid and ParentGuid as Guid.Empty until assigned; members that
        /// read Boundary need it set first.
        /// </summary>
        public Zone() {}
    }
}
