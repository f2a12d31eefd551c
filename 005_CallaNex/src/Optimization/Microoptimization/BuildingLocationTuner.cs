/*
 * Runs the genetic search for a building location and returns the resulting footprint.
 * GetFinishedSolver builds a population of 120 chromosomes from one prototype and solves a first
 * round. It then keeps adding rounds, with lower mutation and crossover settings and larger
 * tournaments, for as long as the first chromosome of the current generation has a nonzero
 * penalty. Both public methods return a copy of that chromosome's building.
 */
using CallaNex.Optimization.Elements;
using CallaNex.Optimization.Enums;
using CallaNex.Config.Settings;
using NextDesignerGeometry.Geometry;
using NextDesignerElements;

namespace CallaNex.Optimization.Microoptimization
{
    public static class BuildingLocationTuner
    {
        public static Polyline TuneBuildingLocation(Parcel parentParcel, double buildingSizeX, double buildingSizeY, double minimumDistanceFromBoundary)
        {
            // Cloning keeps the returned polyline separate from the solver's chromosome.
            return GetFinishedSolver(parentParcel.Boundary, buildingSizeX, buildingSizeY, minimumDistanceFromBoundary).CurrentGeneration.Chromosomes[0].Building.Clone();
        }

        public static Polyline TuneBuildingLocationBrute(Parcel parentParcel, double buildingSizeX, double buildingSizeY, double minimumDistanceFromBoundary)
        {
            // Takes the same path as TuneBuildingLocation, the NSGA2 search, and not the brute
            // solver class.
            return GetFinishedSolver(parentParcel.Boundary, buildingSizeX, buildingSizeY, minimumDistanceFromBoundary).CurrentGeneration.Chromosomes[0].Building.Clone();
        }

        #region Helper Methods

        private static NSGA2Solver<BuildingLocationOptimizationChromosome> GetFinishedSolver(Polyline boundary, double buildingSizeX, double buildingSizeY, double minimumDistanceFromBoundary)
        {
            int generationSize = 120;
            int firstRoundCount = 60;
            int secondRoundCount = 60;

            // The seed is computed only from the boundary's length and first point, so the same
            // boundary always gives the same seed.
            OptimizationUtility util = new OptimizationUtility((int)(boundary.GetLength() * 123 + boundary.Points[0].X * 11+ boundary.Points[0].Y * 27));


            // The prototype fixes a SampleSpacing of 5 and ray testing for the whole population;
            // the population and the solver take further seeds from the same generator.
            NSGA2Solver<BuildingLocationOptimizationChromosome> solver = new NSGA2Solver<BuildingLocationOptimizationChromosome>(
                new Population<BuildingLocationOptimizationChromosome>(
                    new BuildingLocationOptimizationChromosome(boundary, buildingSizeX, buildingSizeY, minimumDistanceFromBoundary, util.NextRandomInteger())
                    {
                        SampleSpacing = 5,
                        TestByRays = true,
                    }
                    , generationSize, util.NextRandomInteger()), util.NextRandomInteger());

            OptimizationSettings settings = new OptimizationSettings();
            settings.MutationSmoothingFactor.Value = 3;
            settings.CrossoverMiParameter.Value = 0.75;
            settings.MutationProbability.Value = 0.5;
            settings.MutationRate.Value = 0.4;
            settings.MutationTournamentSize.Value = 3;
            settings.CrossoverProbability.Value = 0.5;
            settings.CrossoverDistributionIndex.Value = 1;
            settings.CrossoverTournamentSize.Value = 3;

            solver.ChangeSettings(settings);

            solver.SolveNext(secondRoundCount, firstRoundCount);
            // Zero on the first chromosome's objective means its clearance rays stay fully inside,
            // so all later rounds are skipped.
            if (solver.CurrentGeneration.Chromosomes[0].Objectives[0].Value != 0)
            {
                // Second stage: lower mutation and crossover probabilities and tournaments of 8.
                // The same settings object is edited and then passed to ChangeSettings again.
                settings.MutationProbability.Value = 0.4;
                settings.MutationRate.Value = 0.3;
                settings.MutationTournamentSize.Value = 8;
                settings.CrossoverProbability.Value = 0.4;
                settings.CrossoverDistributionIndex.Value = 1.5;
                settings.CrossoverTournamentSize.Value = 8;

                solver.ChangeSettings(settings);

                solver.SolveNext(secondRoundCount, firstRoundCount);
            }
            // Repeats a round with the settings unchanged before tightening further.
            if (solver.CurrentGeneration.Chromosomes[0].Objectives[0].Value != 0)
            {
                solver.SolveNext(secondRoundCount, firstRoundCount);
            }
            if (solver.CurrentGeneration.Chromosomes[0].Objectives[0].Value != 0)
            {
                // Third stage narrows further, with tournaments of 12 and a crossover distribution
                // index of 3.
                settings.MutationProbability.Value = 0.33;
                settings.MutationRate.Value = 0.2;
                settings.MutationTournamentSize.Value = 12;
                settings.CrossoverProbability.Value = 0.33;
                settings.CrossoverDistributionIndex.Value = 3;
                settings.CrossoverTournamentSize.Value = 12;

                solver.ChangeSettings(settings);

                solver.SolveNext(secondRoundCount, firstRoundCount);
            }
            if (solver.CurrentGeneration.Chromosomes[0].Objectives[0].Value != 0)
            {
                solver.SolveNext(secondRoundCount, firstRoundCount);
            }
            if (solver.CurrentGeneration.Chromosomes[0].Objectives[0].Value != 0)
            {
                // Last stage lowers the mutation rate to 0.1 and uses tournaments of 20; at most
                // seven rounds run in total.
                settings.MutationProbability.Value = 0.33;
                settings.MutationRate.Value = 0.1;
                settings.MutationTournamentSize.Value = 20;
                settings.CrossoverProbability.Value = 0.33;
                settings.CrossoverDistributionIndex.Value = 3;
                settings.CrossoverTournamentSize.Value = 20;

                solver.ChangeSettings(settings);

                solver.SolveNext(secondRoundCount, firstRoundCount);
            }
            if (solver.CurrentGeneration.Chromosomes[0].Objectives[0].Value != 0)
            {
                solver.SolveNext(secondRoundCount, firstRoundCount);
            }

            // The solver is returned even when the penalty never reached zero, so the caller may
            // receive a footprint whose clearance zone still crosses the boundary.
            return solver;
        }
        #endregion
    }
}
