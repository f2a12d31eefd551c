/*
 * Subdivides a parcel by running a genetic search over SubdivisionOptimizationChromosome. That
 * chromosome scores a layout by the negative count of parcels that touch a street with at least
 * MinimumAccessToStreet and can hold a building. GetFinishedSolver seeds the search from the
 * parcel boundary, builds a population of 100 and runs four phases on one solver. Each phase uses
 * a lower mutation rate and larger tournaments than the last. TuneSubdivision then returns copies
 * of the parcels held by the chromosome at index 0 of the final generation.
 */
using NextDesignerElements;
using NextDesignerGeometry.Geometry;
using System.Collections.Generic;
using System.Linq;
using CallaNex.Config.Settings;
using CallaNex.Config;
using CallaNex.Optimization.Elements;
using Clipper = ClipperLib.Clipper;
using ClipperLib;

using NextDesignerMathematics.Data;

namespace CallaNex.Optimization.Microoptimization
{
	public static class SubdivisionOptimizationTuner
	{
		/// <summary>
		/// Takes the parcels of the chromosome at index 0 in the current generation and passes each
		/// through Clone(false) into a new list.
		/// </summary>
		public static List<Parcel> TuneSubdivision(
			Parcel mainParcel,
			List<Polyline> streetZones,
			double buildingSize,
			double minimumDistanceFromBoundary,
			Interval1D parcelWidthRange,
			Interval1D parcelAreaRange)
		{
			var solver = GetFinishedSolver(mainParcel, streetZones, buildingSize, minimumDistanceFromBoundary, parcelWidthRange, parcelAreaRange);
			var result = solver.CurrentGeneration.Chromosomes[0];
			var resultParcels = new List<Parcel>(result.Parcels.Select(p => p.Clone(false)));
			return resultParcels;
		}

		static NSGA2Solver<SubdivisionOptimizationChromosome> GetFinishedSolver(
			Parcel mainParcel,
			List<Polyline> streetZones,
			double buildingSize,
			double minimumDistanceFromBoundary,
			Interval1D parcelWidthRange,
			Interval1D parcelAreaRange)
		{
			// Population.
			int populationCount = 100;

			// Generations.
			int generationMax = 50;
			// Equal to generationMax, and both are passed to each of the four SolveNext calls.
			int settingsModificationPeriod = 50;

			// Population Seed.
			var boundary = mainParcel.Boundary;
			// The seed mixes the boundary length with its first point. A length of 100 and a first
			// point of (10, 20) give 32100 + 170 + 140 = 32410, truncated to int. A boundary with
			// no points makes First throw.
			var chromosomeSeed = (int)(boundary.GetLength() * 321 + boundary.Points.First().X * 17 + boundary.Points.First().Y * 7);
			var optUtility = new OptimizationUtility(chromosomeSeed);

			// TestByRays is set to true, which matches the chromosome's own default.
			SubdivisionOptimizationChromosome firstCromosome =
				new SubdivisionOptimizationChromosome(
					mainParcel,
					streetZones,
					buildingSize,
					minimumDistanceFromBoundary,
					parcelWidthRange, 
					parcelAreaRange,
					optUtility.NextRandomInteger())
				{
					TestByRays = true
				};

			// The population of 100 and the solver each take the next seed from optUtility, in
			// that order.
			NSGA2Solver<SubdivisionOptimizationChromosome> solver = new NSGA2Solver<SubdivisionOptimizationChromosome>(
				new Population<SubdivisionOptimizationChromosome>(
					firstCromosome,
					populationCount,
					optUtility.NextRandomInteger()),
				optUtility.NextRandomInteger());

			// MutationSmoothingFactor 3 and CrossoverMiParameter 0.75 are set only in the first
			// phase. Because the same object is reused, they are passed again with every later
			// ChangeSettings call.
			OptimizationSettings optimizationSettings = new OptimizationSettings();

			// First phase.
			optimizationSettings.MutationSmoothingFactor.Value = 3;
			optimizationSettings.CrossoverMiParameter.Value = 0.75;
			optimizationSettings.MutationProbability.Value = 0.5;
			optimizationSettings.MutationRate.Value = 0.4;
			optimizationSettings.MutationTournamentSize.Value = 3;
			optimizationSettings.CrossoverProbability.Value = 0.5;
			optimizationSettings.CrossoverDistributionIndex.Value = 1.00;
			optimizationSettings.CrossoverTournamentSize.Value = 3;
			// Each SolveNext call in this method passes 50 for both counts and false as its third
			// argument.
			solver.ChangeSettings(optimizationSettings);

			// Evolve.
			solver.SolveNext(generationMax, settingsModificationPeriod, false);

			// Second Phase.
			optimizationSettings.MutationProbability.Value = 0.4;
			optimizationSettings.MutationRate.Value = 0.3;
			optimizationSettings.MutationTournamentSize.Value = 8;
			optimizationSettings.CrossoverProbability.Value = 0.4;
			optimizationSettings.CrossoverDistributionIndex.Value = 1.5;
			optimizationSettings.CrossoverTournamentSize.Value = 8;
			// Second phase: probabilities of 0.4, mutation rate 0.3, distribution index 1.5 and
			// tournaments of 8.
			solver.ChangeSettings(optimizationSettings);

			// Evolve.
			solver.SolveNext(generationMax, settingsModificationPeriod, false);

			// Third Phase.
			optimizationSettings.MutationProbability.Value = 0.33;
			optimizationSettings.MutationRate.Value = 0.20;
			optimizationSettings.MutationTournamentSize.Value = 12;
			optimizationSettings.CrossoverProbability.Value = 0.33;
			optimizationSettings.CrossoverDistributionIndex.Value = 3.00;
			optimizationSettings.CrossoverTournamentSize.Value = 12;
			// Third phase: probabilities of 0.33, mutation rate 0.2, distribution index 3 and
			// tournaments of 12.
			solver.ChangeSettings(optimizationSettings);

			// Evolve.
			solver.SolveNext(generationMax, settingsModificationPeriod, false);

			// Fourth Phase.
			optimizationSettings.MutationProbability.Value = 0.33;
			optimizationSettings.MutationRate.Value = 0.10;
			optimizationSettings.MutationTournamentSize.Value = 20;
			optimizationSettings.CrossoverProbability.Value = 0.33;
			optimizationSettings.CrossoverDistributionIndex.Value = 3.00;
			optimizationSettings.CrossoverTournamentSize.Value = 20;
			// The fourth phase keeps the third phase's probabilities and distribution index. It
			// only halves the mutation rate to 0.1 and raises both tournament sizes to 20.
			solver.ChangeSettings(optimizationSettings);

			// Evolve.
			solver.SolveNext(generationMax, settingsModificationPeriod, false);

			// Callers read only CurrentGeneration from the returned solver.
			return solver;
		}
	}
}
