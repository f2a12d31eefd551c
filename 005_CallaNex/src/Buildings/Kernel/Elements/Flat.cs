/*
 * Models one flat or core on a building level as a closed outline polyline with a space type,
 * orientation and level, and derives areas, dimensions, facade sample rays and render elements
 * from it. Every assignment to Outline passes through SetOutline, which replaces a
 * self-intersecting polyline with its longest non-intersecting part, simplifies it, closes it and
 * makes it counterclockwise. The slice constructor unions strip polylines into that outline and
 * then asks FlatBuilder for the type. GenerateFacadeSamples needs OutlineGraph and Orientation set
 * first; it fills Samples and SamplesNormals, which ToAnalisysElement later reads. The + and -
 * operators merge or subtract outlines and rebuild the result through FlatBuilder.Build.
 */
using NextDesignerElements;
using NextDesignerElements.Enums;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Geometry.Intersection;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics.Data;
using NextDesignerMathematics.GraphTheory;
using CallaNex.Buildings.Kernel.Enums;
using CallaNex.Buildings.Kernel.Extensions;
using CallaNex.Buildings.Kernel.Graph;
using CallaNex.Buildings.Kernel.Interfaces;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Point = NextDesignerGeometry.Geometry.Point;

namespace CallaNex.Buildings.Kernel.Elements
{
    /// <summary>
    /// Represents a single Flat composed with a Polyline(outline) and an orientation
    /// </summary>
    /// 
    public class Flat : IArea, IRenderable
    {
        /// <summary>
        /// Wall graph whose edge data (DirectSun, WallType) selects which walls get facade samples;
        /// when it is null, GenerateFacadeSamples reclassifies the flat as NotFlat.
        /// </summary>
        public FlatOutlineGraph<GeometryNode, FlatWallData> OutlineGraph;
        private Polyline _outline;
        public Polyline OutlineFlat;
        /// <summary>
        /// Main axis of the flat: SetDimensionsBBOX aligns the outline to it, sampling drops walls
        /// parallel to it, and both operators pass the left operand's value to FlatBuilder.Build.
        /// </summary>
        public Vector Orientation;
        public SpaceType SpaceType;


        public List<SpaceType> FlatTypesPossible;

        public List<Line> SouthWalLines;
        public List<Line> NorthhWalLines;
        public List<Line> WindowWalLines;



        /// <summary>
        /// Set to true by the slice constructor and passed through by the operators and Copy.
        /// </summary>
        public bool IsOneSided;

        public double ParkingPlaces = 0;
        public double ParkingArea = 0;
        /// <summary>
        /// Base height added to the level offset in GetLevelVector.
        /// </summary>
        public double LeveLZero = 0;
        /// <summary>
        /// Width and Depth are only filled by SetDimensionsBBOX, which ToValue2D calls.
        /// </summary>
        public double Width;
        public double Depth;

        /// <summary>
        /// Get set flats outlinages
        /// </summary>
        public Polyline Outline
        {
            get
            {
                return _outline;
            }
            set
            {
                // Routing the setter through SetOutline means even a plain reassignment such as
                // Outline = Outline normalizes the polyline again.
                SetOutline(value);
            }
        }
        /// <summary>
        /// Areas of the individual slice polylines; the slice constructor compares their sum with
        /// the merged outline area.
        /// </summary>
        public AreaSliceSet AreaSliceSet { get; }

        public double FootPrintArea
        {
            get
            {
                // Measures the stored outline as it is, whereas GrossArea first shifts it down to
                // Z = 0 through CheckIfNotXY.
                return (this.Outline).CalculateArea();
            }
        }
        public double GrossArea
        {
            get
            {
                return (CheckIfNotXY(this.Outline)).CalculateArea();

            }
        }
        public double FlatArea
        {
            get
            {
                // FlatArea and CirculationArea split on SpaceType, so at most one of them is
                // nonzero for a given flat.
                return GetFlatArea();

            }
        }
        public double CirculationArea
        {
            get
            {
                return GetCirculationArea(); ;

            }
        }
        public double NoOfFlats
        {
            get
            {
                // Each instance counts as exactly one flat and no cores, whatever its SpaceType.
                return 1;
            }
        }
        public double NoOfCores
        {
            get
            {
                return 0;
            }
        }
        public Structure Structure
        {
            get
            {
                return GetStructure();
            }
        }

        public double StructurePrecision
        {
            get
            {
                return GetStructurePrecision();
            }
        }
        public double LevelHeight
        {
            get
            {
                return 3;
            }
        }

        public double Level
        {
            get;
            set;
        }
        public Vector LevelVector
        {
            get
            {
                return GetLevelVector();
            }
        }



        /// <summary>
        /// Height is Level * 3 + LeveLZero along Z; for example Level 2 with LeveLZero 0.5 gives
        /// (0, 0, 6.5).
        /// </summary>
        public Vector GetLevelVector()
        {
            return (new Vector(0, 0, 1) * Level * LevelHeight) + (new Vector(0, 0, 1) * LeveLZero);
        }
        /// <summary>
        /// Returns 90 % of the flattened outline area for every type except CirculationCore, e.g.
        /// 50 becomes 45.
        /// </summary>
        public double GetFlatArea()
        {
            if (this.SpaceType == SpaceType.CirculationCore)
                return (0);

            return (CheckIfNotXY(this.Outline)).CalculateArea() * 0.90;

        }
        /// <summary>
        /// Mirror of GetFlatArea: only a CirculationCore reports area here, with the same 90 %
        /// factor.
        /// </summary>
        public double GetCirculationArea()
        {
            if (this.SpaceType != SpaceType.CirculationCore)
                return (0);

            return (CheckIfNotXY(this.Outline)).CalculateArea() * 0.90;

        }
        /// <summary>
        /// Normalizes a new outline before storing it; the steps run in place on poly and their
        /// order matters, since simplification and closing happen before the winding check.
        /// </summary>
        private void SetOutline(Polyline poly)
        {
            try
            {
                Polyline checkPolyline = new Polyline(poly.Points);
                List<CurveIntersectionRecord> intersectionRecords = new List<CurveIntersectionRecord>();
                // An empty record list means the polyline does not cross itself and the repair
                // step is skipped.
                TryIntersect.PolylineSelf(poly, out intersectionRecords);

                if (intersectionRecords.Count != 0)
                {
                    // Simplifies with tolerance 0.01, splits at the crossings and keeps the part
                    // with the greatest length; if no part comes back, First throws and the catch
                    // below takes over.
                    List<Polyline> polys = poly.GetSimplified(0.01).GetNonIntersectingParts().OrderByDescending(x => x.GetLength()).ToList();
                    poly = polys.First();
                }

                // Only outlines with more than five points are simplified, with the finer
                // tolerance 0.005.
                if (poly.Points.Count > 5)
                {
                    poly = poly.GetSimplified(0.005);

                }
                poly.Close();
                var a = poly.ToJson();

                // Reverses clockwise input so every stored outline has counterclockwise winding
                // seen from above.
                if (!poly.IsCounterClockwiseFromTop())
                {
                    poly.Reverse();

                }
            }
            catch (Exception e)
            {
                var a = e.Message;
            }
            // Runs after the catch too, so if any step throws, poly is stored in whatever state it
            // had reached.
            this._outline = poly;


        }

        /// <summary>
        /// Filled together by GenerateFacadeSamples, so Samples[i] pairs with SamplesNormals[i].
        /// </summary>
        public List<Point> Samples = Enumerable.Empty<Point>().ToList();
        public List<Vector> SamplesNormals = Enumerable.Empty<Vector>().ToList();

        private List<Line> FasadeLines = new List<Line>();


        /// <summary>
        /// Builds a flat from adjacent strip polylines, each expected to have at least four points
        /// with its first two and last two corners on opposite sides of the strip.
        /// </summary>
        public Flat(SpaceType SpaceType, List<Polyline> slicePolylines)
        {
            AreaSliceSet = new AreaSliceSet(slicePolylines.Select(x => x.CalculateArea()).ToList());
            this.SpaceType = SpaceType;

            // The first union runs on slices prepared with tolerance 0.1.
            var outlines = Polyline.CalculateRegionsUnion(slicePolylines.PolylinesPrepareToUnion(0.1));

            if (outlines.Count > 1)
            {
                // If the strips do not merge, each one is grown outward by 0.1, the union is
                // retried, and each resulting region is offset back by 0.1 (Item2); if more than
                // one region remains, the strips are treated as disconnected.
                outlines = Polyline.CalculateRegionsUnion(slicePolylines.Select(poly => poly.CreateExternalOffsetForClosed(0.1)).ToList()).Select(x => x.CreateOffsetsForClosed(0.1).Item2).ToList();
                if (outlines.Count > 1)
                {
                    throw new Exception("Couldn't create flat strips");
                }
            }

            // Single also throws when the union returns no region at all.
            this.Outline = outlines.Single();
            this.IsOneSided = true;

            // If the merged area equals the summed slice areas within 0.01, the slices tile
            // without overlap and their boolean union becomes the outline; otherwise a four-corner
            // outline is spanned from the first slice's points 0 and 1 to the last slice's points
            // 2 and 3.
            if (Math.Abs(this.Outline.CalculateArea() - AreaSliceSet.Areas.Sum()) < 0.01)
            {
                this.Outline = slicePolylines.CreateBoolUnionFromPolylines().First();
            }
            else
            {
                List<Point> points = new List<Point>();
                points.Add(slicePolylines[0].Points[0]);
                points.Add(slicePolylines[0].Points[1]);
                points.Add(slicePolylines.Last().Points[2]);
                points.Add(slicePolylines.Last().Points[3]);
                // Consecutive duplicate corners are dropped so coinciding slice corners do not
                // create zero-length segments.
                Outline = new Polyline(Point.RemoveOrderNeighbourDuplicates(points));
                Outline.Close();
            }
            // The type passed in is replaced by the one FlatBuilder derives from the finished
            // outline.
            this.SpaceType = FlatBuilder.GetFlatType(this);

        }

        /// <summary>
        /// Leaves Outline unset, so it must be assigned before any area, dimension or sampling
        /// member is used.
        /// </summary>
        public Flat(SpaceType SpaceType, AreaSliceSet sliceSet)
        {
            AreaSliceSet = sliceSet;
            this.SpaceType = SpaceType;
        }

        public Flat() { }

        /// <summary>
        /// Moves the polyline down by the Z of its first point only; a polyline whose first point
        /// has Z 6 is shifted by (0, 0, -6). Other points' Z values are not inspected.
        /// </summary>
        public static Polyline CheckIfNotXY(Polyline poly)
        {
            Polyline Shape = new Polyline(poly.Points);

            if (Shape.Points.First().Z != 0)
            {
                Vector levelVector = new Vector(0, 0, Shape.Points.First().Z);

                Shape = poly - levelVector;
            }

            return Shape;
        }

        /// <summary>
        /// Two flats count as connected only if the intersection of their outlines produces at
        /// least one record flagged as an overlap.
        /// </summary>
        public static bool AreConnected(Flat firstFlat, Flat secondFlat)
        {
            var a = firstFlat.Outline.ToJson();
            var b = secondFlat.Outline.ToJson();

            TryIntersect.PolylinePolyline(firstFlat.Outline, secondFlat.Outline, out var recordsWithBreaks);

            return recordsWithBreaks.Any(x => x.IsOverlap);
        }
        /// <summary>
        /// By default a NotFlat keeps its type; pass false to reclassify it as well.
        /// </summary>
        public void UpdateFlatType(bool exludeNotFlats = true)
        {
            if (exludeNotFlats && SpaceType == SpaceType.NotFlat)
                return;

            SpaceType = FlatBuilder.GetFlatType(this);

        }

        /// <summary>
        /// Only the point count is checked, so any four-point outline qualifies whatever its
        /// angles.
        /// </summary>
        public bool IsRectangular()
        {
            if (Outline.Points.Count == 4)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Rotates the outline into XY aligned with Orientation and takes the extents of its
        /// bounding box, e.g. an 8 by 12 box gives Width 8 and Depth 12.
        /// </summary>
        public void SetDimensionsBBOX()
        {
            var bbox = GetOrientedInXY().ToInterval3D();
            var a = GetOrientedInXY().ToJson();
            var x = bbox.IntervalX;
            var y = bbox.IntervalY;
            this.Width = x.GetLength();
            this.Depth = y.GetLength();
        }

        private Polyline GetOrientedInXY()
        {
            return Outline.GetOutlineOrientedToXY(Orientation);

        }

        /// <summary>
        /// Unions the outlines; if they do not merge, it retries on the Item1 offsets of both at
        /// 0.1 and applies Item2 to the single merged region. Only a's Orientation and IsOneSided
        /// reach the new flat.
        /// </summary>
        public static Flat operator +(Flat a, Flat b)
        {

            var outlines = (Polyline.CalculateRegionsUnion(a.Outline, b.Outline));


            if (outlines.Count > 1)
            {
                var preparedA = a.Outline.CreateOffsetsForClosed(0.1).Item1;
                var preparedB = b.Outline.CreateOffsetsForClosed(0.1).Item1;
                var outlinesPrepared = Polyline.CalculateRegionsUnion(preparedA, preparedB);
                if (outlinesPrepared.Count > 1)
                {
                    throw new Exception("Can't join flats if they are not connected");
                }
                outlines = new List<Polyline>() { outlinesPrepared.Single().CreateOffsetsForClosed(0.1).Item2 };
            }

            return FlatBuilder.Build(outlines.First(), a.Orientation, isOneSided: a.IsOneSided);
        }

        /// <summary>
        /// Same retry scheme as +, but with region difference, so a result split into several
        /// pieces throws.
        /// </summary>
        public static Flat operator -(Flat a, Flat b)
        {
            var outlines = (Polyline.CalculateRegionsDifference(a.Outline, b.Outline));

            if (outlines.Count > 1)
            {
                var preparedA = a.Outline.CreateOffsetsForClosed(0.1).Item1;
                var preparedB = b.Outline.CreateOffsetsForClosed(0.1).Item1;
                var outlinesPrepared = Polyline.CalculateRegionsDifference(preparedA, preparedB);
                if (outlinesPrepared.Count > 1)
                {
                    throw new Exception("Can't join flats if they are not connected");
                }
                outlines = new List<Polyline>() { outlinesPrepared.Single().CreateOffsetsForClosed(0.1).Item2 };
            }
            return FlatBuilder.Build(outlines.First(), a.Orientation, isOneSided: a.IsOneSided);
        }

        /// <summary>
        /// Picks outline segments whose midpoint lies within 0.0001 of a facade line; a segment
        /// that matches several facade lines is added once per match.
        /// </summary>
        public List<Line> GetFasadeLines(List<Line> segmentFacades)
        {
            List<Line> lines = new List<Line>();
            foreach (var item in segmentFacades)
            {
                foreach (var flatLine in this.Outline.GetSegments())
                {
                    if (flatLine.GetPointAtParameter(0.5).GetDistanceTo(item) < 0.0001)
                    {
                        lines.Add(flatLine);
                    }
                }
            }
            return lines;

        }

        public void SetFasadeLine(List<Line> segmentFacades)
        {
            this.FasadeLines = GetFasadeLines(segmentFacades);
        }

        /// <summary>
        /// Builds outward rays from outer walls for sun or view analysis, resets Samples and
        /// SamplesNormals first, and returns an empty list when nothing qualifies.
        /// </summary>
        public List<Ray> GenerateFacadeSamples(Vector levelVector, bool directSunOnly = true, bool alongAxisWallsOnly = true)

        {

            Samples = new List<Point>();
            SamplesNormals = new List<Vector>();


            double divideRange = 1;
            double offset = 0.02;

            List<Point> points = new List<Point>();
            // Cores get no rays; they leave Samples empty because of the reset above.
            if (SpaceType == SpaceType.CirculationCore)
            {
                return new List<Ray>();
            }

            if (SpaceType == SpaceType.InteriorSharedCore)
            {
                return new List<Ray>();
            }

            if (this.OutlineGraph == null)
            {
                this.SpaceType = SpaceType.NotFlat;
                return (new List<Ray>());
            }

            var selectedEdges = new List<Edge<FlatWallData>>();
            // With directSunOnly, only outer walls flagged DirectSun are kept; otherwise every
            // outer wall is.
            if (directSunOnly)
            {
                selectedEdges = (OutlineGraph.Edges.Where((edge) => edge.Data.DirectSun && edge.Data.WallType == WallType.Outer))
                                .Select(edge => edge)
                                .ToList();
            }
            else
            {
                selectedEdges = (OutlineGraph.Edges.Where((edge) => edge.Data.WallType == WallType.Outer))
                                .Select(edge => edge)
                                .ToList();
            }
            if (alongAxisWallsOnly)
            {
                selectedEdges = (selectedEdges.Where((edge) => edge.Data.WallType == WallType.Outer))
                .Select(edge => edge)
                .ToList();
            }
            if (alongAxisWallsOnly)
            {
                // Walls parallel to Orientation are dropped, keeping only walls across the flat's
                // axis.
                selectedEdges = (selectedEdges.Where((x) => !Vector.AreParallel(OutlineGraph.GetEdgeLine(x).Vector, Orientation)))
                .Select(x => x).ToList();
            }
            if (selectedEdges.Count == 0)
            {
                return new List<Ray>();
            }
            List<Line> initialLines = selectedEdges.Select(edge => OutlineGraph.GetEdgeLine(edge)).ToList();

            var facadeRays = new List<Ray>();

            var normals = new List<Vector>();
            foreach (Line randLine in initialLines)
            {
                // Only walls longer than 2.5 are sampled; each is trimmed by 1 at both ends and
                // divided in steps of 1, so a 6 long wall is sampled along the span from 1 to 5.
                if (randLine.GetLength() > 2.5 * divideRange)
                {
                    Point randomRayPoint = randLine.StartPoint + randLine.Vector.GetUnitized() * divideRange;
                    Point randomRayPoint2 = randLine.EndPoint - (randLine.Vector.GetUnitized() * divideRange);
                    var newLine = new Line(randomRayPoint, randomRayPoint2);
                    var a = newLine.ToJson();
                    points.AddRange(newLine.DivideByStepLength(1));

                }
            }
            // Each sample is aimed at its closest point on an outline grown outward by 1, which
            // points the ray away from the flat.
            Polyline outineOutside = Outline.CreateExternalOffsetForClosed(1);
            var a1 = outineOutside.ToJson();



            for (int i = 0; i < points.Count; i++)
            {
                Point point = outineOutside.GetClosestPoint(points[i]);
                Vector rayOrientation = new Vector(points[i], point).GetUnitized();
                normals.Add(rayOrientation.GetUnitized());
                // The ray origin is pushed 0.02 outward and then raised 1.5 plus levelVector,
                // while Samples keep the unraised wall points.
                Point rayPoint = points[i] + (rayOrientation.GetUnitized() * offset);

                facadeRays.Add(new Ray(rayPoint + new Vector(0, 0, 1.5) + levelVector, rayOrientation));
            }
            Samples = points;
            SamplesNormals = normals;
            return facadeRays;
        }

        public Structure GetStructure()
        {
            return Structure.CreateFromFlatType(this.SpaceType);
        }


        /// <summary>
        /// Extrudes the outline, inset by 0.05, up by LevelHeight - 0.1 = 2.9, moves it to
        /// LevelVector and colours it with alpha 100; it returns null if any step throws.
        /// </summary>
        public Element ToElement()
        {
            var vectorUp = new Vector(0, 0, this.LevelHeight - 0.1);

            Outline = Outline;
            // This assignment stores the 0.0001 simplification on the flat itself, not just on the
            // rendered copy.
            Outline = Outline.GetSimplified(0.0001);
            var a = Outline.ToJson();
            try
            {
                Element flatElement = new Element(Extensions.Geometry.ExtrudePolylineAndCap(Outline.CreateOffsetsForClosed(0.05).Item2, vectorUp) + LevelVector, Color.FromArgb(100, GetColor()), GetData());
                return flatElement;

            }
            catch (Exception ex)
            {

                return null;
            }
        }

        /// <summary>
        /// Builds one yellow point element per sample, tagged with id, type and level.
        /// </summary>
        public ElementScene ToAnalisysElement()
        {
            List<Element> rayElements = new List<Element>();
            if (Samples.Count == 0)
            {
                // An empty Samples list receives the origin point, so the scene always has at
                // least one element and Samples changes permanently.
                Samples.Add(new Point(0, 0, 0));
            }
            foreach (Point samplePoint in Samples)
            {

                rayElements.Add(new Element(samplePoint, Color.FromArgb(100, Color.Yellow), new Dictionary<string, string>
                    {
                        { "Point Id", samplePoint.ToString() },
                        { "Flat Type", this.SpaceType.ToString() },
                        { "Flat Level", this.Level.ToString() },
                    }));
            }

            ElementScene elementScene = new NextDesignerGeometry.Extensions.ElementScene(rayElements);

            return elementScene;

        }
        /// <summary>
        /// Fixed colour per type; both core types share one colour, NotFlat is red, and any other
        /// value throws.
        /// </summary>
        public Color GetColor()
        {

            switch (SpaceType)
            {
                case SpaceType.Flat0Bedroom:
                    return ColorTranslator.FromHtml("#a9c8c8");
                case SpaceType.Apartment:
                    return ColorTranslator.FromHtml("#e9c46a");
                case SpaceType.TouristicApartment:
                    return ColorTranslator.FromHtml("#2a9d8f");
                case SpaceType.SharedApartment:
                    return ColorTranslator.FromHtml("#61c2ab");
                case SpaceType.FamilyApartment:
                    return ColorTranslator.FromHtml("#f4a261");
                case SpaceType.BusinessApartment:
                    return ColorTranslator.FromHtml("#e76f51");
                case SpaceType.CirculationCore:
                    return ColorTranslator.FromHtml("#264653");
                case SpaceType.InteriorSharedCore:
                    return ColorTranslator.FromHtml("#264653");
                case SpaceType.NotFlat:
                    return Color.Red;
                default:
                    throw new Exception("undefined flat type");
            }

        }

        /// <summary>
        /// Second palette; SpaceType values without a case here, such as InteriorSharedCore, throw.
        /// </summary>
        public Color GetColor2()
        {
            switch (SpaceType)
            {
                case SpaceType.Flat0Bedroom:
                    return Color.LightGray;
                case SpaceType.Apartment:
                    return Color.LightSeaGreen;
                case SpaceType.TouristicApartment:
                    return Color.YellowGreen;
                case SpaceType.SharedApartment:
                    return Color.PaleVioletRed;
                case SpaceType.FamilyApartment:
                    return Color.DeepSkyBlue;
                case SpaceType.BusinessApartment:
                    return Color.Goldenrod;
                case SpaceType.CirculationCore:
                    return Color.Crimson;
                case SpaceType.NotFlat:
                    return Color.Red;
                default:
                    throw new Exception("undefined flat type");
            }

        }
        public Dictionary<string, string> GetData()
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();

            // Stores the runtime class name without its namespace, "Flat" for this class.
            dictionary.Add("ND_Type", this.GetType().ToString().Split('.').Last());
            return dictionary;
        }

        /// <summary>
        /// Recomputes Width and Depth before packing them, so the value reflects the current
        /// outline and orientation.
        /// </summary>
        public Value2D ToValue2D()
        {
            this.SetDimensionsBBOX();
            var a = Outline.ToJson();
            return new Value2D((Width, Depth), 0);
        }

        /// <summary>
        /// Flat0Bedroom returns 0 and every other type returns 1.
        /// </summary>
        public double GetStructurePrecision()
        {
            if (this.SpaceType == SpaceType.Flat0Bedroom)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }

        public bool IsValid()
        {
            return !(this.SpaceType == SpaceType.NotFlat);
        }
        /// <summary>
        /// The lists are shared by reference with the source, and Outline passes through the setter
        /// again. OutlineGraph, Level, LeveLZero, Width, Depth, SamplesNormals and the parking
        /// values are not copied, and AreaSliceSet stays unset.
        /// </summary>
        public Flat Copy()
        {
            return new Flat
            {
                Outline = this.Outline,
                OutlineFlat = this.OutlineFlat,
                Orientation = this.Orientation,
                SpaceType = this.SpaceType,
                Samples = this.Samples,
                SouthWalLines = this.SouthWalLines,
                NorthhWalLines = this.NorthhWalLines,
                WindowWalLines = this.WindowWalLines,
                FasadeLines = this.FasadeLines,
                IsOneSided = this.IsOneSided

            };
        }

        /// <summary>
        /// Produces text such as "Flat | Apartment | 2".
        /// </summary>
        public override string ToString()
        {
            var accessText = new System.Text.StringBuilder();

            accessText.Append("Flat");
            accessText.Append(" | ");
            accessText.Append(this.SpaceType);
            accessText.Append(" | ");
            accessText.Append(Level);

            return accessText.ToString();
        }
    }
}
