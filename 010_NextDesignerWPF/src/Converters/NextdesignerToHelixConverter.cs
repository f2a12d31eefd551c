/*
 * Turns an element scene into Helix Toolkit visuals: one mesh visual per element with geometry, a
 * line wireframe of mesh edges, and text billboards placed above element bounds. Element names
 * decide both default visibility and billboard style, with the zone names hidden in the 3D view
 * and labelled by their zone-name property. The nested flattener walks a WPF visual tree, gathers
 * each MeshGeometry3D it reaches and merges them into one green model.
 */
using HelixToolkit.Wpf;
using NextDesignerGeometry.Extensions;
using NextDesignerWPF.HelixToolkitExtentions;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Interfaces;
using System.Windows.Media;
using System.Windows.Media.Animation;
using NextDesignerWPF.Views;
using NextDesignerWPF.Components;
using NextDesignerElements;
using Vector = NextDesignerGeometry.Geometry.Vector;

namespace NextDesignerWPF.Converters
{
    public static class NextdesignerToHelixConverter
    {

        public static LinesVisual3D ToHelixWireframe(this ElementScene elementScene)
        {
            var concatenationThreshold = 10000;

            // Only Mesh geometry contributes; other geometry types become null in the cast and are
            // filtered out before edges are read.
            var meshes = elementScene.Elements.Select(x => x.Geometry as Mesh);

            var lines = meshes.Where(x => x != null).SelectMany(x => x.GetBoundaryEdges()).ToList();


            // Adds the edges of each render mesh, split into segments, keeping only segments whose
            // unit direction has Z exactly 1, that is, pointing straight up; a segment pointing
            // straight down (Z = -1) is not kept.
            var wiresGeo = meshes.Where(x => x != null).SelectMany(x => x.ToRenderMesh().CreatePolylinesFromEdges().SelectMany(c => c.GetSegments()).Where(d => d.Vector.GetUnitized().Z == 1).Select(e => e)).ToList();

            lines.AddRange(wiresGeo);

            // Above the threshold nothing is drawn: with 12,000 collected lines an empty
            // LinesVisual3D is returned, while 9,999 lines are all converted.
            return lines.Count < concatenationThreshold ? lines.ToWPF() : new List<Line>().ToWPF();
        }

        /// <summary>
        /// Returns true only when the two lines match within tolerance in either direction, as the
        /// last step tries the other line as given and then reversed. The Z comparison of start
        /// points and the parallel test run first and return false early when they fail.
        /// </summary>
        public static bool AreColinearAndToleranceEqualNotOriented(this Line line, Line otherLine)
        {
            if (!line.StartPoint.Z.ToleranceEquals(otherLine.StartPoint.Z) && !line.StartPoint.Z.ToleranceEquals(otherLine.EndPoint.Z))
            {
                return false;
            }


            if (!Line.AreParallel(line, otherLine))
            {
                return false;
            }

            var result = false;
            result = line.ToleranceEquals(otherLine);
            if (!result)
            {
                result = line.ToleranceEquals(otherLine.CreateReversed());
            }

            return result;
        }


        public static List<NextDesignerVisual3D> ToHelix(this ElementScene elementScene, ref Dictionary<string, string> properties)
        {
            // The caller's dictionary is replaced only when both it and the scene's properties are
            // non-null; a null argument stays null. The scene's properties must be a
            // Dictionary<string, string>, or the cast throws.
            if (properties != null)
            {
                if(elementScene.Properties != null)
                {
                    properties = (Dictionary<string, string>)elementScene.Properties;
                }
                
            }

            var result = new List<NextDesignerVisual3D>();
            foreach (var element in elementScene.Elements)
            {
                // Elements without geometry give null and are left out, so the result can be
                // shorter than the element list.
                var visual3d = ToHelix(element);
                if (visual3d != null)
                {
                    result.Add(visual3d);
                }
            }

            return result;
        }

        public static NextDesignerVisual3D ToHelix(this Element element)
        {
            if (element.Geometry != null)
            {
                // Any geometry that is not IMeshRenderable makes this cast throw
                // InvalidCastException.
                var mesh = ((IMeshRenderable)element.Geometry).ToRenderMesh();

                SolidColorBrush eyeBrush = new SolidColorBrush(element.Color.ToMediaColour());
                MaterialGroup eyeMaterial = new MaterialGroup();
                eyeMaterial.Children.Add(new DiffuseMaterial(eyeBrush));


                var isVisable = true;
                // Elements named BuildingZone, CheckZone, BuildingLine or ExludedZone are created
                // hidden; all other names are visible.
                switch (element.Name)
                {
                    case "BuildingZone":
                        isVisable = false;
                        break;
                    case "CheckZone":
                        isVisable = false; break;
                    case "BuildingLine":
                        isVisable = false; break;
                    case "ExludedZone":
                        isVisable = false; break;
                    default:
                        break;
                }
                var result = new NextDesignerVisual3D(mesh, eyeMaterial, element.Guid, element.Name, isVisable);
                result.Properties = element.Properties;
                // A Name entry is added only when missing, so an existing Name property keeps its
                // value.
                if (!result.Properties.ContainsKey("Name"))
                {
                    result.Properties.Add("Name", element.Name);
                }
                return result;
            }

            return null;
        }
        public static BillboardTextVisual3D ToHelixBillboard(this Element element)
        {
            
            var billboard = new BillboardTextVisual3D();
            // The label sits at the centre of the geometry's bounding interval raised by 7 in Z;
            // CheckZone labels get another 7, so a zone centred at Z = 0 is labelled at Z = 14
            // while a BuildingZone sits at Z = 7.
            var center = element.Geometry.ToInterval3D().GetCenter() + new Vector(0, 0, 7);
            var text = string.Empty;
            if (element.Name == "CheckZone"|| element.Name == "BuildingZone")
            {
                // Takes the value of the property whose key contains "Zone Name"; no match gives
                // null text, and more than one match makes SingleOrDefault throw.
                text = element.Properties.Where(x => x.Key.Contains("Zone Name")).Select(x => x.Value).SingleOrDefault();
                billboard.Height = 5;
                billboard.FontSize = 10;
                billboard.FontWeight = FontWeights.Normal;
                if(element.Name == "CheckZone")
                {
                    center += new Vector(0, 0, 7);
                }
                
            }
            else
            {
                text = element.Name;
                billboard.Height = 1;
                billboard.FontSize = 5;
            }
            billboard.Text = text;
            
            
            billboard.Position = center.ToWPF();
            // Alpha 0 makes the background fully transparent.
            billboard.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 10, 10, 10));
            return billboard;
        }

        public static class Visual3DFlattener
        {
            public static Visual3D FlattenVisual3D(Visual3D visual3D)
            {
                var combinedMesh = CombineMeshes(GetMeshes(visual3D));

                var material = new DiffuseMaterial(new SolidColorBrush(System.Windows.Media.Colors.Green));
                var geomModel = new GeometryModel3D(combinedMesh, material);

                return new ModelVisual3D() { Content = geomModel };
            }

            public static List<MeshGeometry3D> GetMeshes(Visual3D visual3D)
            {
                var meshes = new List<MeshGeometry3D>();
                TraverseVisual3D(visual3D, ref meshes);
                return meshes;
            }

            /// <summary>
            /// A ModelVisual3D contributes its own mesh, or the meshes of its Model3DGroup, and its
            /// visual children are then searched as well, so meshes are gathered in depth-first
            /// order.
            /// </summary>
            private static void TraverseVisual3D(Visual3D visual3D, ref List<MeshGeometry3D> meshes)
            {
                if (visual3D is ModelVisual3D model)
                {
                    if (model.Content is GeometryModel3D geomModel)
                    {
                        if (geomModel.Geometry is MeshGeometry3D mesh)
                        {
                            meshes.Add(mesh);
                        }
                    }
                    else if (model.Content is Model3DGroup modelGroup)
                    {
                        TraverseModel3DGroup(modelGroup, ref meshes);
                    }
                }

                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual3D); i++)
                {
                    if (VisualTreeHelper.GetChild(visual3D, i) is Visual3D childVisual)
                    {
                        TraverseVisual3D(childVisual, ref meshes);
                    }
                }
            }

            private static void TraverseModel3DGroup(Model3DGroup modelGroup, ref List<MeshGeometry3D> meshes)
            {
                foreach (var model in modelGroup.Children)
                {
                    if (model is GeometryModel3D geomModel)
                    {
                        if (geomModel.Geometry is MeshGeometry3D mesh)
                        {
                            meshes.Add(mesh);
                        }
                    }
                    else if (model is Model3DGroup subGroup)
                    {
                        TraverseModel3DGroup(subGroup, ref meshes);
                    }
                }
            }

            /// <summary>
            /// Triangle indices are shifted by the number of positions already merged so they keep
            /// pointing at their own vertices: if the first mesh has 4 positions, index 0 of the
            /// second mesh becomes 4. Normals and texture coordinates are appended in the same mesh
            /// order, and meshes with null Positions are skipped entirely.
            /// </summary>
            private static MeshGeometry3D CombineMeshes(List<MeshGeometry3D> meshes)
            {
                var combinedMesh = new MeshGeometry3D();
                var vertexOffset = 0;

                foreach (var mesh in meshes)
                {
                    if (mesh.Positions != null)
                    {
                        // Add positions
                        foreach (var position in mesh.Positions)
                        {
                            combinedMesh.Positions.Add(position);
                        }

                        // Add normals
                        foreach (var normal in mesh.Normals)
                        {
                            combinedMesh.Normals.Add(normal);
                        }

                        // Add texture coordinates
                        foreach (var texCoord in mesh.TextureCoordinates)
                        {
                            combinedMesh.TextureCoordinates.Add(texCoord);
                        }

                        // Add triangle indices
                        foreach (var index in mesh.TriangleIndices)
                        {
                            combinedMesh.TriangleIndices.Add(index + vertexOffset);
                        }

                        vertexOffset += mesh.Positions.Count;
                    }
                }

                return combinedMesh;
            }
        }

    }
}
