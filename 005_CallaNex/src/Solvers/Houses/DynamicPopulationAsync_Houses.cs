using Newtonsoft.Json;
using NextDesignerElements;
using CallaNex.Config;
using CallaNex.Config.Settings;
using CallaNex.Optimization.Elements;
using CallaNex.Optimization.Main;
using NextDesignerMathematics.Data;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CallaNex.Solvers.Houses
{
	public class DynamicPopulationAsync_Houses<T> where T : ChromosomeBase
	{
		public bool IsRunning { get; private set; }

		private OptimizationUtility _rng;
		private object _rngLock = new object();
		private object _counterLock = new object();

		private int _enqueuedTotal;
		private int _processedCount;
		private int _invalidResultsCount;
		private int _enqueueAlgorithm;

		private List<Task> _tasks = new List<Task>();
		private BlockingCollection<T> _unevaluatedSolutions = new BlockingCollection<T>();
		private BlockingCollection<T> _evaluatedSolutions = new BlockingCollection<T>();
		private BlockingCollection<T> _invalidSolutionsQueue = new BlockingCollection<T>();
		private List<T> _preparedSolutions { get; set; } = new List<T>();
		private List<T> _invalidSolutions { get; set; } = new List<T>();
		private object _resultLock = new object();
		private int _lastProcessedIndex = -1;
		private CancellationToken _cancellationToken;
		private CancellationTokenSource _cancellationSource = new CancellationTokenSource();
		private T _chromosomePrototype;
		private List<int> _invalidSolutionIndices = new List<int>();

		public OptimizationSettings OptimizationSettings { get; private set; }
		private enum GenerationAlgorithm { Random, Mutation, Crossover }

		public DynamicPopulationAsync_Houses(T chromosomePrototype, OptimizationSettings settings)
		{
			// RNG
			_rng = new OptimizationUtility((int)settings.Seed);

			// Identify and Reset (deep cloning may be required in the future)
			_chromosomePrototype = (T)chromosomePrototype.Clone(false);
			_chromosomePrototype.ResetObjectives();
			_chromosomePrototype.ResetPopulationRank();

			// Settings
			OptimizationSettings = settings.CloneOptimizationSettings();

			// Queues
			_unevaluatedSolutions = new BlockingCollection<T>();
			_evaluatedSolutions = new BlockingCollection<T>();
			_invalidSolutionsQueue = new BlockingCollection<T>();

			// Containers
			_preparedSolutions = new List<T>();

			// Counter
			_enqueuedTotal = 0;
			_lastProcessedIndex = -1;
		}
		/// <summary>
		/// Starts the evaluation workers and the single collector and returns at once. A second
		/// call while running does nothing.
		/// </summary>
		public void Run(IProgress<OptimizationProgressHouses> progress, int degreeOfParallelism = -1, CancellationTokenSource cancellationTokenSource = null)
		{
			// Check Runner Status
			if (IsRunning) return;

			// Replace cancellation token if required
			if (cancellationTokenSource != null) _cancellationSource = cancellationTokenSource;

			// Assign cancellation token
			_cancellationToken = _cancellationSource.Token;

			// Change Runnning Status
			IsRunning = true;
			_tasks = new List<Task>();

			// Determine Parallelism
			if (degreeOfParallelism < 1 || degreeOfParallelism > (Environment.ProcessorCount - 2)) degreeOfParallelism = Math.Max(Environment.ProcessorCount - 2, 1);

			// Check cancellation
			if (_cancellationToken.IsCancellationRequested)
			{
				//re initialize buffers
				RestartBuffers();

				// Check cancellation source and throw
				cancellationTokenSource?.Token.ThrowIfCancellationRequested();

				// Restart
				_cancellationSource.Dispose();
				_cancellationSource = new CancellationTokenSource();
				_cancellationToken = _cancellationSource.Token;
			}

			// Enqueue based on empirical number of processors
			while (_unevaluatedSolutions.Count < degreeOfParallelism) EnqueueNextSolution();

			// Process threads
			var numberOfLogicalProcessors = Process.GetCurrentProcess().Threads.Count;

			// Parallel Producer-Consumer Evaluation
			for (int i = 0; i < degreeOfParallelism; i++) _tasks.Add(ProcessSolutionsAsync(_cancellationToken));

			// Parallel Result Collection
			_tasks.Add(CollectSolutionsAsync(_cancellationToken, progress));
		}
		/// <summary>
		/// Cancels the shared source and waits until every worker and the collector has finished. A
		/// cancellation exception ends the wait early, and the task list is then kept.
		/// </summary>
		public void Stop()
		{
			// Check
			if (!IsRunning) return;

			// Update IsRunning flag
			IsRunning = false;

			// Cancel
			_cancellationSource.Cancel();

			try
			{
				// Wait for all other tasks to complete
				while (_tasks.Any(t => !t.IsCompleted))
				{
					foreach (var t in _tasks)
					{
						if (!t.IsCompleted && !t.IsCanceled)
							t.Wait();
					}
				}
			}
			catch (OperationCanceledException)
			{
				// ignore
				return;
			}
			catch (AggregateException e)
			{
				// Filter out any OperationCanceledExceptions
				e.Flatten().InnerExceptions.All(x => x.InnerException is OperationCanceledException);
				return;
			}

			// Clear Tasks
			_tasks.Clear();
		}
		/// <summary>
		/// Writes the one-based rank, display flag and optimisation data into each solution's Data
		/// before returning. It returns the live prepared list, not the empty local list.
		/// </summary>
		public List<T> GetReadySolutions()
		{
			lock (_resultLock)
			{
				List<T> solutions = new List<T>();

				// Determine Display Flags
				var displayFlags = GenerateDisplayFlags(_preparedSolutions);

				// Parse Result
				for (int i = 0; i < _preparedSolutions.Count; i++)
				{
					// Check object type
					if (_preparedSolutions[i] is SolutionChromosome_Houses)
					{
						// Get Solution Object
						var solutionChromosome = _preparedSolutions[i] as SolutionChromosome_Houses;
						var solution = solutionChromosome.Solution;

						// Save solution data to Csharp object
						SaveSolutionData(ref solution, solutionChromosome.Id, solutionChromosome.Origin, i + 1, solutionChromosome.Objectives, displayFlags[i]);
					}
				}
				// Return
				return _preparedSolutions;
			}
		}
		/// <summary>
		/// Same as GetReadySolutions for set-aside chromosomes, but the rank is written as -1 and
		/// display as false.
		/// </summary>
		private List<T> GetInvalidChromosomes()
		{
			lock (_resultLock)
			{
				List<T> solutions = new List<T>();

				// Parse Result
				for (int i = 0; i < _invalidSolutions.Count; i++)
				{
					// Check object type
					if (_invalidSolutions[i] is SolutionChromosome_Houses)
					{
						// Get Solution Object
						var solutionChromosome = _invalidSolutions[i] as SolutionChromosome_Houses;
						var solution = solutionChromosome.Solution;

						// Save solution data to Csharp object
						SaveSolutionData(ref solution, solutionChromosome.Id, solutionChromosome.Origin, -1, solutionChromosome.Objectives, false);
					}
				}
				// Return
				return _invalidSolutions;
			}
		}
		public List<Solution_Houses> GetInvalidSolutions()
		{
			// Initialize
			List<Solution_Houses> solutions = new List<Solution_Houses>();

			lock (_resultLock)
			{
				// Prepare invalid chromosomes (which are Chromosomes with SolutionObject appended with optimization related data)
				var invalidChromosomes = GetInvalidChromosomes();

				// Parse Result
				for (int i = 0; i < invalidChromosomes.Count; i++)
				{
					// Check object type
					if (invalidChromosomes[i] is SolutionChromosome_Houses)
					{
						// Get Solution Object
						var solutionChromosome = invalidChromosomes[i] as SolutionChromosome_Houses;

						// Add to collection
						solutions.Add(solutionChromosome.Solution);
					}
				}
			}
			return solutions;
		}
		/// <summary>
		/// Moves any pending items into new collections, so they survive a restart that replaces
		/// the queues.
		/// </summary>
		public void RestartBuffers()
		{
			// Invalid Solutions Queue Buffer
			var invalidSolutionsBuffer = new BlockingCollection<T>();
			while (_invalidSolutionsQueue.Count > 0) invalidSolutionsBuffer.Add(_invalidSolutionsQueue.Take());
			_invalidSolutionsQueue = invalidSolutionsBuffer;

			// Unevaluated Solutions Buffer
			var unevaluatedSolutionsBuffer = new BlockingCollection<T>();
			while (_unevaluatedSolutions.Count > 0) unevaluatedSolutionsBuffer.Add(_unevaluatedSolutions.Take());
			_unevaluatedSolutions = unevaluatedSolutionsBuffer;

			// Evaluated Solutions Buffer
			var evaluatedSolutionsBuffer = new BlockingCollection<T>();
			while (_evaluatedSolutions.Count > 0) evaluatedSolutionsBuffer.Add(_evaluatedSolutions.Take());
			_evaluatedSolutions = evaluatedSolutionsBuffer;
		}
		/// <summary>
		/// Single consumer that accepts evaluated chromosomes strictly in Id order, 0, 1, 2 and so
		/// on. This makes the population history independent of which worker finishes first.
		/// </summary>
		public Task CollectSolutionsAsync(CancellationToken cancellationToken, IProgress<OptimizationProgressHouses> progress)
		{
			// Main Task
			return Task.Run(() =>
			{
				while (!cancellationToken.IsCancellationRequested)
				{
					// Check Invalid Solution Queue
					if (_invalidSolutionsQueue.Count > 0)
					{
						lock (_resultLock)
						{
							// Add to collection container
							_invalidSolutions.Add(_invalidSolutionsQueue.Take(cancellationToken));
						}
					}

					// detect order
					int index = 0;
					// Expected index = last accepted + 1. If that Id failed in a worker, it will
					// never arrive in the evaluated queue. It is marked as processed and skipped,
					// otherwise the collector would wait for it forever.
					lock (_counterLock)
					{
						// Update order value to determine the next element to expect
						index = _lastProcessedIndex + 1;

						// Check index
						if (_invalidSolutionIndices.Contains(index))
						{
							_lastProcessedIndex = index;
							EnqueueNextSolution();
							continue;
						}
					}

					try
					{
						// Cancel IEnumerator
						cancellationToken.ThrowIfCancellationRequested();

						// Check count
						if (_evaluatedSolutions.Count < 1) continue;

						// Take
						var item = _evaluatedSolutions.Take(cancellationToken); //throws cancellation exception if required (it is important to know task termination)

						// Compare
						if (item.Id == index)
						{
							// accept the solution or
							// ignore if invalid
							_lastProcessedIndex = item.Id;
							MoveToAcceptedResults(item);

							// Enqueue
							EnqueueNextSolution();

							// Create progress Object
							var p = new OptimizationProgressHouses();
							lock (_counterLock)
							{
								// Prepare status
								p.ResultCount = _evaluatedSolutions.Count;
								p.EnqueuedWaiting = _unevaluatedSolutions.Count;
								p.ProcessedCount = _processedCount;
								p.EnqueuedTotal = _enqueuedTotal;
								p.InvalidCount = _invalidResultsCount;
								p.SolutionsGuids = GetCurrentGuids();
							}

							// Update result in separate lock
							p.Solutions = GetCurrentSolutions(); // also locks
							p.InvalidSolutions = GetInvalidSolutions();
							p.SolutionPreviews = GeneratePreviews(); // also locks

							// Report
							progress.Report(p);
						}
						else
						{
							// just add back to queue
							_evaluatedSolutions.Add(item);
						}
					}
					catch (OperationCanceledException)
					{
						// Ignore
						break;
					}
					catch (Exception e2)
					{
						// Ignore, and go on collecting
					}
				}
			}, cancellationToken);
		}
		/// <summary>
		/// Worker loop: take a candidate, reject near-duplicates, evaluate, and pass the result to
		/// the collector. Any failure sends the candidate to the invalid queue instead.
		/// </summary>
		public Task ProcessSolutionsAsync(CancellationToken cancellationToken)
		{
			// Main Task
			return Task.Run(() =>
			{
				while (!cancellationToken.IsCancellationRequested)
				{
					T candidateSolution = default;

					try
					{
						// Generate or select
						candidateSolution = _unevaluatedSolutions.Take(cancellationToken);

						// Check for a Duplicates (in a decent way)
						lock (_resultLock)
						{
							// A candidate counts as a duplicate if its genetic distance to any
							// kept solution is at or below the threshold. Throwing here routes it
							// through the same invalid path as an evaluation error.
							var check = _preparedSolutions.Any(s => s.GetGeneticDistance(candidateSolution) <= (double)OptimizationSettings.GeneticDifferenceTreshold);
							if (check) throw new InvalidOperationException("Duplicate solution");
						}

						// Cancel IEnumerator
						cancellationToken.ThrowIfCancellationRequested();

						// Evaluate
						candidateSolution?.Evaluate();

						// Add
						if (candidateSolution != null) _evaluatedSolutions.Add(candidateSolution);

						// Update Progress indicator or error counter
						lock (_counterLock) _processedCount++;
					}
					catch (OperationCanceledException)
					{
						// Put a taken but unevaluated candidate back, so the in-order collector still gets its id
						if (candidateSolution != null) _unevaluatedSolutions.Add(candidateSolution);
						break;
					}
					catch (Exception e2)
					{
						// Update Progress indicator or error counter
						lock (_counterLock)
						{
							// If it is a SolutionChromosome_Houses, mark and move on
							if (candidateSolution != null && candidateSolution is SolutionChromosome_Houses)
							{
								//append error message and save to invalid solution again to include in the dataset
								(candidateSolution as SolutionChromosome_Houses).AppendExternalExceptionsToReport(e2.ToString());

								// Update the invalid solutions queue
								lock (_resultLock) _invalidSolutionsQueue.Add(candidateSolution);

								// Add the id (this helps to avoid infinite wait)
								_invalidSolutionIndices.Add(candidateSolution.Id);
							}

							// Update the number of invalid chromosomes
							_invalidResultsCount++;
						}
					}
				}
			}, cancellationToken);
		}
		/// <summary>
		/// Null and invalid products still use up their Id in the ordering but never join the
		/// population.
		/// </summary>
		private void MoveToAcceptedResults(T product)
		{
			// Check product validity first
			if (product == null)
			{
				// Update Exception indicator
				lock (_counterLock) _invalidResultsCount++;

				// Abort
				return;
			}
			if (!product.IsValidSolution)
			{
				// Update the invalid solutions queue
				lock (_resultLock) _invalidSolutionsQueue.Add(product);

				// Update Exception indicator
				lock (_counterLock) _invalidResultsCount++;

				// Abort
				return;
			}

			// Update container and recalculate values if the product is valid
			lock (_resultLock)
			{
				// Add
				_preparedSolutions.Add(product);

				// Recalculate Rank, Evolutionary Diversity and Score
				for (int i = 0; i < _preparedSolutions.Count; i++) _preparedSolutions[i].ResetPopulationRank();

				// Get Fintess values
				CalculateStrengthAndRawFitness(); // based on pareto dominance
				CalculateGeneticDiversity();
				CalculateObjectivesDiversity();

				// Sort and Cut
				_preparedSolutions.Sort();
				_preparedSolutions = _preparedSolutions.Take((int)OptimizationSettings.PopulationSize).ToList();
			}
		}
		private List<Solution_Houses> GetCurrentSolutions()
		{
			// Initialize
			List<Solution_Houses> solutions = new List<Solution_Houses>();

			lock (_resultLock)
			{
				// Get prepared Chromosomes (which are Chromosomes with SolutionObject appended with optimization related data)
				var validChromosomes = GetReadySolutions();

				// Parse Result
				for (int i = 0; i < validChromosomes.Count; i++)
				{
					// Check object type
					if (validChromosomes[i] is SolutionChromosome_Houses)
					{
						// Get Solution Object
						var solutionChromosome = validChromosomes[i] as SolutionChromosome_Houses;

						// Save solution data to Csharp object
						solutions.Add(solutionChromosome.Solution);
					}
				}
			}
			return solutions;
		}
		private List<Guid> GetCurrentGuids()
		{
			// Initialize
			List<Guid> guids = new List<Guid>();

			lock (_resultLock)
			{
				// Get prepared Chromosomes (which are Chromosomes with SolutionObject appended with optimization related data)
				var validChromosomes = GetReadySolutions();

				// Parse Result
				for (int i = 0; i < validChromosomes.Count; i++)
				{
					// Check object type
					if (validChromosomes[i] is SolutionChromosome_Houses)
					{
						// Reads from _preparedSolutions with the index of validChromosomes. This
						// works because GetReadySolutions returns that same list.
						var guid = (_preparedSolutions[i] as SolutionChromosome_Houses).Solution.Guid;
						guids.Add(guid);
					}
				}
			}
			return guids;
		}
		/// <summary>
		/// Every entry is currently shown. The array is one-to-one with the list passed in.
		/// </summary>
		private bool[] GenerateDisplayFlags(List<T> products)
		{
			bool[] displayFlags = null;

			lock (_resultLock)
			{
				// Preset display flags (all true)
				displayFlags = new bool[products.Count];
				for (int i = 0; i < displayFlags.Length; i++) displayFlags[i] = true;
			}
			return displayFlags;
		}
		private List<SolutionPreview> GeneratePreviews()
		{
			List<SolutionPreview> previews = new List<SolutionPreview>();

			lock (_resultLock)
			{
				// Set Display flags
				var displayFlags = GenerateDisplayFlags(_preparedSolutions);

				// Form Previews
				for (int i = 0; i < _preparedSolutions.Count; i++)
				{
					// Check object type
					if (_preparedSolutions[i] is SolutionChromosome_Houses)
					{
						// Cast
						var chromosome = _preparedSolutions[i] as SolutionChromosome_Houses;

						// Create preview object
						var preview = new SolutionPreview();
						preview.BuildingOutlines = chromosome.Solution.Generated.HousesOutlines.ToList();
						preview.Parcels = chromosome.Solution.Generated.Parcels.Select(p => p.Boundary).ToList();

						// Other meta
						preview.ChromosomeOrigin = chromosome.Origin;
						preview.Result = string.Empty;
						preview.Objectives = chromosome.Objectives.Select(o => o.ToString()).ToArray();
						preview.Display = displayFlags[i];

						// Save
						previews.Add(preview);
					}
				}
			}
			return previews;
		}

		#region Generative Algorithms
		/// <summary>
		/// Cycles Random, Mutation, Crossover by call count: calls 0, 1, 2, 3 give R, M, X, R.
		/// Until FirstSize ids are enqueued, and while no valid solution is kept, every call makes
		/// a random one, so selection has a population to draw from.
		/// </summary>
		private void EnqueueNextSolution()
		{
			// Determine Algorithm to Use (moved outside lock to reduce time of to be applied lock)
			var algo = (GenerationAlgorithm)(_enqueueAlgorithm++ % 3);

			// Initialize
			T chromosome = default;

			// Random Solution
			if (_enqueuedTotal < (int)OptimizationSettings.FirstSize || algo == GenerationAlgorithm.Random || _preparedSolutions.Count == 0)
			{
				lock (_rngLock)
				{
					// Register the chromosome order index
					int decision = _enqueuedTotal++;

					// Create the chromosome
					chromosome = (T)_chromosomePrototype.Clone(false); // deep cloning may be required in the furture
					chromosome.MakeRandom(_rng.NextRandomInteger());
					chromosome.Id = decision;
					chromosome.Origin = $"O={decision}";
					chromosome.OriginData = new ChromosomeOriginData(new int[] { }, "Random");
				}
			}
			// Mutated Solution
			else if (algo == GenerationAlgorithm.Mutation)
			{
				// Selection happens before the RNG lock is taken here. TournamentSelection takes
				// the result lock and then the RNG lock itself.
				var chromosomeA = TournamentSelection((int)OptimizationSettings.MutationTournamentSize);

				lock (_rngLock)
				{
					// Register the chromosome order index
					int decision = _enqueuedTotal++;

					// Create the chromosome
					chromosome = (T)chromosomeA.Mutate((double)OptimizationSettings.MutationProbability, (double)OptimizationSettings.MutationRate, _rng.NextRandomInteger(), (int)OptimizationSettings.MutationSmoothingFactor);
					chromosome.Id = decision;
					chromosome.Origin += $"->M={decision}";
					chromosome.OriginData = new ChromosomeOriginData(new int[] { chromosomeA.Id }, "Mutation");
				}
			}
			// Crossed-Over Solution
			else if (algo == GenerationAlgorithm.Crossover)
			{
				T chromosomeA = TournamentSelection((int)OptimizationSettings.CrossoverTournamentSize);
				T chromosomeB = TournamentSelection((int)OptimizationSettings.CrossoverTournamentSize);

				// Tries up to 100 draws to get a second parent with a different Id. If every draw
				// returns A, the crossover goes ahead with the same parent twice.
				var tryCount = 100;
				for (int i = 0; i < tryCount; i++)
				{
					chromosomeB = TournamentSelection((int)OptimizationSettings.CrossoverTournamentSize);
					if (chromosomeA.Id != chromosomeB.Id) break;
				}

				ValueTuple<T, T> pair = default;
				lock (_rngLock)
				{
					// Register the chromosome order indices
					int decisionA = _enqueuedTotal++;
					int decisionB = _enqueuedTotal++;

					// Produce two pairs
					var temps = chromosomeA.SimulatedBinaryCrossover(chromosomeB, (double)OptimizationSettings.CrossoverProbability, (double)OptimizationSettings.CrossoverDistributionIndex, _rng.NextRandomInteger(), (double)OptimizationSettings.CrossoverMiParameter);
					pair = new ValueTuple<T, T>((T)temps.Item1, (T)temps.Item2);

					pair.Item1.Id = decisionA;
					pair.Item1.Origin += $"->X({chromosomeB.Id})={decisionA}";
					pair.Item1.OriginData = new ChromosomeOriginData(new int[] { chromosomeA.Id, chromosomeB.Id }, "Crossover-A");

					pair.Item2.Id = decisionB;
					pair.Item2.Origin += $"->X({chromosomeB.Id})={decisionB}";
					pair.Item2.OriginData = new ChromosomeOriginData(new int[] { chromosomeA.Id, chromosomeB.Id }, "Crossover-B");
				}

				// Select one and add the other to a queue
				chromosome = pair.Item2;
				_unevaluatedSolutions.Add(pair.Item1);
			}

			// Add
			if (chromosome != null) _unevaluatedSolutions.Add(chromosome);
		}
		#endregion

		#region Offline Generative Solution Save Functions
		/// <summary>
		/// Adds each missing key with an empty value and then overwrites all of them, so every
		/// solution carries the full key set. The settings are stored as JSON under the settings'
		/// short name.
		/// </summary>
		private void SaveSolutionData(ref Solution_Houses solution, int id, string chromosomeOrigin, int rank, Objective[] objectives, bool displayFlag)
		{
			// Check
			if (solution == null || solution.Generated == null || solution.Data == null) return;

			// Prepare keys
			var settingKey = OptimizationSettings.ShortName;
			if (!solution.Data.ContainsKey(settingKey)) solution.Data.Add(settingKey, "");
			if (!solution.Data.ContainsKey(CallaNex.Settings.Enums.SolutionDataKeyEnum.Optimization_seed.ToString())) solution.Data.Add(CallaNex.Settings.Enums.SolutionDataKeyEnum.Optimization_seed.ToString(), "");
			if (!solution.Data.ContainsKey(CallaNex.Settings.Enums.SolutionDataKeyEnum.Optimization_rank.ToString())) solution.Data.Add(CallaNex.Settings.Enums.SolutionDataKeyEnum.Optimization_rank.ToString(), "");
			if (!solution.Data.ContainsKey(CallaNex.Settings.Enums.SolutionDataKeyEnum.Display.ToString())) solution.Data.Add(CallaNex.Settings.Enums.SolutionDataKeyEnum.Display.ToString(), "");
			if (!solution.Data.ContainsKey(CallaNex.Settings.Enums.SolutionDataKeyEnum.Optimization_objectives.ToString())) solution.Data.Add(CallaNex.Settings.Enums.SolutionDataKeyEnum.Optimization_objectives.ToString(), "");
			if (!solution.Data.ContainsKey(CallaNex.Settings.Enums.SolutionDataKeyEnum.Optimization_id.ToString())) solution.Data.Add(CallaNex.Settings.Enums.SolutionDataKeyEnum.Optimization_id.ToString(), "");
			if (!solution.Data.ContainsKey(CallaNex.Settings.Enums.SolutionDataKeyEnum.originKey.ToString())) solution.Data.Add(CallaNex.Settings.Enums.SolutionDataKeyEnum.originKey.ToString(), "");

			// Save values
			solution.Data[CallaNex.Settings.Enums.SolutionDataKeyEnum.Optimization_id.ToString()] = id.ToString();
			solution.Data[CallaNex.Settings.Enums.SolutionDataKeyEnum.Optimization_seed.ToString()] = _rng.Seed.ToString();
			solution.Data[CallaNex.Settings.Enums.SolutionDataKeyEnum.originKey.ToString()] = chromosomeOrigin;
			solution.Data[CallaNex.Settings.Enums.SolutionDataKeyEnum.Optimization_rank.ToString()] = rank.ToString();
			solution.Data[CallaNex.Settings.Enums.SolutionDataKeyEnum.Display.ToString()] = displayFlag.ToString();
			solution.Data[CallaNex.Settings.Enums.SolutionDataKeyEnum.Optimization_objectives.ToString()] = string.Join(Environment.NewLine, objectives);
			solution.Data[settingKey] = OptimizationSettings.ToJson();
		}
		#endregion

		#region Pareto Front Nondominated Sorting GA-II
		/// <summary>
		/// Draws distinct members without replacement and returns the best after sorting. The
		/// participant count is first limited to between 1 and the population size, for example 7
		/// requested from 4 members gives 4.
		/// </summary>
		public T TournamentSelection(int numberOfParticipants)
		{
			lock (_resultLock)
			{
				// Prepare
				lock (_rngLock)
				{
					// Validate and Constrain values
					int populationSize = _preparedSolutions.Count;
					_rng.Constrain(ref numberOfParticipants, 1, populationSize);
				}

				lock (_rngLock)
				{
					// Pick indices
					List<T> participants = new List<T>();

					// Different Reffering
					List<int> indices = Enumerable.Range(0, _preparedSolutions.Count).ToList();
					for (int i = 0; i < numberOfParticipants; i++)
					{
						int randomIndex = _rng.NextRandomInteger(0, indices.Count - 1);
						participants.Add(_preparedSolutions[indices[randomIndex]]);
						indices.RemoveAt(randomIndex);
					}

					// Sort
					participants.Sort();

					// Return
					return participants[0];
				}
			}
		}
		/// <summary>
		/// Front 0 holds the chromosomes no one dominates. Each later front holds those whose last
		/// dominator sat in the previous front. The loop stops at the first empty front, which is
		/// then removed.
		/// </summary>
		public List<List<T>> GetFrontsFastNonDominatedSort()
		{
			// Cache to a list
			List<T> populations = new List<T>(_preparedSolutions);

			// Initialize
			List<List<T>> f = new List<List<T>>();
			List<T> fronts = new List<T>();

			// Iterate
			for (int i = 0; i < populations.Count; i++)
			{
				// Prepare
				T p = populations[i];
				p.ResetPopulationRank();

				// Compare with others (n complexity)
				for (int j = 0; j < populations.Count; j++)
				{
					// Avoid self comparison
					if (i != j)
					{
						var q = populations[j];

						// Identify if thic Chromosome "p" Dominates any "q", 
						if (p.Dominates(q))
						{
							p.DominatedIndices.Add(j);
						}
						else if (q.Dominates(p))
						{
							p.DominatedByCount++;
						}
					}
				}

				// Add Chromosome to front if there is no Dominant
				if (p.DominatedByCount == 0)
				{
					p.Rank = 0;
					fronts.Add(p);
				}
			}

			// Add first fornt
			f.Add(fronts);

			// Local variables
			int rank = 0;

			// Iterate (this iteration cycles is directly proportional to the number of fronts)
			while (f[rank].Count > 0)
			{
				List<T> Q = new List<T>();

				// Iterate through all ranking
				foreach (var p in f[rank])
				{
					// Iterate through independent elements
					foreach (var n in p.DominatedIndices)
					{
						var q = populations[n];

						// Update dominated count
						q.DominatedByCount--;

						// Add if it is no longer dominated
						if (q.DominatedByCount == 0) { q.Rank = rank + 1; Q.Add(q); }
					}
				}

				// Move on to the next rank
				rank++;
				f.Add(Q);
			}

			// Remove last empty front
			f.RemoveAt(f.Count - 1);

			return f;
		}
		/// <summary>
		/// Strength is how many others a chromosome dominates. Raw fitness is the sum of the
		/// strengths of the chromosomes it dominates: if A dominates B (strength 2) and C (strength
		/// 1), A's raw fitness is 3.
		/// </summary>
		public void CalculateStrengthAndRawFitness()
		{
			// Cast results to a list
			var populations = new List<T>(_preparedSolutions);
			if (populations.Count < 1) return;

			// Prepare objective container
			List<double>[] collectedObjectives = new List<double>[_chromosomePrototype.Objectives.Length];
			for (int i = 0; i < _chromosomePrototype.Objectives.Length; i++)
			{
				collectedObjectives[i] = new List<double>();
				foreach (var p in populations) collectedObjectives[i].Add(p.Objectives[i].Value);
			}

			// Prepare Normalized Fitness
			for (int i = 0; i < _chromosomePrototype.Objectives.Length; i++)
			{
				// Prepare One Dimension Interval
				Interval1D objectiveInterval = new Interval1D(collectedObjectives[i]);

				// Save values collectively to Normalized Fitness value
				foreach (var p in populations) p.NormalizedFitness += objectiveInterval.GetRatio(p.Objectives[i].Value);
			}

			// Prepare Strength values
			for (int i = 0; i < populations.Count; i++)
			{
				int strength = 0;

				// Compare
				for (int j = 0; j < populations.Count; j++)
				{
					if (i != j)
					{
						if (populations[i].Dominates(populations[j])) strength++;
					}
				}

				// Assign
				populations[i].Strength = strength;
			}

			// Prepare Raw Fitness values
			for (int i = 0; i < populations.Count; i++)
			{
				double rawFitness = 0;

				// Compare
				for (int j = 0; j < populations.Count; j++)
				{
					if (i != j)
					{
						if (populations[i].Dominates(populations[j]))
						{
							rawFitness += populations[j].Strength;
						}
					}
				}

				// Assign
				populations[i].RawFitness = rawFitness;
			}
		}
		/// <summary>
		/// Mean objective-space distance from each chromosome to all the others, averaged over
		/// Count - 1 peers.
		/// </summary>
		public void CalculateObjectivesDiversity()
		{
			// Cast results to a list
			var populations = new List<T>(_preparedSolutions);

			// Calculate metric
			for (int i = 0; i < populations.Count; i++)
			{
				var p = populations[i];
				p.ObjectivesDiversity = 0; // reset
				for (int j = 0; j < populations.Count; j++)
				{
					if (i != j)
					{
						var q = populations[j];

						// Calculate Grid Square distance
						p.ObjectivesDiversity += p.GetObjectivesDistance(q);
					}
				}

				// Average
				p.ObjectivesDiversity /= (populations.Count - 1);
			}
		}
		/// <summary>
		/// Mean genetic distance from each chromosome to all the others, averaged over Count - 1
		/// peers.
		/// </summary>
		public void CalculateGeneticDiversity()
		{
			// Cast results to a list
			var populations = new List<T>(_preparedSolutions);

			// Calculate metric
			for (int i = 0; i < populations.Count; i++)
			{
				var p = populations[i];
				p.GeneticDiversity = 0; // reset
				for (int j = 0; j < populations.Count; j++)
				{
					if (i != j)
					{
						var q = populations[j];

						// Calculate Grid Square distance
						p.GeneticDiversity += p.GetGeneticDistance(q);
					}
				}

				// Average
				p.GeneticDiversity /= (populations.Count - 1);
			}
		}
		#endregion
	}
}
