/*
 * Runs the fit-line optimizer on a parcel and returns the rails held by the first chromosome of
 * the final generation. A seed derived from the parcel boundary drives all random draws, so the
 * same boundary points give the same seeds. The solver then runs three stages on the same
 * population, each of up to 40 generations. Between stages the mutation and crossover
 * probabilities fall while tournament sizes and the crossover distribution index grow.
 */
using NextDesignerAnalysis.Daylight;
using NextDesignerElements;
using CallaNex.Config.Settings;
using CallaNex.Optimization.Elements;
using System.Collections.Generic;
using System.Linq;

namespace CallaNex.Optimization.Microoptimization
{
    public static class FitLineRailPositionFinder
    {
        public static List<BuildingRail> FindFitLineRailPosition(Parcel parcel, BuildingSettings buildingSettings, DaylightCustom daylightRequirements)
        {
            NSGA2Solver<FitLineOptimizationChromosome> solver = GetFinishedSolver(parcel, buildingSettings, daylightRequirements);

            // The result depends on which chromosome the solver places first in its final
            // generation.
            return solver.CurrentGeneration.Chromosomes[0].SolvedRails;
        }

        private static NSGA2Solver<FitLineOptimizationChromosome> GetFinishedSolver(Parcel parcel, BuildingSettings buildingSettings, DaylightCustom daylightRequirements)
        {
            int populationSize = 80;
            int generationCount = 40;
            int maxTime = 40;

            // For example, a boundary of length 40 whose X and Y coordinates each sum to 20 gives
            // a seed of 80 × 100 = 8000; any fractional part is cut off by the cast.
            OptimizationUtility rng = new OptimizationUtility((int)((parcel.Boundary.GetLength() + parcel.Boundary.Points.Select(pt => pt.X).Sum() + parcel.Boundary.Points.Select(pt => pt.Y).Sum()) * 100));

            // The three integers are drawn in order for the template chromosome, the population
            // and the solver, so reordering these calls changes every seed.
            NSGA2Solver<FitLineOptimizationChromosome> solver = new NSGA2Solver<FitLineOptimizationChromosome>(new Population<FitLineOptimizationChromosome>(new FitLineOptimizationChromosome(parcel, rng.NextRandomInteger(), daylightRequirements, buildingSettings) { SampleSpacing = 3.0 }, populationSize, rng.NextRandomInteger()), rng.NextRandomInteger());

            // One settings object is changed between stages and handed to the solver again with
            // ChangeSettings before each SolveNext run.
            OptimizationSettings settings = new OptimizationSettings();
            settings.MutationSmoothingFactor.Value = 1;
            settings.CrossoverMiParameter.Value = 0.75;

            settings.MutationProbability.Value = 0.5;
            settings.MutationRate.Value = 0.5;
            settings.MutationTournamentSize.Value = 2;

            settings.CrossoverProbability.Value = 0.50;
            settings.CrossoverDistributionIndex.Value = 1.00;
            settings.CrossoverTournamentSize.Value = 2;

            solver.ChangeSettings(settings);
            solver.SolveNext(generationCount, maxTime, false);

            // The second stage lowers both probabilities to 0.40, raises tournament sizes to 3 and
            // raises the distribution index to 1.50.
            settings.MutationProbability.Value = 0.40;
            settings.MutationRate.Value = 0.40;
            settings.MutationTournamentSize.Value = 3;

            settings.CrossoverProbability.Value = 0.40;
            settings.CrossoverDistributionIndex.Value = 1.50;
            settings.CrossoverTournamentSize.Value = 3;

            solver.ChangeSettings(settings);
            solver.SolveNext(generationCount, maxTime, false);

            // The final stage uses the lowest probabilities, tournaments of 4 and a distribution
            // index of 3.00.
            settings.MutationProbability.Value = 0.33;
            settings.MutationRate.Value = 0.25;
            settings.MutationTournamentSize.Value = 4;

            settings.CrossoverProbability.Value = 0.33;
            settings.CrossoverDistributionIndex.Value = 3.00;
            settings.CrossoverTournamentSize.Value = 4;

            solver.ChangeSettings(settings);
            solver.SolveNext(generationCount, maxTime, false);

            return solver;
        }
    }
}
