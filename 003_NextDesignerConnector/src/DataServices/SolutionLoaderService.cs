using NextDesignerConnector.Interfaces;
using NextDesignerConnector.Repositories;
using NextDesignerConnector.DataModels;
using NextDesignerElements;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace NextDesignerConnector.DataServices;

public class SolutionLoaderService : ISolutionLoaderService
{
    private readonly SolutionRepository<Solution> _solutionRepo;
    private readonly SolutionDataRepository<SolutionData> _solutionDataRepo;
    private readonly IApplicationService _appService;
    private readonly IDocumentManager _docManager;
    private readonly Connector.Interfaces.IDataService _dataService;
    private readonly string _iconFolder;
    private readonly ILogger _logger;
    private readonly Connector.Interfaces.IExceptionHandler _exceptionHandler;

    public SolutionLoaderService(
        SolutionRepository<Solution> solutionRepo,
        SolutionDataRepository<SolutionData> solutionDataRepo,
        IApplicationService appService,
        IDocumentManager docManager,
        Connector.Interfaces.IDataService dataService,
        Connector.Interfaces.IExceptionHandler exceptionHandler,
        ILogger<SolutionLoaderService> logger)
    {
        _solutionRepo = solutionRepo;
        _solutionDataRepo = solutionDataRepo;
        _appService = appService;
        _docManager = docManager;
        _dataService = dataService;
        _exceptionHandler = exceptionHandler;
        _logger = logger;
    }

    /// <summary>
    /// Streams solution data as soon as each one is ready, in any order.
    /// Honors cancellation.
    /// </summary>
    public async IAsyncEnumerable<SolutionData> StreamSolutionsAsync(
        IEnumerable<Guid> guids,
        int maxConcurrency = 10,
        [EnumeratorCancellation] CancellationToken ct = default)
    {
        if (guids == null)
            yield break;

        // STEP 1: dedupe so we never process or download the same solution twice  
        var distinctGuids = guids.Distinct().ToList();

        // STEP 2: build a block that, given a GUID, fetches and returns SolutionData  
        var fetchBlock = new TransformBlock<Guid, SolutionData>(
            async guid =>
            {
                try
                {
                    // Cancellation is checked before the cache lookup, so items still queued when
                    // the token fires do not start any work.
                    return await LoadOrGetAsync(guid, ct);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is rethrown rather than turned into null, so the block faults
                    // or cancels and the caller sees it, not a silently shortened stream.
                    throw;
                }
                catch (Exception ex)
                {
                    // log it, notify user, but don't blow up the entire pipeline  
                    _logger.LogError(ex, "Error processing solution {SolutionId}", guid);
                    _exceptionHandler.HandleException(ex, true);
                    // Null marks a failed item; the consumer loop drops nulls, so one bad solution
                    // never stops the others.
                    return null;
                }
            },
            new ExecutionDataflowBlockOptions
            {
                MaxDegreeOfParallelism = maxConcurrency,
                CancellationToken = ct
            });

        // STEP 3: wire up your GUIDs into the block  
        foreach (var guid in distinctGuids)
            fetchBlock.Post(guid);

        // STEP 4: signal “no more items” once they’re all posted  
        fetchBlock.Complete();

        // STEP 5: now pull from the block until it’s completed  
        while (await fetchBlock.OutputAvailableAsync(ct))
        {
            // OutputAvailableAsync returns false only after Complete and every item has been
            // drained, so this receive always has an item.
            SolutionData result = await fetchBlock.ReceiveAsync(ct);
            if (result is null)
                continue; // skip any that errored out

            yield return result;
        }

        // if the block faulted with non‐cancellation exceptions, rethrow them:
        await fetchBlock.Completion;
    }

    /// <summary>
    /// Any download counts as a cache miss, even for an id another worker is fetching at that
    /// moment; deduplication only covers ids within one call.
    /// </summary>
    private async Task<SolutionData> LoadOrGetAsync(Guid guid, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // if we've already loaded it, pull from the repo cache  
        var existing = await _solutionDataRepo.Get(guid).ConfigureAwait(false);
        // A cached entry is returned as is, with no check on how fresh it is.
        if (existing != null)
            return existing;

        // otherwise do the heavy download  
        var data = await _docManager.GetSolutionData(guid);
        // write back to cache so next time is instant  
        await _solutionDataRepo.Add(data, false).ConfigureAwait(false);
        // The item is returned only after the cache write finishes, so an error in Add fails this
        // item even though the download worked.
        return data;
    }
}
