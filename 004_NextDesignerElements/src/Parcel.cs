/*
 * Models a land parcel as a 2D polygon with its own Guid and a parent Guid, and converts it to
 * JSON, property dictionaries, elements, render meshes and sample points. Both constructors clone
 * the given polyline and turn it counter-clockwise seen from above, so parcels built through them
 * share one orientation. GetShrunkBoundary uses GetInternalPartsOfTheBoundary to find edges lying
 * inside the enclosing lot and offsets them into this parcel. It then trims those offsets against
 * each other and the lot outline, and rejoins them with the lot's own border stretches into a
 * smaller outline. Equality checks use a tolerance and come in forms with and without the Guid.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics.Data;
using NextDesignerMathematics.Interfaces;
using NextDesignerElements.Interfaces;
using NextDesignerGeometry.Enums;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry.Intersection;
using NextDesignerGeometry.Geometry;
using NextDesignerMathematics.Converters;
using NextDesignerElements.Extensions;
using NextDesignerElements.Settings;

namespace NextDesignerElements
{
    public class Parcel : IElementConvertable, IProperties, IComparableWithinTolerance, IHierarchyElement, IGuid, IJsonConvertable, ICloneElementWithGuidOrWithout<Parcel>
    {
        /// <summary>
        /// Only the setter checks validity; Move and Reverse change this polyline in place without
        /// passing through it again.
        /// </summary>
        private Polyline _boundary;
        public Polyline Boundary
        {
            get { return _boundary; }
            set
            {
                if (!value.IsValid2DPolygon())
                {
                    throw new ArgumentException("Parcel should be a valid 2D polygon");
                }
                _boundary = value;
            }
        }
        public Guid Guid { get; set; }
        public Guid ParentGuid { get; set; }

        /// <summary>
        /// Newtonsoft uses this constructor when reading JSON, so deserialized boundaries are also
        /// cloned and reoriented to counter-clockwise.
        /// </summary>
        [JsonConstructor]
        public Parcel(Polyline boundary, Guid guid, Guid parentGuid)
        {
            // The clone is validated by the setter before it is reversed, so the caller's polyline
            // is never altered.
            this.Boundary = boundary.Clone();
            if (!this.Boundary.IsCounterClockwiseFromTop())
            {
                this.Boundary.Reverse();
            }
            this.Guid = guid;
            this.ParentGuid = parentGuid;
        }
        public Parcel(Polyline boundary, IHierarchyElement parent)
        {
            Boundary = boundary.Clone();
            if (!Boundary.IsCounterClockwiseFromTop())
            {
                Boundary.Reverse();
            }
            Guid = Guid.NewGuid();
            // A missing parent is stored as Guid.Empty rather than rejected.
            ParentGuid = parent == null ? Guid.Empty : parent.Guid;         
        }
        
        public void Move(Vector translationVector)
        {
            Boundary.Move(translationVector);
        }
        public override string ToString()
        {
            return $"{this.GetType().Name} defined by {Boundary.Points.Count} Points";
        }

        /// <summary>
        /// Anything that is not a Parcel compares unequal; a Parcel is compared by boundary within
        /// tolerance and by both Guids.
        /// </summary>
        public bool ToleranceEquals(IComparableWithinTolerance another)
        {
            return another is Parcel b && ToleranceEquals(b);
        }
        /// <summary>
        /// Compares only boundary and parent, so a clone made with a new Guid still matches.
        /// </summary>
        public bool ToleranceEqualsWithoutGuid(Parcel another)
        {
            return another.Boundary.ToleranceEquals(this.Boundary) && another.ParentGuid == ParentGuid;
        }
        private bool ToleranceEquals(Parcel another)
        {
            return another.Boundary.ToleranceEquals(this.Boundary) && another.Guid == this.Guid && another.ParentGuid == ParentGuid;
        }
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static Parcel FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<Parcel>(jsonString);
        }

        public Dictionary<string, string> ToProperties()
        {
            // Keys are built from the class and member names; the area is rendered with
            // ToStringReport.
            return new Dictionary<string, string>
                        {
                            { this.ToClassAndPropertyKey(nameof(ParentGuid)), ParentGuid.ToString() },
                            { this.ToClassAndOutputKey(nameof(GetAreaOnXY)), GetAreaOnXY().ToStringReport() },
                        };
        }
        public Element ToElement()
        {
            // The boundary is passed both as the main geometry and as the only outline in the
            // list.
            return new Element(
                Boundary,
                ColorSettings.ParcelColor, ToProperties(), Guid, GetType().Name,
                new List<Polyline>() { Boundary });
        }
        public List<Point> ToPoints()
        {
            return Boundary.Points.ToList();
        }
        public Mesh ToRenderMesh()
        {
            return Boundary.TriangulateUsingEarClipping(flipFacesUp: true);
        }

        public Parcel Clone(bool createNewGuid = false)
        {
            // With createNewGuid false the clone keeps this Guid and so passes ToleranceEquals
            // against the original.
            Guid newGuid = createNewGuid ? Guid.NewGuid() : this.Guid;
            return new Parcel(this.Boundary.Clone(), newGuid, this.ParentGuid);
        }

        public double GetAreaOnXY()
        {
            return Boundary.CalculateArea();
        }
        public Interval3D ToInterval3D()
        {
            return Boundary.ToInterval3D();
        }
        /// <summary>
        /// Lays a grid of stepLength spacing over the XY bounding box, lifts every grid point to
        /// the Z of the first boundary point, and keeps only those inside the boundary on XY.
        /// </summary>
        public List<Point> ToSamplePointsInside(double stepLength)
        {
            List<Point> points = this.ToInterval3D().ToXY().ToDumbGridMap2D(stepLength, stepLength).ToValueMap2D().ToPoints();
            var zLevel = Boundary.Points.First().Z;
            return Point.GetPointsInsideOnXY(points.Select(x => x + new Vector(0, 0, zLevel)).ToList(), Boundary);
        }
        /// <summary>
        /// Returns a new parcel, with a new Guid and mainParcel as parent, whose edges shared with
        /// neighbouring parcels are pulled in by offsetDistance while edges on the lot outline stay
        /// put; any failure falls back to a plain closed offset, then to the unchanged boundary.
        /// </summary>
        public Parcel GetShrunkBoundary(Parcel mainParcel, double offsetDistance)
        {
            List<Polyline> internalParts = this.GetInternalPartsOfTheBoundary(mainParcel);
            // With no internal edges nothing needs shrinking, but a fresh parcel is still returned
            // under mainParcel.
            if(internalParts.Count < 1)
            {
                return new Parcel(this.Boundary, mainParcel);
            }
            Polyline borderOfTheWholeLot = mainParcel.Boundary.Clone();

            try
            {
                
                internalParts = Polyline.JoinPolylines(internalParts);
                // Both directions are built because the side facing this parcel's interior is not
                // known from the segment order.
                var internalPartOffsetsToTheOut = internalParts.Select(borderA => borderA.GetOffset(offsetDistance, true)).ToList();
                var internalPartOffsetsToTheIn = internalParts.Select(borderB => borderB.GetOffset(-1 * offsetDistance, true)).ToList();
                var internalOffsetToTheInside = new List<Polyline>();
                for (int i = 0; i < internalParts.Count; i++)
                {
                    var outWhereIsPoint = internalPartOffsetsToTheOut[i].GetPointAtNormalizedLength(0.5).WhereIsOn(Boundary);
                    var inWhereIsPoint = internalPartOffsetsToTheIn[i].GetPointAtNormalizedLength(0.5).WhereIsOn(Boundary);
                    // Whichever offset has its midpoint inside this boundary is kept, the outward
                    // one first, and a part passing neither test is dropped.
                    if(outWhereIsPoint == WherePointOnPolyline.Inside)
                    {
                        internalOffsetToTheInside.Add(internalPartOffsetsToTheOut[i]);
                        continue;
                    }
                    if(inWhereIsPoint == WherePointOnPolyline.Inside)
                    {
                        internalOffsetToTheInside.Add(internalPartOffsetsToTheIn[i]);
                    }
                }
                
                // paramsInBorder gathers crossings with the lot outline from every internal
                // offset, so the border pieces cut later lie between crossings of all offsets
                // together.
                List<double> paramsInBorder = new List<double>();
                List<CurveIntersectionRecord> internalInternalIntersections = null;
                for (int i = 0; i < internalOffsetToTheInside.Count; i++)
                {
                    // Closed offsets are kept as they are; open ones are lengthened by the lot's
                    // bounding-box diagonal at both ends so they are sure to reach the lot outline
                    // before trimming.
                    if (!internalOffsetToTheInside[i].IsClosed())
                    {
                        var diagonal = mainParcel.ToInterval3D().GetDiagonalLength();
                        internalOffsetToTheInside[i] = internalOffsetToTheInside[i].GetExtended(diagonal, diagonal);
                        List<double> paramsInInternal = new List<double>();
                        if (TryIntersect.PolylineSelf(internalOffsetToTheInside[i], out internalInternalIntersections))
                        {
                            foreach (CurveIntersectionRecord intersection in internalInternalIntersections)
                            {
                                paramsInInternal.Add(intersection.ParameterA);
                                paramsInInternal.Add(intersection.ParameterB);
                            }
                        }
                        if (TryIntersect.PolylinePolyline(internalOffsetToTheInside[i], borderOfTheWholeLot, out var internalBorderIntersections))
                        {
                            foreach (CurveIntersectionRecord intersection in internalBorderIntersections)
                            {
                                paramsInInternal.Add(intersection.ParameterA);
                                paramsInBorder.Add(intersection.ParameterB);
                            }
                        }
                        // Parameters run from 0 to point count minus 1; with 5 points, t = 1.5
                        // gives 0.375 and counts as a start candidate, t = 2.5 gives 0.625 and
                        // counts as an end candidate. The crossings nearest the middle on each
                        // side bound the kept stretch, cutting off the extended tails. If either
                        // side has no crossing, Max or Min throws on the empty set and the catch
                        // fallback runs.
                        if (paramsInInternal.Count >= 2)
                        {
                            var startParam = paramsInInternal.Where(t => (t / ((internalOffsetToTheInside[i].Points.Count) - 1)) < 0.5).Max();
                            var endParam = paramsInInternal.Where(t => (t / ((internalOffsetToTheInside[i].Points.Count) - 1)) >= 0.5).Min();
                            internalOffsetToTheInside[i] = internalOffsetToTheInside[i].GetSubsegmentBetweenParameters(startParam, endParam);
                            internalOffsetToTheInside[i].IsClosed();
                        }
                    }
                }
                // At least two lot crossings are needed to cut the outline into pieces; otherwise
                // the throw sends control to the fallback offset.
                if(paramsInBorder.Count > 1)
                {
                    paramsInBorder.Sort();
                    // Appending the first parameter makes the last pair run from the highest
                    // crossing back to the lowest, closing the loop around the outline's start
                    // point.
                    paramsInBorder.Add(paramsInBorder[0]);
                    List<Polyline> borderPartsInternalToTheLot = new List<Polyline>();
                    for (int i = 0; i < paramsInBorder.Count - 1; i++)
                    {
                        double param1 = paramsInBorder[i];
                        double param2 = paramsInBorder[i + 1];
                        Polyline segment = borderOfTheWholeLot.GetSubsegmentBetweenParameters(param1, param2);
                        // A piece belongs to this parcel when its midpoint lies within 0.0001 of
                        // this boundary; pieces along other parcels are dropped.
                        Point testPoint = segment.GetPointAtParameter((segment.Points.Count - 1) / 2.0);
                        if (this.Boundary.GetDistanceTo(testPoint) <= 0.0001)
                        {
                            borderPartsInternalToTheLot.Add(segment);
                        }
                    }              
                    internalOffsetToTheInside.AddRange(borderPartsInternalToTheLot);
                }
                else
                {
                    throw new Exception("Failed to offset the internal border");
                }



                // Only the first joined polyline is used; the joined trimmed offsets and border
                // pieces are expected to form one outline.
                Polyline newBoundary = Polyline.JoinPolylines(internalOffsetToTheInside)[0];
                bool isClosed = this.Boundary.IsClosed();
                // Splitting at self-crossings can leave loops; only parts matching this boundary's
                // closedness are candidates.
                List<Polyline> newParts = newBoundary.GetNonIntersectingParts().Where(part => part.IsClosed() == isClosed).ToList();


                // The candidate with the greatest GetLength wins; for closed outlines, parts wound
                // opposite to this boundary are skipped, which discards inverted loops created by
                // the offset.
                double max = double.NegativeInfinity;
                foreach (Polyline part in newParts)
                {
                    var partArea = part.GetLength();
                    if (isClosed)
                    {
                        if (this.Boundary.IsCounterClockwiseFromTop() != part.IsCounterClockwiseFromTop())
                        {
                            continue;
                        }
                    }
                    if (max < partArea)
                    {
                        newBoundary = part;
                        max = partArea;
                    }
                }
                return new Parcel(newBoundary, mainParcel);
            }
            catch (Exception)
            {
                try
                {
                    // The fallback takes the second item of the pair returned for the closed
                    // offset; if that also fails, the boundary is returned unchanged under
                    // mainParcel.
                    return new Parcel(Boundary.CreateOffsetsForClosed(offsetDistance).Item2, mainParcel);
                }
                catch
                {
                    return new Parcel(Boundary, mainParcel);
                }
            }
            
            
        }
        /// <summary>
        /// Keeps parcels whose XY area is at least minArea, so one exactly at the limit stays, and
        /// preserves input order.
        /// </summary>
        public static List<Parcel> CleanFromTooSmall(IEnumerable<Parcel> parcelsToCheck, double minArea)
        {
            List<Parcel> cleanList = new List<Parcel>();
            foreach (var p in parcelsToCheck)
            {
                if (p.GetAreaOnXY() >= minArea)
                {
                    cleanList.Add(p);
                }
            }
            return cleanList;
        }

        /// <summary>
        /// Two null lists are equal; matching is by position, so the same parcels in another order
        /// compare unequal, and each pair must also share Guid and parent.
        /// </summary>
        public static bool ToleranceEquals(List<Parcel> a, List<Parcel> b)
        {
            if (a == null)
            {
                return b == null;
            }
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
                if (!a[i].ToleranceEquals(b[i]))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Tests each edge of this boundary by placing probe points 0.1 to either side of its
        /// midpoint, then joins the kept edges into continuous polylines.
        /// </summary>
        private List<Polyline> GetInternalPartsOfTheBoundary(Parcel mainParcel)
        {
            List<Polyline> parcelBoundaries = new List<Polyline> { mainParcel.Boundary };
            List<Polyline> internalSegments = new List<Polyline>();
            foreach (var segment in this.Boundary.GetSegments())
            {
                Vector unitVectorFromSegment = segment.Vector.GetUnitized();
                // Rotating the unit direction a quarter turn about Z gives the in-plane normal;
                // for an edge from (0,0) to (10,0) the midpoint is (5,0) and the probes land at
                // (5,0.1) and (5,-0.1).
                Vector ortho = unitVectorFromSegment.GetRotated(Vector.CreateZUnit(), Math.PI / 2);
                ortho *= 0.1;
                Point outsidePoint = segment.GetPointAtParameter(0.5) + ortho;
                Point insidePoint = outsidePoint - (ortho + ortho);
                // A segment counts as internal only when both probes fall inside the lot outline.
                if (parcelBoundaries.Any(boundary => outsidePoint.WhereIsOn(boundary) == WherePointOnPolyline.Inside) &&
                    parcelBoundaries.Any(boundary => insidePoint.WhereIsOn(boundary) == WherePointOnPolyline.Inside))
                {
                    List<Point> newSegmentPoints = new List<Point>
                    {
                        segment.StartPoint,
                        segment.EndPoint
                    };
                    // Each kept edge is copied as a two-point polyline so JoinPolylines can merge
                    // neighbouring edges.
                    internalSegments.Add(new Polyline(newSegmentPoints));
                }
            }
            internalSegments = Polyline.JoinPolylines(internalSegments);
            return internalSegments;
        }
    }
}
