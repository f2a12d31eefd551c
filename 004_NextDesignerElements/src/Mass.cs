using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using NextDesignerElements.Interfaces;
using NextDesignerElements.Enums;
using NextDesignerElements.Settings;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics.Data;
using NextDesignerMathematics.Interfaces;

namespace NextDesignerElements
{
    /// <summary>
    /// Mass is a 3D generative block which represents a possible construction.
    /// </summary>
    public abstract class Mass : IHierarchyElement, IGuid, IJsonConvertable, IMeshRenderable
    {
        private Polyline _bottomOutline;
        /// <summary>
        /// 2D Polygon which defines the Bottom Outline of the Mass. Levels are increased along Z-axis.
        /// </summary>
        public Polyline BottomOutline
        {
            get
            {
                return _bottomOutline;
            }
            protected set
            {
                // Every assignment, including Move and SetOnXY, re-validates the outline, so an
                // operation that leaves an invalid polygon throws.
                if (!value.IsValid2DPolygon())
                {
                    throw new ArgumentException("Bottom outline should be a valid 2D polygon");
                }
                _bottomOutline = value;
            }
        }

        private List<double> _levelHeights;
        /// <summary>
        /// Retrieves/sets the List of the heights for each Mass's level. Levels are increased along Z-axis respectively for this sutructure.
        /// The length of the List should be equal or greater than 1.
        /// </summary>
        public List<double> LevelHeights
        {
            get
            {
                return _levelHeights;
            }
            protected set
            {
                // A null list throws NullReferenceException here rather than ArgumentException.
                if (value.Count < 1)
                {
                    throw new ArgumentException("There should be at least 1 level height");
                }
                foreach (var item in value)
                {
                    // Zero and negative heights are rejected, so the total height is always
                    // positive; the list is kept by reference, so later edits to it are not
                    // checked.
                    if (item <= 0.0)
                    {
                        throw new ArgumentException("Level's height should be > 0.0");
                    }
                }
                _levelHeights = value;
            }
        }

        /// <summary>
        /// Guid reference to the identity of the Second Generated Mass.
        /// </summary>
        public Guid Guid { get; protected set; }

        /// <summary>
        /// Guid reference to the identifier of the parent element for the Second Generated Mass.
        /// </summary>
        public Guid ParentGuid { get; protected set; }

        /// <summary>
        /// Serializes Mass into JSON string.
        /// </summary>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Generates a List of base Points which define Second Generated Mass (this).
        /// </summary>
        public List<Point> ToPoints()
        {
            List<Point> result = new List<Point>();
            result.AddRange(BottomOutline.Points);
            // Bottom points come before top points; the top outline is the bottom one raised by
            // the summed level heights.
            result.AddRange(GetTopOutline().Points);
            return result;
        }

        /// <summary>
        /// Generates Interval3D boundaries for Second Generated Mass.
        /// </summary>
        public Interval3D ToInterval3D()
        {
            return Point.CalculateInterval3D(ToPoints());
        }

        /// <summary>
        /// Calculates bottom to top Mass outline height.
        /// </summary>
        public double GetBottomToTopOutlineHeight()
        {
            // Example: levels of 3.0, 3.0 and 4.5 give 10.5.
            return LevelHeights.Sum();
        }

        /// <summary>
        /// Calculates top outline for Mass.
        /// </summary>
        public Polyline GetTopOutline()
        {
            return BottomOutline + new Vector(0.0, 0.0, GetBottomToTopOutlineHeight());
        }

        /// <summary>
        /// Calculates total Mass floor area.
        /// </summary>
        public double GetTotalFloorArea()
        {
            // Every level is taken to have the full bottom area, so three levels on a 200 m²
            // outline give 600 m² whatever the heights are.
            return BottomOutline.CalculateArea() * LevelHeights.Count;
        }

        /// <summary>
        /// Moves Mass with Translation Vector.
        /// </summary>
        public void Move(Vector translationVector)
        {
            BottomOutline += translationVector;
        }

        /// <summary>
        /// Projects Mass bottom outline on Rhino's XY-plane.
        /// </summary>
        public void SetOnXY()
        {
            BottomOutline = BottomOutline.CreateProjection(Plane.CreateWorldXY());
        }

        /// <summary>
        /// Returns vector to move mass on terrain
        /// </summary>
        /// <param name="terrain"> The terrain surface to move the mass on it </param>
        /// <param name="distanceBetweenLevels"> Vertical distance between all the levels in the mass </param>
        /// <param name="moveOnTerrainMethod"> Can be "minimal" or "maximal" value. Minimal means that all the terrain spare will be under the bottom outline of the mass.
        /// Maximal means that all the terrain spare will be above the (top outline of the mass - distanceBetweenLevels) </param>
        public Vector GetVectorToMoveOnTerrain(Terrain terrain, double distanceBetweenLevels, MoveOnTerrainMethod moveOnTerrainMethod = MoveOnTerrainMethod.Max)
        {
            // The outline is sampled every MassStepLength so the terrain is probed along edges,
            // not only at corners.
            List<Point> bottomOutlineDevidedPoints = BottomOutline.DivideByStepLength(GeneralSettings.MassStepLength);
            // The outline's own plane height is passed so the terrain can work out a relative
            // shift rather than an absolute level.
            double bottomOutlineZ = BottomOutline.GetXYPlane().Origin.Z;

            return terrain.GetVectorToMoveOnTerrain(bottomOutlineDevidedPoints, bottomOutlineZ, distanceBetweenLevels, moveOnTerrainMethod);
        }

        public double GetOverallHeight()
        {
            // Measured from the rendered mesh, so it can differ from the summed level heights if
            // the subclass mesh adds parts such as a roof.
            return ToRenderMesh().ToInterval3D().IntervalZ.GetLength();
        }

        public abstract Mesh ToRenderMesh();

        protected Mass() { }
    }
}
