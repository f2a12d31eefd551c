using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NextDesignerMathematics.Data;
using NextDesignerMathematics;

namespace CallaNex.Optimization.Elements
{
    /// <summary>
    /// A set of candidates; Size is kept alongside Chromosomes and must be updated whenever the
    /// list changes.
    /// </summary>
    public class Population<T>
        where T:ChromosomeBase
    {

        /// <summary>
        /// List of optimization candidates.
        /// </summary>
        /// 
        public List<T> Chromosomes { get; private set; }
        /// <summary>
        /// Get the current population size (equals the number of candidates).
        /// </summary>
        public int Size { get; private set; }

        OptimizationUtility _rng;

        T _chromosomePrototype;

        /// <summary>
        /// Creates a new population with the given size. Provide a seed to generate deterministic population.
        /// </summary>
        /// <param name="chromosomePrototype"></param>
        /// <param name="size"></param>
        /// <param name="seed"></param>
        public Population(T chromosomePrototype, int size, int seed)
        {
            _rng = new OptimizationUtility(seed);

            // The prototype is cleaned of objectives and rank so that chromosomes filled from it
            // start unevaluated.
            _chromosomePrototype = (T)chromosomePrototype.Clone(true);
            _chromosomePrototype.ResetObjectives();
            _chromosomePrototype.ResetPopulationRank();

            Chromosomes = new List<T>();
            Size = 0;
            Fill(size);
        }

        /// <summary>
        /// Adds a new chromosome to the population. The chromosome will not have an evaluated objective function, nor will the chromosome be valid.
        /// </summary>
        /// <param name="newChromosome"></param>
        public void Add(T newChromosome)
        {
            Chromosomes.Add(newChromosome);
            Size++;
        }
        /// <summary>
        /// Adds new chromosomes to the population. The chromosomes will not have an evaluated objective function, nor will the chromosomes be valid.
        /// </summary>
        /// <param name="newChromosomes"></param>
        public void AddRange(List<T> newChromosomes)
        {
            for (int i = 0; i < newChromosomes.Count; i++)
            {
                Chromosomes.Add(newChromosomes[i]);
                Size++;
            }
        }
        /// <summary>
        /// Adds new chromosomes to the population. The chromosomes will not be deep cloned.
        /// </summary>
        /// <param name="population"></param>
        public void AddRange(Population<T> population)
        {
            for (int i = 0; i < population.Chromosomes.Count; i++)
            {
                Chromosomes.Add(population.Chromosomes[i]);
                Size++;
            }
        }

        /// <summary>
        /// Creates a deep copy of this population.
        /// </summary>
        /// <returns></returns>
        public Population<T> Clone()
        {
            // The clone gets its own RNG seeded from this one, which advances this population's
            // random sequence.
            Population<T> result = (Population<T>)MemberwiseClone();
            result._rng = new OptimizationUtility(this._rng.NextRandomInteger());
            result._chromosomePrototype = (T)this._chromosomePrototype.Clone(true);
            result.Chromosomes = new List<T>(Chromosomes);
            for (int i = 0; i < Chromosomes.Count; i++)
                result.Chromosomes[i] = (T)Chromosomes[i].Clone(true);
            return result;
        }

        /// <summary>
        /// Create a copy of this population without chromosomes
        /// </summary>
        /// <returns></returns>
        public Population<T> CloneEmpty()
        {
            Population<T> result = (Population<T>)MemberwiseClone();
            result._rng = new OptimizationUtility(this._rng.NextRandomInteger());
            result._chromosomePrototype = (T)this._chromosomePrototype.Clone(true);
            result.Chromosomes = new List<T>();
            result.Size = 0;
            return result;
        }

        /// <summary>
        /// Purges this current population of all invalid chromosomes.
        /// </summary>
        public void CullInvalidSolutions()
        {
            List<T> validChromosomes = new List<T>();
            foreach (T chromosome in Chromosomes)
                if ((!chromosome.IsEvaluated) || chromosome.IsValidSolution)
                    validChromosomes.Add(chromosome);

            Chromosomes = validChromosomes;
            Size = Chromosomes.Count;
        }

        /// <summary>
        /// Adds new candidates randomly generated so that the population size is exactly the same as the targetSize.
        /// </summary>
        /// <param name="targetSize"></param>
        public void Fill(int targetSize)
        {
            while (Size < targetSize)
            {
                // Each new chromosome gets a fresh seed from the population RNG, so the same seed
                // reproduces the same population.
                ChromosomeBase c = _chromosomePrototype.Clone(true);
                c.MakeRandom(_rng.NextRandomInteger());
                Add((T)c);
            }
        }

        /// <summary>
        /// Evaluates all candidates in the population, updating their objective function values. Already evaluated chromosomes with valid objective values will not be re-evaluated unless forced.
        /// </summary>
        /// <param name="reevaluateAll"></param>
        public void Evaluate(bool reevaluateAll = false, bool useParallel = true)
        {
            if (useParallel)
            {
                // Chromosomes must be safe to evaluate concurrently, because each runs Evaluate on
                // a worker thread.
                Parallel.For(0, Size, i =>
                {
                    if (reevaluateAll || (!Chromosomes[i].IsEvaluated))
                        Chromosomes[i].Evaluate();
                });
            }
            else
            {
                for (int i = 0; i < Size; i++)
                {
                    if (reevaluateAll || (!Chromosomes[i].IsEvaluated))
                        Chromosomes[i].Evaluate();
                }
            }
        }

        /// <summary>
        /// Make the current population random, assigning new random values to all chromosomes.
        /// </summary>
        public void MakeRandom()
        {
            for (int i = 0; i < Size; i++)
                Chromosomes[i].MakeRandom(_rng.NextRandomInteger());
        }

        /// <summary>
        /// Merges two populations into one. Chromosomes in the new population will not be deep cloned.
        /// </summary>
        /// <param name="populationA"></param>
        /// <param name="populationB"></param>
        /// <returns></returns>
        public static Population<T> Merge(Population<T> populationA, Population<T> populationB)
        {
            Population<T> result = populationA.Clone();
            // B's chromosomes are deep cloned here, so the remark about not deep cloning does not
            // hold.
            result.AddRange(populationB.Chromosomes.Select(c => (T)c.Clone(true)).ToList());
            result.Size = result.Chromosomes.Count;
            return result;
        }

        /// <summary>
        /// Sorts the population chromosomes in descending order using the default comparer.
        /// </summary>
        public void Sort()
        {
            // The order depends on the chromosome's comparer; Truncate and TournamentSelection
            // take the first elements as the best.
            Chromosomes.Sort();
        }

        /// <summary>
        /// Truncates the population to the target size, removing low-ranking (by default comparer) chromosomes.
        /// </summary>
        /// <param name="targetSize"></param>
        public void Truncate(int targetSize)
        {
            if (targetSize < 0)
                targetSize = 0;
            // A negative or zero size empties the list; a target at or above Size leaves it
            // unchanged.
            if (targetSize == 0)
            {
                Chromosomes = new List<T>();
            }
            if (targetSize < Size)
            {
                Chromosomes = Chromosomes.Take(targetSize).ToList();
            }
            Size = Chromosomes.Count();
        }

        /// <summary>
        /// Randomly pick a number of participants to a tournament, return the winning tournament chromosome.
        /// </summary>
        /// <param name="numberOfParticipants"></param>
        /// <returns></returns>
        public T TournamentSelection(int numberOfParticipants)
        {
            // The participant count is clamped to 1..Size; with an empty population, contestants
            // stays empty and indexing it throws.
            _rng.Constrain(ref numberOfParticipants, 1, Size);

            List<T> contestants = new List<T>();
            List<int> indices = Enumerable.Range(0, Size).ToList();
            for (int i = 0; i < numberOfParticipants; i++)
            {
                // The upper bound is inclusive, so Count - 1 is the last valid index, and removing
                // the pick prevents drawing the same chromosome twice.
                int ix = _rng.NextRandomInteger(0, indices.Count - 1);
                contestants.Add(Chromosomes[indices[ix]]);
                indices.RemoveAt(ix);
            }
            contestants.Sort();

            // The winner is the first contestant after sorting, by the same comparer order as
            // Sort.
            return contestants[0];
        }

        /// <summary>
        /// Sorts the population into a set of dominance fronts.
        /// </summary>
        /// <returns>A result after sorting the population.</returns>
        public List<Population<T>> GetFrontsFastNonDominatedSort()
        {
            List<Population<T>> frontsList = new List<Population<T>>();
            // A front population is created with size 0, so it fills nothing and only holds
            // references to existing chromosomes.
            Population<T> firstFront = new Population<T>(_chromosomePrototype, 0, _rng.NextRandomInteger());
            int cnt;

            for (int p = 0; p < Chromosomes.Count; p++)
            {
                T solP = Chromosomes[p];
                // Domination lists and counters are reset per chromosome before they are rebuilt.
                solP.ResetPopulationRank();
                for (int q = 0; q < Chromosomes.Count; q++)
                {
                    if (p != q)
                    {
                        T solQ = Chromosomes[q];
                        if (solP.Dominates(solQ))
                            solP.DominatedIndices.Add(q);
                        else if (solQ.Dominates(solP))
                            solP.DominatedByCount++;
                    }
                }
                if (solP.DominatedByCount == 0)
                {
                    solP.Rank = 0;
                    firstFront.Add(solP);
                }
            }
            //code for identifying fronts of one an onward
            frontsList.Add(firstFront);
            // A front with no members ends the loop; the empty front it added is removed
            // afterwards.
            for (cnt = 0; frontsList[cnt].Size > 0; cnt++)
            {
                Population<T> frontNext = new Population<T>(_chromosomePrototype, 0, _rng.NextRandomInteger());
                foreach (T thisSolution in frontsList[cnt].Chromosomes)
                    foreach (int individualIndex in thisSolution.DominatedIndices)
                    {
                        T dominatedChromosome = Chromosomes[individualIndex];
                        // When a counter reaches 0, that chromosome belongs to the next front;
                        // e.g. one dominated only by front 0 gets rank 1.
                        dominatedChromosome.DominatedByCount--;
                        if (dominatedChromosome.DominatedByCount == 0)
                        {
                            dominatedChromosome.Rank = cnt + 1;
                            frontNext.Add(dominatedChromosome);
                        }
                    }
                frontsList.Add(frontNext);
            }
            frontsList.RemoveAt(frontsList.Count - 1);
            return frontsList;
        }

        /// <summary>
        /// Calculates the Strength and RawFitness properties for all Chromosomes
        /// </summary>
        public void CalculateStrengthAndRawFitness()
        {
            if (Size < 1) // nothing to do
                return;

            // Calculate the Normalized Fitness:
            List<double>[] objectiveNCollections = new List<double>[_chromosomePrototype.Objectives.Length];
            for (int objective = 0; objective < _chromosomePrototype.Objectives.Length; objective++)
            {
                objectiveNCollections[objective] = new List<double>();
                foreach (T chromosome in Chromosomes)
                {
                    objectiveNCollections[objective].Add(chromosome.Objectives[objective].Value);
                }
            }
            for (int objective = 0; objective < _chromosomePrototype.Objectives.Length; objective++)
            {
                // Each objective is scaled by its range across the population before being summed.
                Interval1D objectiveInterval = new Interval1D(objectiveNCollections[objective]);
                foreach (T chromosome in Chromosomes)
                {
                    chromosome.NormalizedFitness += objectiveInterval.GetRatio(chromosome.Objectives[objective].Value);
                }
            }
            // Calculate the strength:
            for (int i = 0; i < Chromosomes.Count; i++)
            {
                int Strength = 0;
                for (int j = 0; j < Chromosomes.Count; j++)
                {
                    if (i != j)
                    {
                        if (Chromosomes[i].Dominates(Chromosomes[j]))
                            Strength++;
                    }
                }
                Chromosomes[i].Strength = Strength;
            }
            // Calculate the raw fitness
            for (int i = 0; i < Chromosomes.Count; i++)
            {
                double Raw_Fitness = 0;
                for (int j = 0; j < Chromosomes.Count; j++)
                {
                    if (i != j)
                    {
                        if (Chromosomes[i].Dominates(Chromosomes[j]))
                            Raw_Fitness = Raw_Fitness + Chromosomes[j].Strength;
                    }
                }
                Chromosomes[i].RawFitness = Raw_Fitness;
            }
        }

        public void CalculateObjectivesDiversity()
        {
            for (int i = 0; i < Chromosomes.Count; i++)
            {
                //objective diversity:
                T pA = Chromosomes[i];
                pA.ObjectivesDiversity = 0;
                for (int j = 0; j < Chromosomes.Count; j++)
                {
                    //sum of euclidian distances within objectives (faster)
                    if (i != j)
                    {
                        T pB = Chromosomes[j];
                        pA.ObjectivesDiversity += pA.GetObjectivesDistance(pB);
                    }
                }
                // With a single chromosome this divides by zero.
                pA.ObjectivesDiversity = pA.ObjectivesDiversity / (Chromosomes.Count - 1);
            }
        }
        public void CalculateGeneticDiversity()
        {
            for (int i = 0; i < Chromosomes.Count; i++)
            {
                //genotype diversity:
                T pA = Chromosomes[i];
                pA.GeneticDiversity = 0;
                for (int j = 0; j < Chromosomes.Count; j++)
                {
                    //sum of genetic distances
                    if (i != j)
                    {
                        T pB = Chromosomes[j];
                        pA.GeneticDiversity += pA.GetGeneticDistance(pB);
                    }
                }
                // As above, a population of one divides by zero.
                pA.GeneticDiversity = pA.GeneticDiversity / (Chromosomes.Count - 1);
            }
        }




    }
}
