/*
 * Keeps the state of an evolutionary multi-objective search: an iteration counter, the current
 * generation, an archive, a Pareto front and a replaceable delegate that breeds offspring from a
 * population. The constructor sets all of these and clones the supplied population, so later
 * changes to that object do not reach the solver. GenerateOffspringDefault is a ready-made
 * breeding routine that fits the delegate's signature. It mixes mutation of tournament winners
 * with crossover of tournament pairs and draws every seed from the solver's own random source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CallaNex.Optimization.Elements;

namespace CallaNex.Optimization
{
    /// <summary>
    /// A single objective/multi-objective (but in the format of a function with mult objs) simulated evolution solver
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class SPEA2Solver<T> where T : ChromosomeBase
    {
        public int Iteration { get; private set; }
        public Population<T> CurrentGeneration { get; private set; }
        public Population<T> Archive { get; private set; }
        public Population<T> ParetoFront { get; private set; }
        /// <summary>
        /// Takes a parent population and a target size and returns the new offspring population. It
        /// is set from the constructor's selectionMethod argument.
        /// </summary>
        public Func<Population<T>, int, Population<T>> GenerateOffspring { get; set; }
        public int ArchiveSize { get; private set; }

        private OptimizationUtility _rng;
        private Population<T> _initialGeneration;
        
        public SPEA2Solver(Population<T> initialGeneration, Func<Population<T>, int, Population<T>> selectionMethod, int archiveSize, int initializationSeed)
        {
            _rng = new OptimizationUtility(initializationSeed);
            // Two separate clones are kept, so evolving CurrentGeneration leaves the stored
            // starting population untouched.
            _initialGeneration = initialGeneration.Clone();
            CurrentGeneration = initialGeneration.Clone();
            Archive = initialGeneration.CloneEmpty();
            ParetoFront = initialGeneration.CloneEmpty();
            ArchiveSize = archiveSize;
            Iteration = 0;
            GenerateOffspring = selectionMethod;
        }

        public void Optimize(Func<List<double>, List<double>> evaluate, int numberOfObjectives, int numberOfVariables)
        {
            CurrentGeneration.Evaluate(false, true);
        }

        private void AddNonDominatedToArchive(Population<T> population, int archiveSize)
        {
        }
     
        public Population<T> GenerateOffspringDefault(Population<T> previousGeneration, int targetOffspringSize)
        {
            var clone = previousGeneration.CloneEmpty();
            // Integer division: for a target of 5, two offspring come from mutation and the
            // remaining three come from crossover.
            int halfPopulation = targetOffspringSize / 2;

            for (int j = 0; j < halfPopulation; j++)
            {
                //Select a parent via TournamentSelection
                var parent = previousGeneration.TournamentSelection(2);
                clone.Add((T)parent.Mutate(
                    normalizedMutationProbability: 0.5, //Based off values from paper
                    normalizedMutationRate: 0.5, //Based off values from paper
                    _rng.NextRandomInteger(),
                    smoothingFactor: 5));
            }

            while (clone.Size < targetOffspringSize)
            {
                //Compairs X chosen at random (tournament of two), produces two children
                ChromosomeBase parent1 = previousGeneration.TournamentSelection(numberOfParticipants: 2);
                ChromosomeBase parent2 = previousGeneration.TournamentSelection(numberOfParticipants: 2);
                var children =
                    parent1.SimulatedBinaryCrossover(
                        otherParent: parent2,
                        normalizedCrossoverProbability: 0.5,
                        distributionIndex: 1,
                        seed: _rng.NextRandomInteger(),
                        uMax: 0.65);

                clone.Add((T)children.Item1);
                
                // Crossover yields children in pairs, and this check keeps an odd remainder from
                // overshooting the target. For a target of 5, the fifth offspring is the first
                // child of the second pair, and its sibling is dropped.
                if (clone.Size == targetOffspringSize)
                    break;

                clone.Add((T)children.Item2);

            }
            return clone;
        }
    }
}
