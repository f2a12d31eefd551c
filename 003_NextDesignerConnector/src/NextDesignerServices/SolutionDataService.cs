/*
 * Turns incoming solutions into SolutionData summaries with icon bitmaps and registers them with
 * the active project. Solutions arrive by three routes: Run reads them in a loop, the channel's
 * DataAdded event hands them to ProcessSolution, or ProcessSolutions takes them as a batch. The
 * batch route processes unknown Guids concurrently through ProcessSolutionNoChannel and returns
 * cached summaries for known ones. The project's solution list, _quedSolutions and _solutionsData
 * are touched by background tasks under _sync. ProcessedSolutions counts the work and is reported
 * through OnDataProcessed.
 */
using Connector.Containers;
using Connector.DataModels;
using Connector.Interfaces;
using Microsoft.Extensions.Options;
using NextDesignerConnector.DataModels;
using NextDesignerConnector.DataModels.Enums;
using NextDesignerConnector.Extensions;
using NextDesignerConnector.Interfaces;
using NextDesignerConnector.Repositories;
using NextDesignerElements;
using NextDesignerGeometry.Extensions;
using CallaNex.Settings.Enums;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using static NextDesignerConnector.Repositories.SolutionRepository<NextDesignerElements.Solution>;
using TaskStatus = Connector.Enums.TaskStatus;

namespace NextDesignerConnector.NextDesignerServices;

public class SolutionDataService : ISolutionDataService, IDisposable
{
    private ChannelContainer<Solution> _solutionChannel { get; }

    private ChannelContainer<SolutionData> _solutionDataChannel { get; }
    /// <summary>
    /// Count of processed solutions. Run and a successful Restart reset it to zero, and
    /// ProcessSolutionNoChannel increments it atomically and uses the result as the solution's
    /// number.
    /// </summary>
    public int ProcessedSolutions;
    /// <summary>
    /// Guids whose summary ProcessSolution has already built; a Guid listed here stops another icon
    /// render.
    /// </summary>
    HashSet<Guid> _quedSolutions;

    private IDocumentManager _documentManager;
    private IDataService _dataService;
    private IServiceProvider _serviceProvider;
    private AppSettings _appSettings;
    /// <summary>
    /// _sync guards ActiveProject.Solutions, _quedSolutions and _solutionsData, which are reached
    /// from several background tasks at once.
    /// </summary>
    object _lock = new();
    readonly object _sync = new();

    public SolutionDataService(IServiceProvider serviceProvider, IDocumentManager documentManager, IDataService dataService,
        ChannelContainer<Solution> solutionChannel,
        ChannelContainer<SolutionData> solutionDataChannel,
        SolutionDataRepository<SolutionData> solutionDataRepository,
        SolutionRepository<Solution> solutionRepository,
        IOptions<AppSettings> appData
        )
    {
        _documentManager = documentManager;
        _dataService = dataService;
        _appSettings = appData.Value;
        _solutionChannel = solutionChannel;
        // Each solution posted to the channel is also handled by OnSolutionPosted, independently
        // of the Run loop.
        _solutionChannel.DataAdded += OnSolutionPosted;

        solutionDataChannel.DataAdded += OnSolutionDataPosted;
        _solutionDataChannel = solutionDataChannel;
        _solutionDataRepository = solutionDataRepository;
        _solutionRepository = solutionRepository;

        _solutions = new HashSet<Solution>();
        _solutionsData = new HashSet<SolutionData>();

        ProcessedSolutions = 0;
        _quedSolutions = new HashSet<Guid>();
    }


    /// <summary>
    /// Clears the summary repository, then resets the counter; if Clean throws, the exception is
    /// swallowed and the counter keeps its value.
    /// </summary>
    public async void Restart()
    {
        try
        {
            await _solutionDataRepository.Clean();
            ProcessedSolutions = 0;
        }
        catch (Exception)
        {
        }
    }

    private SolutionDataRepository<SolutionData> _solutionDataRepository { get; set; }
    private SolutionRepository<Solution> _solutionRepository { get; set; }

    private HashSet<Solution> _solutions;
    /// <summary>
    /// Summaries built by ProcessSolution, used to tell whether a Guid is already summarized.
    /// </summary>
    private HashSet<SolutionData> _solutionsData;
    /// <summary>
    /// Public delegate field raised after a solution is handled; it may fire on thread-pool
    /// threads, so UI handlers must marshal back themselves.
    /// </summary>
    public EventHandler<Connector.DataModels.EventArgs.TaskStatusEventArgs> OnDataProcessed;

    public async Task Run()
    {
        ProcessedSolutions = 0;

        // Loops while the reader reports more data. Each visible solution is started without being
        // awaited, so Run keeps reading and never sees failures from ProcessSolution.
        while (await _solutionChannel.channel.Reader.WaitToReadAsync())
        {
            var newSolution = await _solutionChannel.channel.Reader.ReadAsync();

            newSolution.Data.TryGetValue(SolutionDataKeyEnum.Display.ToString(), out var vis);
            // Any solution without a readable Visible entry is skipped.
            if (!bool.TryParse(vis, out var isVisible) || !isVisible) continue;
            _solutions.Add(newSolution);
            _ = ProcessSolution(newSolution);
        }
    }

    public async Task<List<SolutionData>> ProcessSolutions(
    List<Solution> solutions,
    CancellationTokenSource? cts = null)
    {
        cts ??= new CancellationTokenSource();

        // only visible
        var visibleSolutions = solutions
            .Where(sol => sol.Data.TryGetValue(SolutionDataKeyEnum.Display.ToString(), out var flag) && bool.TryParse(flag, out var f) && f)
            .ToList();

        HashSet<Guid> existingGuids;
        lock (_sync)
        {
            existingGuids = new HashSet<Guid>(
                _documentManager.ActiveProject.Solutions.Select(sol => sol.Guid));
        }

        // Example: a batch [A, B, B] with A already in the project gives new [B], because
        // duplicates keep the first, and toFetch [A].
        var newSolutions = visibleSolutions
            .Where(sol => !existingGuids.Contains(sol.Guid))
            .GroupBy(sol => sol.Guid)
            .Select(g => g.First())
            .ToList();

        lock (_sync)
        {
            // New solutions join the project before processing, so a later call treats their Guids
            // as existing.
            _documentManager.ActiveProject.Solutions.AddRange(newSolutions);
        }

        // spawn one task per new solution
        var tasks = newSolutions
            .Select(sol => ProcessSolutionNoChannel(sol))
            .ToList();

        SolutionData[] newResults;
        try
        {
            // A solution that fails inside ProcessSolutionNoChannel's try yields null instead of
            // faulting the whole batch.
            newResults = await Task.WhenAll(tasks).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            return new List<SolutionData>();
        }

        var toFetch = visibleSolutions
            .Where(sol => existingGuids.Contains(sol.Guid))
            .Select(sol => sol.Guid)
            .ToList();

        // Known solutions' summaries are read from the repository one at a time, and Guids it
        // doesn't hold are skipped.
        var existingResults = new List<SolutionData>();
        foreach (var g in toFetch)
        {
            var cached = await _solutionDataRepository.Get(g).ConfigureAwait(false);
            if (cached != null)
                existingResults.Add(cached);
        }
        // Cached summaries come first, then new ones in batch order, with null results removed.
        return existingResults
           .Concat(newResults.Where(r => r != null))
           .ToList();
    }

    public async Task<SolutionData> ProcessSolutionNoChannel(Solution solution)
    {
        // Each call gets a unique number even in parallel; for example, the third call gets 3 and
        // is named "Solution 0003".
        var sn = Interlocked.Increment(ref ProcessedSolutions);

        // This Add sits outside the try, so a repository failure reaches the caller instead of
        // returning null.
        await _solutionRepository.Add(solution, true);

        try
        {
            solution.Data["SolutionName"] = sn.ToString();
            solution.Data["AppVersion"] = _appSettings.Version;
            solution.Data["AppEnv"] = _appSettings.Environment;

            // An existing icon is reused. Otherwise the scene is composed and rendered on the
            // thread pool as a 400-pixel top view and stored as <IconPaths><Guid>.bmp.
            var iconPath = await _documentManager.GetExistingSolutionIconPath(solution.Guid).ConfigureAwait(false);
            if (iconPath is null)
            {
                // OnlyOnRanToCompletion cancels the store step if rendering throws, and the
                // resulting cancellation is caught below and turned into null.
                iconPath = await Task.Run(() =>
                        ElementSceneComposer.ComposeSolutionIcon(solution, _documentManager.ActiveProject.InputModel)?
                            .ToBitmap(NextDesignerGeometry.Enums.PartOfCube.TopFace, 400)
                    )
                    .ContinueWith(async bmpTask =>
                    {
                        var bitmap = bmpTask.Result;
                        var path = _documentManager.IconPaths + solution.Guid + ".bmp";
                        await _dataService.StoreDataAsync(bitmap, path).ConfigureAwait(false);
                        return path;
                    }, TaskContinuationOptions.OnlyOnRanToCompletion)
                    .Unwrap()
                    .ConfigureAwait(false);
            }

            // Rank needs an integer Optimization_rank entry; a missing key or text like "3.5"
            // throws, so the call returns null. IsStar is true only when Starred parses as true.
            var solData = new SolutionData(solution, iconPath, "")
            {
                Rank = int.Parse(
                    solution.Data[SolutionDataKeyEnum.Optimization_rank.ToString()]
                ),
                Name = $"Solution {sn:D4}",
                IsStar = solution.Data.TryGetValue(SolutionDatasEnum.Starred.ToString(), out var starValue)
                         && bool.TryParse(starValue, out bool star)
                         && star
            };
            await _solutionDataRepository.Add(solData, false).ConfigureAwait(false);

            OnDataProcessed?.Invoke(this,
                new Connector.DataModels.EventArgs.TaskStatusEventArgs(TaskStatus.Completed, sn));

            return solData;
        }
        catch (Exception)
        {
            // Any failure after the repository Add returns null, and the number already taken from
            // the counter stays used.
            return null;
        }
    }


    public async Task ProcessSolution(Solution solution)
    {
        bool loadedToCache = _solutionRepository.IsLoaded(solution.Guid);
        bool hasData;
        bool isLoadedToPoject = false;

        lock (_sync)
        {
            hasData = _solutionsData.Any(x => x.Guid.Equals(solution.Guid));
            isLoadedToPoject = _documentManager.ActiveProject.Solutions.Any(x => x.Guid.Equals(solution.Guid));
        }
        if (loadedToCache && hasData)
        {
            var sol = _solutionRepository.Get(solution.Guid);
            return;
        }

        if (!loadedToCache)
        {
            await _solutionRepository.Add(solution, false);
        }
        if (!isLoadedToPoject)
        {
            lock (_sync)
            {
                _documentManager.ActiveProject.Solutions.Add(solution);
            }
        }
        // A queued Guid already had its summary built by an earlier call, so its icon is not
        // rendered again.
        bool isQueed = false;
        lock (_sync)
        {
            isQueed = _quedSolutions.Any(x => x.Equals(solution.Guid));
        }

        string? icon = await _documentManager.GetExistingSolutionIconPath(solution.Guid);

        if (icon == null && !isQueed)
        {
            // Waits until CreateIcon has stored the bitmap; if it throws, the exception leaves
            // ProcessSolution and the summary and event are skipped.
            await Task.Run(() => CreateIcon(solution));
        }
        if (!hasData)
        {
            lock (_sync)
            {
                _quedSolutions.Add(solution.Guid);
            }
            // The summary always uses the <IconPaths><Guid>.bmp path, not the path returned above.
            icon = _documentManager.IconPaths + solution.Guid + ".bmp";
            var sd = new SolutionData(solution, icon, "");
            lock (_sync)
            {
                _solutionsData.Add(sd);
            }
        }
        ProcessedSolutions++;
        OnDataProcessed?.Invoke(this, new Connector.DataModels.EventArgs.TaskStatusEventArgs(TaskStatus.Completed, ProcessedSolutions));
    }
    /// <summary>
    /// Composes and renders a solution's icon and returns the stored path. It returns an empty
    /// string and writes nothing when no scene is composed, and it rethrows any render or store
    /// failure as a generic exception.
    /// </summary>
    private async Task<string> CreateIcon(Solution solution)
    {
        var elementScene = ElementSceneComposer.ComposeSolutionIcon(solution, _documentManager.ActiveProject.InputModel);
        if (elementScene is null) return string.Empty;

        Bitmap? loadedBitmap = null;
        string? icon = string.Empty;
        return await Task.Run(async () =>
        {
            try
            {

                loadedBitmap = elementScene?.ToBitmap(NextDesignerGeometry.Enums.PartOfCube.TopFace, 400);
                icon = _documentManager.IconPaths + solution.Guid + ".bmp";
                await _dataService.StoreDataAsync(loadedBitmap, icon);
                return icon;
            }
            catch (Exception)
            {
                throw new Exception("Couldn't create Icon");
            }
        });
    }

    /// <summary>
    /// Starts ProcessSolution on the thread pool without waiting, and makes no Display check,
    /// unlike Run.
    /// </summary>
    private void OnSolutionPosted(object sender, Connector.Containers.DataEventArgs<Solution> e)
    {
        var newSolution = e.Data;
        _ = Task.Run(() => ProcessSolution(newSolution));
    }
    private void OnSolutionDataPosted(object sender, Connector.Containers.DataEventArgs<SolutionData> e)
    {
        var newSolution = e.Data;
    }
    /// <summary>
    /// As an explicit interface implementation, this is reachable only through IDisposable. It
    /// detaches OnSolutionPosted, then disposes the solution channel.
    /// </summary>
    void IDisposable.Dispose()
    {
        _solutionChannel.DataAdded -= OnSolutionPosted;
        _solutionChannel?.Dispose();
    }
}
