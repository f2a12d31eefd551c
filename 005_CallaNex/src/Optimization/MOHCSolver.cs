/*
 * Runs a multi-objective evolutionary search one generation per SolveNext call. Each call
 * evaluates the current generation and adds mutated copies of parents picked by tournament. It
 * then evaluates the merged pool, splits it into non-dominated fronts and fills the next
 * generation from the best fronts. CurrentGeneration carries the state between calls, and
 * Iteration drives a linear decline of the mutation rate. Offspring come from mutation alone, each
 * seeded from one random source created in the constructor.
 */
using CallaNex.Optimization.Elements;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CallaNex.Optimization
{
    public class MOHCSolver<T> where T : ChromosomeBase
    {
        private OptimizationUtility _rng;
        private Population<T> _initialGeneration;

        public int Iteration { get; private set; }
        public Population<T> CurrentGeneration { get; private set; }
        public Population<T> Archive { get; private set; }
        public Population<T> ParetoFront { get; private set; }
        public int ArchiveSize { get; private set; }

        public MOHCSolver(Population<T> initialGeneration, int archiveSize, int initializationSeed)
        {
            _rng = new OptimizationUtility(initializationSeed);
            _initialGeneration = initialGeneration.Clone();

            CurrentGeneration = initialGeneration.Clone();
            Archive = initialGeneration.CloneEmpty();
            ParetoFront = initialGeneration.CloneEmpty();

            ArchiveSize = archiveSize;
            Iteration = 0;
        }

        public Population<T> SolveNext(
            int nextGenerationSize,
            int offspringSize,
            int targetIterations,
            double initialMutationRate = 0.5,
            double targetMutationRate = 0.01)
        {
            CurrentGeneration.Evaluate(false, true);

            // generate offspring by binary tournament selection
            var mutationStep = (targetMutationRate - initialMutationRate) / (targetIterations - 1);
            // The rate moves linearly from initialMutationRate at Iteration 0 to
            // targetMutationRate at Iteration targetIterations - 1. With the defaults and 50
            // target iterations the step is -0.49 / 49 = -0.01, giving 0.5, 0.49, ... 0.01.
            var mutationRate = initialMutationRate + mutationStep * Iteration;
            var mutationProbability = 0.33;
            Population<T> offspring = GenerateOffspring(
                CurrentGeneration, offspringSize, mutationProbability, mutationRate);

            // merge parent and offspring population into a common population
            var merged = Population<T>.Merge(CurrentGeneration, offspring);
            merged.Evaluate(false, true);
            merged.CalculateGeneticDiversity();
            merged.CalculateObjectivesDiversity();
            merged.Sort();

            // perform fast-non-dominated sorting and select next gen from pareto fronts
            List<Population<T>> fronts = merged.GetFrontsFastNonDominatedSort();
            // The first front holds the merged chromosomes that no other chromosome dominates, and
            // it is exposed whether or not all of it fits into the next generation.
            ParetoFront = fronts[0];

            // Iteration is raised before selection, so the next call uses the following mutation
            // rate.
            Iteration++;
            CurrentGeneration = SelectNextGeneration(
                fronts, nextGenerationSize);
            return CurrentGeneration;
        }


        /// <summary>
        /// Whole fronts are taken in order while they fit, and the first front that does not fit
        /// gives only its leading chromosomes. For example, size 10 with fronts of 4, 5 and 3 takes
        /// 4, then 5, then one. If all fronts together hold fewer chromosomes, the result is
        /// smaller than populationSize.
        /// </summary>
        private Population<T> SelectNextGeneration(List<Population<T>> fronts, int populationSize)
        {
            int notFilled = populationSize;
            var nextGeneration = fronts[0].CloneEmpty();

            // add best fronts to next generation until it is full
            for (int i = 0; i < fronts.Count; i++)
            {
                if (fronts[i].Size <= notFilled)
                {
                    nextGeneration.AddRange(fronts[i]);
                    notFilled -= fronts[i].Size;
                    continue;
                }
                else
                {
                    for (int j = 0; j < notFilled; j++)
                    {
                        nextGeneration.Add(fronts[i].Chromosomes[j]);
                    }
                    notFilled = 0;
                    break;
                }
            }


            return nextGeneration;
        }

        /// <summary>
        /// Each pass adds one mutated copy of a parent picked by a tournament of two, until Size
        /// reaches targetOffspringSize; a target of zero or less gives an empty population.
        /// </summary>
        public Population<T> GenerateOffspring(Population<T> previousGeneration, int targetOffspringSize,
            double mutationProbability, double mutationRate)
        {
            Population<T> offspring = previousGeneration.CloneEmpty();
            while (offspring.Size < targetOffspringSize)
            {
                T parent = previousGeneration.TournamentSelection(2) as T;
                offspring.Add(parent.Mutate(
                    mutationProbability, mutationRate,
                    _rng.NextRandomInteger(), 5) as T);
            }
            return offspring;
        }
    }
}
