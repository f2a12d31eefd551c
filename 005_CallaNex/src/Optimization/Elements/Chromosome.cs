/*
 * Defines an abstract chromosome for a multi-objective genetic optimizer, plus a small struct that
 * records which parents a chromosome came from and how. A subclass supplies the genes, the
 * objectives and the evaluation; the base class creates the gene and objective arrays lazily and
 * keeps a name-to-index lookup for the genes. A new chromosome is randomized from a seed,
 * evaluated, and then given rank, strength and fitness values by population code that this class
 * sorts on through CompareTo. Mutation and the crossover operators each draw every random choice
 * from one seeded generator, so the same seed reproduces the same child. Each child starts
 * unevaluated and unranked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CallaNex.Optimization.Elements
{
    /// <summary>
    /// Lineage record for a chromosome: the ids of its ancestors and a label for the operation that
    /// created it.
    /// </summary>
    public struct ChromosomeOriginData
    {
        public int[] Ancestors { get; set; }
        public string CreationMethod { get; set; }

        /// <summary>
        /// Stores the given array as it is, so the caller and this struct share the same ancestors
        /// array.
        /// </summary>
        public ChromosomeOriginData(int[] ancestors, string creationMethod)
        {
            Ancestors = ancestors;
            CreationMethod = creationMethod;
        }
    }

    /// <summary>
    /// Sorting a list of these with the default comparer puts the best solutions first, by the
    /// order that CompareTo defines.
    /// </summary>
    public abstract class ChromosomeBase : IComparable<ChromosomeBase>
    {
        //here we store the genes
        private Dictionary<string, int> _geneDictionary;
        /// <summary>
        /// Null until Genes is first read; Clone replaces it with copied genes so a clone never
        /// shares Gene objects with its source.
        /// </summary>
        private Gene[] _genes;
        private Objective[] _objectives;

        //info about the evaluation
        public abstract Boolean IsEvaluated { get; set; }
        public abstract Boolean IsValidSolution { get; set; }

        protected abstract Gene[] CreateGenes();

        protected abstract Objective[] CreateObjectives();

        public abstract void Evaluate();

        /// <summary>
        /// The first read calls CreateGenes and builds the name lookup, so GeneByName and
        /// TryGetGeneByName depend on this getter having run.
        /// </summary>
        public Gene[] Genes
        {
            get
            {
                if (_genes == null)
                {
                    _genes = CreateGenes();
                    RecreateGeneDictionary();
                }
                return _genes;
            }
        }

        /// <summary>
        /// Created once on first read and then reused; ResetObjectives only clears the evaluated
        /// flag and does not replace this array.
        /// </summary>
        public Objective[] Objectives
        {
            get
            {
                if (_objectives == null)
                {
                    _objectives = CreateObjectives();
                }
                return _objectives;
            }
        }

        public int InitializationSeed { get; set; }

        //fitness evaluation
        public int DominatedByCount { get; set; }
        public int Strength { get; set; }
        public double RawFitness { get; set; }
        public double NormalizedFitness { get; set; }
        public double GeneticDiversity { get; set; }
        public double ObjectivesDiversity { get; set; }
        public int Rank { get; set; }
        /// <summary>
        /// Replaced with a new empty list by ResetPopulationRank, which the constructor calls, so
        /// Clone can copy it without a null check.
        /// </summary>
        public List<int> DominatedIndices { get; set; }

        public int Id { get; set; }

        public string Origin { get; set; }

        public ChromosomeOriginData OriginData { get; set; }

        //create it with an initializationSeed, so that it will always be possible to recreate it exactly
        public ChromosomeBase(int initializationSeed)
        {
            // Id stays -1 until population code assigns a real one.
            this.Id = -1;
            this.InitializationSeed = initializationSeed;
            // The text is built now, so it stays "O=-1" even if Id is changed later.
            this.Origin = $"O={this.Id}";
            this.OriginData = new ChromosomeOriginData(new int[] { }, "Random");
            // Starts the chromosome unevaluated, with Rank at Int32.MaxValue so it sorts after
            // every ranked chromosome.
            this.ResetObjectives();
        }

        public virtual ChromosomeBase Clone(Boolean cloneSolution = true)
        {
            // MemberwiseClone copies the fields but shares references, so the list, gene and
            // objective arrays are replaced below.
            var clone = (ChromosomeBase)this.MemberwiseClone();
            //be sure to clone also Genes and Objectives
            clone.DominatedIndices = new List<int>(clone.DominatedIndices);
            // Reading clone.Genes before the array is replaced calls CreateGenes on the clone if
            // the source never created its genes.
            clone._genes = clone.Genes.Select(gene => { return gene.Clone(); }).ToArray();
            clone._objectives = clone.Objectives.Select(objective => { return objective.Clone(); }).ToArray();
            // Rebuilds the lookup so it belongs to the clone and matches its new gene array.
            clone.RecreateGeneDictionary();
            return clone;
        }

        /// <summary>
        /// Gives one value per gene in gene order; this is the same space GetGeneticDistance
        /// measures in.
        /// </summary>
        public virtual double[] ToVector()
        {
            return Genes.Select(g => g.NormalizedValue).ToArray();
        }

        /// <summary>
        /// Each gene gets its own seed, drawn in gene order from a generator seeded with seed, so
        /// calling this again with the same seed gives the same genes.
        /// </summary>
        public void MakeRandom(int seed)
        {
            OptimizationUtility random = new OptimizationUtility(seed);
            //set gene values
            for (int i = 0; i < Genes.Length; i++)
            {
                Genes[i].MakeRandom(random.NextRandomInteger());
            }
            this.ResetObjectives();
        }

        protected void ResetGenesAndEvaluation()
        {
            ResetObjectives();
        }

        /// <summary>
        /// Clears every value that population ranking fills in; a Rank of Int32.MaxValue marks the
        /// chromosome as not yet ranked.
        /// </summary>
        public void ResetPopulationRank()
        {
            DominatedByCount = 0;
            DominatedIndices = new List<int>();
            Rank = Int32.MaxValue;
            Strength = 0;
            RawFitness = 0;
            GeneticDiversity = 0;
            ObjectivesDiversity = 0;
            NormalizedFitness = 0;
        }

        public void ResetObjectives()
        {
            ResetPopulationRank();
            IsEvaluated = false;
        }

        /// <summary>
        /// Dictionary.Add throws if two genes share a name, so gene names must be unique within a
        /// chromosome.
        /// </summary>
        private void RecreateGeneDictionary()
        {
            _geneDictionary = new Dictionary<string, int>();
            for (int i = 0; i < Genes.Length; i++)
            {
                _geneDictionary.Add(Genes[i].Name, i);
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException when no gene has this name; TryGetGeneByName returns false
        /// in that case instead.
        /// </summary>
        public Gene GeneByName(string name)
        {
            return Genes[_geneDictionary[name]];
        }

        public Boolean TryGetGeneByName(string name, out Gene gene)
        {
            // Reading Genes first makes sure the dictionary has been built.
            _ = Genes;
            if (_geneDictionary.ContainsKey(name) == true)
            {
                gene = Genes[_geneDictionary[name]];
                return true;
            }
            gene = null;
            return false;
        }

        /// <summary>
        /// Checks only null and the counts of genes and objectives; gene names and order are not
        /// compared. The reason text says which check failed, or "Is valid." on success.
        /// </summary>
        public Boolean IsCompatibile(ChromosomeBase other, out String reason)
        {
            reason = "Is valid.";
            if (other == null)
            {
                reason = "The other Chromosome cannot be null.";
                return false;
            }
            if (other.Genes.Length != this.Genes.Length)
            {
                reason = "The other Chromosome needs to have the same number of Genes.";
                return false;
            }
            if (other.Objectives.Length != this.Objectives.Length)
            {
                reason = "The other Chromosome needs to have the same number of Objectives.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Two chromosomes are equal only if each gene matches by position in both name and exact
        /// normalized value; objectives and fitness are ignored, and an incompatible or null other
        /// gives false.
        /// </summary>
        public Boolean EqualsTo(ChromosomeBase other)
        {
            if (this.IsCompatibile(other, out _) == false)
            {
                return false;
            }
            for (int i = 0; i < Genes.Length; i++)
            {
                // Uses exact floating-point equality, so two values that differ by any amount
                // count as different.
                if (Genes[i].NormalizedValue != other.Genes[i].NormalizedValue || Genes[i].Name != other.Genes[i].Name)
                {
                    return false;
                }
            }
            return true;
        }

        //CompareTo is using the NSGAII fitness evaluation. 
        //It will rank solutions by rank number and then by SPEA2 fitness value
        public int CompareTo(ChromosomeBase other)
        {
            /*NON DOMINATED RANK*/
            //subject is dominated, has always worse rank.
            //need to return -1 because List.Sort will do the job
            if (this.Rank < other.Rank)
                return -1;

            //subject is dominating, has always better rank.
            if (this.Rank > other.Rank)
                return 1;
            //needs to be equality comparison or we will have Rank 0 domination
            else if (this.Strength > other.Strength)
                return -1;

            //subject is dominating, has always better rank.
            else if (this.Strength < other.Strength)
                return 1;

            /*GENETIC DISTANCE -> SELECTION PRESSURE */
            //better fitness, as the distance is smaller
            else if (this.NormalizedFitness < other.NormalizedFitness)
                return -1;
            //worst fitness, as the distance is larger
            else if (this.NormalizedFitness > other.NormalizedFitness)
                return 1;

            //better fitness, as the distance is smaller
            else if (this.RawFitness > other.RawFitness)
                return -1;
            //worst fitness, as the distance is larger
            else if (this.RawFitness < other.RawFitness)
                return 1;

            //equal values
            return 0;
        }

        /// <summary>
        /// Euclidean distance over the normalized gene values, for example (0.2, 0.5) against (0.5,
        /// 0.9) gives sqrt(0.09 + 0.16) = 0.5. Throws ArgumentException with the compatibility
        /// reason.
        /// </summary>
        public double GetGeneticDistance(ChromosomeBase other)
        {
            if (this.IsCompatibile(other, out string reason) == false)
            {
                throw new ArgumentException(reason);
            }

            double squaredSum = 0;
            for (int i = 0; i < Genes.Length; i++)
            {
                var dist = Genes[i].NormalizedValue - other.Genes[i].NormalizedValue;
                squaredSum += dist * dist;
            }
            return Math.Sqrt(squaredSum);
        }

        /// <summary>
        /// Same Euclidean measure as GetGeneticDistance but over raw objective values, so
        /// objectives on larger scales weigh more in the result.
        /// </summary>
        public double GetObjectivesDistance(ChromosomeBase other)
        {
            if (this.IsCompatibile(other, out string reason) == false)
            {
                throw new ArgumentException(reason);
            }

            double squaredSum = 0;
            for (int i = 0; i < Objectives.Length; i++)
            {
                var dist = Objectives[i].Value - other.Objectives[i].Value;
                squaredSum += dist * dist;
            }
            return Math.Sqrt(squaredSum);
        }

        /// <summary>
        /// Assumes every objective is minimized, since a lower value counts as better. Example: (1,
        /// 2) dominates (1, 3); (1, 2) does not dominate (1, 2); (0, 5) does not dominate (1, 3).
        /// </summary>
        public Boolean Dominates(ChromosomeBase other)
        {
            //a solution will be considered as dominating if it has got
            //AT LEAST one better result and none worse
            var foundBetter = false;
            for (int i = 0; i < this.Objectives.Length; i++)
            {
                // One objective that is worse ends the check at once, whatever the objectives
                // after it hold.
                if (this.Objectives[i].Value > other.Objectives[i].Value)
                    return false;
                if (this.Objectives[i].Value < other.Objectives[i].Value)
                    foundBetter = true;
            }
            return foundBetter;
        }

        /// <summary>
        /// Returns a new chromosome and leaves this one unchanged; each gene is mutated with
        /// probability normalizedMutationProbability, and at least one gene is always mutated.
        /// </summary>
        public ChromosomeBase Mutate(double normalizedMutationProbability, double normalizedMutationRate, int seed, int smoothingFactor = 5)
        {
            OptimizationUtility random = new OptimizationUtility(seed);

            // Out-of-range inputs are clamped to the range 0 to 1 instead of rejected.
            random.Constrain(ref normalizedMutationProbability, 0, 1);
            random.Constrain(ref normalizedMutationRate, 0, 1);

            var clone = this.Clone(false);
            bool mutatedAtLeastOne = false;
            for (int i = 0; i < this.Genes.Length; i++)
            {
                // Each gene draws one double, plus one seed integer only when it is chosen, so the
                // draws that follow depend on which genes were chosen and a given seed still gives
                // one fixed result.
                if (random.NextRandomDouble() < normalizedMutationProbability)
                {
                    // The mutated gene comes from this chromosome's gene, not the clone's, and
                    // replaces it in the clone's array.
                    clone.Genes[i] = this.Genes[i].GetMutated(normalizedMutationRate, random.NextRandomInteger(), smoothingFactor, 0.0005);
                    mutatedAtLeastOne = true;
                }
            }
            //if we always fail probability make at least one mutate
            if (mutatedAtLeastOne == false)
            {
                var randomIndex = random.NextRandomInteger(0, Genes.Length - 1);
                clone.Genes[randomIndex] = this.Genes[randomIndex].GetMutated(normalizedMutationRate, random.NextRandomInteger(), smoothingFactor, 0.0005);
            }

            // The child's objectives and ranking from its parent no longer apply to its new genes,
            // so it must be evaluated again.
            clone.ResetObjectives();
            clone.ResetPopulationRank();
            return clone;
        }

        /// <summary>
        /// Each gene is blended with the same gene of otherParent with probability
        /// normalizedCrossoverProbability; no gene is forced, so a probability of 0 returns an
        /// unevaluated copy of this chromosome.
        /// </summary>
        public ChromosomeBase IntermediateCrossover(ChromosomeBase otherParent, double normalizedCrossoverProbability, int seed)
        {
            OptimizationUtility random = new OptimizationUtility(seed);

            if (this.IsCompatibile(otherParent, out string reason) == false)
            {
                throw new ArgumentException(reason);
            }

            random.Constrain(ref normalizedCrossoverProbability, 0, 1);

            var clone = this.Clone(false);
            for (int i = 0; i < this.Genes.Length; i++)
            {
                if (random.NextRandomDouble() < normalizedCrossoverProbability)
                {
                    // Blending needs no random seed, so only the choice of genes uses the
                    // generator.
                    clone.Genes[i] = this.Genes[i].GetIntermediateCrossoverWith(otherParent.Genes[i]);
                }
            }

            clone.ResetObjectives();
            clone.ResetPopulationRank();
            return clone;
        }

        /// <summary>
        /// Builds two children from the same gene picks: at each chosen index one child takes the
        /// first gene the blend returns and the other takes the second. At least one index is
        /// always crossed. distributionIndex and uMax are passed on to each gene's crossover.
        /// </summary>
        public (ChromosomeBase child1, ChromosomeBase child2) SimulatedBinaryCrossover(ChromosomeBase otherParent, double normalizedCrossoverProbability, double distributionIndex, int seed, double uMax = .65)
        {
            var reason = "";
            OptimizationUtility random = new OptimizationUtility(seed);

            if (this.IsCompatibile(otherParent, out reason) == false)
            {
                throw new ArgumentException(reason);
            }

            random.Constrain(ref normalizedCrossoverProbability, 0, 1);
            // Only negative values are clamped, to 0; there is no upper limit.
            random.Constrain(ref distributionIndex, 0, Double.MaxValue);

            var clone1 = this.Clone(false);
            var clone2 = this.Clone(false);
            bool crossedAtLeastOne = false;
            for (int i = 0; i < this.Genes.Length; i++)
            {
                if (random.NextRandomDouble() < normalizedCrossoverProbability)
                {
                    var (node1, node2) = this.Genes[i].GetSimulatedBinaryCrossoverWith(otherParent.Genes[i], distributionIndex, random.NextRandomInteger(), uMax);
                    clone1.Genes[i] = node1;
                    clone2.Genes[i] = node2;
                    crossedAtLeastOne = true;
                }
            }
            //if we always fail probability make at least one mutate
            if (crossedAtLeastOne == false)
            {
                // Used only when no gene passed the probability test, so both children still
                // differ from this parent at one index.
                var randomIndex = random.NextRandomInteger(0, Genes.Length - 1);
                var (node1, node2) = this.Genes[randomIndex].GetSimulatedBinaryCrossoverWith(otherParent.Genes[randomIndex], distributionIndex, random.NextRandomInteger(), uMax);
                clone1.Genes[randomIndex] = node1;
                clone2.Genes[randomIndex] = node2;
            }
            // Both children need a new evaluation and ranking before they can be compared.
            clone1.ResetObjectives();
            clone1.ResetPopulationRank();
            clone2.ResetObjectives();
            clone2.ResetPopulationRank();
            return (clone1, clone2);
        }

        /// <summary>
        /// Each chosen gene is built from this parent's and otherParent's gene at that index with
        /// its own drawn seed; no gene is forced, so a probability of 0 gives an unevaluated copy
        /// of this chromosome.
        /// </summary>
        public ChromosomeBase UniformCrossover(ChromosomeBase otherParent, double normalizedCrossoverProbability, int seed)
        {
            string reason = "";
            OptimizationUtility random = new OptimizationUtility(seed);

            if (this.IsCompatibile(otherParent, out reason) == false)
            {
                throw new ArgumentException(reason);
            }

            random.Constrain(ref normalizedCrossoverProbability, 0, 1);

            var clone = this.Clone(false);
            for (int i = 0; i < this.Genes.Length; i++)
            {
                if (random.NextRandomDouble() < normalizedCrossoverProbability)
                {
                    clone.Genes[i] = this.Genes[i].GetUniformCrossoverWith(otherParent.Genes[i], random.NextRandomInteger());
                }
            }

            clone.ResetObjectives();
            clone.ResetPopulationRank();
            return clone;
        }

        /// <summary>
        /// Works like UniformCrossover but with any number of other parents: each chosen gene gets
        /// the matching gene of every other parent.
        /// </summary>
        public ChromosomeBase NPointUniformCrossover(ChromosomeBase[] otherParents, double normalizedCrossoverProbability, int seed)
        {
            string reason = "";
            OptimizationUtility random = new OptimizationUtility(seed);

            // Every other parent is checked before any gene changes, so one incompatible parent
            // throws ArgumentException with nothing built.
            foreach (var otherParent in otherParents)
            {
                if (this.IsCompatibile(otherParent, out reason) == false)
                {
                    throw new ArgumentException(reason);
                }
            }

            random.Constrain(ref normalizedCrossoverProbability, 0, 1);

            var clone = this.Clone(false);
            for (int i = 0; i < this.Genes.Length; i++)
            {
                if (random.NextRandomDouble() < normalizedCrossoverProbability)
                {
                    // ToArray runs the Select at once, so it reads the current value of i; the
                    // array holds the other parents' genes at index i, in the order of
                    // otherParents.
                    clone.Genes[i] = this.Genes[i].GetNPointUniformCrossoverWith( otherParents.Select(parent => parent.Genes[i]).ToArray(), random.NextRandomInteger());
                }
            }

            clone.ResetObjectives();
            clone.ResetPopulationRank();
            return clone;
        }

        /// <summary>
        /// One line per gene, in gene order, using each gene's own ToString.
        /// </summary>
        public override string ToString()
        {
            StringBuilder toString = new StringBuilder();
            foreach (var gene in Genes)
            {
                toString.AppendLine(gene.ToString());
            }
            return toString.ToString();
        }

    }
}
