using NextDesignerElements;
using NextDesignerGeometry.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using NextDesignerMathematics.Data;
using ClipperLib;
using CallaNex.Solvers;
using CallaNex.Optimization.Elements;
using CallaNex.Optimization.Enums;
using CallaNex.Buildings.Kernel.Extensions;

namespace CallaNex.Optimization.Microoptimization
{
	/// <summary>
	/// A optimization chromosome, which provides the base representation for individual solutions in the optimization.
	/// </summary>
	public class SubdivisionOptimizationChromosome : ChromosomeBase
	{
		public Parcel Area { get; private set; }

		public List<Polyline> Streets { get; private set; }
		public List<Line> BoundarySegments { get; private set; }

		/// <summary>
		/// Gets the length of the build sample.
		/// </summary>
		/// <value>
		/// The length of the build sample.
		/// </value>
		public double SampleLength => MinimumDistanceToBoundary;
		public List<Parcel> Parcels { get; private set; } = new List<Parcel>();
		public double BuildingSize { get; private set; } = 10;
		public double MinimumAccessToStreet = 3;
		public double MinimumDistanceToBoundary { get; private set; } = 4;

		/// <summary>
		/// Gets or sets a value indicating whether samples are tested by rays.
		/// </summary>
		/// <value>
		///   <c>true</c> if [test by rays]; otherwise, <c>false</c>.
		/// </value>
		public bool TestByRays { get; set; } = true;

		public Interval1D ParcelWidthRange { get; set; } = new Interval1D(18, 40);
		public Interval1D ParcelAreaRange { get; set; } = new Interval1D(420, 1000);
		/// <summary>
		/// Initializes a new instance of the <see cref="SubdivisionOptimizationChromosome" /> class.
		/// </summary>
		/// <param name="area">The parcel that will be subdivided.</param>
		/// <param name="streetZones">The street zones the parcels need access to.</param>
		/// <param name="buildingSize">The size of a building.</param>
		/// <param name="minimumDistanceToBoundary">The minimum distance of a building to the parcel boundary.</param>
		/// <param name="parcelWidthRange">The range of the parcel width.</param>
		/// <param name="parcelAreaRange">The range of the parcel area.</param>
		/// <param name="initializationSeed">The initialization seed.</param>
		public SubdivisionOptimizationChromosome(
			Parcel area,
			List<Polyline> streetZones,
			double buildingSize,
			double minimumDistanceToBoundary,
			Interval1D parcelWidthRange,
			Interval1D parcelAreaRange,
			int initializationSeed) : base(initializationSeed)
		{
			// The parcel and streets are cloned so later changes by the caller do not reach this
			// chromosome; the copies made in Clone share these instances instead.
			Area = area.Clone();
			Streets = new List<Polyline>(streetZones.Select(s => s.Clone()));
			BoundarySegments = Area.Boundary.GetSegments();
			BuildingSize = buildingSize;
			MinimumDistanceToBoundary = minimumDistanceToBoundary;
			ParcelWidthRange = parcelWidthRange;
			ParcelAreaRange = parcelAreaRange;
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is evaluated.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is evaluated; otherwise, <c>false</c>.
		/// </value>
		public override bool IsEvaluated { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is valid solution.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is valid solution; otherwise, <c>false</c>.
		/// </value>
		public override bool IsValidSolution { get; set; }

		/// <summary>
		/// Performs an algorithmic clone of this instance.
		/// </summary>
		/// <param name="cloneSolution">if set to <c>true</c>, the clone operation will also copy the solution inside the chromosome.</param>
		/// <returns></returns>
		public override ChromosomeBase Clone(bool cloneSolution = true)
		{
			SubdivisionOptimizationChromosome copy = (SubdivisionOptimizationChromosome)base.Clone();

			// Area, streets and boundary segments are shared by reference with the clone; only the
			// parcel list is copied, and only when cloneSolution is true.
			copy.Area = Area;
			copy.BoundarySegments = this.BoundarySegments;
			copy.Streets = this.Streets;
			copy.BuildingSize = this.BuildingSize;
			copy.MinimumDistanceToBoundary = this.MinimumDistanceToBoundary;
			copy.TestByRays = this.TestByRays;
			copy.ParcelWidthRange = this.ParcelWidthRange;
			copy.ParcelAreaRange = this.ParcelAreaRange;

			if (cloneSolution)
			{
				copy.Parcels = new List<Parcel>(Parcels.Select(p => p.Clone()));
			}
			return copy;
		}

		/// <summary>
		/// Should provide the evaluation of the solution and assign all the evaluation results to the chromosome objectives.
		/// </summary>
		public override void Evaluate()
		{
			IsEvaluated = true;
			IsValidSolution = true;

			// The large placeholder value stays only if evaluation throws before the final
			// assignment.
			Objectives[0].Value = 10000000;

			double builtCount = 0;

			// The discrete gene ranges from 0 to BoundarySegments.Count - 1, so truncation always
			// gives a valid segment index.
			int edgeIndex = (int)Genes[0].RealValue;
			var segmentOfAlign = BoundarySegments[edgeIndex].Vector;
			var unitSegmentOfAlign = segmentOfAlign.GetUnitized();
			// The grid is rotated to the direction of the chosen boundary edge; a unit vector
			// along +Y gives an angle of pi/2.
			var alighA = Math.Atan2(unitSegmentOfAlign.Y, unitSegmentOfAlign.X);
			var parcelWidth = Genes[1].RealValue;
			var parcelArea = Genes[2].RealValue;
			// Area divided by width gives the parcel depth rather than a unitless ratio; for
			// example 600 / 20 gives a depth of 30.
			var lengthWidthRatio = parcelArea / parcelWidth;
			var gridShiftX = Genes[3].RealValue;
			var gridShiftY = Genes[4].RealValue;

			Parcels = new List<Parcel>();

			Parcels = ParcelSolver.SolveByGrid(Area, alighA, (parcelWidth, lengthWidthRatio), gridShiftX, gridShiftY, true);

			// Parcels smaller than three fifths of the minimum parcel area are merged or removed;
			// with the default range starting at 420, that threshold is 252.
			Parcels = Prototypes.CleanAndMergeParcels(Parcels, ParcelAreaRange.Start * 3 / 5);

			var adjustedParcels = new List<Parcel>();
			foreach (var p in Parcels)
			{

				// Grid cells can extend past the plot, so each one is clipped to the plot
				// boundary; one cell may split into several regions, and each region gets a new
				// Guid but keeps the parent Guid.
				foreach (var g in Polyline.CalculateRegionsIntersection(p.Boundary, Area.Boundary))
				{
					adjustedParcels.Add(new Parcel(g.GetSimplified(), Guid.NewGuid(), p.ParentGuid));
				}
			}

			Parcels = adjustedParcels;

			var stepOneParcels = new List<Parcel>();
			foreach (var p in Parcels)
			{
				try
				{
					// If simplification throws, the parcel is kept unchanged instead of being
					// dropped, so a geometry failure never reduces the lot count at this stage.
					var a = p.GetSimplifiedBeforeVariableOffset(0.5 * BuildingSize);
					stepOneParcels.AddRange(a);
				}
				catch(Exception)
				{
					stepOneParcels.Add(p);
				}
			}
			Parcels = stepOneParcels;

			var adjustedStreetyParcels = new List<Parcel>();
			foreach (var p in Parcels)
			{
				bool isAdjacent = false;
				foreach (var s in Streets)
				{
					// A parcel stays only if at least one street touches it along a length of
					// MinimumAccessToStreet or more; parcels that touch no street are discarded.
					var adjacentSegment = Prototypes.IsAdjacentTo(p.Boundary, s, out var distance);
					if (adjacentSegment)
					{
						if (distance >= MinimumAccessToStreet)
						{
							isAdjacent = true;
							break;
						}
					}
				}

				if (isAdjacent)
				{
					adjustedStreetyParcels.Add(p);
				}
			}
			Parcels = adjustedStreetyParcels;

			foreach (var p in Parcels)
			{
				var solver = new BuildingLocationOptimizationBruteSolver(p, BuildingSize, MinimumDistanceToBoundary);

				var solution = solver.SolveLocation();
				if (solution is null)
				{
					continue;
				}

				builtCount += 1;
			}

			// The value is negated so that minimising the objective maximises the number of
			// parcels that can hold a building.
			Objectives[0].Value = -1 * builtCount;
		}

		/// <summary>
		/// Creates the gene set for the given chromosome.
		/// </summary>
		/// <returns>
		/// The list of genes that are part of the chromosome.
		/// </returns>
		protected override Gene[] CreateGenes()
		{
			// Initialize the optimization utility.
			OptimizationUtility footprintsUtility = new OptimizationUtility(InitializationSeed);

			// Initialize the array of genes.
			Gene[] genes = new Gene[5];

			// This is the highest valid segment index, not the number of segments.
			int edgesCount = BoundarySegments.Count - 1;

			genes[0] = new Gene("Segment Alignment", 0, edgesCount, GeneType.Discrete, footprintsUtility.NextRandomInteger());
			genes[1] = new Gene("Parcel Width",
				ParcelWidthRange.Start,
				ParcelWidthRange.End,
				GeneType.Continuous,
				footprintsUtility.NextRandomInteger());
			genes[2] = new Gene("Parcel Area", 
				ParcelAreaRange.Start,
				ParcelAreaRange.End,
				GeneType.Continuous,
				footprintsUtility.NextRandomInteger());
			// Both grid shifts are fractions from 0 to 1, not distances.
			genes[3] = new Gene("Grid Shift X", 0, 1, GeneType.Continuous, footprintsUtility.NextRandomInteger());
			genes[4] = new Gene("Grid Shift Y", 0, 1, GeneType.Continuous, footprintsUtility.NextRandomInteger());

			return genes;
		}

		/// <summary>
		/// Creates the objectives.
		/// </summary>
		/// <returns></returns>
		protected override Objective[] CreateObjectives()
		{
			return new List<Objective> { new Objective("Samples' length outside boundary", 0) }.ToArray();
		}

		private Polyline CreateRectangle(double centerX, double centerY, double xSize, double ySize, Vector xAxis)
		{
			var yAxis = new Vector(-xAxis.Y, xAxis.X);

			var xOffset = xSize / 2.0;
			var yOffset = ySize / 2.0;

			var s = new Point(centerX, centerY);

			var p1 = s + (xAxis * -xOffset) + yAxis * -yOffset;
			var p2 = s + (xAxis * xOffset) + yAxis * -yOffset;
			var p3 = s + (xAxis * xOffset) + yAxis * yOffset;
			var p4 = s + (xAxis * -xOffset) + yAxis * yOffset;

			return new Polyline(new List<Point> { p1, p2, p3, p4, p1 });
		}
	}
}
