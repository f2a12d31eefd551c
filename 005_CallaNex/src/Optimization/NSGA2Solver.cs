/*
 * Runs a seeded NSGA-II style multi-objective search over chromosomes of type T. A solver is built
 * either from a prototype and settings, which breeds an initial population, or from an existing
 * population. Each SolveNext call scores the current generation. It then loops: it breeds
 * offspring through the GenerateOffspring delegate, merges them with the parents, scores the
 * merged pool, splits it into non-dominated fronts and refills the next generation front by front.
 * One seeded generator supplies every seed, so the same seed and the same call order give the same
 * run.
 */
using NextDesignerGeometry.Geometry;
using CallaNex.Config;
using CallaNex.Config.Settings;
using CallaNex.Optimization.Elements;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CallaNex.Optimization;

public class NSGA2Solver<T> where T : ChromosomeBase
{
    public int Iteration { get; private set; }
    /// <summary>
    /// Seeds for the initial population, mutation and crossover are all drawn from this generator
    /// in call order, so changing the order of draws changes every later result.
    /// </summary>
    private OptimizationUtility _rng;

    private Population<T> _initialGeneration; // initial generation
    public Population<T> CurrentGeneration { get; private set; } // the population carried over to the next iteration
    public Population<T> ParetoFront { get; private set; } // representing a pareto front
    public OptimizationSettings OptimizationSettings { get; private set; } = new OptimizationSettings();
    /// <summary>
    /// Receives the current generation and the offspring count, and returns only the children,
    /// which SolveNext then merges with the parents. It can be replaced by any function with the
    /// same signature.
    /// </summary>
    public Func<Population<T>, int, Population<T>> GenerateOffspring { get; set; }

    public NSGA2Solver(T prototype, OptimizationSettings settings, int seed)
    {
        _rng = new OptimizationUtility(seed);
        // The initial size comes from settings.FirstSize rather than from the populationSize later
        // passed to SolveNext.
        _initialGeneration = new Population<T>(prototype, (int)settings.FirstSize, _rng.NextRandomInteger());
        OptimizationSettings = settings.CloneOptimizationSettings();
        CurrentGeneration = _initialGeneration.Clone();
        ParetoFront = _initialGeneration.CloneEmpty();
        Iteration = 0;
        GenerateOffspring = GenerateOffspringDefault;
    }

    /// <summary>
    /// This constructor leaves OptimizationSettings at a default instance, so mutation and
    /// crossover use default values unless ChangeSettings is called.
    /// </summary>
    public NSGA2Solver(Population<T> initialGeneration, int seed)
    {
        _rng = new OptimizationUtility(seed);
        _initialGeneration = initialGeneration.Clone();
        CurrentGeneration = initialGeneration.Clone(); 
        ParetoFront = initialGeneration.CloneEmpty();
        Iteration = 0;
        GenerateOffspring = GenerateOffspringDefault;
    }

    public void ChangeSettings(OptimizationSettings newSettings)
    {
        OptimizationSettings = newSettings.CloneOptimizationSettings();
    }

    public Population<T> SolveNext(int populationSize, int offspringSize, bool useParallel, int iterations = 1)
    {
        // evaluate the initial generation
        CurrentGeneration.Evaluate(false, useParallel);
        // Every call scores and culls the current generation again, so it can hold fewer than
        // populationSize chromosomes before breeding starts.
        CurrentGeneration.CullInvalidSolutions();
        CurrentGeneration.CalculateStrengthAndRawFitness();
        CurrentGeneration.CalculateGeneticDiversity();
        CurrentGeneration.CalculateObjectivesDiversity();
        CurrentGeneration.Sort();

        // With iterations set to 0, the loop is skipped and the scored current generation is
        // returned.
        Population<T> combinedGeneration = CurrentGeneration;

        for (int i = 0; i < iterations; i++)
        {
            //create offspring, recombine
            Population<T> offspringGeneration = GenerateOffspring(CurrentGeneration, offspringSize);
            combinedGeneration = Population<T>.Merge(CurrentGeneration, offspringGeneration);

            //evaluate
            combinedGeneration.Evaluate(false, useParallel);
            combinedGeneration.CullInvalidSolutions();
            combinedGeneration.CalculateStrengthAndRawFitness();
            combinedGeneration.CalculateGeneticDiversity();
            combinedGeneration.CalculateObjectivesDiversity();
            combinedGeneration.Sort();

            //calculate fronts, select
            List<Population<T>> fronts = combinedGeneration.GetFrontsFastNonDominatedSort();
            // The first front of the merged pool becomes ParetoFront, replacing the front from
            // earlier iterations.
            ParetoFront = fronts[0];
            Iteration++;
            CurrentGeneration = SelectNextGeneration(fronts, populationSize);
        }

        // This returns the merged parents-plus-offspring pool of the last iteration, not the
        // selected CurrentGeneration.
        return combinedGeneration;
    }

    /// <summary>
    /// Runs numberOfIterations generations that keep fitnessLimit chromosomes and breed as many
    /// offspring each time.
    /// </summary>
    public Population<T> SolveNext(int numberOfIterations, int fitnessLimit)
    {
        return SolveNext(fitnessLimit, fitnessLimit, true, numberOfIterations);
    }

    /// <summary>
    /// Whole fronts are taken in order until one no longer fits. For example, with populationSize
    /// 10 and front sizes 4, 5 and 3, it takes 4, then 5, then 1 from the third front. If all
    /// fronts together are smaller, the result stays smaller.
    /// </summary>
    private Population<T> SelectNextGeneration(List<Population<T>> fronts, int populationSize)
    {
        int openSpots = populationSize;
        Population<T> nextGeneration = fronts[0].CloneEmpty();

        for (int i = 0; i < fronts.Count; i++)
        {
            if (fronts[i].Size <= openSpots)
            {
                nextGeneration.AddRange(fronts[i]);
                openSpots -= fronts[i].Size;
            }
            else
            {
                // The overflowing front is cut by taking its first openSpots chromosomes in their
                // stored order.
                for (int j = 0; j < openSpots; j++)
                {
                    nextGeneration.Add(fronts[i].Chromosomes[j]);
                }

                openSpots = 0;
                break;
            }
        }

        return nextGeneration;
    }

    public Population<T> GenerateOffspringDefault(Population<T> previousGeneration, int targetOffspringSize)
    {
        Population<T> offspringGeneration = previousGeneration.CloneEmpty();

        //1. First we create some mutated individuals from the previous generation
        int mutatedIndividualsNumber = targetOffspringSize / 2;

        for (int i = 0; i < mutatedIndividualsNumber; i++)
        {
            T selectedParent = previousGeneration.TournamentSelection(OptimizationSettings.MutationTournamentSize);
            offspringGeneration.Add((T)selectedParent.Mutate(
                    OptimizationSettings.MutationProbability,
                    OptimizationSettings.MutationRate,
                    _rng.NextRandomInteger(),
                    OptimizationSettings.MutationSmoothingFactor
                ));
        }

        //2. We continue with crossing over the remaining individuals, untill the population size is satisfied
        while (offspringGeneration.Size < targetOffspringSize)
        {
            T parentA = previousGeneration.TournamentSelection(OptimizationSettings.CrossoverTournamentSize);
            T parentB = previousGeneration.TournamentSelection(OptimizationSettings.CrossoverTournamentSize);

            (ChromosomeBase childA, ChromosomeBase childB) children = parentA.SimulatedBinaryCrossover(
                parentB,
                OptimizationSettings.CrossoverProbability,
                OptimizationSettings.CrossoverDistributionIndex,
                _rng.NextRandomInteger(),
                OptimizationSettings.CrossoverMiParameter
                );

            // Children arrive in pairs, so the count can overshoot by one. A target of 6 gives 3
            // mutated children, then 5 and 7 after crossover, so 7 children are returned.
            offspringGeneration.Add((T)children.childA);
            offspringGeneration.Add((T)children.childB);
        }

        return offspringGeneration;
    }
}
