using Newtonsoft.Json;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry.Graph;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics;
using NextDesignerMathematics.Converters;
using NextDesignerMathematics.Data;
using NextDesignerMathematics.Enums;
using NextDesignerMathematics.GraphTheory;
using NextDesignerMathematics.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NextDesignerGeometry.Geometry
{
    public class Mesh : IGeometryElement, IMeshRenderable, IPointsConvertable, IAxisBoundable, IComparableWithinTolerance, IJsonConvertable, IClone<Mesh>
    {
        #region Properties

        private List<int> _indices;
        private List<Point> _vertices;

        public List<Point> Vertices
        {
            get => _vertices;
            private set
            {
                // Rule: at least three vertices.
                var isRight = value.Count >= 3;
                if (!isRight)
                    throw new ArgumentException("Number of vertices in a Mesh should be > 3");

                _vertices = value;
            }
        }

        public List<int> Indices
        {
            get => _indices;
            private set
            {
                // Invariant: every three consecutive indices form one face.
                var areIndicesRight = value.Count % 3 == 0;
                if (!areIndicesRight)
                    throw new ArgumentException("Number of indices should be divisible by 3");

                // Reads Vertices, so Vertices must be assigned before Indices. The constructor
                // keeps that order. An empty index list makes Max throw.
                var isMaxIndexRight = value.Max() <= this.Vertices.Count - 1;
                if (!isMaxIndexRight)
                    throw new ArgumentException("Max index in Mesh is > then number of vertices");

                _indices = value;
            }
        }

        #endregion

        #region Constructor
        [JsonConstructor]
        public Mesh(List<Point> vertices, List<int> indices)
        {
            // ToList copies both lists, so later changes to the caller's lists do not reach this
            // mesh. Keep Vertices first because the Indices check depends on it.
            Vertices = vertices.ToList();
            Indices = indices.ToList();
        }
        #endregion

        #region Methods

        #region Overrides

        public override string ToString()
        {
            return $"Mesh -> Vertices: {Vertices.Count}, Faces: {GetFacesCount()}";
        }

        #endregion

        #region Implementation of IGeometryElement

        public List<Point> ToPoints() => Vertices.ToList();

        public Interval3D ToInterval3D() => Point.CalculateInterval3D(Vertices);

        public bool ToleranceEquals(IComparableWithinTolerance another)
        {
            // Anything other than a Mesh compares unequal.
            if (!(another is Mesh secondMesh))
                return false;

            return ToleranceEquals(secondMesh);
        }

        /// <summary>
        /// The constructor copies both lists, so the result does not share them with this mesh.
        /// </summary>
        public Mesh ToRenderMesh() => new Mesh(Vertices, Indices);

        #endregion

        #region Implementation of IJsonConvertable

        public string ToJson() => JsonConvert.SerializeObject(this);

        public static Mesh FromJson(string jsonString) => JsonConvert.DeserializeObject<Mesh>(jsonString);

        #endregion

        /// <summary>
        /// Moves the Mesh by a vector. Mutates the Mesh.
        /// </summary>
        public void Move(Vector vector)
        {
            // Writes the field directly and skips the setter. The vertex count is unchanged, so
            // the index invariant still holds.
            _vertices = _vertices.Select(x => x + vector).ToList();
        }

        #region Implementation of IClone

        /// <summary>
        /// Points are cloned as well as the lists, so moving the clone leaves this mesh untouched.
        /// </summary>
        public Mesh Clone() => new Mesh(Vertices.Select(x => x.Clone()).ToList(), new List<int>(Indices));

        public IGeometryElement CloneToIGeometryElement() => Clone();

        #endregion

        /// <summary>
        /// Gets moved Mesh.
        /// </summary>
        public Mesh GetMoved(Vector vector)
        {
            var result = Clone();
            result.Move(vector);

            return result;
        }

        /// <summary>
        /// Creates a new <see cref="Mesh"/> that have the same structure of polygons as the original, but new vertices.
        /// </summary>
        /// <param name="newVertices">New vertices. Should be the same number of vertices as the original Mesh have. </param>
        public Mesh CreateWithNewVertices(List<Point> newVertices)
        {
            // The count must match so that the existing indices still point at valid vertices.
            if (newVertices.Count != Vertices.Count)
                throw new ArgumentException("Mesh with new vertices should have same number of vertices as old one");

            return new Mesh(newVertices, Indices);
        }

        /// <summary>
        /// Creates a new <see cref="Mesh"/> that have flipped structure of topology and the same vertices.
        /// </summary>
        public Mesh CreateFlipped()
        {
            // Swapping the second and third index reverses each face's winding, which reverses the
            // normals GetNormals returns.
            var newIndices = new List<int>();
            for (int i = 0; i < Indices.Count; i += 3)
            {
                newIndices.Add(Indices[i]);
                newIndices.Add(Indices[i + 2]);
                newIndices.Add(Indices[i + 1]);
            }

            return new Mesh(Vertices, newIndices);
        }

        /// <summary>
        /// Gets normals on faces.
        /// </summary>
        public List<Ray> GetNormals()
        {
            var normals = new List<Ray>();

            for (var i = 0; i < Indices.Count; i += 3)
            {
                var p0 = Vertices[Indices[i]];
                var p1 = Vertices[Indices[i + 1]];
                var p2 = Vertices[Indices[i + 2]];

                // The ray starts at the face centroid.
                var basePoint = Point.Average(new List<Point>() { p0, p1, p2 });
                // The normal is (p1-p0) x (p2-p1), so it points toward the side from which the
                // face appears counterclockwise.
                var v1 = new Vector(p0, p1);
                var v2 = new Vector(p1, p2);
                var normal = Vector.CalculateCrossProduct(v1, v2).GetUnitized();
                normals.Add(new Ray(basePoint, normal));
            }

            return normals;
        }

        /// <summary>
        /// Gets faces count, which is the same as triangles count.
        /// </summary>
        public int GetFacesCount() => Indices.Count / 3;

        /// <summary>
        /// Gets unwelded Mesh, which is the same geometry but with new polygons built out of only unique points.
        /// </summary>
        public Mesh GetUnwelded()
        {
            var newPoints = new List<Point>();
            var newIndices = new List<int>();

            // Each face gets its own three vertices, so the new index equals i and the vertex
            // count equals Indices.Count. Shared positions are repeated.
            for (var i = 0; i < Indices.Count; i += 3)
            {
                var p0 = Vertices[Indices[i]];
                var p1 = Vertices[Indices[i + 1]];
                var p2 = Vertices[Indices[i + 2]];

                newPoints.Add(p0);
                newPoints.Add(p1);
                newPoints.Add(p2);

                newIndices.Add(i);
                newIndices.Add(i + 1);
                newIndices.Add(i + 2);
            }

            return new Mesh(newPoints, newIndices);
        }

        /// <summary>
        /// Creates Polylines from topology, each for one face.
        /// </summary>
        public List<Polyline> CreatePolylinesFromEdges()
        {
            var polylines = new List<Polyline>();

            for (var i = 0; i < Indices.Count; i += 3)
            {
                var p0 = Vertices[Indices[i]];
                var p1 = Vertices[Indices[i + 1]];
                var p2 = Vertices[Indices[i + 2]];

                var polyline = new Polyline(new List<Point>() { p0, p1, p2 });
                polyline.Close();

                polylines.Add(polyline);
            }

            return polylines;
        }

        /// <summary>
        /// Gets boundary edges from topology.
        /// </summary>
        public List<Line> GetBoundaryEdges()
        {
            // Edges are keyed by the orientation seen first. The reversed lookup counts an edge
            // shared by two faces as one key, whichever way each face winds it.
            var edgeRepeats = new Dictionary<(int, int), int>();
            var edgesList = new List<(int first, int second)>
            {
                (0, 1),
                (1, 2),
                (2, 0)
            };

            for (var i = 0; i < Indices.Count; i += 3)
            {
                foreach ((var first, var second) in edgesList)
                {
                    var firstIndex = Indices[i + first];
                    var secondIndex = Indices[i + second];

                    if (edgeRepeats.ContainsKey((firstIndex, secondIndex)))
                        edgeRepeats[(firstIndex, secondIndex)] += 1;
                    else if (edgeRepeats.ContainsKey((secondIndex, firstIndex)))
                        edgeRepeats[(secondIndex, firstIndex)] += 1;
                    else
                        edgeRepeats.Add((firstIndex, secondIndex), 1);
                }
            }

            var boundaryEdges = new List<Line>();

            foreach (var keyValuePair in edgeRepeats)
            {
                // Only edges used by exactly one face are boundary edges. Edges shared by three or
                // more faces are excluded as well.
                if (keyValuePair.Value != 1)
                    continue;

                var vertexes = keyValuePair.Key;
                // The line direction follows the winding of the first face that contained the
                // edge.
                boundaryEdges.Add(new Line(Vertices[vertexes.Item1], Vertices[vertexes.Item2]));
            }

            return boundaryEdges;
        }

        public PointGraph<object> ToGraph()
        {
            var edges = new List<Edge<object>>();
            // Each triangle edge is added in both directions with its length as weight. An edge
            // shared by two faces therefore appears twice per direction.
            for (var i = 0; i < Indices.Count; i += 3)
            {
                var distance = Vertices[Indices[i]].GetDistanceTo(Vertices[Indices[i + 1]]);
                edges.Add(new Edge<object>(Indices[i], Indices[i + 1], distance));
                edges.Add(new Edge<object>(Indices[i + 1], Indices[i], distance));

                distance = Vertices[Indices[i + 1]].GetDistanceTo(Vertices[Indices[i + 2]]);
                edges.Add(new Edge<object>(Indices[i + 1], Indices[i + 2], distance));
                edges.Add(new Edge<object>(Indices[i + 2], Indices[i + 1], distance));

                distance = Vertices[Indices[i + 2]].GetDistanceTo(Vertices[Indices[i]]);
                edges.Add(new Edge<object>(Indices[i + 2], Indices[i], distance));
                edges.Add(new Edge<object>(Indices[i], Indices[i + 2], distance));
            }

            // Graph nodes are the vertices in their current order, so edge endpoints are vertex
            // indices.
            var graph = new PointGraph<object>(Vertices, edges.ToList());
            return graph;
        }

        /// <summary>
        /// Gets a new Mesh transformed to a new CS.
        /// </summary>
        public Mesh GetTransformedTo(Plane targetCoordinateSystem) => new Mesh(Vertices.Select(x => x.GetTransformedTo(targetCoordinateSystem)).ToList(), Indices.ToList());

        /// <summary>
        /// Gets a new Mesh rotated around Origin in XY Plane with rotation angles gotten from Euler anglres.
        /// </summary>
        public Mesh GetRotatedAroundOrigin(EulerAngles eulerAngles)
        {
            // Rotating is done by transforming into a world XY plane rotated by the angles.
            return GetTransformedTo(Plane.CreateWorldXY().GetRotated(eulerAngles));
        }

        /// <summary>
        /// Joins the Meshes from the list.
        /// </summary>
        public static Mesh JoinMeshes(List<Mesh> meshes)
        {
            // An empty list is rejected because the constructor needs at least three vertices.
            if (meshes.Count == 0)
                throw new ArgumentException("Cannot join Meshes for empty list");

            var vertices = new List<Point>();
            var indices = new List<int>();
            // lastNumber+1 always equals the number of vertices already added, so each mesh's
            // indices are shifted past the earlier vertices. Joining meshes with 4 and 3 vertices
            // shifts the second mesh's indices by 4.
            var lastNumber = -1;
            foreach (var mesh in meshes)
            {
                vertices.AddRange(mesh.Vertices);
                foreach (var i in mesh.Indices)
                    indices.Add(i + lastNumber + 1);

                lastNumber = vertices.Count - 1;
            }

            return new Mesh(vertices, indices);
        }

        /// <summary>
        /// Gets Mesh without unused vertices. Does not mutate the Mesh.
        /// </summary>
        public Mesh GetCleanedFromUnusedVertices()
        {
            // A vertex is kept only if at least one index refers to it.
            var checkTable = new bool[Vertices.Count];

            foreach (var index in Indices)
                checkTable[index] = true;

            var newVertices = new List<Point>();
            for (var i = 0; i < Vertices.Count; i++)
            {
                if (checkTable[i])
                    newVertices.Add(Vertices[i]);
            }

            // changeArray[i] counts the unused vertices before i, so a used index i moves to i -
            // changeArray[i]. With used flags [T,F,T,T] the array is [0,0,1,1], so index 2 becomes
            // 1 and index 3 becomes 2. Unused indices are never looked up, because no face refers
            // to them.
            var changeArray = new int[Vertices.Count];
            var count = 0;
            for (var i = 0; i < checkTable.Length; i++)
            {
                changeArray[i] = count;
                if (!checkTable[i])
                    count++;
            }

            var currentIndices = Indices.ToList();
            var newIndices = new List<int>();

            foreach (var index in currentIndices)
                newIndices.Add(index - changeArray[index]);

            return new Mesh(newVertices, newIndices);
        }

        /// <summary>
        /// Returns a copy of the Mesh with faces, that have points with NaNs, excluded.
        /// </summary>
        public Mesh GetCleanedFromVerticesThatHaveNan()
        {
            // Throws through GetChosenFaces if every face has a NaN.
            var goodFacesIndices = GetFacesIndicesWithoutNans();
            return GetChosenFaces(goodFacesIndices);
        }

        public Mesh GetWithFacesInside(Interval3D interval3D)
        {
            var goodFacesIndices = GetFacesIndicesInside(interval3D);
            return GetChosenFaces(goodFacesIndices);
        }

        /// <summary>
        /// Gets a new Mesh from chosen faces. Indices are the indices of faces of the Mesh. Use with caution.
        /// </summary>
        public Mesh GetChosenFaces(HashSet<int> indicesOfChosenFaces)
        {
            if (indicesOfChosenFaces.Count == 0)
                throw new ArgumentException("Cannot gets new Mesh with no faces");

            // Face k occupies Indices[3k..3k+2]. An index above the last face is rejected before
            // any access.
            if (indicesOfChosenFaces.Max() > GetFacesCount() - 1)
                throw new ArgumentException("Cannot get face with index which is higher than number of all faces");

            // All vertices are kept at first so the old indices stay valid. The cleaning step then
            // drops and renumbers the unused ones.
            var vertices = Vertices.ToList();
            var indices = new List<int>();

            // Faces are added in HashSet enumeration order, not by ascending face index.
            foreach (var index in indicesOfChosenFaces)
            {
                indices.Add(Indices[index * 3]);
                indices.Add(Indices[index * 3 + 1]);
                indices.Add(Indices[index * 3 + 2]);
            }

            var newMesh = new Mesh(vertices, indices);
            return newMesh.GetCleanedFromUnusedVertices();
        }

        #endregion

        #region Statics

        /// <summary>
        /// Gets if all of the Meshes from the list are equal one after another.
        /// </summary>
        public static bool ToleranceEquals(List<Mesh> a, List<Mesh> b)
        {
            // Meshes are compared pairwise in list order.
            if (a.Count != b.Count)
                return false;

            for (var i = 0; i < a.Count; i++)
            {
                if (!a[i].ToleranceEquals(b[i]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Creates an extruded Mesh out of a line by extruding it using a vector.
        /// </summary>
        public static Mesh ExtrudeLine(Line line, Vector vector)
        {
            if (vector.IsZeroLength())
                throw new ArgumentException("Cannot extrude using zero-length Vector");

            var point1 = line.StartPoint;
            var point2 = line.EndPoint;
            var point3 = point1 + vector;
            var point4 = point2 + vector;

            var points = new List<Point>
            {
                point1,
                point2,
                point4,
                point3
            };

            var indices = new List<int>
            {
                0,1,2,0,2,3
            };

            return new Mesh(points, indices);
        }
        
        /// <summary>
        /// Creates an extruded Mesh out of a polyline by extruding it using a vector.
        /// </summary>
        public static Mesh ExtrudePolyline(Polyline polyline, Vector vector)
        {
            if (vector.IsZeroLength())
                throw new ArgumentException("Cannot extrude using zero-length Vector");

            var newPolyline = polyline + vector;

            var vertices = new List<Point>(polyline.Points.ToList());
            vertices.AddRange(newPolyline.Points.ToList());

            var vertNum = polyline.Points.Count;
            var indices = new List<int>();
            // Vertex i lies on the original polyline and i+n on the moved copy. Each of the n-1
            // segments yields two triangles. For 3 points, segment 0 gives 0,1,4 and 0,4,3.
            for (var i = 0; i < vertNum - 1; i++)
            {
                indices.AddRange(new List<int>() { i, i + 1, i + 1 + vertNum });
                indices.AddRange(new List<int>() { i, (i + 1) + vertNum, i + vertNum });
            }

            return new Mesh(vertices, indices);
        }

        /// <summary>
        /// Creates an extruded Mesh out of a polyline by extruding it using a vertical vector with a given height.
        /// </summary>
        public static Mesh ExtrudeAndCapPolyline(Polyline polygon, double height)
        {
            if (polygon == null)
                throw new ArgumentNullException("polygon");

            // A zero height would produce a flat extrusion; ExtrudePolyline also rejects a zero
            // vector.
            if (height == 0)
                throw new ArgumentException("Extrusion height must be non-zero.", "height");

            if (!polygon.IsValid2DPolygon())
                throw new ArgumentException("Bottom outline should be a valid 2D polygon to create an extrusion.", "polygon");

            // The base winding is reversed when its top-view orientation matches the sign of
            // height, so the result depends on both inputs.
            var shouldFlip = polygon.IsCounterClockwiseFromTop() == (height > 0);

            var basePolygon = polygon.Clone();
            if (shouldFlip)
                basePolygon.Reverse();

            #region Bottom

            // A reversed copy lifted by height forms the opposite cap, with winding opposite to
            // the base cap.
            var bottomPolygon = basePolygon.Clone();
            bottomPolygon.Reverse();
            var v = new Vector(0.0, 0.0, height);
            bottomPolygon.Move(v);

            #endregion

            // The wall extrusion runs from a reversed copy of the base so that the wall winding is
            // tied to the caps.
            var baseFaceCopy = basePolygon.Clone();
            baseFaceCopy.Reverse();

            #region Walls

            var extrudedMesh = ExtrudePolyline(baseFaceCopy, v);
            #endregion

            #region Caps

            var baseCap = basePolygon.TriangulateUsingEarClipping(false);
            var bottomCap = bottomPolygon.TriangulateUsingEarClipping(false);

            #endregion

            return JoinMeshes(new List<Mesh>() { extrudedMesh, baseCap, bottomCap });
        }

        /// <summary>
        /// Creates a rectangular Mesh inside of a chosen Plane.
        /// </summary>
        /// <param name="targetPlane">Plane to create the rectangle in.</param>
        /// <param name="bounds">Interval2D bounds of the rectangle. Should be defined in the same coordinate system as the target plane. </param>
        public static Mesh CreateRectangle(Plane targetPlane, Interval2D bounds)
        {
            // Both ends of both intervals are needed to place the four corners.
            if (bounds.GetIntervalType() != IntervalType.RectangleXY)
                throw new ArgumentException("Bounds are not defined correctly during creation of rectangle Mesh");

            var vertices = new List<Point>();
            vertices.Add(new Point(bounds.IntervalX.Start, bounds.IntervalY.Start, 0));
            vertices.Add(new Point(bounds.IntervalX.End, bounds.IntervalY.Start, 0));
            vertices.Add(new Point(bounds.IntervalX.End, bounds.IntervalY.End, 0));
            vertices.Add(new Point(bounds.IntervalX.Start, bounds.IntervalY.End, 0));

            // The corners are built in local XY at z 0, then mapped into the plane.
            for (var i = 0; i < 4; i++)
                vertices[i] = vertices[i].GetTransformedTo(targetPlane);

            var indices = new List<int>()
            {
                0,1,2,
                0,2,3
            };

            return new Mesh(vertices, indices);
        }

        /// <summary>
        /// Creates an arrow symbol Mesh. Arrow points to the (0,length,0) direction in XY Plane.
        /// </summary>
        /// <param name="length">Length of the arrow.</param>
        public static Mesh CreateArrowSymbol2D(double length)
        {
            // Lengths below 0.0001 are rejected.
            if (length < Settings.Tolerance)
                throw new ArgumentException("Cannot create an arrow symbol for length < tolerance");

            // The shaft width is length/5, the head base sits at 0.6*length and the head is three
            // shaft widths wide. For length 10: shaft from x -1 to 1, head base at y 6, head from
            // x -3 to 3, tip at y 10.
            var lengthDivider = 5.0;
            var headHeight = 0.6;
            var arrowLength = length / lengthDivider;

            var midRight = new Point(arrowLength / 2, 0, 0);
            var midLeft = new Point(-arrowLength / 2, 0, 0);
            var downLeft = new Point(-arrowLength / 2, length * headHeight, 0);
            var downRight = new Point(arrowLength / 2, length * headHeight, 0);
            var bigLeft = new Point(-1.5 * arrowLength, length * headHeight, 0);
            var bigRight = new Point(1.5 * arrowLength, length * headHeight, 0);
            var top = new Point(0, length, 0);
            var vertices = new List<Point>() { midRight, midLeft, downLeft, downRight, bigLeft, bigRight, top };

            // The first two triangles form the shaft, the next three the head.
            var indices = new List<int>()
            {
                0,2,1,
                0,3,2,
                2,6,4,
                2,3,6,
                3,5,6
            };

            return new Mesh(vertices, indices);
        }

        /// <summary>
        /// Creates a triangle symbol Mesh. Arrow points to the (0,length,0) direction in XY Plane.
        /// </summary>
        public static Mesh CreateTriangleSymbol2D(double length)
        {
            if (length < Settings.Tolerance)
                throw new ArgumentException("Cannot create a triangle symbol for length < tolerance");

            var lengthDivider = 5.0;
            // The base is length/5 wide. For length 10 the base runs from x -1 to 1 and the tip is
            // at y 10.
            var arrowLength = length / lengthDivider;

            var midRight = new Point(arrowLength / 2, 0, 0);
            var midLeft = new Point(-arrowLength / 2, 0, 0);
            var top = new Point(0, length, 0);
            var vertices = new List<Point>() { midLeft, midRight, top };

            var indices = new List<int>()
            {
                0,1,2
            };

            return new Mesh(vertices, indices);
        }

        /// <summary>
        /// Creates a Box Mesh with a chosen center and dimensions in 3D.
        /// </summary>
        /// <param name="center">Center of the box.</param>
        /// <param name="height"> Height of the box (Z axis).</param>
        /// <param name="width"> Width of the box (Y axis).</param>
        /// <param name="length"> Length  of the box (X axis).</param>
        public static Mesh CreateBox(Point center, double height, double width, double length)
        {
            if (height <= 0 || width <= 0 || length <= 0)
                throw new ArgumentException("Cannot create a Box with dimensions <= 0");

            var vertices = new List<Point>();
            // Built around the origin, then moved to center by the + operator, which copies the
            // mesh.
            vertices.Add(new Point(-length / 2.0, -width / 2.0, -height / 2.0));
            vertices.Add(new Point(length / 2.0, -width / 2.0, -height / 2.0));
            vertices.Add(new Point(length / 2.0, width / 2.0, -height / 2.0));
            vertices.Add(new Point(-length / 2.0, width / 2.0, -height / 2.0));
            vertices.Add(new Point(-length / 2.0, -width / 2.0, height / 2.0));
            vertices.Add(new Point(length / 2.0, -width / 2.0, height / 2.0));
            vertices.Add(new Point(length / 2.0, width / 2.0, height / 2.0));
            vertices.Add(new Point(-length / 2.0, width / 2.0, height / 2.0));

            // Two triangles per side: bottom, top, then the four sides.
            var indices = new List<int>()
            {
                0,2,1,0,3,2,
                4,5,6,4,6,7,
                0,1,5,0,5,4,
                3,6,2,3,7,6,
                0,4,3,3,4,7,
                1,2,5,2,6,5
            };

            return new Mesh(vertices, indices) + center.ToVector();
        }

        /// <summary>
        /// Creates a Sphere Mesh with a given center and radius.
        /// </summary>
        /// <param name="center">Center of the sphere.</param>
        /// <param name="radius">Radius of the sphere.</param>
        /// <param name="numberOfStacks">Number of stacks on the sphere's surface.</param>
        /// <param name="numberOfSlices">Number of slices on the sphere's surface.</param>
        public static Mesh CreateSphere(Point center, double radius, int numberOfStacks, int numberOfSlices)
        {
            // Poles plus at least one ring need 2 stacks; a closed ring needs 3 slices.
            if (radius < Settings.Tolerance)
                throw new ArgumentException("Cannot create Mesh Sphere with radius < Tolerance");

            if (numberOfSlices < 3)
                throw new ArgumentException("Cannot create Mesh Sphere for number of slices < 3");

            if (numberOfStacks < 2)
                throw new ArgumentException("Cannot create Mesh Sphere for number of stacks < 2");

            var vertices = CreateVerticesForSphere(center, radius, numberOfStacks, numberOfSlices);
            var indices = CreateFacesForSphere(numberOfStacks, numberOfSlices, vertices.Count);

            return new Mesh(vertices, indices);
        }

        /// <summary>
        /// Creates a flat-end pipe Mesh around a chosen line with given radius.
        /// </summary>
        /// <param name="line">Line to create the Pipe around.</param>
        /// <param name="radius">Radius of the pipe.</param>
        /// <param name="numberOfPointsInCircle">Number of vertices in the topology at the end circles. </param>
        public static Mesh CreatePipe(Line line, double radius, int numberOfPointsInCircle)
        {
            if (radius < Settings.Tolerance)
                throw new ArgumentException("Cannot create Mesh Pipe with radius < Tolerance");

            if (numberOfPointsInCircle < 3)
                throw new ArgumentException("Cannot create Mesh Pipe with number of Points in circle < 3");

            var vector = line.Vector;
            // Returns one perpendicular direction per ring point; each is scaled by radius at both
            // ends.
            var perpVectors = vector.GetCircleOfPerpendicularVectors(numberOfPointsInCircle);
            var vertices = new List<Point>() { line.StartPoint };
            foreach (var perpVector in perpVectors)
            {
                vertices.Add(line.StartPoint + perpVector * radius);
                vertices.Add(line.EndPoint + perpVector * radius);
            }
            vertices.Add(line.EndPoint);

            var indices = CreateFacesForPipeLine(numberOfPointsInCircle);

            return new Mesh(vertices, indices);
        }

        /// <summary>
        /// Creates a grid Mesh in given Plane.
        /// </summary>
        /// <param name="plane">Plane to create the grid in.</param>
        /// <param name="width">Width of the whole mesh (XAxis) in the target CS.</param>
        /// <param name="height">Height of the whole mesh (YAxis) in the target CS.</param>
        /// <param name="pointsCountInWidth">Number of rows in the grid.</param>
        /// <param name="pointsCountInHeight">Number of columns in the grid.</param>
        public static Mesh CreateGrid(Plane plane, double width, double height, int pointsCountInWidth, int pointsCountInHeight)
        {
            // The point array is flattened in row-major order, matching the index layout of
            // CreateFacesForGrid.
            var pointRectangularGrid = Point.CreateRectangularGrid(plane, width, height, pointsCountInWidth, pointsCountInHeight);

            var count1 = pointRectangularGrid.GetLength(0);
            var count2 = pointRectangularGrid.GetLength(1);
            var vertices = new List<Point>();

            for (var i = 0; i < count1; i++)
            {
                for (var j = 0; j < count2; j++)
                    vertices.Add(pointRectangularGrid[i, j]);
            }

            var indices = CreateFacesForGrid(count1, count2);
            return new Mesh(vertices, indices);
        }

        /// <summary>
        /// Creates a result grid Mesh from Grid2D with values in given Plane.
        /// </summary>
        /// <param name="plane">Plane to create the mesh in.</param>
        /// <param name="width">Width of the whole topology (XAxis) in the target Plane.</param>
        /// <param name="height">Height of the whole topology (YAxis)  in the target Plane.</param>
        /// <param name="grid2D">Data of the mesh. Determine the points number - they are put in equal distances.
        /// Determine the heights of the points - they are Z coordinates of the points - increased by a scaling value.</param>
        /// <param name="scalingRatio">Ration of scaling values from grid2D.</param>
        public static Mesh CreateResultGrid(Plane plane, double width, double height, Grid2D grid2D, double scalingRatio)
        {
            var pointsNumberRows = grid2D.GetNumberOfRows();
            var pointsNumberColumns = grid2D.GetNumberOfColumns();

            // Columns are passed as the count along the width and rows along the height. The grid
            // is then read as [row, column] to match CreateFacesForGrid.
            var pointRectangularGrid = Point.CreateRectangularGrid(plane, width, height, pointsNumberColumns, pointsNumberRows);
            var pointList = new List<Point>();

            for (var i = 0; i < pointsNumberRows; i++)
            {
                for (var j = 0; j < pointsNumberColumns; j++)
                    pointList.Add(pointRectangularGrid[i, j]
                        + plane.ZAxis * grid2D.Values[i, j] * scalingRatio);
            }

            var mesh = new Mesh(pointList, CreateFacesForGrid(pointsNumberRows, pointsNumberColumns));
            return mesh.GetCleanedFromVerticesThatHaveNan();
        }

        public static Mesh CreateResultGrid(GridMap2D gridMap2D)
        {
            const double scalingRatio = 1.0;
            // Width and height are each reduced by one cell size on that axis before the grid is
            // built.
            return CreateResultGrid(gridMap2D.GetCenterPlane(), gridMap2D.GetWidth() - gridMap2D.CellSize.Item1, gridMap2D.GetHeight() - gridMap2D.CellSize.Item2, gridMap2D.Grid2D, scalingRatio);
        }

        /// <summary>
        /// Creates a gable roof Mesh based on Line and two offset distances.
        /// </summary>
        /// <param name="line">Line marking the floor line of the house.</param>
        /// <param name="roofHeight">The height of the roof (can be have any sign).</param>
        /// <param name="offsetSize">Offset distance (should have the same sign as the roof height).</param>
        public static Mesh CreateGableRoofShape(Line line, double roofHeight, double offsetSize)
        {
            // The offset is forced clockwise from the top before its lines are classified.
            var offset = line.CreateButtOffset(offsetSize);

            if (offset.IsCounterClockwiseFromTop())
                offset.Reverse();

            // The tuple order is floor, back, right, left.
            var lines = line.TryClassifyOffsetResult(offset);
            var floor = lines.Item1;
            var back = lines.Item2;
            var right = lines.Item3;
            var left = lines.Item4;

            var topLine = line.Clone();
            // The ridge is the input line raised by roofHeight.
            topLine.Move(new Vector(0, 0, roofHeight));

            return new Mesh(
                new List<Point>()
                {
                    right.StartPoint,
                    topLine.StartPoint,
                    right.EndPoint,
                    left.StartPoint,
                    topLine.EndPoint,
                    left.EndPoint,
                    floor.StartPoint,
                    floor.EndPoint,
                    back.StartPoint,
                    back.EndPoint,
                },
                new List<int>()
                {
                    0,
                    1,
                    2,
                    3,
                    4,
                    5,
                    6, 1, 7,
                    7, 1, 4,
                    8, 1, 9,
                    8, 4, 1,
                });
        }

        /// <summary>
        /// Creates straight skeleton from the polyline. Brutally simple copy from https://en.wikipedia.org/wiki/Straight_skeleton#Offset_Polygons and create a Mesh. Only for 2d Polygons.
        /// </summary>
        /// <param name="polyline">Polyline to create the skeleton of.</param>
        /// <param name="offsetDistance">Distance between each of the offset.</param>
        /// <param name="angle">Angle of inclination of the roof.</param>
        public static Mesh CreateBruteForceStraightSkeleton(Polyline polyline
            , double offsetDistance
            , double angle)
        {
            var offsets = polyline.CreateBruteForceStraightSkeleton(offsetDistance);
            // Each offset rises by tan(angle)*offsetDistance per step. With angle pi/4 and
            // distance 1, offset 2 sits at z=2.
            var zoffset = Math.Tan(angle) * offsetDistance;

            for (var i = 0; i < offsets.Count; i++)
                offsets[i].Move(new Vector(0, 0, zoffset * i));

            var mesh = Mesh.CreateLoft(offsets);

            // The innermost offset is capped by triangulation; the loft supplies the sloped faces.
            var topmostPolyline = offsets.Last();
            var topMesh = topmostPolyline.TriangulateUsingEarClipping(false);

            return Mesh.JoinMeshes(new List<Mesh>() { mesh, topMesh });
        }




        /// <summary>
        /// Creates a Mesh by creating the faces based on corresponding points of 2 given Polylines. 
        /// </summary>
        public static Mesh CreateLoft(Polyline first, Polyline second)
        {
            if (first.Points.Count != second.Points.Count)
                throw new ArgumentException("Cannot create a loft for 2 Polylines with different Points count");

            var vertices = new List<Point>();
            vertices.AddRange(first.Points);
            vertices.AddRange(second.Points);
            var indices = new List<int>();

            var numberOfSegments = first.GetSegmentsCount();
            var n = first.Points.Count;
            for (var i = 0; i < numberOfSegments; i++)
            {
                // Same layout as ExtrudePolyline: point i of the first polyline pairs with point
                // i+n of the second. Segment 0 with n=4 gives 0,1,5 and 0,5,4.
                var firstTriangleInds = new[] { i, i + 1, i + n + 1 };
                var secondTriangleInds = new[] { i, i + n + 1, i + n };

                indices.AddRange(firstTriangleInds);
                indices.AddRange(secondTriangleInds);
            }

            return new Mesh(vertices, indices);
        }

        /// <summary>
        /// Creates a single mesh from the set of Polylines. Every two consecutive Polyline will be merged together. 
        /// </summary>
        public static Mesh CreateLoft(List<Polyline> polylines)
        {
            var meshes = new List<Mesh>();

            // Fewer than two polylines gives no lofts, and JoinMeshes then throws.
            for (var i = 0; i < polylines.Count - 1; i++)
            {
                var first = polylines[i];
                var second = polylines[i + 1];
                meshes.Add(CreateLoft(first, second));
            }

            return JoinMeshes(meshes);
        }

        #endregion

        #region Operators

        /// <summary>
        /// Returns a new mesh and leaves the operand unchanged.
        /// </summary>
        public static Mesh operator +(Mesh mesh, Vector vector)
        {
            var vertices = new List<Point>();
            foreach (var vertice in mesh.Vertices)
                vertices.Add(vertice + vector);

            return new Mesh(vertices, mesh.Indices.ToList());
        }

        public static Mesh operator -(Mesh mesh, Vector vector)
        {
            var vertices = new List<Point>();
            foreach (var vertice in mesh.Vertices)
                vertices.Add(vertice - vector);

            return new Mesh(vertices, mesh.Indices.ToList());
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Gets the indices of all faces inside given Interval.
        /// </summary>
        private HashSet<int> GetFacesIndicesInside(Interval3D interval3D)
        {
            var goodFacesIndices = new HashSet<int>();
            // index counts faces, not indices, so it matches what GetChosenFaces expects.
            var index = 0;
            for (var i = 0; i < Indices.Count; i += 3)
            {
                var isP1Inside = Vertices[Indices[i]].IsInside(interval3D);
                var isP2Inside = Vertices[Indices[i + 1]].IsInside(interval3D);
                var isP3Inside = Vertices[Indices[i + 2]].IsInside(interval3D);

                // A face is kept only if all three corners are inside. Faces that only cross the
                // box are dropped.
                if (isP1Inside && isP2Inside && isP3Inside)
                    goodFacesIndices.Add(index);

                index++;
            }
            return goodFacesIndices;
        }

        /// <summary>
        /// Gets the indices of all faces, that do not contain NaNs.
        /// </summary>
        private HashSet<int> GetFacesIndicesWithoutNans()
        {
            var goodFacesIndices = new HashSet<int>();
            var index = 0;
            for (var i = 0; i < Indices.Count; i += 3)
            {
                var hasP1Nanns = Vertices[Indices[i]].HasNan();
                var hasP2Nanns = Vertices[Indices[i + 1]].HasNan();
                var hasP3Nanns = Vertices[Indices[i + 2]].HasNan();

                if (!hasP1Nanns && !hasP2Nanns && !hasP3Nanns)
                    goodFacesIndices.Add(index);

                index++;
            }
            return goodFacesIndices;
        }

        /// <summary>
        /// Vertex layout: the top pole is 0, then numberOfStacks-1 rings of numberOfSlices points
        /// each, then the bottom pole last. This gives numberOfSlices*(numberOfStacks-1)+2 vertices
        /// in total.
        /// </summary>
        private static List<Point> CreateVerticesForSphere(Point center, double radius, int numberOfStacks, int numberOfSlices)
        {
            var topPoint = new Point(center.X, center.Y, radius + center.Z);
            var vertices = new List<Point>() { topPoint };

            for (var i = 0; i < numberOfStacks - 1; i++)
                for (var j = 0; j < numberOfSlices; j++)
                {
                    // fi runs from pi/stacks to pi*(stacks-1)/stacks, so the poles are never
                    // produced here; they are added separately. For 4 stacks the rings sit at 45,
                    // 90 and 135 degrees.
                    var fi = Math.PI * (i + 1) / numberOfStacks;
                    // theta stops one step short of 2*pi so the seam point is not duplicated. The
                    // faces close the seam with a modulo instead.
                    var theta = 2 * Math.PI * j / (double)numberOfSlices;
                    var x = Math.Sin(fi) * Math.Cos(theta) * radius + center.X;
                    var y = Math.Sin(fi) * Math.Sin(theta) * radius + center.Y;
                    var z = Math.Cos(fi) * radius + center.Z;
                    vertices.Add(new Point(x, y, z));
                }

            var bottomPoint = new Point(center.X, center.Y, -radius + center.Z);
            vertices.Add(bottomPoint);
            return vertices;
        }

        private static List<int> CreateFacesForSphere(int numberOfStacks, int numberOfSlices, int numberOfVertices)
        {
            var indices = new List<int>();

            // Cap fans: the top fan uses ring 0, which starts at index 1, and the bottom fan uses
            // the last ring, which starts at slices*(stacks-2)+1. With stacks 4 and slices 6 there
            // are 20 vertices, the bottom pole is 19 and the last ring starts at 13.
            for (var i = 0; i < numberOfSlices; i++)
            {
                indices.Add(0);
                // The modulo wraps the last slice back to the first point of the ring.
                indices.Add((i + 1) % numberOfSlices + 1);
                indices.Add(i + 1);

                indices.Add(numberOfVertices - 1);
                indices.Add(i + numberOfSlices * (numberOfStacks - 2) + 1);
                indices.Add((i + 1) % numberOfSlices + numberOfSlices * (numberOfStacks - 2) + 1);
            }

            // Ring j starts at j*slices+1. Each pair of neighbouring rings is stitched with two
            // triangles per slice, and the modulo closes the seam.
            for (var j = 0; j < numberOfStacks - 2; j++)
            {
                var j0 = j * numberOfSlices + 1;
                var j1 = (j + 1) * numberOfSlices + 1;

                for (var k = 0; k < numberOfSlices; k++)
                {
                    var k0 = j0 + k;
                    var k1 = j0 + (k + 1) % numberOfSlices;
                    var k2 = j1 + (k + 1) % numberOfSlices;
                    var k3 = j1 + k;

                    indices.Add(k0);
                    indices.Add(k1);
                    indices.Add(k2);

                    indices.Add(k0);
                    indices.Add(k2);
                    indices.Add(k3);
                }
            }

            return indices;
        }

        private static List<int> CreateFacesForPipeLine(int numberOfPointsInCircle)
        {
            // Pipe vertex layout: index 0 is the start centre and the last index is the end
            // centre. Ring points come in pairs, with the start ring at odd indices (1, 3, 5…) and
            // the end ring at even indices (2, 4, 6…). For 4 points in the circle, size is 10 and
            // lastNum is 9; the start ring is 1,3,5,7 and the end ring is 2,4,6,8.
            var size = numberOfPointsInCircle * 2 + 2;
            var lastNum = size - 1;
            var indices = new List<int>();
            // Each step joins pair i/2 to the next pair with four triangles: a start-cap fan to 0,
            // two wall triangles, and an end-cap fan to lastNum. The loop stops one pair short so
            // the last pair can be closed back to the first below.
            for (var i = 0; i < numberOfPointsInCircle * 2 - 2; i += 2)
            {
                indices.Add(0);
                indices.Add(i + 3);
                indices.Add(i + 1);

                indices.Add(i + 1);
                indices.Add(i + 4);
                indices.Add(i + 2);

                indices.Add(i + 3);
                indices.Add(i + 4);
                indices.Add(i + 1);

                indices.Add(lastNum);
                indices.Add(i + 2);
                indices.Add(i + 4);
            }

            // Closes the seam between the last pair (lastNum-2, lastNum-1) and the first pair (1,
            // 2). For 4 points this joins 7/8 back to 1/2.
            indices.Add(0);
            indices.Add(1);
            indices.Add(lastNum - 2);

            indices.Add(lastNum - 2);
            indices.Add(2);
            indices.Add(lastNum - 1);

            indices.Add(1);
            indices.Add(2);
            indices.Add(lastNum - 2);

            indices.Add(lastNum);
            indices.Add(lastNum - 1);
            indices.Add(2);
            return indices;
        }

        private static List<int> CreateFacesForGrid(int numberOfPointRows, int numberOfPointColumns)
        {
            var indices = new List<int>();

            for (var i = 0; i < numberOfPointRows - 1; i++)
            {
                // Vertices are row-major, so point (i,j) is i*cols+j. With 3 columns, the first
                // cell gives 0,3,1 and 4,1,3.
                var rowStart = numberOfPointColumns * i;
                var nextRowStart = numberOfPointColumns * (i + 1);

                for (var j = 0; j < numberOfPointColumns - 1; j++)
                {
                    indices.Add(j + rowStart);
                    indices.Add(j + nextRowStart);
                    indices.Add(j + rowStart + 1);

                    indices.Add(j + nextRowStart + 1);
                    indices.Add(j + rowStart + 1);
                    indices.Add(j + nextRowStart);
                }
            }

            return indices;
        }

        private bool ToleranceEquals(Mesh mesh)
        {
            // Indices must match exactly and in order; only vertex positions are compared within
            // tolerance.
            if (mesh.Indices.Count != Indices.Count)
                return false;

            for (var j = 0; j < mesh.Indices.Count; j++)
                if (Indices[j] != mesh.Indices[j])
                    return false;

            // Vertices are compared by position in the list, so the same shape with reordered
            // vertices is not equal.
            if (mesh.Vertices.Count != Vertices.Count)
                return false;

            for (var j = 0; j < mesh.Vertices.Count; j++)
                if (!Vertices[j].ToleranceEquals(mesh.Vertices[j]))
                    return false;

            return true;
        }
        #endregion
    }
}
