/*
 * Converts an ElementScene to the dotbim file model and builds an ElementScene back from a dotbim
 * file. On export, mesh id 0 holds a point marker and mesh id 1 an arrow symbol, and these two are
 * shared by every point and ray element. Each of those elements places the shared mesh through its
 * own vector and rotation. Every other element gets its own mesh, numbered from 2 upward, with no
 * rotation and a zero vector. On import, each element's mesh is found by id, rotated about the
 * origin by the stored quaternion and then moved by the stored vector.
 */
using NextDesignerGeometry;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics.Converters;
using System.Collections.Generic;
using System.Linq;

namespace NextDesignerImportExport
{
    public static class DotbimTools
    {
        /// <summary>
        /// Exports ElementScene object to 3D .bim(.json or .bson) file
        /// </summary>        
        public static dotbim.File ToDotbim(this NextDesignerGeometry.Extensions.ElementScene elementScene)
        {
            List<dotbim.Mesh> meshesToExport = new List<dotbim.Mesh>();
            List<dotbim.Element> elementsToExport = new List<dotbim.Element>();

            //These are needed to export Points and Rays
            AddPointMeshAsFirstMeshToFile(meshesToExport);
            // The two shared meshes must be added before the loop, so that ids 0 and 1 exist and
            // the loop's numbering starting at 2 does not collide with them.
            AddRayMeshAsSecondMeshToFile(meshesToExport);

            // The counter grows only for mesh elements. For example, a scene of [Point, MeshA,
            // Ray, MeshB] exports MeshA as id 2 and MeshB as id 3.
            int meshId = 2;
            foreach (var element in elementScene.Elements)
            {
                var geometry = element.Geometry;

                if (geometry is Point point)
                {
                    elementsToExport.Add(CreateElementForPoint(point, element));
                }
                else if (element.Geometry is Ray ray)
                {
                    elementsToExport.Add(CreateElementForRay(ray, element));
                }
                else
                {
                    // Any geometry that is neither a Point nor a Ray must implement
                    // IMeshRenderable, or this cast throws InvalidCastException.
                    var mesh = ((IMeshRenderable)element.Geometry).ToRenderMesh();
                    meshesToExport.Add(mesh.ToDotbim(meshId));
                    elementsToExport.Add(CreateElementForMesh(meshId, element));
                    meshId++;
                }

            }

            // The schema version is always written as 1.0.0, and the scene properties become the
            // file's Info.
            return new dotbim.File()
            {
                Meshes = meshesToExport,
                Elements = elementsToExport,
                Info = elementScene.Properties,
                SchemaVersion = "1.0.0"
            };
        }

        /// <summary>
        /// Only schema versions 1.0.0 and 1.1.0 are accepted; any other value throws
        /// ArgumentException. Every imported element becomes a mesh element, so exported points and
        /// rays come back as their transformed marker meshes.
        /// </summary>
        public static ElementScene CreateFromDotbimFile(string path)
        {
            var bimFile = dotbim.File.Read(path);


            if (bimFile.SchemaVersion == "1.0.0" || bimFile.SchemaVersion == "1.1.0")
            {
                List<Element> elements = new List<Element>();
                foreach (var element in bimFile.Elements)
                {
                    elements.Add(element.ToNextDesigner(bimFile));
                }

                return new ElementScene(elements, bimFile.Info);
            }
            else
                throw new System.ArgumentException("Not recognized schema_version, should be 1.0.0 or 1.1.0");
        }
               

        /// <summary>
        /// Vertices are flattened into consecutive x, y, z doubles, and the indices are copied as
        /// they are.
        /// </summary>
        private static dotbim.Mesh ToDotbim(this Mesh nextDesignerMesh, int meshId)
            => new dotbim.Mesh()
            {
                Indices = nextDesignerMesh.Indices.ToList(),
                Coordinates = nextDesignerMesh.Vertices.ToDoubles(),
                MeshId = meshId
            };

        /// <summary>
        /// ToPoints throws if the number of coordinates is not a multiple of 3.
        /// </summary>
        private static Mesh ToNextDesigner(this dotbim.Mesh dotbimMesh)
            => new Mesh(dotbimMesh.Coordinates.ToPoints(), dotbimMesh.Indices);

        private static Element ToNextDesigner(this dotbim.Element dotbimElement, dotbim.File file)
        {
            // First throws InvalidOperationException when no mesh in the file has the element's
            // MeshId.
            Mesh dotbimMesh = (file.Meshes.First(x => x.MeshId == dotbimElement.MeshId)).ToNextDesigner();

            var quaternion = new Quaternion(dotbimElement.Rotation.Qx,
                dotbimElement.Rotation.Qy,
                dotbimElement.Rotation.Qz,
                dotbimElement.Rotation.Qw);

            // Rotation is applied before translation because the rotation is about the origin.
            // Applying them in the other order would swing the translated mesh around the origin.
            var transformedMesh = dotbimMesh.GetRotatedAroundOrigin(quaternion.ToEulerAngles())
                    + new Vector(dotbimElement.Vector.X, dotbimElement.Vector.Y, dotbimElement.Vector.Z);

            // Guid.Parse throws FormatException on a malformed guid string. The dotbim Type field
            // is passed back as the last argument, which export filled from the element name.
            return new Element(transformedMesh,
                System.Drawing.Color.FromArgb(dotbimElement.Color.A, dotbimElement.Color.R, dotbimElement.Color.G, dotbimElement.Color.B),
                dotbimElement.Info,
                System.Guid.Parse(dotbimElement.Guid), dotbimElement.Type);
        }

        private static void AddPointMeshAsFirstMeshToFile(List<dotbim.Mesh> meshes)
        {
            // The marker sits at the origin so that the element's vector alone gives the point's
            // position.
            var point = new Point(0, 0, 0);

            var mesh = point.ToRenderMesh().ToDotbim(0);

            meshes.Add(mesh);
        }

        private static void AddRayMeshAsSecondMeshToFile(List<dotbim.Mesh> meshes)
        {
            var mesh = Mesh.CreateArrowSymbol2D(1).ToDotbim(1);

            meshes.Add(mesh);
        }

        private static dotbim.Element CreateElementForPoint(Point point, Element element)
        {
            // Qw = 1 with zero x, y and z is the identity quaternion, so the marker is only
            // translated, to the point's coordinates.
            return new dotbim.Element

            {
                Color = new dotbim.Color
                {
                    A = element.Color.A,
                    R = element.Color.R,
                    G = element.Color.G,
                    B = element.Color.B
                },
                Guid = element.Guid.ToString(),
                Info = element.Properties,
                Rotation = new dotbim.Rotation
                {
                    Qw = 1,
                    Qx = 0,
                    Qy = 0,
                    Qz = 0
                },
                MeshId = 0,
                Type = element.Name,
                Vector = new dotbim.Vector
                {
                    X = point.X,
                    Y = point.Y,
                    Z = point.Z
                }
            };
        }

        private static dotbim.Element CreateElementForRay(Ray ray, Element element)
        {
            // Finds the rotation that turns the Y unit vector onto the ray direction and converts
            // both parts of the result into a quaternion. This lets the single arrow mesh at id 1
            // be turned to face along the ray and placed at the ray's origin.
            var xzPlaneIntoYDirectionRotation = Vector.CalculateRotation(Vector.CreateYUnit(), ray.Direction);
            var quaternion = xzPlaneIntoYDirectionRotation.Item2.ToQuaternion(xzPlaneIntoYDirectionRotation.Item1);

            return new dotbim.Element

            {
                Color = new dotbim.Color
                {
                    A = element.Color.A,
                    R = element.Color.R,
                    G = element.Color.G,
                    B = element.Color.B
                },
                Guid = element.Guid.ToString(),
                Info = element.Properties,
                Rotation = new dotbim.Rotation
                {
                    Qw = quaternion.W,
                    Qx = quaternion.X,
                    Qy = quaternion.Y,
                    Qz = quaternion.Z
                },
                MeshId = 1,
                Type = element.Name,
                Vector = new dotbim.Vector
                {
                    X = ray.Origin.X,
                    Y = ray.Origin.Y,
                    Z = ray.Origin.Z
                }
            };
        }

        private static dotbim.Element CreateElementForMesh(int meshId, Element element)
        {
            // Mesh coordinates are already in their final position, so the element uses the
            // identity rotation and a zero vector.
            return new dotbim.Element

            {
                Color = new dotbim.Color
                {
                    A = element.Color.A,
                    R = element.Color.R,
                    G = element.Color.G,
                    B = element.Color.B
                },
                Guid = element.Guid.ToString(),
                Info = element.Properties,
                Rotation = new dotbim.Rotation
                {
                    Qw = 1,
                    Qx = 0,
                    Qy = 0,
                    Qz = 0
                },
                MeshId = meshId,
                Type = element.Name,
                Vector = new dotbim.Vector
                {
                    X = 0,
                    Y = 0,
                    Z = 0
                }
            };
        }
    }
}
