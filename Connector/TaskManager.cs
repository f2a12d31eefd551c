using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Connector
{
    public static class TaskManager
    {
        /// <summary>
        /// Waits for tasks that are already running.
        /// </summary>
        public static Task ParallelForEachAsyncStreams(IEnumerable<Task> tasks)
        {
            return Task.WhenAll(tasks);
        }

        /// <summary>
        /// Runs the body for every item, at most maxDegreeOfParallelism at once (-1: no limit), on
        /// the given scheduler or the thread pool. Progress gets the number of items done so far.
        /// </summary>
        public static Task ParallelForEachAsyncStreams<T>(IEnumerable<T> source, Func<T, Task> body, int maxDegreeOfParallelism = -1,
            TaskScheduler scheduler = null, CancellationTokenSource cancellationTokenSource = null, IProgress<int> progress = null)
        {
            var options = new ParallelOptions
            {
                MaxDegreeOfParallelism = maxDegreeOfParallelism > 0 ? maxDegreeOfParallelism : int.MaxValue,
                TaskScheduler = scheduler ?? TaskScheduler.Default,
                CancellationToken = cancellationTokenSource?.Token ?? CancellationToken.None
            };
            int done = 0;
            return Parallel.ForEachAsync(source, options, async (item, token) =>
            {
                await body(item).ConfigureAwait(false);
                progress?.Report(Interlocked.Increment(ref done));
            });
        }
    }
}
