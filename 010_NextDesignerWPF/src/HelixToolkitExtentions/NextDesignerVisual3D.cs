/*
 * Displays one NextDesigner mesh as a Helix mesh visual, tagged with an element Guid and name. The
 * constructor converts the mesh to WPF geometry once and builds a wireframe of deduplicated
 * structural edges; Tessellate hands back that stored geometry, so UpdateModel always shows it.
 * When scaling is on, mesh and wireframe share one 0.99 scale about the bounding-box center. The
 * wireframe is only stored in Wireframe, not attached to this visual.
 */
using HelixToolkit.Wpf;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry;
using NextDesignerWPF.Converters;
using NextDesignerWPF.Extensions;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace NextDesignerWPF.HelixToolkitExtentions
{
    public class NextDesignerVisual3D : MeshElement3D
    {
        public static readonly DependencyProperty CenterProperty =
            DependencyProperty.Register(
                "Center",
                typeof(Point3D),
                typeof(NextDesignerVisual3D),
                new UIPropertyMetadata(default(Point3D), GeometryChanged));

        /// <summary>
        /// Backed by CenterProperty, whose changes run the GeometryChanged callback.
        /// </summary>
        public Point3D InsertionPoint
        {
            get
            {
                return (Point3D)GetValue(CenterProperty);
            }

            set
            {
                SetValue(CenterProperty, value);
            }
        }

        public Dictionary<string, string> Properties;

        public Guid? ElementGuid { get; set; }
        public string ElementName { get; set; }
        public MeshGeometry3D Mesh { get; set; }
        public LinesVisual3D Wireframe { get; set; }

        public List<Mesh> ND_Wireframe { get; set; }

        public NextDesignerVisual3D(
            NextDesignerGeometry.Geometry.Mesh mesh,
            System.Windows.Media.Media3D.Material material,
            Guid elementGuid,
            string elementName,
            bool scaleMesh = true)
        {
            ND_Wireframe = new List<Mesh>();

            this.ElementGuid = elementGuid;

            this.ElementName = elementName;
            this.Mesh = mesh.ToWPF();

            // Bounding-box center used as the fixed point of the shrink; e.g. with center (10,0,0)
            // a vertex at (20,0,0) moves to (19.9,0,0).
            var center = mesh.ToInterval3D().GetCenter();

            this.Wireframe = GetWireframeSimple(mesh);

            this.Material = material;
            // Same material on both sides, so faces show whichever way their winding points.
            this.BackMaterial = material;

            ScaleTransform3D myScaleTransform = new ScaleTransform3D();
            myScaleTransform.CenterX = center.X;
            myScaleTransform.CenterY = center.Y;
            myScaleTransform.CenterZ = center.Z;

            myScaleTransform.ScaleX = 0.99;
            myScaleTransform.ScaleY = 0.99;
            myScaleTransform.ScaleZ = 0.99;

            if (scaleMesh)
            {
                Transform3DGroup myTransform3DGroup = new Transform3DGroup()
                {
                };

                myTransform3DGroup.Children.Add(myScaleTransform);

                this.Transform = myTransform3DGroup;

                if (Wireframe != null)
                    Wireframe.Transform = myTransform3DGroup;
            }

            // Must come after Mesh is set, since Tessellate returns that property.
            this.UpdateModel();
        }

        private LinesVisual3D GetWireframeSimple(NextDesignerGeometry.Geometry.Mesh mesh)
        {
            try
            {
                // Any exception during welding or edge extraction returns null, leaving Wireframe
                // unset and skipping its transform.
                var weldedMesh = mesh.WeldVertices();
                var lines = weldedMesh.ToRenderMesh().ExtractStructuralEdges().ToLines(weldedMesh);

                var distinctLines = new List<Line>();
                // Pairwise tolerance comparison against the lines kept so far, quadratic in the
                // edge count; a line is kept only if none of them matches it.
                foreach (var line in lines)
                {
                    bool contains = false;
                    foreach (var l in distinctLines)
                    {
                        if (line.ToleranceEquals(l))
                        {
                            contains = true;
                        }
                    }

                    if (!contains)
                    {
                        distinctLines.Add(line);
                    }
                }

                return distinctLines.ToWPF();
            }
            catch (Exception)
            {

            }
            return null;
        }
        /// <summary>
        /// Returns the geometry converted in the constructor instead of generating new geometry.
        /// </summary>
        protected override MeshGeometry3D Tessellate()
        {
            return Mesh;
        }
    }
}
