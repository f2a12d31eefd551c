/*
 * Runs a solver for the active project and turns its progress reports into generator status events
 * sent to a caller-supplied handler. GenerateSolutionsRuns either resets all state and builds a
 * new SiteSolver_Dynamic with a fresh random seed, or resumes the solver that is already paused.
 * Progress reaches OnProgressChanged, which processes solutions on the thread pool and reports
 * counts. StopGeneration pauses and saves, stops both channels and the solver, waits for pending
 * processing, then trims the repository to the solver's results plus any starred guids before
 * resetting. The flags _isPaused, IsStopping and IsRunning are shared by these paths and decide
 * whether a call resets or resumes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connector.DataModels.EventArgs;
using Connector.Interfaces;
using Connector.Containers;
using Microsoft.Extensions.Logging;
using NextDesignerConnector.DataModels;
using NextDesignerConnector.DataModels.Enums;
using NextDesignerConnector.Interfaces;
using NextDesignerConnector.Repositories;
using NextDesignerElements;
using CallaNex.Config.Settings;
using CallaNex.Config.Parameters;
using CallaNex.Optimization.Elements;
using CallaNex.Solvers;
using TaskStatus = Connector.Enums.TaskStatus;

namespace NextDesignerConnector.NextDesignerServices
{
    public class NextDesignerGeneratorSolutionOptimizerServiceAsync : INextDesignerGeneratorService, INextDesignerServices
    {
        private IDialogService _dialog;
        private IExceptionHandler _exceptionHandler;
        private ILogger<NextDesignerGeneratorSolutionOptimizerServiceAsync> _logger;
        private OptimizationSettings _settings;
        private IDocumentManager _documentManager;
        private IDataService _dataService;
        private SolutionRepository<Solution> _solutionRepository;
        private SolutionDataService _solutionDataService;

        private readonly ChannelContainer<SolutionData> _solutionDataChannel;
        private readonly ChannelContainer<Solution> _solutionChannel;

        private SiteSolver_Dynamic _solver;
        private Progress<OptimizationProgress>? _progress;
        private ChannelContainer<SolutionData> _channelContainer;
        private CancellationTokenSource _cancellationTokenSource;
        private Input _input;
        /// <summary>
        /// Holds the processing tasks started by OnProgressChanged, so StopGeneration can await
        /// them all before it compares repository contents; the list is recreated on each
        /// GenerateSolutionsRuns call.
        /// </summary>
        List<Task> solutionDataTasks;
        private OptimizationUtility utility;
        /// <summary>
        /// Captured by GenerateSolutionsRuns; every method reports status through it, and until the
        /// first run it is null, so no events are raised.
        /// </summary>
        private EventHandler<TaskStatusEventArgs> _handler;
        
        public bool HasSolutions => GeneratedSolutions.Count > 0;
        public bool IsRunning { get; private set; }

        /// <summary>
        /// Set by OnPaused; while true, the next GenerateSolutionsRuns skips Reset and reuses the
        /// existing solver and input.
        /// </summary>
        private bool _isPaused { get; set; }
        public bool Autosave { get; set; }
        /// <summary>
        /// Set by StopSolving and StopGeneration and cleared by Reset and ResetSolver;
        /// OnProgressChanged reads it so that reaching the limit starts StopGeneration only once.
        /// </summary>
        public bool IsStopping { get ; set; }

        public HashSet<Guid> GeneratedSolutions { get; set; }
        public HashSet<Guid> GeneratedSolutionsTotal { get; set; }
        public Dictionary<Guid, Solution> GeneratedSolutionsDictonary { get; set; }

        private object _sync = new object();

        public NextDesignerGeneratorSolutionOptimizerServiceAsync
            (ILogger<NextDesignerGeneratorSolutionOptimizerServiceAsync> logger,
            IExceptionHandler exceptionHandler,IDialogService dialog, IDocumentManager documentManager,
            IDataService dataService,
            ChannelContainer<Solution> solutionChannel,
            ChannelContainer<SolutionData> solutionDataChannel,
            SolutionRepository<Solution> solutionRepository,
            SolutionDataService solutionDataService)
        {
            _dialog = dialog;
            _logger = logger;
            _settings = OptimizationSettings.GetDefault();
            _documentManager = documentManager;
            _dataService = dataService;
            IsRunning = false;
            Autosave = true;
            _solver = null;
            _progress = null;
            _solutionDataChannel = solutionDataChannel;
            _solutionChannel = solutionChannel;
            _solutionRepository = solutionRepository;
            GeneratedSolutions = new HashSet<Guid>();
            GeneratedSolutionsTotal = new HashSet<Guid>();
            _isPaused = false;
            _solutionDataService = solutionDataService;
            _exceptionHandler = exceptionHandler;

        }

        
        public async Task GenerateSolutionsRuns(EventHandler<TaskStatusEventArgs> handler, CancellationTokenSource? cancelationTokenSource = null)
        {
            solutionDataTasks = new List<Task>();
            _solutionDataService?.Restart();

            // Read before the flag is cleared, so a resumed run later skips building a solver and
            // skips the Started event.
            bool resuming = _isPaused;
            if (_isPaused == false)
                await Reset();
            else
                _isPaused = false;

            // if cancelationTokenSource is provided its used to cancel the generator in this micro domain
            if (cancelationTokenSource == null)
                _cancellationTokenSource = new CancellationTokenSource();
            else
                _cancellationTokenSource = cancelationTokenSource;

            _handler = handler;
            IsRunning = false;
            // Incremented on every call, resumes included; the value becomes part of the report
            // file names written by StopSolving and OnPaused.
            _documentManager.ActiveProject.CurrentGenerationID++;


            // Main call for solver !
            try
            {
                Solution solution = new Solution();
                solution.Input = _input;

                var optimalizationSettings = _documentManager.OptimalisationSettings;
                // Falls back to defaults when the document has no settings; on a fresh run the
                // chosen object is written back to the document, which OnProgressChanged later
                // reads for SolutionsLimit.
                if (_documentManager.OptimalisationSettings == null)
                    optimalizationSettings = OptimizationSettings.GetDefault();

                if (resuming == false)
                {
                    // Each fresh run gets a seed taken from the hash of a new Guid, so two runs
                    // differ unless a seed is set elsewhere.
                    optimalizationSettings.Seed = new OptimizationSeed()
                    {
                        Value = Guid.NewGuid().GetHashCode()
                    };

                    _solver = new SiteSolver_Dynamic(solution, optimalizationSettings);

                    _solver.OptimizationSettings = optimalizationSettings;
                    _solver.Reset();
                    _documentManager.OptimalisationSettings = optimalizationSettings;
                    _handler?.Invoke(this, new TaskStatusEventArgs(TaskStatus.Started));
                }
                // On resume this reuses the solver created by an earlier call, with its state
                // intact.
                _solver.StartSolving(_progress, cancellationTokenSource:cancelationTokenSource);

                _handler?.Invoke(this, new TaskStatusEventArgs(TaskStatus.Running));
            }
            catch (OperationCanceledException e)
            {
                // A cancellation is treated as a pause: the solver stops with Paused status, then
                // OnPaused saves and sets _isPaused, so the next call resumes instead of
                // resetting. The final event is Canceled.
                await StopSolving(TaskStatus.Paused);
                await OnPaused();
                _handler?.Invoke(this, new TaskStatusEventArgs(TaskStatus.Canceled));
            }
            catch (Exception ex)
            {
                // Any other failure clears the pause flag, so the next call starts over through
                // Reset.
                await StopSolving(TaskStatus.Faulted);
                _handler?.Invoke(this, new TaskStatusEventArgs(TaskStatus.Faulted, ex.Message));
                _isPaused = false;
            }
        }

        public async Task StopSolving(TaskStatus status = TaskStatus.Faulted)
        {

            _logger.LogInformation("Generator Stopped");

            // not permitted to write data to disc
            IsStopping = true;
            IsRunning = false;
            _solver?.StopSolving();
            // The error report name joins the generation ID and the project guid; for example,
            // generation 3 gives "GenerationReport_Error3" followed by the guid, in the project
            // folder.
            await _dataService.StoreDataAsync(_solver?.SolverReport, Path.Combine(_documentManager.ActiveProject.ProjectPath, "GenerationReport_Error" + _documentManager.ActiveProject.CurrentGenerationID.ToString() + _input?.ProjectData.Guid.ToString()));
            _handler?.Invoke(this, new TaskStatusEventArgs(status));

        }

        public async Task Reset()
        {
            _logger.LogInformation("Generator Restarted");

            // Overwrite the fields in the Generator
            GeneratedSolutions = new HashSet<Guid>();
            GeneratedSolutionsTotal = new HashSet<Guid>();
            // Besides the generator sets, Reset empties the project's solution list, both channels
            // and the repository, so nothing from a previous run remains.
            _documentManager.ActiveProject.Solutions = new List<Solution>();

            ResetSolver();
            _solutionChannel.Restart();
            _solutionDataChannel.Restart();
            IsStopping = false;

            await _solutionRepository.Clean();
        }
        private void ResetSolver()
        {
            _input = null;
            _solver = null;

            // Detaching from the old Progress instance keeps reports still queued on it from
            // reaching OnProgressChanged after the reset.
            if (_progress != null)
                _progress.ProgressChanged -= this.OnProgressChanged;

            _progress = new Progress<OptimizationProgress>();
            _progress.ProgressChanged += this.OnProgressChanged;

            // Built from the project's current data and input model, so each reset picks up edits
            // made since the last run.
            _input = new Input(_documentManager.ActiveProject.ProjectData, _documentManager.ActiveProject.InputModel);
            _cancellationTokenSource = null;
            _isPaused = false;
            IsStopping = false;
            IsRunning = false;
        }


        /// <summary>
        /// Called for each solver report. The solutions are processed on the thread pool, and the
        /// task is recorded before it is awaited so that StopGeneration can wait for it.
        /// </summary>
        private async void OnProgressChanged(object sender, OptimizationProgress e)
        {
            // Process the solutions
            var solutuions = e.Solutions;

            var generationTask = Task.Run(() =>
            {
                var data = _solutionDataService.ProcessSolutions(solutuions);
                return data;
            });

            solutionDataTasks.Add(generationTask);

            var result = await generationTask;
            // Null entries returned by processing are dropped before the list goes out in the
            // status data.
            List<SolutionData>? resultList = result.Where(sd => sd != null).ToList();

            // Display neccesary statistics and output for the generator status
            GeneratorData generatorData = new GeneratorData()
            {
                GeneratorReport = e.ToString(),
                TotalSolutionsGenerated = e.ProcessedCount,
                TotalSolutionsProgress = (double)e.ProcessedCount / _documentManager.OptimalisationSettings.SolutionsLimit.Value,
                SolutionsInPool = e.SolutionsGuids.Count(),
                GeneratorStatus = TaskStatus.Running,
                data = resultList
            };

            // The progress fraction above is ProcessedCount divided by SolutionsLimit; for
            // example, 250 of 1000 gives 0.25. Once the count reaches the limit and no stop is
            // under way, the generator stops itself.
            if(IsStopping == false && e.ProcessedCount >= _documentManager.OptimalisationSettings.SolutionsLimit.Value)
               await StopGeneration();

            _handler?.Invoke(this, new TaskStatusEventArgs(TaskStatus.Running, generatorData));
        }

        /// <summary>
        /// Marks the generator paused, saves the project and emits Paused; OnPaused is used both by
        /// cancellation and as the first step of StopGeneration.
        /// </summary>
        private async Task OnPaused()
        {
            _logger.LogInformation("Generator Paused");
            _isPaused = true;
            IsRunning = false;

            List<(bool, string, string, string)> passedConstraints = new List<(bool, string, string, string)>();

            await _documentManager.SaveActiveProject();

            // A success report is written only when the solver report is longer than two
            // characters.
            if (_solver?.SolverReport.Length > 2)
            {
                await _dataService.StoreDataAsync(_solver?.SolverReport, Path.Combine(_documentManager.ActiveProject.ProjectPath, "GenerationReport_Success" + _documentManager.ActiveProject.CurrentGenerationID.ToString() + _input.ProjectData.Guid.ToString()));
            }
            _handler?.Invoke(this, new TaskStatusEventArgs(TaskStatus.Paused));

        }
        public async Task StopGeneration(List<Guid>? starredSolutions = null)
        {
            _logger.LogInformation("Generator Stopping");
            // Progress still arriving while stopping must not start another stop.
            IsStopping = true;
            _handler?.Invoke(this, new TaskStatusEventArgs(TaskStatus.Stopping));
            try
            {
                // Retrieve solutions from generator (. OnPaused())
                List<(bool, string, string, string)> passedConstraints = new List<(bool, string, string, string)>();

                // Saving through OnPaused comes first; it leaves _isPaused true until the end of a
                // successful stop clears it.
                await OnPaused().ConfigureAwait(false);

                // Both channels are stopped before the solver, and their IsComplete tasks are
                // awaited afterwards, so no items are still in flight when the repository is
                // trimmed.
                _solutionChannel.Stop();
                _solutionDataChannel.Stop();

                await Task.Run(() =>
                {
                    _solver?.StopSolving();
                }).ConfigureAwait(false);


                await Task.WhenAll
                    ( _solutionChannel.IsComplete
                    , _solutionDataChannel.IsComplete).ConfigureAwait(false);

                try
                {
                    // When the solver has no results, the stop ends here as Faulted and the
                    // repository is left untouched.
                    if (_solver?.GetResults(out passedConstraints).Count == 0)
                    {
                        _handler?.Invoke(this, new TaskStatusEventArgs(TaskStatus.Faulted));
                        return;
                    }
                }
                catch
                {
                    _dialog.ShowDialog("Error", "No solutions has been generated. Check Zone Settings.");
                    _handler?.Invoke(this, new TaskStatusEventArgs(TaskStatus.Faulted));
                }

                List<Solution> solutuions = _solver?.GetResults(out passedConstraints);

                if (solutuions == null || solutuions.Count==0)
                {
                    _handler?.Invoke(this, new TaskStatusEventArgs(TaskStatus.Success));
                    return;
                }

                // The guids to keep are the solver's final results plus those the caller starred.
                var starredSolutionsGuids = new HashSet<Guid>(solutuions.Select(x => x.Guid));
                if (starredSolutions != null)
                {
                    foreach (var starred in starredSolutions)
                    {
                        starredSolutionsGuids.Add(starred);
                    }
                }
                
                // Waits for every progress-processing task, so the repository holds all processed
                // solutions before it is compared with the keep set.
                await Task.WhenAll(solutionDataTasks).ConfigureAwait(false);

                var allSolutions = _solutionRepository.GetAll().Select(s => s.Guid).ToHashSet();

                // Solutions to be removed
                var unStarred = allSolutions.Except(starredSolutionsGuids).ToList();

                // Example: repository {A,B,C}, results {A} and starred {C}: only B is removed.
                if (unStarred.Count > 0)
                {
                    await _solutionRepository.Remove(unStarred).ConfigureAwait(false);
                }

                if (starredSolutions != null)
                {
                    // Each starred solution is reloaded, flagged with Starred set to "true", and
                    // added back with the second argument true.
                    foreach (var guid in starredSolutions) { 
                        var solution = await _solutionRepository.Get(guid).ConfigureAwait(false);
                        solution.Data[SolutionDatasEnum.Starred.ToString()] = "true";

                        await _solutionRepository.Add(solution, true).ConfigureAwait(false);
                    }
                }

                // Everything kept is stored before Clean runs.
                await _solutionRepository.StoreAll().ConfigureAwait(false);
                await _solutionRepository.Clean().ConfigureAwait(false);
                _isPaused = false;
                // Resetting the solver and restarting the channels leave the service ready for a
                // fresh GenerateSolutionsRuns call, which will not resume.
                ResetSolver();
                _solutionChannel.Restart();
                _solutionDataChannel.Restart();


                _handler?.Invoke(this, new TaskStatusEventArgs(TaskStatus.Success));
            }

            catch (Exception e)
            {
                // Any failure in the stop is passed to the exception handler with the flag true
                // and reported as Faulted; the solver and channels are not reset here.
                _exceptionHandler?.HandleException(e, true);
                _handler?.Invoke(this, new TaskStatusEventArgs(TaskStatus.Faulted));
            }

        }

    }
}
