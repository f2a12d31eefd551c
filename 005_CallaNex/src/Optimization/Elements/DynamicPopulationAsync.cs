/*
 * Runs an asynchronous steady-state evolutionary search over chromosomes of type T. Run starts
 * several worker tasks and one collector task. Workers take candidates from _unevaluatedSolutions,
 * reject near-duplicates by genetic distance, evaluate the rest and put them in
 * _evaluatedSolutions; for the site-solver chromosome type they also optimize floor counts of
 * clones taken from _buildingHeightOptimizationQueue. The collector accepts height-optimized
 * results first and evaluated ones strictly in Id order, merges them into the ranked, size-capped
 * _preparedSolutions pool, enqueues one new candidate per acceptance and reports a progress
 * snapshot. EnqueueNextSolution rotates random, mutation and crossover generation, with parents
 * chosen by tournament from the pool; _counterLock, _resultLock and _rngLock guard the counters,
 * the pool and the id/RNG draws.
 */
using NextDesignerElements;
using CallaNex.Config;
using CallaNex.Config.Settings;
using CallaNex.Optimization.Main;
using CallaNex.Settings;
using CallaNex.Settings.Enums;
using CallaNex.Solvers.Experimental;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using NextDesignerMathematics.Data;
using NextDesignerMathematics;
using System.Threading;
namespace CallaNex.Optimization.Elements
{
    /// <summary>
    /// Preview, solution-data, Guid and height-optimization output is produced only when T is
    /// SolutionChromosome_SiteSolver_Async; for other T the pool still fills and is ranked, but
    /// those outputs stay empty.
    /// </summary>
    public class DynamicPopulationAsync<T> where T : ChromosomeBase
    {
        
        /// <summary>
        /// Accepted pool, guarded by _resultLock. After each acceptance it is re-scored, sorted and
        /// cut to PopulationSize, so index 0 is the best by T's ordering; tournaments draw parents
        /// from it.
        /// </summary>
        private List<T> _preparedSolutions { get; set; } = new List<T>();
        /// <summary>
        /// Rejected chromosomes, moved here one per collector pass from _invalidSolutionsQueue;
        /// GetInvalidChromosomes stamps them with rank -1.
        /// </summary>
        private List<T> _invalidSolutions { get; set; } = new List<T>();
        /// <summary>
        /// Holds the worker tasks plus the collector task; Run builds a new list each time and Stop
        /// waits on its members.
        /// </summary>
        private List<Task> _tasks = new List<Task>();
        /// <summary>
        /// Serializes RNG draws together with the increment of _enqueuedTotal, so every new
        /// chromosome gets a unique id and ids are handed out consecutively.
        /// </summary>
        private object _rngLock = new object();
        /// <summary>
        /// Guards the progress counters and _invalidSolutionIndices; the collector reads all
        /// counters under it to build one consistent snapshot.
        /// </summary>
        private object _counterLock = new object();

        private OptimizationUtility _rng;
        /// <summary>
        /// Next id to hand out, and thus the number of chromosomes created so far; a crossover step
        /// raises it by two. Compared with FirstSize and PopulationSize when choosing what to
        /// enqueue.
        /// </summary>
        private int _enqueuedTotal;
        /// <summary>
        /// Number of height-optimization clones enqueued; EnqueueNextSolution compares it with a
        /// target derived from _enqueuedTotal.
        /// </summary>
        private int _enqueuedHeightOptimizations;
        private int _doneHeightOptimizations;
        /// <summary>
        /// Counts successful evaluations and successful height optimizations alike.
        /// </summary>
        private int _processedCount;
        /// <summary>
        /// Counts null or invalid results, worker failures, near-duplicates and identical results
        /// discarded or replaced in the pool.
        /// </summary>
        private int _invalidResultsCount;

        /// <summary>
        /// Rotation counter; taken modulo 3 and cast to GenerationAlgorithm on each
        /// EnqueueNextSolution call.
        /// </summary>
        private int _enqueueAlgorithm;

        private bool ConsiderEmptySpacesInSimilarityCalculation;

        double ClusteringSimilarityThreshold = 0.90;
        double IdentitySimilarityThreshold = 0.999;

        /// <summary>
        /// Guards _preparedSolutions, _invalidSolutions and additions to _invalidSolutionsQueue.
        /// TournamentSelection takes it before _rngLock, and the progress snapshot takes it inside
        /// _counterLock.
        /// </summary>
        object _resultLock = new object();

        private CancellationToken _cancellationToken;
        private T _chromosomePrototype;
        /// <summary>
        /// Id of the last chromosome the collector accepted or skipped; starting at -1 makes id 0
        /// the first one expected.
        /// </summary>
        private int _lastProcessedIndex = -1;
        /// <summary>
        /// Clones of pool members waiting for OptimizeBuildingFloorCount; workers take from it
        /// before any other work.
        /// </summary>
        private BlockingCollection<T> _buildingHeightOptimizationQueue = new BlockingCollection<T>();
        /// <summary>
        /// Height-optimized clones waiting for the collector, which accepts them without the
        /// Id-order check.
        /// </summary>
        private BlockingCollection<T> _heightOptimizedDone = new BlockingCollection<T>();
        /// <summary>
        /// Candidates created by EnqueueNextSolution and not yet taken by a worker.
        /// </summary>
        private BlockingCollection<T> _unevaluatedSolutions = new BlockingCollection<T>();
        /// <summary>
        /// Evaluated candidates waiting for acceptance; the collector takes from it and puts back
        /// any whose Id is not the next one expected.
        /// </summary>
        private BlockingCollection<T> _evaluatedSolutions = new BlockingCollection<T>();
        /// <summary>
        /// Chromosomes rejected by workers or by MoveToAcceptedResults, waiting to be moved into
        /// _invalidSolutions.
        /// </summary>
        private BlockingCollection<T> _invalidSolutionsQueue = new BlockingCollection<T>();
        /// <summary>
        /// Run may swap in a caller's source, and replaces this one with a fresh source when it is
        /// found already canceled.
        /// </summary>
        private CancellationTokenSource _cancellationSource = new CancellationTokenSource();
        public bool IsRunning { get; private set; } = false;
        /// <summary>
        /// Ids of candidates that failed in a worker; without them the in-order collector would
        /// wait for an id that never reaches _evaluatedSolutions.
        /// </summary>
        private List<int> _invalidSolutionIndices = new List<int>();
        public OptimizationSettings OptimizationSettings { get; private set; }

        /// <summary>
        /// Only prepares state; no candidates are created and no task starts until Run.
        /// </summary>
        public DynamicPopulationAsync(T chromosomePrototype, OptimizationSettings settings)
        {
            // SaveSolutionData later writes _rng.Seed into each solution's data, so results record
            // the seed that produced them.
            _rng = new OptimizationUtility((int)settings.Seed);
            // The prototype is the template for every random chromosome and supplies the objective
            // count to CalculateStrengthAndRawFitness; resetting objectives and rank keeps stale
            // scores out of those clones.
            _chromosomePrototype = (T)chromosomePrototype.Clone(false);
            _chromosomePrototype.ResetObjectives();
            _chromosomePrototype.ResetPopulationRank();

            OptimizationSettings = settings.CloneOptimizationSettings();

            _unevaluatedSolutions = new BlockingCollection<T>();
            _evaluatedSolutions = new BlockingCollection<T>();
            _buildingHeightOptimizationQueue = new BlockingCollection<T>();
            _heightOptimizedDone = new BlockingCollection<T>();
            _invalidSolutionsQueue = new BlockingCollection<T>();
            _preparedSolutions = new List<T>();

            // Ids start at 0, matching the collector's first expected id of _lastProcessedIndex +
            // 1.
            _enqueuedTotal = 0;
            _lastProcessedIndex = -1;
        }
        /// <summary>
        /// Starts the pipeline and returns without waiting; a second call while running does
        /// nothing. Results arrive only through progress reports and the public getters.
        /// </summary>
        public void Run(IProgress<OptimizationProgress> progress, int degreeOfParallelism = -1, CancellationTokenSource cancellationTokenSource = null)
        {
            if (IsRunning) return;

            if (cancellationTokenSource != null) _cancellationSource = cancellationTokenSource;
            _cancellationToken = _cancellationSource.Token;
            IsRunning = true;

            _tasks = new List<Task>();

            // Keeps two processors free. On 8 processors, -1, 0 or 10 all become 6 and 4 stays 4;
            // on 2 processors Max(0, 1) gives 1 worker.
            if (degreeOfParallelism < 1 || degreeOfParallelism > Environment.ProcessorCount - 2)
                degreeOfParallelism = Math.Max(Environment.ProcessorCount - 2, 1);

            // After Stop the source is canceled, so a restart must rebuild the buffers and make a
            // fresh source, or the new tasks would exit on their first loop check.
            if (_cancellationToken.IsCancellationRequested)
            {
                RestartBuffers();

                // A caller-supplied source that is already canceled makes Run throw
                // OperationCanceledException here, before any task starts.
                cancellationTokenSource?.Token.ThrowIfCancellationRequested();

                _cancellationSource.Dispose();
                _cancellationSource = new CancellationTokenSource();
                _cancellationToken = _cancellationSource.Token;
            }

            // Seeds at least one candidate per worker; a crossover step adds two, so the queue can
            // end one above the degree.
            while (_unevaluatedSolutions.Count < degreeOfParallelism)
            {
                EnqueueNextSolution();
            }

            var threadCount = Process.GetCurrentProcess().Threads.Count;
            // Every worker runs the same loop; acceptance stays single-threaded because only one
            // collector is added after them.
            for (int i = 0; i < degreeOfParallelism; i++)
            {
                _tasks.Add(ProcessSolutionsAsync(_cancellationToken));
            }
            _tasks.Add(CollectSolutionsAsync(_cancellationToken, progress));
        }
        /// <summary>
        /// Cancels the shared token and blocks until all tasks have finished; tasks leave their
        /// loops at the next cancellation check or canceled Take.
        /// </summary>
        public void Stop()
        {
            if (!IsRunning) return;

            IsRunning = false;
            _cancellationSource.Cancel();

            try
            {
                // Repeats until every task reports completion, re-waiting any that were still
                // running during the previous pass.
                while (_tasks.Any(t => !t.IsCompleted))
                {
                    foreach (var task in _tasks)
                    {
                        if (!task.IsCompleted && !task.IsCanceled)
                        {
                            task.Wait();
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Both catch blocks return before _tasks.Clear; Run replaces the list anyway on
                // its next start.
                return;
            }
            catch (AggregateException ex)
            {
                var results = ex.Flatten().InnerExceptions
                                .All(x => x.InnerException is OperationCanceledException);
                return;
            }
            _tasks.Clear();
        }
        /// <summary>
        /// Stamps every pool member's MergedSolution data with its id, origin, 1-based rank,
        /// objectives and display flag, then returns the live pool list, not a copy; callers here
        /// read it while holding _resultLock.
        /// </summary>
        public List<T> GetReadySolutions()
        {
            lock (_resultLock)
            {
                List<T> prepared = new List<T>();

                bool[] displayFlags = GenerateDisplayFlags(_preparedSolutions);

                for (int i = 0; i < _preparedSolutions.Count; i++)
                {
                    if (_preparedSolutions[i] is SolutionChromosome_SiteSolver_Async sln)
                    {
                        var solution = sln.MergedSolution;
                        // The pool is kept sorted, so position i gives rank i + 1: the best member
                        // gets rank 1. Only the local reference is passed by ref; the writes land
                        // in the shared Data dictionary.
                        SaveSolutionData(ref solution, sln.Id, sln.Origin, i + 1, sln.Objectives, displayFlags[i]);
                    }
                }

                return _preparedSolutions;
            }
        }
        /// <summary>
        /// Same stamping as GetReadySolutions but with rank -1 and display false, marking these as
        /// rejected; returns the live list.
        /// </summary>
        private List<T> GetInvalidChromosomes()
        {
            lock (_resultLock)
            {
                List<T> invalid = new List<T>();

                for (int i = 0; i < _invalidSolutions.Count; i++)
                {
                    if (_invalidSolutions[i] is SolutionChromosome_SiteSolver_Async sln)
                    {
                        var solution = sln.MergedSolution;
                        SaveSolutionData(ref solution, sln.Id, sln.Origin, -1, sln.Objectives, false);
                    }
                }

                return _invalidSolutions;
            }
        }
        /// <summary>
        /// Locking _resultLock again inside GetInvalidChromosomes is allowed because C# lock is
        /// re-entrant for the thread that already holds it.
        /// </summary>
        public List<Solution> GetInvalidSolutions()
        {
            var invalidSolutions = new List<Solution>();
            lock (_resultLock)
            {
                var invalidChromosomes = GetInvalidChromosomes();
                for (int i = 0; i < invalidChromosomes.Count; i++)
                {
                    if (invalidChromosomes[i] is SolutionChromosome_SiteSolver_Async sln)
                    {
                        invalidSolutions.Add(sln.MergedSolution);
                    }
                }
            }
            return invalidSolutions;
        }
        /// <summary>
        /// Rebuilds all buffers, in case of an app exception/restart.
        /// </summary>
        public void RestartBuffers()
        {
            var invalidSolutionsBuffer = new BlockingCollection<T>();
            // Take on a non-empty collection returns at once, and the Count check stops before
            // Take would block on an empty one.
            while (_invalidSolutionsQueue.Count > 0)
            {
                invalidSolutionsBuffer.Add(_invalidSolutionsQueue.Take());
            }
            _invalidSolutionsQueue = invalidSolutionsBuffer;

            var buildingHeightOptimizationBuffer = new BlockingCollection<T>();
            while (_buildingHeightOptimizationQueue.Count > 0)
            {
                buildingHeightOptimizationBuffer.Add(_buildingHeightOptimizationQueue.Take());
            }
            _buildingHeightOptimizationQueue = buildingHeightOptimizationBuffer;

            var heightOptimizedDoneBuffer = new BlockingCollection<T>();
            while (_heightOptimizedDone.Count > 0)
            {
                heightOptimizedDoneBuffer.Add(_heightOptimizedDone.Take());
            }
            _heightOptimizedDone = heightOptimizedDoneBuffer;

            var unevaluatedSolutionsBuffer = new BlockingCollection<T>();
            while (_unevaluatedSolutions.Count > 0)
            {
                unevaluatedSolutionsBuffer.Add(_unevaluatedSolutions.Take());
            }
            _unevaluatedSolutions = unevaluatedSolutionsBuffer;

            var evaluatedSolutionsBuffer = new BlockingCollection<T>();
            while (_evaluatedSolutions.Count > 0)
            {
                evaluatedSolutionsBuffer.Add(_evaluatedSolutions.Take());
            }
            _evaluatedSolutions = evaluatedSolutionsBuffer;
        }
        /// <summary>
        /// Single collector loop. Each pass either accepts one height-optimized result, or moves
        /// one invalid item and tries to accept the next evaluated result by id; when nothing is
        /// ready it goes round again at once.
        /// </summary>
        public Task CollectSolutionsAsync(CancellationToken cancellationToken, IProgress<OptimizationProgress> progress)
        {
            return Task.Run(() => {
                while (!cancellationToken.IsCancellationRequested)
                {

                    // Height-optimized results take priority and skip the Id-order check.
                    if (_heightOptimizedDone.Count > 0)
                    {
                        // Each acceptance is followed by exactly one new candidate, which keeps
                        // the number of chromosomes in flight roughly steady.
                        MoveToAcceptedResults(_heightOptimizedDone.Take(cancellationToken));
                        EnqueueNextSolution();

                        OptimizationProgress prog = new OptimizationProgress();

                        // Counters are read under _counterLock so they agree with each other;
                        // GetCurrentGuids takes _resultLock inside it, the same order a failing
                        // worker uses.
                        lock (_counterLock)
                        {
                            prog.ResultCount = _evaluatedSolutions.Count;
                            prog.EnqueuedWaiting = _unevaluatedSolutions.Count;
                            prog.ProcessedCount = _processedCount;
                            prog.EnqueuedTotal = _enqueuedTotal;
                            prog.InvalidCount = _invalidResultsCount;
                            prog.HeightOptimizedEnqueued = _enqueuedHeightOptimizations;
                            prog.HeightOptimizedDone = _doneHeightOptimizations;

                            // GetCurrentGuids goes through GetReadySolutions, so building the
                            // snapshot also re-stamps every pool member's solution data.
                            prog.SolutionsGuids = GetCurrentGuids();
                        }

                        // These calls take _resultLock after _counterLock is released, so the
                        // lists can reflect a slightly newer pool than the counters.
                        prog.Solutions = GetCurrentSolutions();
                        prog.InvalidSolutions = GetInvalidSolutions();
                        prog.SolutionPreviews = GeneratePreviews();

                        // Called on the collector's own thread; what happens next depends on the
                        // IProgress implementation the caller passed.
                        progress.Report(prog);
                    }
                    else
                    {
                        // Only one invalid item moves per pass, so a burst of failures drains over
                        // several passes.
                        if (_invalidSolutionsQueue.Count > 0)
                        {
                            lock (_resultLock)
                            {
                                _invalidSolutions.Add(_invalidSolutionsQueue.Take(cancellationToken));
                            }
                        }

                        int thisIndex = 0;

                        lock (_counterLock)
                        {
                            // The expected id is one past the cursor; ids are consecutive, so each
                            // id is either accepted, skipped as invalid, or awaited.
                            thisIndex = _lastProcessedIndex + 1;

                            // The next expected Id belongs to a failed candidate, so it is skipped
                            // by advancing the cursor, and a new candidate takes its place.
                            if (_invalidSolutionIndices.Contains(thisIndex))
                            {
                                _lastProcessedIndex = thisIndex;
                                // The replacement candidate keeps the in-flight count steady, just
                                // as an accepted result would.
                                EnqueueNextSolution();
                                continue;
                            }
                        }
                        try
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            // Nothing evaluated yet; the next pass checks the height and invalid
                            // queues first.
                            if (_evaluatedSolutions.Count < 1) continue;

                            var candidateSolution = _evaluatedSolutions.Take(cancellationToken);

                            // Example: cursor at 4, with ids 6 then 5 in the queue; 6 fails the
                            // check and goes back to the tail, then 5 matches on a later pass. The
                            // pool therefore grows in id order, not in finish order.
                            if (candidateSolution.Id == thisIndex)
                            {
                                // Only this task writes the cursor on this path, so no lock is
                                // taken for it here.
                                _lastProcessedIndex = candidateSolution.Id;
                                MoveToAcceptedResults(candidateSolution);

                                EnqueueNextSolution();

                                OptimizationProgress progress_result = new OptimizationProgress();

                                lock (_counterLock)
                                {
                                    progress_result.ResultCount = _evaluatedSolutions.Count;
                                    progress_result.EnqueuedWaiting = _unevaluatedSolutions.Count;
                                    progress_result.ProcessedCount = _processedCount;
                                    progress_result.EnqueuedTotal = _enqueuedTotal;
                                    progress_result.InvalidCount = _invalidResultsCount;
                                    progress_result.HeightOptimizedEnqueued = _enqueuedHeightOptimizations;
                                    progress_result.HeightOptimizedDone = _doneHeightOptimizations;

                                    progress_result.SolutionsGuids = GetCurrentGuids();
                                }

                                progress_result.Solutions = GetCurrentSolutions();

                                progress_result.InvalidSolutions = GetInvalidSolutions();

                                progress_result.SolutionPreviews = GeneratePreviews();

                                progress.Report(progress_result);
                            }
                            else
                            {
                                // Re-added at the tail; the collector keeps cycling the queue
                                // until the expected id comes round.
                                _evaluatedSolutions.Add(candidateSolution);
                            }
                        }
                        catch (OperationCanceledException ex) { break; }
                        // Any other failure drops only this pass; the collector goes on.
                        catch (Exception ex) { }
                    }
                }
            }, cancellationToken);
        }
        /// <summary>
        /// Worker loop. Height work comes first, but only for the site-solver type; otherwise it
        /// takes one candidate, rejects it if it is too close to a pooled member, evaluates it and
        /// hands it to the collector.
        /// </summary>
        public Task ProcessSolutionsAsync(CancellationToken cancellationToken)
        {
            return Task.Run(() => {
                while (!cancellationToken.IsCancellationRequested)
                {
                    if (_buildingHeightOptimizationQueue.Count > 0 && typeof(T) == typeof(SolutionChromosome_SiteSolver_Async))
                    {
                        // Another worker may empty the queue between the Count check and Take, in
                        // which case Take waits for an item or for cancellation.
                        var candidateSolution = _buildingHeightOptimizationQueue.Take(cancellationToken) as SolutionChromosome_SiteSolver_Async;
                        try
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            // On success the clone goes to _heightOptimizedDone and counts as both
                            // processed and height-optimized.
                            candidateSolution.OptimizeBuildingFloorCount(cancellationToken);

                            _heightOptimizedDone.Add(candidateSolution as T);

                            lock (_counterLock)
                            {
                                _processedCount++;
                                _doneHeightOptimizations++;
                            }
                        }
                        catch (OperationCanceledException ex) { break; }
                        catch (Exception ex)
                        {
                            // A failed clone is only counted; it is not queued as invalid and its
                            // id is not recorded for skipping.
                            lock (_counterLock)
                            {
                                _invalidResultsCount++;
                            }
                        }
                    }
                    else
                    {
                        T candidateSolution = null;
                        try
                        {
                            // Blocks until a candidate arrives or the token is canceled.
                            candidateSolution = _unevaluatedSolutions.Take(cancellationToken);

                            lock (_resultLock)
                            {
                                // Cheap duplicate filter before costly evaluation: a genetic
                                // distance to any pooled member at or below
                                // GeneticDifferenceTreshold throws, sending the candidate down the
                                // failure path below, where it is queued as invalid and its id is
                                // skipped.
                                if (_preparedSolutions.Any(s => s.GetGeneticDistance(candidateSolution) <= (double)OptimizationSettings.GeneticDifferenceTreshold))
                                {
                                    throw new InvalidOperationException("Duplicate solution");
                                }
                            }

                            cancellationToken.ThrowIfCancellationRequested();

                            // Evaluation runs outside every lock, so workers evaluate in parallel.
                            candidateSolution?.Evaluate();

                            if (candidateSolution != null) _evaluatedSolutions.Add(candidateSolution);

                            lock (_counterLock)
                            {
                                _processedCount = _processedCount + 1;
                            }
                        }
                        catch (OperationCanceledException ex)
                        {
                            // A candidate taken but not evaluated goes back, so the in-order
                            // collector still receives its id after a restart.
                            if (candidateSolution != null) _unevaluatedSolutions.Add(candidateSolution);
                            break;
                        }
                        catch (Exception ex)
                        {
                            // For the site-solver type the error text is appended to the
                            // chromosome's report, the chromosome is queued as invalid and its id
                            // is recorded so the collector moves past it.
                            lock (_counterLock)
                            {
                                if (candidateSolution != null && candidateSolution is SolutionChromosome_SiteSolver_Async sln)
                                {
                                    sln.AppendExternalExceptionsToReport(ex.ToString());
                                    lock (_resultLock)
                                    {
                                        _invalidSolutionsQueue.Add(candidateSolution);
                                    }
                                    _invalidSolutionIndices.Add(candidateSolution.Id);
                                }
                                _invalidResultsCount++;
                            }
                        }
                    }
                }
            }, cancellationToken);
        }
        /// <summary>
        /// Runs only on the collector thread. Null and invalid products are counted and rejected; a
        /// product identical to a pooled member either replaces it or is discarded; otherwise it is
        /// added. The pool is then re-scored, sorted and cut to PopulationSize.
        /// </summary>
        private void MoveToAcceptedResults(T product)
        {
            // The return inside the lock releases _counterLock as the method exits.
            if (product == null)
            {
                lock (_counterLock)
                {
                    _invalidResultsCount++;
                    return;
                }
            }
            // Invalid products go to the invalid queue and do not enter the pool.
            if (!product.IsValidSolution)
            {
                lock (_resultLock)
                {
                    _invalidSolutionsQueue.Add(product);
                }
                lock (_counterLock)
                {
                    _invalidResultsCount++;
                }
                return;
            }

            lock (_resultLock)
            {
                //Find Duplicates
                bool didReplaceBetter = false;
                if (product is SolutionChromosome_SiteSolver_Async candidate_product_sln)
                {
                    for (int i = 0; i < _preparedSolutions.Count; i++)
                    {
                        if (_preparedSolutions[i] is SolutionChromosome_SiteSolver_Async _preparedSln)
                        {
                            // Similarity is computed from the two solutions' bit masks and is then
                            // judged together with the candidate's total building-zone area.
                            var similarity = SolutionSimilarityComparer.CalculateSimilarity(
                                                    candidate_product_sln.SolutionBitMask,
                                                    _preparedSln.SolutionBitMask, true);

                            // Sums the area of the candidate's building-zone boundaries;
                            // AreIdentical receives it with the settings to decide identity.
                            var solutionBuildingArea = candidate_product_sln.MergedSolution.Input.InputModel.BuildingZones.Select((zone) => zone.Boundary.CalculateArea()).Sum();

                            if (SolutionSimilarityComparer.AreIdentical(
                                similarity, solutionBuildingArea,
                                OptimizationSettings
                                ))
                            {
                                // Counted without taking _counterLock while _resultLock is held:
                                // a failing worker takes the two locks in the opposite order.
                                Interlocked.Increment(ref _invalidResultsCount);

                                // Only the first identical member found matters: a candidate that
                                // dominates it takes its slot and the member goes to the invalid
                                // queue; otherwise the candidate itself is discarded. Both
                                // branches end the scan.
                                if (candidate_product_sln.Dominates(_preparedSln))
                                {
                                    _preparedSln.AppendExternalExceptionsToReport($"Removed from pool because it was replaced by new identical but better solution (ID:{candidate_product_sln.Id}). (similarity identity threshold: {OptimizationSettings.SimilarityIdentityThreshold}");
                                    _invalidSolutionsQueue.Add(_preparedSolutions[i]);
                                    _preparedSolutions[i] = product;
                                    didReplaceBetter = true;
                                    break;
                                }
                                else
                                {
                                    candidate_product_sln.AppendExternalExceptionsToReport($"Discarded because it was identical but worse than another (ID:{_preparedSln.Id}) accepted result (similarity identity threshold: {OptimizationSettings.SimilarityIdentityThreshold}");
                                    _invalidSolutionsQueue.Add(product);
                                    return;
                                }
                            }
                        }
                    }
                }

                //Add to _preparedSolutions
                if (!didReplaceBetter)
                {
                    _preparedSolutions.Add(product);
                }

                // Ranks are reset on every member before the three metric passes recompute them.
                for (int i = 0; i < _preparedSolutions.Count; i++)
                {
                    _preparedSolutions[i].ResetPopulationRank();
                }

                //Calculate Diversity Metrics
                CalculateStrengthAndRawFitness();
                CalculateGeneticDiversity();
                CalculateObjectivesDiversity();

                _preparedSolutions.Sort();

                // Example: with PopulationSize 20 and 21 members after the add, the last one after
                // sorting is dropped, and it can be the new product. Dropped members are not added
                // to the invalid queue.
                _preparedSolutions = _preparedSolutions.Take((int)OptimizationSettings.PopulationSize).ToList();
            }
        }
        /// <summary>
        /// Going through GetReadySolutions also re-stamps each solution's data; only site-solver
        /// members yield a Solution.
        /// </summary>
        private List<Solution> GetCurrentSolutions()
        {
            List<Solution> prepared = new List<Solution>();
            lock (_resultLock)
            {
                var readySolutions = GetReadySolutions();
                for (int i = 0; i < readySolutions.Count; i++)
                {
                    if (readySolutions[i] is SolutionChromosome_SiteSolver_Async sln)
                    {
                        prepared.Add(sln.MergedSolution);
                    }
                }
            }
            return prepared;
        }
        /// <summary>
        /// Same path as GetCurrentSolutions, but collects each MergedSolution's Guid in pool order.
        /// </summary>
        private List<Guid> GetCurrentGuids()
        {
            List<Guid> guids = new List<Guid>();

            lock (_resultLock)
            {
                var readySolutions = GetReadySolutions();
                for (int i = 0; i < readySolutions.Count; i++)
                {
                    if (readySolutions[i] is SolutionChromosome_SiteSolver_Async sln)
                    {
                        guids.Add(sln.MergedSolution.Guid);
                    }
                }
            }

            return guids;
        }
        /// <summary>
        /// Flags, in pool order, up to OptimizationDisplayCount members whose flat area with ratio
        /// is at least half the pool maximum. Example: areas 900, 400, 600 with a count of 2 give
        /// max 900 and threshold 450, so flags true, false, true.
        /// </summary>
        private bool[] GenerateDisplayFlags(List<T> products)
        {
            double displayThresholdRatio = 0.5;
            int displayCount = 0;
            bool[] flagArray = null;

            lock (_resultLock)
            {
                flagArray = new bool[products.Count];
                for (int i = 0; i < flagArray.Length; i++)
                {
                    flagArray[i] = false;
                }


                if (typeof(T) == typeof(SolutionChromosome_SiteSolver_Async) && products.Count > 0)
                {
                    var solutions = products.Select(
                                product => (product as SolutionChromosome_SiteSolver_Async).MergedSolution)
                                .ToArray();

                    var maxArea = solutions.Max((solution) => solution.GetFlatsAreaWithRatio());

                    for (int i = 0; i < solutions.Length; i++)
                    {
                        // The count is checked before each flag, so a display count of 0 leaves
                        // every flag false.
                        if (displayCount >= (int)OptimizationSettings.OptimizationDisplayCount) break;

                        if (solutions[i].GetFlatsAreaWithRatio() >= maxArea * displayThresholdRatio)
                        {
                            flagArray[i] = true;
                            displayCount++;
                        }
                    }
                }
            }

            return flagArray;
        }
        /// <summary>
        /// One preview per site-solver pool member, with the same display flags that
        /// GetReadySolutions stamps.
        /// </summary>
        private List<SolutionPreview> GeneratePreviews()
        {
            List<SolutionPreview> previews = new List<SolutionPreview>();
            lock (_resultLock)
            {
                bool[] displayFlags = GenerateDisplayFlags(_preparedSolutions);

                for (int i = 0; i < _preparedSolutions.Count; i++)
                {
                    if (_preparedSolutions[i] is SolutionChromosome_SiteSolver_Async sln)
                    {
                        var new_preview = new SolutionPreview
                        {
                            BuildingOutlines = sln.MergedSolution.PhysicalModel.BuildingMasses.Select(x => x.BottomOutline).ToList(),
                            ChromosomeOrigin = sln.Origin,
                            Result = sln.MergedSolution.ToResult().ToString(),
                            Objectives = sln.Objectives.Select(o => o.ToString()).ToArray(),
                            Display = displayFlags[i]
                        };
                        // Parcel boundaries and building-axis shapes are added to the same outline
                        // list as the building-mass bottom outlines, so the list holds all three
                        // kinds.
                        new_preview.BuildingOutlines.AddRange(sln.MergedSolution.PhysicalModel.Parcels.Select(x => x.Boundary).ToList());
                        new_preview.BuildingOutlines.AddRange(sln.MergedSolution.PhysicalModel.BuildingAxes.Select(x => x.Shape).ToList());
                        previews.Add(new_preview);
                    }
                }
            }
            return previews;
        }
        /// <summary>
        /// Picks one pool member not yet marked with BuildingHeightOptimizer.DataKey, preferring
        /// those with a positive floor-area surplus, and enqueues a marked clone of it; when none
        /// qualifies it returns without counting.
        /// </summary>
        private void EnqueueHeightOptimization()
        {
            var heightChromosomes = new List<T>();

            lock (_resultLock)
            {
                heightChromosomes = new List<T>();
                if (typeof(T) == typeof(SolutionChromosome_SiteSolver_Async))
                {
                    for (int i = 0; i < _preparedSolutions.Count; i++)
                    {
                        if (_preparedSolutions[i] is SolutionChromosome_SiteSolver_Async sln)
                        {
                            if (!sln.MergedSolution.Data.ContainsKey(BuildingHeightOptimizer.DataKey))
                            {
                                heightChromosomes.Add(sln as T);
                            }
                        }
                    }
                }
            }
            if (heightChromosomes.Count == 0)
            {
                return;
            }
            // Sorting by T's ordering lets index 0 be the best of each group, both in the surplus
            // list built next and in the fallback.
            heightChromosomes.Sort();
            var incompleteObjectiveChromosomes = new List<T>();
            if (typeof(T) == typeof(SolutionChromosome_SiteSolver_Async))
            {
                for (int i = 0; i < heightChromosomes.Count; i++)
                {
                    if (heightChromosomes[i] is SolutionChromosome_SiteSolver_Async sln &&
                           BuildingHeightOptimizer.GetSolutionFloorAreaSurplus(sln.MergedSolution) > 0)
                    {
                        incompleteObjectiveChromosomes.Add(heightChromosomes[i]);
                    }
                }
            }
            T chromosomeToOptimizeNext = incompleteObjectiveChromosomes.Count > 0 ?
                incompleteObjectiveChromosomes[0] : heightChromosomes[0];
            if (typeof(T) == typeof(SolutionChromosome_SiteSolver_Async))
            {
                var thisChromosome = chromosomeToOptimizeNext as SolutionChromosome_SiteSolver_Async;

                // The clone is what gets optimized; its Origin gains "->H-Opt" and its origin data
                // names the source id.
                var newClone = thisChromosome.Clone(true);
                newClone.Origin += "->H-Opt";
                newClone.OriginData = new ChromosomeOriginData(
                    new int[] { thisChromosome.Id }, "Height optimization?");
                // Marks the source so it is not picked again; the optimized clone arrives later as
                // a separate result through _heightOptimizedDone.
                thisChromosome.MergedSolution.Data.Add(BuildingHeightOptimizer.DataKey, "Yes - was a subject");
                _buildingHeightOptimizationQueue.Add(newClone as T);
            }

            _enqueuedHeightOptimizations++;
        }
        /// <summary>
        /// Creates one new candidate, or two for crossover, and first enqueues a
        /// height-optimization job when the target is ahead of the count.
        /// </summary>
        private void EnqueueNextSolution()
        {

            int heightOptimizationInterval = 7;
            // One height job per 7 ids past PopulationSize. With PopulationSize 20, _enqueuedTotal
            // 21 gives Ceiling(1/7) = 1, so one job is enqueued; the target becomes 2 only at 28.
            // If no member qualifies, the count stays put and the check repeats on the next call.
            if (_enqueuedTotal > (int)OptimizationSettings.PopulationSize &&
                Math.Ceiling((double)(_enqueuedTotal - (int)OptimizationSettings.PopulationSize) / heightOptimizationInterval) > _enqueuedHeightOptimizations)
            {
                EnqueueHeightOptimization();
            }

            // Each call moves to the next method in turn: Random, Mutation, Crossover. Until
            // FirstSize candidates exist, and while no valid candidate is kept, every call makes a
            // random candidate.
            var algorithm = (GenerationAlgorithm)(_enqueueAlgorithm++ % 3);
            T new_chromosome = default(T);

            // Any of the three conditions forces a random candidate, and _enqueueAlgorithm still
            // advances, so the rotation resumes at whatever position it has reached.
            if (_enqueuedTotal < (int)OptimizationSettings.FirstSize ||
                algorithm == GenerationAlgorithm.Random || _preparedSolutions.Count == 0)
            {
                lock (_rngLock)
                {
                    // Id allocation and the seed draw happen under the same lock, so every id
                    // pairs with its own RNG draw.
                    var id = _enqueuedTotal++;
                    new_chromosome = (T)_chromosomePrototype.Clone(false);
                    new_chromosome.MakeRandom(_rng.NextRandomInteger());
                    new_chromosome.Id = id;
                    new_chromosome.Origin = $"O={id}";
                    new_chromosome.OriginData = new ChromosomeOriginData(new int[] { }, "Random");
                }
            }
            else if (algorithm == GenerationAlgorithm.Mutation)
            {
                // The parent is chosen outside the _rngLock block because TournamentSelection
                // takes _resultLock and then _rngLock itself.
                var mutationCandidate = TournamentSelection((int)OptimizationSettings.MutationTournamentSize);

                lock (_rngLock)
                {
                    var id = _enqueuedTotal++;

                    new_chromosome = (T)mutationCandidate.Mutate(
                                                            (double)OptimizationSettings.MutationProbability,
                                                            (double)OptimizationSettings.MutationRate,
                                                            _rng.NextRandomInteger(),
                                                            (int)OptimizationSettings.MutationSmoothingFactor
                                                           );
                    new_chromosome.Id = id;

                    // Appends to the Origin carried by Mutate's result, so the string builds a
                    // lineage trail ending in this id.
                    new_chromosome.Origin += $"->M={id}";
                    new_chromosome.OriginData = new ChromosomeOriginData(new int[] { mutationCandidate.Id }, "Mutation");
                }
            }
            else if (algorithm == GenerationAlgorithm.Crossover)
            {
                var crossoverCandidateA = TournamentSelection((int)OptimizationSettings.CrossoverTournamentSize);
                var crossoverCandidateB = TournamentSelection((int)OptimizationSettings.CrossoverTournamentSize);

                // B is redrawn up to 100 times until its Id differs from A's; with a single pooled
                // member both stay the same chromosome after the loop.
                int maxTries = 100;
                for (int i = 0; i < maxTries; i++) // crash avoidance when number of solutions is really low
                {
                    crossoverCandidateB = TournamentSelection((int)OptimizationSettings.CrossoverTournamentSize);
                    if (crossoverCandidateA.Id != crossoverCandidateB.Id) break;
                }

                (T, T) new_product = (default(T), default(T));

                lock (_rngLock)
                {
                    // The two children get consecutive ids, and Item1, with the lower id, is
                    // queued first, matching the collector's id order.
                    var idA = _enqueuedTotal++;
                    var idB = _enqueuedTotal++;
                    var product_tuple = crossoverCandidateA.SimulatedBinaryCrossover(
                                                            crossoverCandidateB,
                                                            (double)OptimizationSettings.CrossoverProbability,
                                                            (double)OptimizationSettings.CrossoverDistributionIndex,
                                                            _rng.NextRandomInteger(), (double)OptimizationSettings.CrossoverMiParameter);
                    new_product = ((T)product_tuple.Item1, (T)product_tuple.Item2);

                    new_product.Item1.Id = idA;
                    new_product.Item1.Origin += $"->X({crossoverCandidateB.Id})={idA}";
                    new_product.Item1.OriginData = new ChromosomeOriginData(new int[] { crossoverCandidateA.Id, crossoverCandidateB.Id }, "Crossover-A");

                    new_product.Item2.Id = idB;
                    new_product.Item2.Origin += $"->X({crossoverCandidateB.Id})={idB}";
                    new_product.Item2.OriginData = new ChromosomeOriginData(new int[] { crossoverCandidateA.Id, crossoverCandidateB.Id }, "Crossover-B");
                }

                // Item1 is queued here and Item2 by the final Add below.
                new_chromosome = new_product.Item2;

                _unevaluatedSolutions.Add(new_product.Item1);
            }

            if (new_chromosome != null) _unevaluatedSolutions.Add(new_chromosome);
        }
        /// <summary>
        /// Ensures each key exists, then overwrites them all; objectives are joined one per line
        /// and the full settings JSON is stored under the settings' ShortName. Nothing is written
        /// when the solution, its input or its data is null.
        /// </summary>
        private void SaveSolutionData(ref Solution solution, int id, string chromosomeOrigin, int rank, Objective[] objectives, bool displayFlag)
        {
            if (solution == null || solution.Input == null || solution.Data == null) return;

            string extendedName = OptimizationSettings.ShortName;

            if (!solution.Data.ContainsKey(extendedName)) solution.Data.Add(extendedName, "");

            if (!solution.Data.ContainsKey(SolutionDataKeyEnum.Optimization_seed.ToString()))
                solution.Data.Add(SolutionDataKeyEnum.Optimization_seed.ToString(), "");
            if (!solution.Data.ContainsKey(SolutionDataKeyEnum.Optimization_rank.ToString()))
                solution.Data.Add(SolutionDataKeyEnum.Optimization_rank.ToString(), "");
            if (!solution.Data.ContainsKey(SolutionDataKeyEnum.Display.ToString()))
                solution.Data.Add(SolutionDataKeyEnum.Display.ToString(), "");
            if (!solution.Data.ContainsKey(SolutionDataKeyEnum.Optimization_objectives.ToString()))
                solution.Data.Add(SolutionDataKeyEnum.Optimization_objectives.ToString(), "");
            if (!solution.Data.ContainsKey(SolutionDataKeyEnum.Optimization_id.ToString()))
                solution.Data.Add(SolutionDataKeyEnum.Optimization_id.ToString(), "");
            if (!solution.Data.ContainsKey(SolutionDataKeyEnum.originKey.ToString()))
                solution.Data.Add(SolutionDataKeyEnum.originKey.ToString(), "");

            solution.Data[SolutionDataKeyEnum.Optimization_id.ToString()] = id.ToString();
            solution.Data[SolutionDataKeyEnum.Optimization_seed.ToString()] = this._rng.Seed.ToString();
            solution.Data[SolutionDataKeyEnum.originKey.ToString()] = chromosomeOrigin;
            solution.Data[SolutionDataKeyEnum.Optimization_rank.ToString()] = rank.ToString();
            solution.Data[SolutionDataKeyEnum.Display.ToString()] = displayFlag.ToString();
            solution.Data[SolutionDataKeyEnum.Optimization_objectives.ToString()] = string.Join(Environment.NewLine, objectives);

            solution.Data[extendedName] = this.OptimizationSettings.ToJson();

        }
        /// <summary>
        /// Draws numberOfParticipants distinct pool members by index, removing each picked index so
        /// none repeats, sorts them by T's ordering and returns the first. Callers reach it only
        /// when the pool is non-empty.
        /// </summary>
        public T TournamentSelection(int numberOfParticipants)
        {
            lock (_resultLock)
            {
                lock (_rngLock)
                {
                    var tableSize = _preparedSolutions.Count;
                    _rng.Constrain(ref numberOfParticipants, 1, tableSize);

                    List<T> chromosomes = new List<T>();

                    List<int> chromosomeIndices = Enumerable.Range(0, tableSize).ToList(); ;

                    for (int i = 0; i < numberOfParticipants; i++)
                    {
                        int selected = _rng.NextRandomInteger(0, chromosomeIndices.Count - 1);
                        chromosomes.Add(_preparedSolutions[chromosomeIndices[selected]]);
                        chromosomeIndices.RemoveAt(selected);
                    }

                    chromosomes.Sort();
                    return chromosomes[0];
                }

            }

        }

        /// <summary>
        /// Fast non-dominated sort over a copy of the pool list; the chromosomes themselves get
        /// their ranks, dominated indices and counts updated. Example: A dominates B and B
        /// dominates C gives counts 0, 1, 2; the fronts are [A], then [B] after A's removal, then
        /// [C].
        /// </summary>
        public List<List<T>> GetFrontsFastNonDominatedSort()
        {
            var population = new List<T>(_preparedSolutions);

            List<List<T>> _frontList = new List<List<T>>();
            List<T> _firstFront = new List<T>();


            for (int i = 0; i < population.Count; i++)
            {
                T p = population[i];
                p.ResetPopulationRank();

                for (int j = 0; j < population.Count; j++)
                {
                    if (i == j) continue;

                    var q = population[j];
                    if (p.Dominates(q))
                    {
                        // Indices refer to positions in the population copy, which is what the
                        // peeling loop looks up.
                        p.DominatedIndices.Add(j);
                    }
                    else if (q.Dominates(p))
                    {

                        p.DominatedByCount++;
                    }
                }

                if (p.DominatedByCount == 0)
                {
                    p.Rank = 0;

                    _firstFront.Add(p);
                }
            }

            _frontList.Add(_firstFront);
            int frontIndex;
            // Each front lowers the counts of the members it dominates, and those reaching zero
            // form the next front; the loop stops at the first empty front.
            for (frontIndex = 0; _frontList[frontIndex].Count > 0; frontIndex++)
            {
                List<T> nextFront = new List<T>();
                foreach (T p in _frontList[frontIndex])
                {
                    foreach (int dominatedIndex in p.DominatedIndices)
                    {
                        var q = population[dominatedIndex];

                        q.DominatedByCount--;
                        if (q.DominatedByCount == 0)
                        {
                            q.Rank = frontIndex + 1;

                            nextFront.Add(q);
                        }
                    }
                }

                _frontList.Add(nextFront);
            }

            // Removes the trailing empty front that ended the loop.
            _frontList.RemoveAt(_frontList.Count - 1);
            return _frontList;



        }
        /// <summary>
        /// Adds one normalized term per objective to each member's NormalizedFitness, then sets
        /// Strength to the number of members it dominates and RawFitness to the sum of their
        /// strengths. Example: A dominates B and C, B dominates C: strengths 2, 1, 0 and raw
        /// fitness A = 1, B = 0, C = 0.
        /// </summary>
        public void CalculateStrengthAndRawFitness()
        {
            /*Strength and RawFitness*/
            var population = new List<T>(_preparedSolutions);
            if (population.Count < 1) return;

            /*Normalize based on population range, i.e, Max - Min*/
            var lists = new List<double>[_chromosomePrototype.Objectives.Length];

            for (int i = 0; i < _chromosomePrototype.Objectives.Length; i++)
            {
                lists[i] = new List<double>();
                foreach (var individual in population)
                {
                    lists[i].Add(individual.Objectives[i].Value);
                }
            }

            for (int i = 0; i < _chromosomePrototype.Objectives.Length; i++)
            {
                // The interval is built from all members' values for this objective, so each ratio
                // is relative to the current pool.
                var interval = new Interval1D(lists[i]);
                foreach (var individual in population)
                {
                    individual.NormalizedFitness += interval.GetRatio(individual.Objectives[i].Value);
                }
            }

            for (int i = 0; i < population.Count; i++)
            {
                var new_strength = 0;
                for (int j = 0; j < population.Count; j++)
                {
                    if (i != j && population[i].Dominates(population[j]))
                    {
                        new_strength++;
                    }
                }
                population[i].Strength = new_strength;
            }

            // Runs after every Strength is set, because each sum reads the strengths of the
            // members it dominates.
            for (int i = 0; i < population.Count; i++)
            {
                double new_fitness = 0;
                for (int j = 0; j < population.Count; j++)
                {
                    if (i != j && population[i].Dominates(population[j]))
                    {
                        new_fitness += population[j].Strength;
                    }
                }
                population[i].RawFitness = new_fitness;
            }
        }
        /// <summary>
        /// Sets each member's ObjectivesDiversity to its mean objective distance to every other
        /// member.
        /// </summary>
        public void CalculateObjectivesDiversity()
        {
            var population = new List<T>(_preparedSolutions);
            for (int i = 0; i < population.Count; i++)
            {
                T p = population[i];
                p.ObjectivesDiversity = 0;

                for (int j = 0; j < population.Count; j++)
                {
                    if (i == j) continue;
                    var q = population[j];
                    p.ObjectivesDiversity += p.GetObjectivesDistance(q);
                }
                p.ObjectivesDiversity /= (population.Count - 1);
            }
        }
        /// <summary>
        /// Same averaging as CalculateObjectivesDiversity, using genetic distance and
        /// GeneticDiversity.
        /// </summary>
        public void CalculateGeneticDiversity()
        {
            var population = new List<T>(_preparedSolutions);
            for (int i = 0; i < population.Count; i++)
            {
                T p = population[i];
                p.GeneticDiversity = 0;

                for (int j = 0; j < population.Count; j++)
                {
                    if (i == j) continue;
                    var q = population[j];
                    p.GeneticDiversity += p.GetGeneticDistance(q);
                }
                p.GeneticDiversity /= (population.Count - 1);
            }
        }
        /// <summary>
        /// Member order matters: counter values 0, 1 and 2 modulo 3 map to Random, Mutation and
        /// Crossover.
        /// </summary>
        private enum GenerationAlgorithm { Random, Mutation, Crossover }
    }
}
