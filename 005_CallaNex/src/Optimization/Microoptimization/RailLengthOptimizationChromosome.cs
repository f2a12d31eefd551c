/*
 * Searches for how far each building rail on a parcel should be lengthened or shortened at either
 * end, scoring each candidate set of rail lengths. CreateGenes copies the rail shapes into
 * RailPolylines and makes two genes per rail. Evaluate then changes the ends of those copies by
 * the gene values, joins and simplifies them, and offsets each one into an approximate building
 * outline. It scores each outline with sample points on rays cast off both ends, adding the
 * footprint area and space left toward the parcel edge and subtracting for overlaps and boundary
 * crossings. The negated score is stored as the single objective, and the surviving axes become
 * SolvedRails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NextDesignerElements;
using CallaNex.Buildings.Kernel.Extensions;
using CallaNex.Optimization.Elements;
using NextDesignerGeometry.Geometry;
using Line = NextDesignerGeometry.Geometry.Line;
using Point = NextDesignerGeometry.Geometry.Point;
using Polyline = NextDesignerGeometry.Geometry.Polyline;

namespace CallaNex.Optimization.Microoptimization
{

    /// <summary>
    /// A candidate is one start/end length change per rail; Evaluate depends on CreateGenes having
    /// filled RailPolylines first, since that list is built nowhere else.
    /// </summary>
    public class RailLengthOptimizationChromosome : ChromosomeBase
    {
        private bool DebugMode { get; set; }

        public Parcel Parcel { get; private set; }

        private double SampleMargin { get; set; } = 0.25;

        /// <summary>
        /// Input rails as given to the constructor; Evaluate uses them to hand each result the
        /// ParentGuid of the nearest original rail.
        /// </summary>
        List<BuildingRail> Rails { get; set; } = new List<BuildingRail>();

        List<Polyline> RailPolylines { get; set; } = new List<Polyline>();

        /// <summary>
        /// Output of the last Evaluate: one rail per axis that survived extension, joining and
        /// offsetting.
        /// </summary>
        public List<BuildingRail> SolvedRails { get; set; } = new List<BuildingRail>();

        public List<Line> Rays { get; set; } = new List<Line>();

        public List<Point> Samples { get; set; } = new List<Point>();

        public List<Polyline> ApproximateOutlines { get; set; } = new List<Polyline>();

        /// <summary>
        /// Full building depth; Evaluate offsets each axis by half of it and spans the end rays
        /// across all of it.
        /// </summary>
        public double BuildingWidth { get; set; } = 14;

        /// <summary>
        /// Length of every test ray, and so how far past an axis end free space is sampled.
        /// </summary>
        public double SampleLength { get; set; } = 11.25;

        public double SampleSpacing { get; set; } = 3;

        public double ApproximateBuildingLength { get; set; } = 32;

        public RailLengthOptimizationChromosome(Parcel parentParcel, List<BuildingRail> parcelRails, int initializationSeed, bool debugMode = false)
            : base(initializationSeed)
        {
            Parcel = parentParcel;
            // The chromosome works on clones of the given rails rather than the caller's rail
            // objects.
            Rails = parcelRails.Select(rail => rail.Clone(false)).ToList();
            DebugMode = debugMode;
        }

        public override bool IsEvaluated { get; set; }

        public override bool IsValidSolution { get; set; }

        public override ChromosomeBase Clone(bool cloneSolution = true)
        {
            // The base clone is cast back, then Parcel and Rails are replaced with fresh clones so
            // the copy does not share them with this instance.
            var newChromosome = (RailLengthOptimizationChromosome)base.Clone(true);

            newChromosome.Parcel = Parcel.Clone(false);
            newChromosome.Rails = Rails.Select(rail => rail.Clone(false)).ToList();

            if (cloneSolution)
            {
                // With cloneSolution set, the evaluation results are carried over; otherwise the
                // copy starts with empty results and must be evaluated again.
                newChromosome.Samples = new List<Point>(Samples);
                newChromosome.Rays = Rays.Select(r => r.Clone()).ToList();
                newChromosome.ApproximateOutlines = ApproximateOutlines.Select(a => a.Clone()).ToList();
                newChromosome.SolvedRails = SolvedRails.Select(r => r.Clone(false)).ToList();
            }
            else
            {
                newChromosome.Samples = new List<Point>();
                newChromosome.Rays = new List<Line>();
                newChromosome.ApproximateOutlines = new List<Polyline>();
                newChromosome.SolvedRails = new List<BuildingRail>();
            }

            return newChromosome;
        }

        public override void Evaluate()
        {
            SolvedRails = new List<BuildingRail>();
            
            IsEvaluated = true;
            IsValidSolution = true;
            // Starting value kept when no rail survives; the method then returns early with the
            // solution marked invalid.
            Objectives[0].Value = 100000;

            var extendedPolylines = new List<Polyline>();
            var polylineArea = 0.0;

            for (int i = 0; i < RailPolylines.Count; i++)
            {
                var currentPolyline = RailPolylines[i].Clone();

                // Genes come in pairs, 2i for the start and 2i+1 for the end of rail i; a positive
                // value extends that end and a negative value shortens it by its magnitude, so a
                // gene of -3 gives extension 0 and shortening 3.
                var startExtensionLength = Genes[i * 2].RealValue > 0 ? Genes[i * 2].RealValue : 0;
                var endExtensionLength = Genes[i * 2 + 1].RealValue > 0 ? Genes[i * 2 + 1].RealValue : 0;

                var startShorteningLength = Genes[i * 2].RealValue < 0 ? -1 * Genes[i * 2].RealValue : 0;
                var endShorteningLength = Genes[i * 2 + 1].RealValue < 0 ? -1 * Genes[i * 2 + 1].RealValue : 0;
                
                // If extending or shortening throws, that rail is left out of this evaluation
                // instead of failing the whole candidate.
                try
                {
                    currentPolyline = currentPolyline.GetExtended(startExtensionLength, endExtensionLength);
                    currentPolyline = currentPolyline.GetShortened(startShorteningLength, endShorteningLength);

                    extendedPolylines.Add(currentPolyline);
                }
                catch
                {
                }
            }

            // Rails whose changed ends meet are merged before offsetting, so the later lists can
            // hold fewer polylines than there are rails.
            extendedPolylines = Polyline.JoinPolylines(extendedPolylines);

            for (int i = 0; i < extendedPolylines.Count; i++)
            {
                extendedPolylines[i] = extendedPolylines[i].GetSimplified(1);
            }

            var offsetted = new List<Polyline>();
            var remaining = new List<Polyline>();
            foreach (var polyline in extendedPolylines)
            {
                try
                {
                    // The butt offset by half the width approximates the building footprint around
                    // the axis; null or open results are skipped.
                    var offset = polyline.CreateButtOffset(BuildingWidth / 2);
                    
                    if (offset == null || !offset.IsClosed()) continue;

                    // Outlines are oriented counter-clockwise so they all share one winding.
                    if (!offset.IsCounterClockwiseFromTop())
                    {
                        offset.Reverse();
                    }

                    // offsetted and remaining are filled together so that index i in both refers
                    // to the same axis; the scoring below relies on that pairing.
                    offsetted.Add(offset);
                    remaining.Add(polyline);
                    polylineArea += offset.CalculateArea();
                }
                catch
                {
                }
            }

            // From here on only axes with a valid outline remain.
            extendedPolylines = remaining;

            for (int i = 0; i < extendedPolylines.Count; i++)
            {
                // Each result axis is tied to the original rail whose shape lies closest to its
                // midpoint, and it takes that rail's ParentGuid.
                var midPt = extendedPolylines[i].GetPointAtNormalizedLength(0.5);
                var minDist = Rails[0].Shape.GetDistanceTo(midPt);
                var minIndex = 0;
                for (int j = 1; j < Rails.Count; j++)
                {
                    var dist = Rails[j].Shape.GetDistanceTo(midPt);
                    if (dist < minDist)
                    {
                        minDist = dist;
                        minIndex = j;
                    }
                }

                SolvedRails.Add(new BuildingRail(extendedPolylines[i], Guid.NewGuid(), Rails[minIndex].ParentGuid)); 
            }

            if (SolvedRails.Count < 1)
            {
                IsValidSolution = false;
                return;
            }

            // With the defaults, width 14 and spacing 3 give ceil(4.67)+1 = 6 rays across each
            // end, and length 11.25 gives ceil(5.625)+1 = 7 samples per ray.
            var rayCountPerSide = (int)Math.Ceiling(BuildingWidth / SampleSpacing) + 1;
            var sampleCount = (int)Math.Ceiling(SampleLength / 2) + 1;

            var parcelOutline = Parcel.Boundary;
          
            // Area credited to one sample: with the defaults 14/6 * 11.25/7 = 3.75.
            var sampleArea = BuildingWidth / rayCountPerSide * SampleLength / sampleCount;
            var samplesArea = 0.0;

            var debugRays = new List<Line>();
            var debugSamples = new List<Point>();
            
            for (int i = 0; i < extendedPolylines.Count; i++)
            {
                // Gives 6 outward and 6 inward perpendicular rays per end, paired by index, plus 5
                // corner rays at each of the two corners of each end.
                CreateTestRays(
                    extendedPolylines[i],
                    SampleLength,
                    BuildingWidth,
                    rayCountPerSide,
                    5,
                    out List<Line> insidePerpendicularRays, 
                    out List<Line> outsidePerpendicularRays, 
                    out List<Line> outsidePolarRays
                );

                // Each axis starts with its own footprint area as credit.
                samplesArea += offsetted[i].CalculateArea();

                for (int j = 0; j < outsidePerpendicularRays.Count; j++)
                {
                    var withinParcel = true;
                    var encroachmentPenaltyFactor = 1;

                    var outsideSamplePeriodLength = 0.0;

                    // The ray is split into sampleCount-1 steps, so the sample spacing follows
                    // SampleLength and sampleCount.
                    var samples = outsidePerpendicularRays[j].DivideByStepCount(sampleCount - 1);
                    debugSamples.AddRange(samples);
                    var insideSamples = insidePerpendicularRays[j].DivideByStepCount(sampleCount - 1);
                    debugSamples.AddRange(insideSamples);


                    // Walks from the far tip back toward the building and credits each sample
                    // outside the parcel; at the first sample inside the parcel the walk stops and
                    // the flag is cleared.
                    for (int j0 = samples.Count - 1; j0 >= 0; j0--)
                    {
                        var belong = Solvers.Prototypes.IsInPolyline(samples[j0], parcelOutline);

                        if (!belong)
                        {
                            outsideSamplePeriodLength += sampleArea;
                        } else
                        {
                            withinParcel = false;
                            break;
                        }
                    }

                    // Only when every outward sample is outside the parcel are the matching inward
                    // samples checked; any inward sample outside the parcel turns the whole credit
                    // for this ray into a penalty of -10 times it.
                    if (withinParcel)
                    {
                        for (int j0 = 0; j0 < insideSamples.Count; j0++)
                        {
                            var belong = Solvers.Prototypes.IsInPolyline(insideSamples[j0], parcelOutline);

                            if (!belong)
                            {
                                encroachmentPenaltyFactor = -10;
                                outsideSamplePeriodLength += sampleArea;
                            }
                        }
                    }

                    samplesArea += outsideSamplePeriodLength * encroachmentPenaltyFactor;


                    var remainingAreaPenalty = 0.0;

                    for (int j1 = 0; j1 < offsetted.Count; j1++)
                    {

                        // Outward samples that fall inside any footprint, the axis's own included,
                        // cost 5 sample areas each.
                        var interferringSampleCount = Solvers.Prototypes.IsInPolyline(samples.ToArray(), offsetted[j1]).Count(x => x);

                        remainingAreaPenalty -= interferringSampleCount * sampleArea * 5;

                        if (j1 != i)
                        {
                            // Inward samples inside another axis's footprint mark overlapping
                            // buildings and cost 100 sample areas each.
                            interferringSampleCount = Solvers.Prototypes.IsInPolyline(insideSamples.ToArray(), offsetted[j1]).Count(x => x);

                            remainingAreaPenalty -= interferringSampleCount * sampleArea * 100;
                        }
                    }

                    samplesArea += remainingAreaPenalty;
                }

                // Corner rays only count overlap with footprints, at the same 5-sample-area rate,
                // and get no credit for free space.
                for (int j = 0; j < outsidePolarRays.Count; j++)
                {
                    var samples = outsidePolarRays[j].DivideByStepCount(sampleCount - 1);

                    debugSamples.AddRange(samples);


                    var remainingAreaPenalty = 0.0;


                    for (int j1 = 0; j1 < offsetted.Count; j1++)
                    {
                        var interferringSampleCount = Solvers.Prototypes.IsInPolyline(samples.ToArray(), offsetted[j1]).Count(x => x);

                        remainingAreaPenalty -= interferringSampleCount * sampleArea * 5;
                    }

                    samplesArea += remainingAreaPenalty;
                }
            }

            // Sample points and outlines are kept for inspection only in debug mode.
            if (DebugMode)
            {
                Rays = debugRays;
                Samples = debugSamples;
                ApproximateOutlines = offsetted;
            }

            // Negated, so a larger score gives a lower objective value.
            Objectives[0].Value = -1 * samplesArea;
        }

        /// <summary>
        /// Casts test rays from both ends of the axis: at the first vertex the tangent is the
        /// reversed first segment, at the last vertex the last segment's direction, so at both ends
        /// the tangent points away from the axis.
        /// </summary>
        private void CreateTestRays(Polyline axis, double rayLength, double buildingDepth, int rayCount, int cornerRayCount, out List<Line> insideRays, out List<Line> outsideRays, out List<Line> outsideRadialCornerRays)
        {
            insideRays = new List<Line>();
            outsideRays = new List<Line>();
            outsideRadialCornerRays = new List<Line>();

            List<Line> axisSegments = axis.GetSegments();

            //first vertex, with the tangent pointing outward
            Point firstVertex = axisSegments[0].StartPoint;
            Vector firstVertexTangentOutside = axisSegments[0].Vector.GetUnitized() * -1;

            CreateOneSideAxisTestRays(firstVertex, firstVertexTangentOutside, rayCount, cornerRayCount, buildingDepth, rayLength, ref outsideRays, ref insideRays, ref outsideRadialCornerRays);

            //last vertex
            Point lastVertex = axisSegments[axisSegments.Count - 1].EndPoint;
            Vector lastVertexTangentOutside = axisSegments[axisSegments.Count - 1].Vector.GetUnitized();

            CreateOneSideAxisTestRays(lastVertex, lastVertexTangentOutside, rayCount, cornerRayCount, buildingDepth, rayLength, ref outsideRays, ref insideRays, ref outsideRadialCornerRays);
        }

        /// <summary>
        /// Builds the rays for one end of the footprint: a fan at one corner, a row of parallel
        /// rays across the end face both outward and inward, then a mirrored fan at the other
        /// corner.
        /// </summary>
        private void CreateOneSideAxisTestRays(Point axisVertex, Vector axisVertexTangentOutside, int rayCount, int cornerRayCount,
            double buildingDepth, double rayLength, ref List<Line> outsideRays, ref List<Line> insideRays, ref List<Line> outsideRadialCornerRays)
        {
            //cornerRayMargin is a small margin so the rays at the corners don't intersect with the axis directly
            double cornerRayMargin = 0.05;

            //tangent rotated by 90 degrees counter-CW is the depth vector, which points at the corner of the building
            Vector depthVector = new Vector(-1 * axisVertexTangentOutside.Y, axisVertexTangentOutside.X, 0);

            // The start point sits just past the axis end and half the depth plus a margin to one
            // side, which is the outer corner of the footprint.
            axisVertex += axisVertexTangentOutside * cornerRayMargin + depthVector * (cornerRayMargin + buildingDepth / 2);

            //corner ray preparation
            //first cornerray is the depth vector itself
            //each step rotates it further by -cornerRayOffset
            //90 in radians, example with 5 steps the increment is 18 degrees.

            double cornerRayOffset = (Math.PI / 2) / cornerRayCount;
            // With 5 corner rays the angles are 0, -18, -36, -54 and -72 degrees from the depth
            // vector, turning toward the outward tangent without reaching it.
            for (int i = 0; i < cornerRayCount; i++)
            {
                double rotation = -1 * i * cornerRayOffset;
                var ray = depthVector.GetRotated(Vector.CreateZUnit(), rotation);
                outsideRadialCornerRays.Add(new Line(axisVertex, ray * rayLength));
            }

            //axis vertex corner
            //negate depth vector so we are pointing toward the axis direction
            depthVector = depthVector.GetReversed();
            //also move the axis vertex by the depth vector
            axisVertex = axisVertex + depthVector * 2 * cornerRayMargin;

            //sides
            //step distance is the building depth divided up the segment (minus 2x cornerray margins) count (remember rayCount is segmentCount+1)
            double step = (buildingDepth - 2 * cornerRayMargin) / (rayCount - 1);

            for (int i = 0; i < rayCount; i++)
            {
                // With depth 14 and 6 rays the step is 13.9/5 = 2.78, so the starts run from 6.95
                // to -6.95 off the axis, inset by the margin at both sides.
                Point rayStartPoint = axisVertex + depthVector * step * i;
                outsideRays.Add(new Line(rayStartPoint, axisVertexTangentOutside * rayLength));
                // Inward rays start 2 margins back, just inside the end face, and run along the
                // reversed tangent into the footprint.
                insideRays.Add(new Line(rayStartPoint + axisVertexTangentOutside * -2 * cornerRayMargin, axisVertexTangentOutside * -1 * rayLength));
            }
           
            //moving the axis vertex across the full building depth
            axisVertex = axisVertex + depthVector * buildingDepth;

            //inverse corner rays
            //same logic as before except not negated
            for (int i = 0; i < cornerRayCount; i++)
            {
                // The vertex now sits a margin beyond the opposite side, and the rotation is
                // positive because the depth vector was reversed, so this fan also turns toward
                // the outward tangent.
                double rotation = i * cornerRayOffset;
                var ray = depthVector.GetRotated(Vector.CreateZUnit(), rotation);
                outsideRadialCornerRays.Add(new Line(axisVertex, ray * rayLength));
            }
        }

        protected override Gene[] CreateGenes()
        {
            // A rail cannot be shortened by more than half of its length minus 1.5 building
            // widths.
            var extensionMargin = BuildingWidth * 1.5;

            var utility = new OptimizationUtility(InitializationSeed);

            RailPolylines = Rails.Select(r => r.Shape.Clone()).ToList();

            var genes = new Gene[RailPolylines.Count * 2];
            var i0 = 0;
            for (int i = 0; i < RailPolylines.Count; i++)
            {
                var length = RailPolylines[i].GetLength();
                // Example with width 14: a 50-unit rail gives min(42, 29) = 29, so each end gene
                // ranges from -14.5 to 21; a 100-unit rail gives min(42, 79) = 42, so -21 to 21.
                var maximumModification = Math.Min(BuildingWidth * 3, length - extensionMargin);

                // Genes are stored in the pair order Evaluate reads, and each takes a seed from a
                // utility seeded with InitializationSeed, so one seed gives the same gene set each
                // time.
                genes[i0++] = new Gene(i.ToString() + "-START", -0.5 * maximumModification, 1.5 * BuildingWidth, Enums.GeneType.Continuous, utility.NextRandomInteger());
                genes[i0++] = new Gene(i.ToString() + "-END", -0.5 * maximumModification, 1.5 * BuildingWidth, Enums.GeneType.Continuous, utility.NextRandomInteger());
            }
            
            return genes;
        }

        protected override Objective[] CreateObjectives()
        {
            var objecives = new List<Objective>();
            // The one objective holds the negated score computed in Evaluate.
            objecives.Add(new Objective("-1 * Area", 0));

            return objecives.ToArray();
        }

        /// <summary>
        /// Returns the z part of the cross product of (q - p) and (testPt - p) in the XY plane:
        /// positive when testPt lies to the left of the line from p to q, negative to the right,
        /// zero on it.
        /// </summary>
        private static double LineSideOnXY(Point q, Point p, Point testPt)
        {
            return (q.X - p.X) * (testPt.Y - p.Y) - (q.Y - p.Y) * (testPt.X - p.X);

        }
    }
}
