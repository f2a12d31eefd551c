/*
 * Builds the flat layout at the end of a building segment region. Solve reads the region's end
 * node and picks a maker by its EndType. EndFlatRegion then shapes a quadrilateral from the
 * outline edge nearest the node and the end-region line. It hands that shape to the maker and
 * stores the resulting flats and cores as the region's new Layout. MakeType1 keeps the
 * quadrilateral whole, while MakeType2 splits it in two and can carve out a corridor strip.
 */
using NextDesignerAnalysis;
using NextDesignerGeometry.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using CallaNex.Buildings.Kernel.Elements;
using CallaNex.Buildings.Kernel.Extensions;
using CallaNex.Buildings.Kernel.Graph;
using NextDesignerGeometry.Enums;
using CallaNex.Buildings.Kernel.Enums;
using Geometry = CallaNex.Buildings.Kernel.Extensions.Geometry;
using CallaNex.Buildings.Kernel.Settings;

namespace CallaNex.Buildings.Kernel
{

    public class EndRegionSolver
    {
        
        delegate Func<List<Polyline>> FlatMaker(Polyline outline);

        public static SegmentRegion Solve(SegmentRegion region)
        {
            var node = region.GetEndNode();
            switch (node.EndType)
            {
                case BuildingDivisionNode.EndTypes.OneRectangle:
                    var region1 = EndFlatRegion(region, node, MakeType1);
                    region1.OnSidedFlats = false;
                    return region1;

                case BuildingDivisionNode.EndTypes.TwoRectangles:
                    var region2 = EndFlatRegion(region, node, MakeType2);
                    region2.OnSidedFlats = true;
                    return region2;
                // Pistol reuses the single-flat maker and leaves OnSidedFlats as it already was on
                // the region.
                case BuildingDivisionNode.EndTypes.Pistol:
                    return EndFlatRegion(region, node, MakeType1);

                case BuildingDivisionNode.EndTypes.None:
                    throw new Exception("EndType is None");
                default:
                    throw new ArgumentException("Wrong EndFlatType");
            }
        }

        public static SegmentRegion EndFlatRegion(SegmentRegion segmentRegion, BuildingDivisionNode node, Func<Polyline, Line, (List<Polyline>, List<Polyline>)> flatMaker)
        {
            var regionLine = segmentRegion.GetEndRegionLine();

            // The outline segment closest to the end node becomes one side of the flat; on a tie,
            // the first in outline order wins because OrderBy is stable.
            var pivotLine = segmentRegion.Outline.GetSegments()
                .OrderBy(x => x.GetDistanceTo(node.Point))
                .First();

            var pivotList = new List<Point> { pivotLine.StartPoint, pivotLine.EndPoint };

            // Translating that side by the end-region line's vector gives the opposite side.
            // Start, end, moved end and moved start then trace the corners in order: side
            // (0,0)-(0,10) with vector (6,0) gives (0,0),(0,10),(6,10),(6,0).
            var flatEnd = pivotLine + regionLine.Vector;

            pivotList.Add(flatEnd.EndPoint);
            pivotList.Add(flatEnd.StartPoint);
            var flatOutline = new Polyline(pivotList);
            flatOutline.Close();

            var (flats, core) = flatMaker(flatOutline, regionLine);

            // MakeType1 returns no core list, so an empty list is passed to Layout instead of
            // null.
            if (core == null)
            {
                core = new List<Polyline>();
            }

            var newLayout = new Layout(flats, core, segmentRegion.GetOrientation());
            
            // The input region is changed in place and also returned.
            segmentRegion.Layout = newLayout;
            return segmentRegion;
        }

        static (List<Polyline>, List<Polyline>) MakeType1(Polyline flatOutline, Line axis = null)
        {
            return (new List<Polyline> { flatOutline }, null);
        }

        static (List<Polyline>, List<Polyline>) MakeType2(Polyline flatOutline, Line axis = null)
        {

            List<Polyline> Cores = new List<Polyline>();


            // The parameter range 0.5 to 2.5 and its wrap-around complement from 2.5 back to 0.5
            // cut the closed outline into two open pieces, and each piece is then closed into its
            // own region.
            var half1 = flatOutline.GetSubsegmentBetweenParameters(0.5, 2.5);
            var half2 = flatOutline.GetSubsegmentBetweenParameters(2.5, 0.5);

            half1.Close();
            half2.Close();

            if (axis != null)
            {
                // Subtracting the reversed unit vector moves past the axis end along the axis
                // direction, so start sits 0.01 beyond EndPoint and end sits 0.5 beyond it.
                var start = axis.EndPoint - 0.01 * axis.Vector.GetUnitized().GetReversed();

                var end = axis.EndPoint - 0.5 * axis.Vector.GetUnitized().GetReversed();

                
                // Each strip runs from its start point back to 1.1 corridor widths before EndPoint
                // and is offset by half the corridor width on each side, making it one corridor
                // width wide. With CorridorWidth 2, the strip is 2 wide and reaches 2.2 back from
                // EndPoint.
                var corRegion1 = new Line(start, axis.EndPoint + axis.Vector.GetUnitized().GetReversed() * BuildingGeneratorSettings.Instance.CorridorWidth * 1.1).CreateButtOffset(BuildingGeneratorSettings.Instance.CorridorWidth/2);

                Cores.Add(corRegion1);

                var corRegion2 = new Line(end, axis.EndPoint + axis.Vector.GetUnitized().GetReversed() * BuildingGeneratorSettings.Instance.CorridorWidth * 1.1).CreateButtOffset(BuildingGeneratorSettings.Instance.CorridorWidth / 2);

                // corRegion2 is subtracted from each half, keeping the single remaining piece
                // simplified at tolerance 0.01, while corRegion1 is the strip placed in the core
                // list.
                half1 = Polyline.CalculateRegionsDifference(half1, corRegion2).SingleOrDefault().GetSimplified(0.01);

                half2 = Polyline.CalculateRegionsDifference(half2, corRegion2).SingleOrDefault().GetSimplified(0.01);

            }

            return (new List<Polyline> { half1, half2 }, Cores);
        }
    }
}
