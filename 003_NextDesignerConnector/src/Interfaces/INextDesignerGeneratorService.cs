/*
 * Adds generation to the shared service flags: runs report status through a handler, generated
 * guids are kept in a set, and generation can be stopped or reset.
 */
using Connector.DataModels.EventArgs;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace NextDesignerConnector.Interfaces
{
    public interface INextDesignerGeneratorService : INextDesignerServices
    {
        HashSet<Guid> GeneratedSolutions { get; set; }

        Task GenerateSolutionsRuns(EventHandler<TaskStatusEventArgs> handler, CancellationTokenSource cancelationToken = null);

        Task StopGeneration(List<Guid> starredSolutions = null);

        Task Reset();
    }
}
