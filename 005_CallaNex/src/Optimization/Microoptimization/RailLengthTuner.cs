/*
 * Tunes the lengths of a set of building rails on a parcel with an NSGA2Solver and returns the
 * rails held by the first chromosome of the final generation. All four public methods follow the
 * same path. Each builds one prototype chromosome from the parcel and rails, sizes its mutation
 * steps and sample length from the first rail and the building and project settings, seeds a
 * Population from it, and hands that population to the solver. It then runs three phases; each
 * phase writes new values into one shared OptimizationSettings object, passes it to ChangeSettings
 * and calls SolveNext several times. The V2 methods use RailLengthOptimizationChromosomeV2 with
 * building and daylight settings, the others RailLengthOptimizationChromosome with a building
 * width, and the Custom methods take their sizes from an OptimizationSettings argument and call
 * SolveNext four times per phase instead of three.
 */
using NextDesignerAnalysis.Daylight;
using NextDesignerElements;
using CallaNex.Config.Settings;
using CallaNex.Optimization.Elements;
using System;
using System.Collections.Generic;

namespace CallaNex.Optimization.Microoptimization
{
    #region public static class RailLengthTuner

    /// <summary>
    /// Static class to perform a rail length tuning optimization.
    /// </summary>
    public static class RailLengthTuner
    {

        #region public methods

        /// <summary>
        /// Runs a fixed schedule of nine SolveNext calls, three per phase, with an offspring size
        /// of 100, a fitness limit of 75 and 50 iterations per call. An empty railsToImprove throws
        /// before any solving starts, because the first rail is read to size the mutation steps and
        /// retries.
        /// </summary>
        public static List<BuildingRail> TuneRailsV2(
            Parcel parentParcel, List<BuildingRail> railsToImprove,
            BuildingSettings buildingSettings, ProjectSettings projectSettings, DaylightCustom daylightRequirements)
        {
            // Passed to the Population constructor together with the prototype chromosome and the
            // start mutation steps.
            int offspringSize = 100;
            // Used only as the fitnessLimit argument of every SolveNext call, never in a
            // constructor.
            int populationSize = 75;
            // Iteration count passed to each of the nine SolveNext calls.
            int numberOfIterations = 50;

            // I assume that every rail will have the same length
            int maxMutationSteps = (int)(railsToImprove[0].Shape.GetLength() * 197);

            // maxMutationSteps above comes from the first rail alone and is truncated by the int
            // cast: a rail of length 10.5 gives 10.5 * 197 = 2068.5, stored as 2068. The
            // chromosome built here is the prototype the Population is seeded from.
            var chromosome = new RailLengthOptimizationChromosomeV2(parentParcel, railsToImprove, maxMutationSteps);
            // The chromosome gets the object returned by CloneBuildingSettings, not the
            // buildingSettings instance the caller passed in.
            chromosome.BuildingSettings = buildingSettings.CloneBuildingSettings();
            chromosome.DaylightRequirements = daylightRequirements;
            // The floor count is cast to int before the multiplication, so a fractional count is
            // truncated; floors of 3.0 times 5 floors give 15.0.
            double approxBuildingHeight = buildingSettings.BuildingFloorHeight * (int)buildingSettings.BuildingFloorCount;
            // The sample length is 0.7 of the height in the inner city and 0.9 elsewhere, but
            // never below 1.01 times the minimum building distance. With a height of 15 and a
            // minimum distance of 12, the inner city gives max(10.5, 12.12) = 12.12 and elsewhere
            // gives max(13.5, 12.12) = 13.5.
            chromosome.SampleLength = Math.Max(projectSettings.LocationInnerCity ? approxBuildingHeight * 0.7 : approxBuildingHeight * 0.9, projectSettings.MinimumDistanceBetweenBuildings * 1.01);
            // The spacing is fixed at 2.0 in all four methods, whatever the settings.
            chromosome.SampleSpacing = 2.0;

            // Set the starting population with 311 steps
            int maxStartMutationSteps = (int)(railsToImprove[0].Shape.GetLength() * 311);
            // Retries also scale with the first rail's length. A rail of length 10 gives 3110
            // start mutation steps and 2010 retries, and the retries become the solver's second
            // constructor argument.
            int numberOfMaximumRetries = (int)(railsToImprove[0].Shape.GetLength() * 201);

            // All later steps act through this one solver instance; the population it starts from
            // carries the prototype's sample length, spacing and settings.
            var solver = new NSGA2Solver<RailLengthOptimizationChromosomeV2>(new Population<RailLengthOptimizationChromosomeV2>(chromosome, offspringSize, maxStartMutationSteps), numberOfMaximumRetries);

            // A fresh settings object, separate from any caller input; the three phases overwrite
            // the same fields on it instead of creating new instances.
            var optSettings = new OptimizationSettings();

            // Here the divisor is 2n - 1, so one rail gives 1.0, two rails 1/3 and three rails
            // 0.2. The Custom methods use 2n - 2 instead. An empty list never reaches this line,
            // because railsToImprove[0] has already thrown.
            double dynamicProbability = 1d / (2 * railsToImprove.Count - 1);

            // You should pay attention to the crossover distribution index: a high value is NOT good -> *creep interval*

            // Phase 1: High mutation rate + small tournament + underfitted crossover
            optSettings.MutationProbability.Value = dynamicProbability;
            // Both probabilities stay at dynamicProbability in every phase; only the mutation
            // rate, the two tournament sizes and the distribution index change from phase to
            // phase.
            optSettings.MutationRate.Value = 0.4;
            optSettings.MutationTournamentSize.Value = 3;
            optSettings.CrossoverProbability.Value = dynamicProbability;
            optSettings.CrossoverDistributionIndex.Value = 1.3;
            optSettings.CrossoverTournamentSize.Value = 4;
            // A phase's values must be written before this call. A value written after it reaches
            // the solver only if the solver keeps using this same object, so keep each phase's
            // assignments above its ChangeSettings.
            solver.ChangeSettings(optSettings);
            // Three calls with identical arguments run under the phase 1 settings before the next
            // ChangeSettings.
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);

            // Phase 2: Good mutation rate + small tournament + under-fitted crossover
            optSettings.MutationProbability.Value = dynamicProbability;
            // Phase 2 lowers the mutation rate from 0.4 to 0.3 and raises both tournament sizes by
            // two.
            optSettings.MutationRate.Value = 0.3;
            optSettings.MutationTournamentSize.Value = 5;
            optSettings.CrossoverProbability.Value = dynamicProbability;
            // Across the phases the index steps 1.3, 1.4, 1.6, which stays in the low range the
            // note above asks for.
            optSettings.CrossoverDistributionIndex.Value = 1.4;
            optSettings.CrossoverTournamentSize.Value = 6;
            // Applies the phase 2 values before its three SolveNext calls.
            solver.ChangeSettings(optSettings);
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);

            // Phase 3: Small mutation rate + large tournament + over-fitted crossover
            optSettings.MutationProbability.Value = dynamicProbability;
            // Phase 3 lowers the rate to 0.2 and uses the largest tournaments, 7 for mutation and
            // 8 for crossover.
            optSettings.MutationRate.Value = 0.2;
            optSettings.MutationTournamentSize.Value = 7;
            optSettings.CrossoverProbability.Value = dynamicProbability;
            optSettings.CrossoverDistributionIndex.Value = 1.6;
            optSettings.CrossoverTournamentSize.Value = 8;
            solver.ChangeSettings(optSettings);
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);
            // After this last call, only the chromosome at index 0 of CurrentGeneration is read.
            // Its SolvedRails list is what the caller gets, not railsToImprove.
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);

            // Return the best possible result
            return solver.CurrentGeneration.Chromosomes[0].SolvedRails;
        }

        /// <summary>
        /// Same pipeline as TuneRailsV2, but the sizes come from optimizationSettings. Each phase
        /// calls SolveNext four times, twelve calls in all, with lower mutation rates and equal
        /// mutation and crossover tournament sizes.
        /// </summary>
        public static List<BuildingRail> TuneRailsCustomV2(
            Parcel parentParcel, List<BuildingRail> railsToImprove,
            BuildingSettings buildingSettings, ProjectSettings projectSettings,
            OptimizationSettings optimizationSettings, DaylightCustom daylightRequirements)
        {
            // The mapping is by position. FirstSize goes to the Population constructor,
            // OffspringSize becomes the fitnessLimit of each SolveNext, and PopulationSize becomes
            // the iteration count per call.
            int offspringSize = optimizationSettings.FirstSize;
            int populationSize = optimizationSettings.OffspringSize;
            int numberOfIterations = optimizationSettings.PopulationSize;

            // I assume that every rail will have the same length
            int maxMutationSteps = (int)(railsToImprove[0].Shape.GetLength() * 197);

            // Built as in TuneRailsV2, from the first rail's length truncated times 197.
            var chromosome = new RailLengthOptimizationChromosomeV2(parentParcel, railsToImprove, maxMutationSteps);
            chromosome.BuildingSettings = buildingSettings.CloneBuildingSettings();
            chromosome.DaylightRequirements = daylightRequirements;
            double approxBuildingHeight = buildingSettings.BuildingFloorHeight * (int)buildingSettings.BuildingFloorCount;
            // Same rule as TuneRailsV2: 0.7 or 0.9 of the height, floored at 1.01 times the
            // minimum building distance.
            chromosome.SampleLength = Math.Max(projectSettings.LocationInnerCity ? approxBuildingHeight * 0.7 : approxBuildingHeight * 0.9, projectSettings.MinimumDistanceBetweenBuildings * 1.01);
            chromosome.SampleSpacing = 2.0;

            // Set the starting population with 311 steps
            int maxStartMutationSteps = (int)(railsToImprove[0].Shape.GetLength() * 311);
            // With a rail of length 10 this gives 2010 retries, and the start steps above give
            // 3110.
            int numberOfMaximumRetries = (int)(railsToImprove[0].Shape.GetLength() * 201);

            // The population is seeded with the FirstSize value read above.
            var solver = new NSGA2Solver<RailLengthOptimizationChromosomeV2>(new Population<RailLengthOptimizationChromosomeV2>(chromosome, offspringSize, maxStartMutationSteps), numberOfMaximumRetries);

            #region SOLVER SETTINGS

            // This new instance is what the solver receives. The optimizationSettings argument
            // supplies only the three sizes above, none of its probabilities, rates or tournament
            // sizes.
            var optSettings = new OptimizationSettings();

            // With n rails this is 1/(2n-2). For example, 2 rails give 0.5 and 3 rails give 0.25.
            // With a single rail the divisor is held at 1, so the probability is 1.0.
            double dynamicProbability = 1d / Math.Max(1, 2 * railsToImprove.Count - 2);

            // You should pay attention to the crossover distribution index: a high value is NOT good -> *creep interval*

            // Phase 1: High mutation rate + small tournament + underfitted crossover
            optSettings.MutationProbability.Value = dynamicProbability;
            // Phase 1 here starts lower than in TuneRailsV2: rate 0.3 against 0.4, crossover index
            // 1.2 against 1.3.
            optSettings.MutationRate.Value = 0.3;
            optSettings.MutationTournamentSize.Value = 3;
            optSettings.CrossoverProbability.Value = dynamicProbability;
            optSettings.CrossoverDistributionIndex.Value = 1.2;
            optSettings.CrossoverTournamentSize.Value = 3;
            // The phase 1 values must be in place before the four SolveNext calls below.
            solver.ChangeSettings(optSettings);
            // Four calls per phase, each with the PopulationSize value as iterations and the
            // OffspringSize value as fitness limit.
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);

            // Phase 2: Good mutation rate + small tournament + under-fitted crossover
            optSettings.MutationProbability.Value = dynamicProbability;
            // Phase 2 steps the rate down to 0.2 and raises both tournaments to 5.
            optSettings.MutationRate.Value = 0.2;
            optSettings.MutationTournamentSize.Value = 5;
            optSettings.CrossoverProbability.Value = dynamicProbability;
            optSettings.CrossoverDistributionIndex.Value = 1.4;
            optSettings.CrossoverTournamentSize.Value = 5;
            // Applies the phase 2 values before its four calls.
            solver.ChangeSettings(optSettings);
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);

            // Phase 3: Small mutation rate + large tournament + over-fitted crossover
            optSettings.MutationProbability.Value = dynamicProbability;
            // Phase 3 reaches the lowest rate of all four methods, 0.1, with both tournaments at
            // 7.
            optSettings.MutationRate.Value = 0.1;
            optSettings.MutationTournamentSize.Value = 7;
            optSettings.CrossoverProbability.Value = dynamicProbability;
            optSettings.CrossoverDistributionIndex.Value = 1.6;
            optSettings.CrossoverTournamentSize.Value = 7;
            // Applies the phase 3 values; nothing changes the settings after this point.
            solver.ChangeSettings(optSettings);
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);
            // Last of the twelve calls; the result is read from index 0 of the generation it
            // leaves.
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);

            #endregion

            // Return the best possible result
            return solver.CurrentGeneration.Chromosomes[0].SolvedRails;
        }

        /// <summary>
        /// Uses RailLengthOptimizationChromosome with the same fixed sizes, three-phase schedule
        /// and 2n - 1 probability as TuneRailsV2. It takes no daylight requirements and gives the
        /// chromosome a building width instead of building settings.
        /// </summary>
        public static List<BuildingRail> TuneRails(
            Parcel parentParcel, List<BuildingRail> railsToImprove,
            BuildingSettings buildingSettings, ProjectSettings projectSettings)
        {
            int offspringSize = 100;
            int populationSize = 75;
            int numberOfIterations = 50;

            // I assume that every rail will have the same length
            int maxMutationSteps = (int)(railsToImprove[0].Shape.GetLength() * 197);

            var chromosome = new RailLengthOptimizationChromosome(parentParcel, railsToImprove, maxMutationSteps);
            // The width is the larger of the two building depths less 0.1: depths of 12 (NS) and
            // 14 (EW) give 13.9.
            chromosome.BuildingWidth = Math.Max(buildingSettings.BuildingDepthNS, buildingSettings.BuildingDepthEW) - 0.1;
            double approxBuildingHeight = buildingSettings.BuildingFloorHeight * (int)buildingSettings.BuildingFloorCount;
            // Same height rule as the V2 methods, so the sample length here matches TuneRailsV2
            // for the same inputs.
            chromosome.SampleLength = Math.Max(projectSettings.LocationInnerCity ? approxBuildingHeight * 0.7 : approxBuildingHeight * 0.9, projectSettings.MinimumDistanceBetweenBuildings * 1.01);
            chromosome.SampleSpacing = 2.0;

            // Set the starting population with 311 steps
            int maxStartMutationSteps = (int)(railsToImprove[0].Shape.GetLength() * 311);
            int numberOfMaximumRetries = (int)(railsToImprove[0].Shape.GetLength() * 201);

            // The solver is generic over the non-V2 chromosome, so CurrentGeneration yields that
            // type's SolvedRails.
            var solver = new NSGA2Solver<RailLengthOptimizationChromosome>(new Population<RailLengthOptimizationChromosome>(chromosome, offspringSize, maxStartMutationSteps), numberOfMaximumRetries);

            var optSettings = new OptimizationSettings();

            // Same 2n - 1 divisor as TuneRailsV2: two rails give 1/3.
            double dynamicProbability = 1d / (2 * railsToImprove.Count - 1);

            // You should pay attention to the crossover distribution index: a high value is NOT good -> *creep interval*

            // Phase 1: High mutation rate + small tournament + underfitted crossover
            optSettings.MutationProbability.Value = dynamicProbability;
            // Phase 1 values match TuneRailsV2 exactly: rate 0.4, tournaments 3 and 4, index 1.3.
            optSettings.MutationRate.Value = 0.4;
            optSettings.MutationTournamentSize.Value = 3;
            optSettings.CrossoverProbability.Value = dynamicProbability;
            optSettings.CrossoverDistributionIndex.Value = 1.3;
            optSettings.CrossoverTournamentSize.Value = 4;
            // As in the other methods, the phase values must be written before this call.
            solver.ChangeSettings(optSettings);
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);

            // Phase 2: Good mutation rate + small tournament + under-fitted crossover
            optSettings.MutationProbability.Value = dynamicProbability;
            optSettings.MutationRate.Value = 0.3;
            optSettings.MutationTournamentSize.Value = 5;
            optSettings.CrossoverProbability.Value = dynamicProbability;
            optSettings.CrossoverDistributionIndex.Value = 1.4;
            optSettings.CrossoverTournamentSize.Value = 6;
            // Applies phase 2 (rate 0.3, tournaments 5 and 6, index 1.4) before its three calls.
            solver.ChangeSettings(optSettings);
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);

            // Phase 3: Small mutation rate + large tournament + over-fitted crossover
            optSettings.MutationProbability.Value = dynamicProbability;
            optSettings.MutationRate.Value = 0.2;
            optSettings.MutationTournamentSize.Value = 7;
            optSettings.CrossoverProbability.Value = dynamicProbability;
            optSettings.CrossoverDistributionIndex.Value = 1.6;
            optSettings.CrossoverTournamentSize.Value = 8;
            // Phase 3 is applied with rate 0.2, tournaments 7 and 8, index 1.6.
            solver.ChangeSettings(optSettings);
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);
            // Ninth and last call; index 0 of the resulting generation supplies the returned
            // rails.
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);

            // Return the best possible result
            return solver.CurrentGeneration.Chromosomes[0].SolvedRails;
        }

        /// <summary>
        /// Counterpart of TuneRailsCustomV2 for RailLengthOptimizationChromosome: sizes come from
        /// optimizationSettings, SolveNext runs four times per phase, and the probability uses 2n -
        /// 2.
        /// </summary>
        public static List<BuildingRail> TuneRailsCustom(
            Parcel parentParcel, List<BuildingRail> railsToImprove,
            BuildingSettings buildingSettings, ProjectSettings projectSettings,
            OptimizationSettings optimizationSettings)
        {
            // As in TuneRailsCustomV2, FirstSize seeds the Population, OffspringSize is the
            // fitness limit and PopulationSize is the iteration count.
            int offspringSize = optimizationSettings.FirstSize;
            int populationSize = optimizationSettings.OffspringSize;
            int numberOfIterations = optimizationSettings.PopulationSize;

            // I assume that every rail will have the same length
            int maxMutationSteps = (int)(railsToImprove[0].Shape.GetLength() * 197);

            var chromosome = new RailLengthOptimizationChromosome(parentParcel, railsToImprove, maxMutationSteps);
            // The same width rule as TuneRails: the larger depth less 0.1.
            chromosome.BuildingWidth = Math.Max(buildingSettings.BuildingDepthNS, buildingSettings.BuildingDepthEW) - 0.1;
            double approxBuildingHeight = buildingSettings.BuildingFloorHeight * (int)buildingSettings.BuildingFloorCount;
            chromosome.SampleLength = Math.Max(projectSettings.LocationInnerCity ? approxBuildingHeight * 0.7 : approxBuildingHeight * 0.9, projectSettings.MinimumDistanceBetweenBuildings * 1.01);
            chromosome.SampleSpacing = 2.0;

            // Set the starting population with 311 steps
            int maxStartMutationSteps = (int)(railsToImprove[0].Shape.GetLength() * 311);
            int numberOfMaximumRetries = (int)(railsToImprove[0].Shape.GetLength() * 201);

            // The retries computed above, first rail's length times 201 and truncated, are the
            // second argument.
            var solver = new NSGA2Solver<RailLengthOptimizationChromosome>(new Population<RailLengthOptimizationChromosome>(chromosome, offspringSize, maxStartMutationSteps), numberOfMaximumRetries);

            #region SOLVER SETTINGS

            // Only the three sizes come from the caller's settings; every solver parameter below
            // is fixed in code.
            var optSettings = new OptimizationSettings();

            // As in TuneRailsCustomV2, this is 1/(2n-2), with the divisor held at 1 for a single
            // rail, so it gives 1.0.
            double dynamicProbability = 1d / Math.Max(1, 2 * railsToImprove.Count - 2);

            // You should pay attention to the crossover distribution index: a high value is NOT good -> *creep interval*

            // Phase 1: High mutation rate + small tournament + underfitted crossover
            optSettings.MutationProbability.Value = dynamicProbability;
            // The phase 1 values are identical to TuneRailsCustomV2's, so both Custom methods
            // share one schedule.
            optSettings.MutationRate.Value = 0.3;
            optSettings.MutationTournamentSize.Value = 3;
            optSettings.CrossoverProbability.Value = dynamicProbability;
            optSettings.CrossoverDistributionIndex.Value = 1.2;
            optSettings.CrossoverTournamentSize.Value = 3;
            // Applied before the four phase 1 calls.
            solver.ChangeSettings(optSettings);
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);

            // Phase 2: Good mutation rate + small tournament + under-fitted crossover
            optSettings.MutationProbability.Value = dynamicProbability;
            // Phase 2: rate 0.2, both tournaments 5, index 1.4.
            optSettings.MutationRate.Value = 0.2;
            optSettings.MutationTournamentSize.Value = 5;
            optSettings.CrossoverProbability.Value = dynamicProbability;
            optSettings.CrossoverDistributionIndex.Value = 1.4;
            optSettings.CrossoverTournamentSize.Value = 5;
            // Applied before the four phase 2 calls.
            solver.ChangeSettings(optSettings);
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);

            // Phase 3: Small mutation rate + large tournament + over-fitted crossover
            optSettings.MutationProbability.Value = dynamicProbability;
            // Phase 3: rate 0.1, both tournaments 7, index 1.6.
            optSettings.MutationRate.Value = 0.1;
            optSettings.MutationTournamentSize.Value = 7;
            optSettings.CrossoverProbability.Value = dynamicProbability;
            optSettings.CrossoverDistributionIndex.Value = 1.6;
            optSettings.CrossoverTournamentSize.Value = 7;
            solver.ChangeSettings(optSettings);
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);
            // Twelfth and last call, after which the chromosome at index 0 supplies SolvedRails.
            solver.SolveNext(numberOfIterations: numberOfIterations, fitnessLimit: populationSize);

            #endregion

            // Return the best possible result
            return solver.CurrentGeneration.Chromosomes[0].SolvedRails;
        }

        #endregion 

    }

    #endregion
}
