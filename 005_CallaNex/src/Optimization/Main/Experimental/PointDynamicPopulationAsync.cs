/*
 * Runs a multi-threaded evolutionary search in which generating, evaluating and accepting
 * candidates overlap instead of moving in whole generations. Every candidate gets a sequential Id
 * when it is created and goes into a raw buffer. Worker tasks evaluate candidates and pass them to
 * an evaluated buffer. One collector task accepts results strictly in Id order, ranks and trims
 * the kept population, and reports a progress snapshot. Each Id the collector accepts or skips
 * queues exactly one new candidate, so the pipeline keeps itself fed until Stop cancels the shared
 * token. Run can then resume with the buffered work still in place.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CallaNex.Config.Settings;
using CallaNex.Optimization.Elements;
using CallaNex.Optimization.Enums;
using NextDesignerGeometry.Geometry;

namespace CallaNex.Optimization.Main.Experimental
{
    /// <summary>
    /// This class is used to solve problems using EvolutionaryComputationTechniques in a <c>Dynamic mode</c>, allowing for solution tracking for each generation after it's creation.<br/>
    /// In this mode, the solver is initialized with the parameters taken from the optimization settings <br/>
    /// and establishes m initial random ChromosomeBase defined by FirstRandomCount<br/>
    /// population size (Pareto Front) is defined by ResultSize.<br/>
    /// It generates solutions using random generation, mutation and <c>SBX Crossover</c>.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class PointDynamicPopulationAsync<T> where T : ChromosomeBase
    {
        /// <summary>
        /// Shared generator used by EnqueueNextSolution and TournamentSelection; every use is made
        /// while holding _rngLock.
        /// </summary>
        private OptimizationUtility _rng;
        private object _rngLock = new object();
        /// <summary>
        /// Guards the counters, the text report and the list of failed Ids, all of which the
        /// workers and the collector write at the same time.
        /// </summary>
        private object _counterLock = new object();
        private StringBuilder _report = new StringBuilder();
        private List<Task> _tasks = new List<Task>();
        public bool IsRunning { get; private set; }
        /// <summary>
        /// Candidates that have been created but not yet evaluated; worker tasks block on Take
        /// until one is available.
        /// </summary>
        private BlockingCollection<T> _rawSolutions = new BlockingCollection<T>();
        /// <summary>
        /// Evaluated candidates in completion order, which can differ from Id order; the collector
        /// puts back any item that is not the next Id.
        /// </summary>
        private BlockingCollection<T> _evaluatedSolutions = new BlockingCollection<T>();
        /// <summary>
        /// The kept population, guarded by _resultLock; after each acceptance it is sorted and cut
        /// to ResultSize entries.
        /// </summary>
        private List<T> _preparedSolutions { get; set; } = new List<T>();
        private object _resultLock = new object();
        /// <summary>
        /// Count of candidates created so far, which is also the Id given to the next one, so Ids
        /// start at 0 and have no gaps.
        /// </summary>
        private int _enqueuedTotal;
        private int _processedCount;
        private int _invalidResultsCount;
        /// <summary>
        /// Highest Id already accepted or skipped; starting at -1 makes Id 0 the first one the
        /// collector waits for.
        /// </summary>
        private int _lastProcessedIndex = -1;
        /// <summary>
        /// Ever-increasing counter whose value modulo 3 picks random, mutation or crossover in
        /// turn.
        /// </summary>
        private int _enqueueAlgorithm;
        private CancellationTokenSource _cancellationSource = new CancellationTokenSource();
        private CancellationToken _cancellationToken;
        /// <summary>
        /// Ids whose evaluation threw; the collector steps over them because they will never arrive
        /// in the evaluated buffer.
        /// </summary>
        private List<int> _invalidSolutionIndices = new List<int>();
        /// <summary>
        /// Template that random candidates are cloned from; it also gives the number of objectives
        /// used by the fitness pass.
        /// </summary>
        private T _chromosomePrototype;

        public double MutationProbability { get; set; } = 0.5;

        public double MutationRate { get; set; } = 0.5;

        public int MutationTournamentSize { get; set; } = 2;

        public double CrossoverProbability { get; set; } = 0.5;

        public double CrossoverDistributionIndex { get; set; } = 0.5;

        public int CrossoverTournamentSize { get; set; } = 2;

        public int FirstRandomCount { get; set; } = 100;

        public int ResultSize { get; set; } = 50;

        /// <summary>
        /// Multiplied into CrossoverDistributionIndex at each crossover: starting from 0.5, after
        /// 1000 crossovers the index is about 0.5 × 2.717 ≈ 1.36.
        /// </summary>
        public double CrossoverDistributionProgressionExponent { get; private set; } = 1.001;

        /// <summary>
        /// Multiplied into MutationRate at each mutation: starting from 0.5, after 100 mutations
        /// the rate is about 0.5 × 0.366 ≈ 0.18.
        /// </summary>
        public double MutationRateProgressionExponent { get; private set; } = 0.99;

        /// <summary>
        /// The prototype is cloned without its solution and has its objectives and rank cleared, so
        /// candidates built from it start blank. The seed makes the random stream reproducible, but
        /// thread timing can still change the order in which candidates use it.
        /// </summary>
        public PointDynamicPopulationAsync(T chromosomePrototype, OptimizationSettings settings, int seed)
        {
            _rng = new OptimizationUtility(seed);
            _chromosomePrototype = (T)chromosomePrototype.Clone(false);
            _chromosomePrototype.ResetObjectives();
            _chromosomePrototype.ResetPopulationRank();

            MutationProbability = (double)settings.MutationProbability;
            MutationRate = (double)settings.MutationRate;
            MutationTournamentSize = (int)settings.MutationTournamentSize;

            CrossoverProbability = (double)settings.CrossoverProbability;
            CrossoverDistributionIndex = (double)settings.CrossoverDistributionIndex;
            CrossoverTournamentSize = (int)settings.CrossoverTournamentSize;

            FirstRandomCount = (int)settings.FirstSize;
            ResultSize = (int)settings.PopulationSize;

            _rawSolutions = new BlockingCollection<T>();
            _evaluatedSolutions = new BlockingCollection<T>();
            _preparedSolutions = new List<T>();

            _enqueuedTotal = 0;
            _lastProcessedIndex = -1;

            _cancellationToken = _cancellationSource.Token;
        }

        /// <summary>
        /// Runs the solver resuming any ongoing process or reconstructing buffers
        /// </summary>
        /// <param name="progress"></param>
        /// <param name="degreeOfParallelism">if below 1 (default -1) uses available processors - 3, at least 1</param>
        public void Run(IProgress<PointSolverProgress> progress, int degreeOfParallelism = -1)
        {
            // Calling Run a second time while workers are active does nothing, so it cannot start
            // a second set of tasks.
            if (IsRunning)
                return;

            IsRunning = true;

            _tasks = new List<Task>();

            // For example, 8 processors give 5 workers, and 2 processors give 1 worker.
            if (degreeOfParallelism < 1)
                degreeOfParallelism = Math.Max(Environment.ProcessorCount - 3, 1);

            // After a Stop the old token stays cancelled. Run therefore copies the buffered items
            // into fresh collections and makes a new token source, so unfinished candidates carry
            // over into the resumed run.
            if (_cancellationToken.IsCancellationRequested)
            {
                RestartBuffers();
                _cancellationSource.Dispose();
                _cancellationSource = new CancellationTokenSource();
                _cancellationToken = _cancellationSource.Token;
            }

            //fill up buffer
            while (_rawSolutions.Count < degreeOfParallelism)
            {
                // Before the workers start, the raw buffer is filled so that each worker has at
                // least one candidate to take.
                EnqueueNextSolution();
            }

            for (int i = 0; i < degreeOfParallelism; i++)
            {
                _tasks.Add(ProcessSolutionsAsync(_cancellationToken));
            }

            // One collector runs beside the workers. Run returns at once and does not wait for any
            // of these tasks.
            _tasks.Add(CollectSolutionsAsync(_cancellationToken, progress));
        }

        public void Stop()
        {
            if (!IsRunning)
                return;

            IsRunning = false;

            // Cancelling the token wakes workers blocked in Take and ends the collector loop. Any
            // candidate a worker had taken but not yet evaluated is put back into the raw buffer.
            _cancellationSource.Cancel();

            try
            {
                // Waits on every task until all of them have completed. Only cancellation errors
                // are swallowed, so any other fault in a task is rethrown from Stop.
                while (_tasks.Any(t => !t.IsCompleted))
                {
                    foreach (Task task in _tasks)
                    {
                        if (!task.IsCompleted)
                            try
                            {
                                task.Wait();
                            }
                            catch (AggregateException ex) when (ex.Flatten().InnerExceptions.All(e => e is OperationCanceledException))
                            {
                            }
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }

            _tasks.Clear();
        }

        public List<T> GetReadySolutions()
        {
            lock (_resultLock)
            {
                // Returns clones made while the lock is held, so the caller gets a snapshot that
                // later sorting and trimming cannot change.
                return _preparedSolutions.Select(r => r.Clone(true) as T).ToList();
            }
        }

        /// <summary>
        /// Moves every buffered item into new collections in the same order, so they can be used
        /// after the old token has been cancelled.
        /// </summary>
        public void RestartBuffers()
        {
            var rawSolutions = new BlockingCollection<T>();

            while (_rawSolutions.Count > 0)
            {
                rawSolutions.Add(_rawSolutions.Take());
            }

            _rawSolutions = rawSolutions;

            var evaluatedSolutions = new BlockingCollection<T>();

            while (_evaluatedSolutions.Count > 0)
            {
                evaluatedSolutions.Add(_evaluatedSolutions.Take());
            }

            _evaluatedSolutions = evaluatedSolutions;
        }
        /// <summary>
        /// Single consumer that restores Id order. It waits for Id _lastProcessedIndex + 1, skips
        /// Ids that failed, and puts back any other Id. After each accepted Id it queues a new
        /// candidate and sends a progress snapshot with previews of the kept points.
        /// </summary>
        public Task CollectSolutionsAsync(CancellationToken cancellationToken, IProgress<PointSolverProgress> progress)
        {
            return Task.Run(() =>
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    int next = 0;
                    lock (_counterLock)
                    {
                        // The next Id that must be accepted. Acceptance is strictly sequential, so
                        // one slow evaluation holds back all results with higher Ids.
                        next = _lastProcessedIndex + 1;
                        // An id whose evaluation failed never arrives, so it is skipped here to
                        // keep the in-order wait from stalling, and a new candidate takes its place.
                        if (_invalidSolutionIndices.Contains(next))
                        {
                            _lastProcessedIndex = next;
                            EnqueueNextSolution();
                            continue;
                        }
                    }

                    try
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        // Not waiting in Take here: an id that fails meanwhile must be seen above.
                        if (_evaluatedSolutions.Count < 1) continue;

                        // Only the collector takes from this buffer, so the Count check above
                        // guarantees that this Take finds an item.
                        T evaluatedSolution = _evaluatedSolutions.Take(cancellationToken);

                        if (evaluatedSolution.Id == next)
                        {
                            _lastProcessedIndex = evaluatedSolution.Id;
                            MoveToAcceptedResults(evaluatedSolution);

                            // Each accepted Id queues exactly one replacement, so the number of
                            // candidates in flight stays the same.
                            EnqueueNextSolution();

                            var solverProgress = new PointSolverProgress();
                            lock (_counterLock)
                            {
                                // ResultCount holds the number of evaluated items still waiting in
                                // the buffer, not the size of the kept population.
                                solverProgress.ResultCount = _evaluatedSolutions.Count;
                                solverProgress.EnqueuedWaiting = _rawSolutions.Count;
                                solverProgress.ProcessedCount = _processedCount;
                                solverProgress.EnqueuedTotal = _enqueuedTotal;
                                solverProgress.Report = _report.ToString();
                            }

                            solverProgress.Previews = GeneratePreviews(out var origins);
                            solverProgress.Origins = origins;

                            progress.Report(solverProgress);
                        }
                        else
                        {
                            // An item that is out of order goes to the back of the queue. For
                            // example, if Id 5 is expected and Id 6 is taken, Id 6 is re-added and
                            // the loop runs again.
                            _evaluatedSolutions.Add(evaluatedSolution);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }
                    catch (Exception)
                    {
                        // Any other failure while accepting a result only increments the invalid
                        // counter, and the loop continues.
                        lock (_counterLock)
                        {
                            _invalidResultsCount++;
                        }

                    }
                }
            }, cancellationToken);
        }

        /// <summary>
        /// Worker loop: take a raw candidate, evaluate it, and pass it to the evaluated buffer. The
        /// Take call sits outside the try, so cancellation while waiting ends the task as
        /// cancelled.
        /// </summary>
        public Task ProcessSolutionsAsync(CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    var evaluationResult = _rawSolutions.Take(cancellationToken);

                    try
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        evaluationResult.Evaluate();

                        _evaluatedSolutions.Add(evaluationResult);

                        lock (_counterLock)
                        {
                            _processedCount++;
                            _report.AppendLine($"ID={evaluationResult.Id}: Just evaluated: {string.Join("", evaluationResult.Genes.Take(3).Select(g => g.RealValue))}");

                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // A candidate taken just before cancellation goes back to the raw buffer,
                        // so a resumed Run evaluates it instead of losing its Id.
                        _rawSolutions.Add(evaluationResult);
                        break;
                    }
                    catch (Exception)
                    {
                        lock (_counterLock)
                        {
                            // Recording the Id lets the collector step past it. Otherwise the
                            // strict in-order wait would stall on an Id that never arrives.
                            _invalidSolutionIndices.Add(evaluationResult.Id);
                            _invalidResultsCount++;
                        }

                    }
                }
            }, cancellationToken);
        }

        /// <summary>
        /// Adds a valid result to the kept population and recomputes the ranking metrics for all
        /// members. The members are then sorted and the population is cut back to ResultSize.
        /// </summary>
        private void MoveToAcceptedResults(T product)
        {
            // A null or invalid result is counted and dropped, but the caller has already advanced
            // the expected Id and still queues a replacement.
            if (product == null || !product.IsValidSolution)
            {
                lock (_counterLock)
                {
                    _invalidResultsCount++;
                }
                //skip not valid results
                return;
            }

            lock (_resultLock)
            {
                _preparedSolutions.Add(product);

                // Ranks are cleared for every member, because dominance counts depend on the whole
                // population and adding one member changes them.
                for (int i = 0; i < _preparedSolutions.Count; i++)
                {
                    _preparedSolutions[i].ResetPopulationRank();
                }
                // The report lines are written only for point chromosomes; other chromosome types
                // are kept without them.
                var c = (product as PointSolverChromosome_Async);
                if (c != null)
                    lock (_counterLock)
                    {
                        _report.AppendLine($"ID={c.Id}: Just added genes: {c.Genes[0].RealValue}{c.Genes[1].RealValue}{c.Genes[2].RealValue}");
                        _report.AppendLine($"ID={c.Id}: Just added genes by name: {c.GeneByName("X").RealValue}{c.GeneByName("Y").RealValue}{c.GeneByName("Z").RealValue}");

                        _report.AppendLine($"ID={c.Id}: Just ADDED: {c.Solution.X}{c.Solution.Y}{c.Solution.Z}");
                    }

                // All metrics are recomputed before the sort, so the ordering used by Sort sees
                // current values for every member.
                CalculateStrengthAndRawFitness();
                CalculateGeneticDiversity();
                CalculateObjectivesDiversity();

                _preparedSolutions.Sort();

                // With ResultSize 50, adding a 51st member drops the one that sorts last, which
                // may be the member just added.
                _preparedSolutions = _preparedSolutions.Take(ResultSize).ToList();
            }
        }

        /// <summary>
        /// Collects the solution points and origin strings of the kept point chromosomes, index for
        /// index. Members of other chromosome types add nothing to the previews.
        /// </summary>
        List<Point> GeneratePreviews(out List<string> origins)
        {
            var pointCopies = new List<Point>();
            origins = new List<string>();

            lock (_resultLock)
            {
                for (int i = 0; i < _preparedSolutions.Count; i++)
                {
                    if (_preparedSolutions[i] is PointSolverChromosome_Async)
                    {
                        var c = (_preparedSolutions[i] as PointSolverChromosome_Async);
                        pointCopies.Add(c.Solution);
                        origins.Add(c.Origin);
                    }
                }
            }

            return pointCopies;
        }

        /// <summary>
        /// The order of the members must match the modulo-3 cycle: 0 is Random, 1 is Mutation, 2 is
        /// Crossover.
        /// </summary>
        private enum GenerationAlgorithm { Random, Mutation, Crossover }
        private void EnqueueNextSolution()
        {
            // The first FirstRandomCount products, and every product while no valid one is kept,
            // are random, whatever the cycle says, so tournaments have a population to draw from.
            GenerationAlgorithm type = (GenerationAlgorithm)(_enqueueAlgorithm++ % 3);

            T product = null;

            // The cycle counter advances even when random creation is forced. For example, once
            // 100 random candidates have been made, the counter is 100, and 100 % 3 = 1 makes the
            // next candidate a mutation.
            if (_enqueuedTotal < FirstRandomCount || type == GenerationAlgorithm.Random || _preparedSolutions.Count == 0)
            {
                lock (_rngLock)
                {
                    // Ids are taken from the counter inside _rngLock, so concurrent callers never
                    // receive the same Id.
                    int id = _enqueuedTotal++;
                    product = (T)_chromosomePrototype.Clone(false);
                    product.MakeRandom(_rng.NextRandomInteger());
                    product.Id = id;

                    product.Origin = $"O={id}";
                    product.OriginData = new ChromosomeOriginData(new int[] { }, "Random");
                }
            }
            else if (type == GenerationAlgorithm.Mutation)
            {
                // The parent is chosen outside _rngLock. TournamentSelection takes _resultLock and
                // then _rngLock itself, so the two locks are always taken in the same order.
                T chr1 = TournamentSelection(MutationTournamentSize);

                lock (_rngLock)
                {
                    // The mutation rate shrinks with every mutation, so later offspring move less
                    // far from their parents.
                    MutationRate *= MutationRateProgressionExponent;

                    int id = _enqueuedTotal++;

                    product = (T)chr1.Mutate(MutationProbability, MutationRate, _rng.NextRandomInteger());
                    product.Id = id;

                    // The origin is extended rather than replaced, so it records the line of
                    // descent, ending with this candidate's Id.
                    product.Origin += $"->M={id}";
                    product.OriginData = new ChromosomeOriginData(new int[] { chr1.Id }, "Mutation");
                }
            }
            else if (type == GenerationAlgorithm.Crossover)
            {
                T chr1 = TournamentSelection(CrossoverTournamentSize);
                T chr2 = TournamentSelection(CrossoverTournamentSize);
                (T child1, T child2) children = (default(T), default(T));

                lock (_rngLock)
                {
                    // The distribution index grows with every crossover, so later children stay
                    // closer to their parents.
                    CrossoverDistributionIndex *= CrossoverDistributionProgressionExponent;

                    // Both children receive consecutive Ids, for example 120 and 121.
                    int id1 = _enqueuedTotal++;
                    int id2 = _enqueuedTotal++;

                    var children_raw = (chr1.SimulatedBinaryCrossover(chr2, CrossoverProbability, CrossoverDistributionIndex, _rng.NextRandomInteger(), uMax: 0.65));
                    children = ((T)children_raw.Item1, (T)children_raw.Item2);

                    children.child1.Id = id1;
                    children.child1.Origin += $"->X({chr2.Id})={id1}";
                    children.child1.OriginData = new ChromosomeOriginData(new int[] { chr1.Id, chr2.Id }, "Crossover-A");

                    children.child2.Id = id2;
                    children.child2.Origin += $"->X({chr2.Id})={id2}";
                    children.child2.OriginData = new ChromosomeOriginData(new int[] { chr1.Id, chr2.Id }, "Crossover-B");
                }

                // child1 is added first and has the lower Id, so both children reach the raw
                // buffer in Id order.
                product = children.child2;
                _rawSolutions.Add(children.child1);
            }

            if (product != null)
                _rawSolutions.Add(product);
        }

        /// <summary>
        /// Draws distinct members of the kept population at random and returns the one that sorts
        /// first under the chromosome ordering. This is the same ordering that decides which
        /// members survive the cut to ResultSize.
        /// </summary>
        public T TournamentSelection(int numberOfParticipants)
        {

            lock (_resultLock)
            {
                lock (_rngLock)
                {
                    //get number of results available
                    var maxCount = _preparedSolutions.Count;

                    // The requested size is passed to Constrain with the bounds 1 and the number
                    // of kept members before any member is drawn.
                    _rng.Constrain(ref numberOfParticipants, 1, maxCount);

                    //makeParticipants
                    var participants = new List<T>();
                    // Each drawn index is removed, so the same member cannot be drawn twice in one
                    // tournament.
                    var availableIndices = Enumerable.Range(0, maxCount).ToList();
                    for (int i = 0; i < numberOfParticipants; i++)
                    {
                        int indexIndex = _rng.NextRandomInteger(0, availableIndices.Count - 1);
                        participants.Add(_preparedSolutions[availableIndices[indexIndex]]);

                        availableIndices.RemoveAt(indexIndex);
                    }


                    participants.Sort();
                    return participants[0];
                }
            }
        }


        /// <summary>
        /// Splits the kept population into successive non-dominated fronts. Front 0 holds every
        /// member that no other member dominates. Each following front holds the members whose
        /// dominators all lie in earlier fronts.
        /// </summary>
        public List<List<T>> GetFrontsFastNonDominatedSort()
        {
            var population = new List<T>(_preparedSolutions);
            int size = population.Count;

            // Prepare lists for each product ranks
            var fronts = new List<List<T>>();

            // Get the best product front

            var firstFront = new List<T>();

            for (int productIndex_p = 0; productIndex_p < size; productIndex_p++)
            {
                T productP = population[productIndex_p];

                productP.ResetPopulationRank();

                for (int productIndex_q = 0; productIndex_q < size; productIndex_q++)
                {
                    if (productIndex_p != productIndex_q)
                    {
                        T productQ = population[productIndex_q];

                        if (productP.Dominates(productQ))
                        {
                            productP.DominatedIndices.Add(productIndex_q);
                        }
                        else if (productQ.Dominates(productP))
                            productP.DominatedByCount++;
                    }
                }

                // For example, if A dominates B and B dominates C, only A has a count of 0, so A
                // goes to front 0, B to front 1 and C to front 2.
                if (productP.DominatedByCount == 0)
                {
                    productP.Rank = 0;
                    firstFront.Add(productP);
                }
            }

            fronts.Add(firstFront);
            //Generate next fronts

            int i = 0;
            // Taking a front away lowers the dominated-by counts of the members it dominates. A
            // member whose count reaches 0 goes into the next front.
            while (fronts[i].Count > 0)
            {
                List<T> nextFront = new List<T>();

                foreach (T productP in fronts[i])
                {
                    foreach (int index_q in productP.DominatedIndices)
                    {
                        T productQ = population[index_q];

                        productQ.DominatedByCount--;

                        if (productQ.DominatedByCount == 0)
                        {
                            productQ.Rank = i + 1;
                            nextFront.Add(productQ);
                        }
                    }
                }
                fronts.Add(nextFront);
                i++;
            }

            // The loop ends only after it has built an empty front, which is removed here. An
            // empty population therefore yields an empty list.
            fronts.RemoveAt(fronts.Count - 1);

            return fronts;
        }

        /// <summary>
        /// Adds a normalized score for each objective to every member. It then sets Strength to the
        /// number of other members the member dominates, and RawFitness to the sum of the strengths
        /// of the members it dominates.
        /// </summary>
        public void CalculateStrengthAndRawFitness()
        {
            var population = new List<T>(_preparedSolutions);

            if (population.Count < 1)
                return;

            List<Double>[] objectives = new List<double>[_chromosomePrototype.Objectives.Length];
            for (int i = 0; i < _chromosomePrototype.Objectives.Length; i++)
            {
                objectives[i] = new List<double>();
                foreach (T product in population)
                    objectives[i].Add(product.Objectives[i].Value);
            }

            for (int i = 0; i < _chromosomePrototype.Objectives.Length; i++)
            {
                // The interval is built from all members' values for this objective, and each
                // member's value is turned into a ratio within it.
                NextDesignerMathematics.Data.Interval1D measurements = new NextDesignerMathematics.Data.Interval1D(objectives[i]);

                foreach (T product in population)
                {
                    product.NormalizedFitness += measurements.GetRatio(product.Objectives[i].Value);
                }
            }

            //you check who your are dominated by and count
            for (int productIndex_p = 0; productIndex_p < population.Count; productIndex_p++)
            {
                // Despite the comment above, this counts the members that this product dominates,
                // not the members that dominate it.
                int strength = 0;
                for (int productIndex_q = 0; productIndex_q < population.Count; productIndex_q++)
                {
                    if (productIndex_p != productIndex_q && population[productIndex_p].Dominates(population[productIndex_q]))
                    {
                        strength++;
                    }
                }

                population[productIndex_p].Strength = strength;
            }

            //you add the strength of the products that you dominate
            for (int productIndex_p = 0; productIndex_p < population.Count; productIndex_p++)
            {
                // For example, if A dominates B and C, and B dominates C, then the strengths are
                // A=2, B=1, C=0. The raw fitness of A is 1 + 0 = 1, and B and C get 0.
                double rawFitness = 0;
                for (int productIndex_q = 0; productIndex_q < population.Count; productIndex_q++)
                {
                    if (productIndex_p != productIndex_q && population[productIndex_p].Dominates(population[productIndex_q]))
                    {
                        rawFitness += population[productIndex_q].Strength;
                    }
                }

                population[productIndex_p].RawFitness = rawFitness;
            }
        }

        /// <summary>
        /// Sets each member's ObjectivesDiversity to its mean objective distance to all other
        /// members.
        /// </summary>
        public void CalculateObjectivesDiversity()
        {
            List<T> population = new List<T>(_preparedSolutions);

            for (int indexP = 0; indexP < population.Count; indexP++)
            {
                T productP = population[indexP];
                productP.ObjectivesDiversity = 0;

                for (int indexQ = 0; indexQ < population.Count; indexQ++)
                {

                    if (indexP != indexQ)
                    {
                        T productQ = population[indexQ];
                        productP.ObjectivesDiversity += productP.GetObjectivesDistance(productQ);
                    }
                }

                productP.ObjectivesDiversity /= (population.Count - 1);
            }
        }

        /// <summary>
        /// Sets each member's GeneticDiversity to its mean gene distance to all other members.
        /// </summary>
        public void CalculateGeneticDiversity()
        {
            List<T> population = new List<T>(_preparedSolutions);

            for (int indexP = 0; indexP < population.Count; indexP++)
            {
                T productP = population[indexP];
                productP.GeneticDiversity = 0;

                for (int indexQ = 0; indexQ < population.Count; indexQ++)
                {

                    if (indexP != indexQ)
                    {
                        T productQ = population[indexQ];
                        productP.GeneticDiversity += productP.GetGeneticDistance(productQ);
                    }
                }

                productP.GeneticDiversity /= (population.Count - 1);
            }
        }
    }
}
