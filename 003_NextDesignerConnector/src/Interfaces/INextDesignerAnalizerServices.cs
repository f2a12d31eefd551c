/*
 * Adds an asynchronous Analyze run to the shared service flags, which reports status through the
 * given handler.
 */
using Connector.DataModels.EventArgs;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace NextDesignerConnector.Interfaces
{
    public interface INextDesignerAnalizerServices : INextDesignerServices
    {
        Task Analyze(EventHandler<TaskStatusEventArgs> handler, CancellationTokenSource cancelationTokenSource = null);
    }
}
