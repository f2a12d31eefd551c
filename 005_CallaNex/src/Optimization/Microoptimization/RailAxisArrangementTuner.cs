/*
 * Runs a genetic search over building rails and returns either the tuned rails or the tuned axes
 * of the chromosome at index 0 of the final generation. Both public methods call GetFinishedSolver
 * on their own, so asking for rails and then for axes runs the whole search twice. The solver is
 * seeded from the first rail's length. It then evolves through three phases, each with lower
 * mutation and crossover probabilities and larger tournaments than the one before.
 */
using NextDesignerElements;
using System;
using System.Collections.Generic;
using System.Linq;
using CallaNex.Config.Settings;
using CallaNex.Config;
using CallaNex.Optimization.Elements;

namespace CallaNex.Optimization.Microoptimization
{
	public static class RailAxisArrangementTuner
	{
		/// <summary>
		/// Reads SolvedRails once all three phases have finished. An empty railsToImprove throws at
		/// the seed step, before any solving starts.
		/// </summary>
		public static List<BuildingRail> TuneRails(List<BuildingRail> railsToImprove, BuildingSettings buildingSettings, ProjectSettings projectSettings)
		{
			var solver = GetFinishedSolver(railsToImprove, buildingSettings, projectSettings);
			var result = solver.CurrentGeneration.Chromosomes[0];
			return result.SolvedRails;
		}

		/// <summary>
		/// Runs the same search as TuneRails but returns SolvedAxes. No solver is shared between
		/// the two, so a caller that needs both pays for two full solves.
		/// </summary>
		public static List<BuildingAxis> TuneAxes(List<BuildingRail> baseBuildingRails, BuildingSettings buildingSettings, ProjectSettings projectSettings)
		{
			var solver = GetFinishedSolver(baseBuildingRails, buildingSettings, projectSettings);
			var result = solver.CurrentGeneration.Chromosomes[0];
			return result.SolvedAxes;
		}

		static NSGA2Solver<RailAxisOptimizationChromosome> GetFinishedSolver(List<BuildingRail> railsToImprove, BuildingSettings buildingSettings, ProjectSettings projectSettings)
		{
			// Population.
			int populationCount = 80;

			// Generations.
			int generationMax = 40;
			// Equal to generationMax, and both values are passed unchanged to each of the three
			// SolveNext calls.
			int settingsModificationPeriod = 40;

			// Population Seed.
			var chromosomeSeed = (int)(railsToImprove[0].Shape.GetLength() * 100);
			// The seed is the first rail's shape length times 100, truncated, so a length of
			// 123.456 gives 12345. Rails whose first shape has the same length therefore get the
			// same seed. optUtility then supplies the chromosome, population and solver seeds, in
			// that order.
			var optUtility = new OptimizationUtility(chromosomeSeed);

			// Ray testing is switched off, and BuildingWidth is taken from BuildingDepthNS.
			RailAxisOptimizationChromosome firstCromosome =
				new RailAxisOptimizationChromosome(railsToImprove, optUtility.NextRandomInteger(), false)
				{
					TestByRays = false,
					BuildingWidth = buildingSettings.BuildingDepthNS
				};

			// HEIGHT BASED SAMPLING SPACING.
			var buildingNominalHeight = (double)buildingSettings.BuildingFloorHeight * (int)buildingSettings.BuildingFloorCount;
			// Sample length is 70% of floor height times floor count for inner-city projects and
			// 90% otherwise, but never below 1.01 times the minimum distance between buildings.
			// For example, 3 × 5 = 15 gives 10.5 in the inner city, and a minimum distance of 12
			// lifts that to 12.12.
			firstCromosome.SampleLength = Math.Max(projectSettings.LocationInnerCity ? buildingNominalHeight * 0.7 : buildingNominalHeight * 0.9, projectSettings.MinimumDistanceBetweenBuildings * 1.01);

			firstCromosome.SampleSpacing = 3;
			// Midpoint of the allowed length range, so a minimum of 20 and a maximum of 40 give
			// 30.
			firstCromosome.ApproximateBuildingLength = 0.5 * (buildingSettings.BuildingLengthMinimum + buildingSettings.BuildingLengthMaximum);

			// The population of 80 is built from firstCromosome with a seed from optUtility, and
			// the solver takes the next seed.
			NSGA2Solver<RailAxisOptimizationChromosome> solver = new NSGA2Solver<RailAxisOptimizationChromosome>(
				new Population<RailAxisOptimizationChromosome>(firstCromosome, populationCount, optUtility.NextRandomInteger()),
				optUtility.NextRandomInteger());

			// One settings object is edited and passed to ChangeSettings before each phase.
			// MutationSmoothingFactor and CrossoverMiParameter are set only here, so later phases
			// pass the same values again.
			OptimizationSettings optimizationSettings = new OptimizationSettings();

			// First phase.
			optimizationSettings.MutationSmoothingFactor.Value = 1;
			optimizationSettings.CrossoverMiParameter.Value = 0.75;
			optimizationSettings.MutationProbability.Value = 0.5;
			optimizationSettings.MutationRate.Value = 0.50;
			optimizationSettings.MutationTournamentSize.Value = 2;
			optimizationSettings.CrossoverProbability.Value = 0.5;
			optimizationSettings.CrossoverDistributionIndex.Value = 1.00;
			optimizationSettings.CrossoverTournamentSize.Value = 2;
			// Applied before the first SolveNext, so the first phase runs with these values.
			solver.ChangeSettings(optimizationSettings);

			// Evolve.
			solver.SolveNext(generationMax, settingsModificationPeriod);

			// Second Phase.
			optimizationSettings.MutationProbability.Value = 0.4;
			optimizationSettings.MutationRate.Value = 0.40;
			optimizationSettings.MutationTournamentSize.Value = 3;
			optimizationSettings.CrossoverProbability.Value = 0.4;
			optimizationSettings.CrossoverDistributionIndex.Value = 1.5;
			optimizationSettings.CrossoverTournamentSize.Value = 3;
			// Second phase: probabilities of 0.4, mutation rate 0.4, crossover distribution index
			// 1.5 and tournaments of 3.
			solver.ChangeSettings(optimizationSettings);

			// Evolve.
			solver.SolveNext(generationMax, settingsModificationPeriod);

			// Third Phase.
			optimizationSettings.MutationProbability.Value = 0.33;
			optimizationSettings.MutationRate.Value = 0.25;
			optimizationSettings.MutationTournamentSize.Value = 4;
			optimizationSettings.CrossoverProbability.Value = 0.33;
			optimizationSettings.CrossoverDistributionIndex.Value = 3.00;
			optimizationSettings.CrossoverTournamentSize.Value = 4;
			// Third phase: probabilities of 0.33, mutation rate 0.25, distribution index 3 and
			// tournaments of 4.
			solver.ChangeSettings(optimizationSettings);

			// Evolve.
			solver.SolveNext(generationMax, settingsModificationPeriod);

			// Callers read only CurrentGeneration from the returned solver.
			return solver;
		}
	}
}
