/*
 * Streams solution data for the given guids as an async sequence, with a maxConcurrency parameter
 * that defaults to 10 and a cancellation token.
 */
using NextDesignerConnector.DataModels;
using System;
using System.Collections.Generic;
using System.Threading;

namespace NextDesignerConnector.Interfaces
{
    public interface ISolutionLoaderService
    {
        IAsyncEnumerable<SolutionData> StreamSolutionsAsync(IEnumerable<Guid> guids, int maxConcurrency = 10, CancellationToken ct = default);
    }
}
