using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace NextDesignerConnector.NextDesignerServices
{
    /// <summary>
    /// Runs work on the dispatcher (user-interface) thread. WPF objects that belong to a dispatcher
    /// may only be used from its thread, so code running on worker threads, such as generation or
    /// solution loading, must route user-interface updates through this service. The
    /// Func&lt;Task&gt; overloads await the inner task, so the returned task completes only when
    /// the asynchronous work itself has finished, not just when it has started. The synchronous
    /// Invoke overloads block the calling thread until the work has run; calling them while the
    /// dispatcher thread is waiting on that caller can deadlock, so use CheckAccess to run inline
    /// when already on the dispatcher thread.
    /// </summary>
    public interface IDispatcherService
    {
        /// <summary>
        /// Asynchronously invokes the given work action on the dispatcher thread.
        /// </summary>
        /// <param name="work">The action to execute.</param>
        /// <param name="priority">The priority of the operation (default: <see cref="DispatcherPriority.Normal"/>).</param>
        /// <returns>A task that completes when the operation has been executed.</returns>
        Task InvokeAsync(Action work, DispatcherPriority priority = DispatcherPriority.Normal);

        /// <summary>
        /// Asynchronously invokes the given work function on the dispatcher thread and returns its result.
        /// </summary>
        /// <typeparam name="T">The type of the function result.</typeparam>
        /// <param name="work">The function to execute.</param>
        /// <param name="priority">The priority of the operation (default: <see cref="DispatcherPriority.Normal"/>).</param>
        /// <returns>A task containing the result of the function once completed.</returns>
        Task<T> InvokeAsync<T>(Func<T> work, DispatcherPriority priority = DispatcherPriority.Normal);

        /// <summary>
        /// Asynchronously invokes the given work function on the dispatcher thread and awaits its completion.
        /// </summary>
        /// <param name="work">The function that runs asynchronously.</param>
        /// <param name="priority">The priority of the operation (default: <see cref="DispatcherPriority.Normal"/>).</param>
        /// <returns>A task that completes when the asynchronous operation has finished.</returns>
        Task InvokeAsync(Func<Task> work, DispatcherPriority priority = DispatcherPriority.Normal);

        /// <summary>
        /// Asynchronously invokes the given asynchronous work function on the dispatcher thread and returns its result.
        /// </summary>
        /// <typeparam name="T">The type of the result returned by the function.</typeparam>
        /// <param name="work">The function that runs asynchronously and produces a result.</param>
        /// <param name="priority">The priority of the operation (default: <see cref="DispatcherPriority.Normal"/>).</param>
        /// <returns>A task containing the result of the asynchronous function once completed.</returns>
        Task<T> InvokeAsync<T>(Func<Task<T>> work, DispatcherPriority priority = DispatcherPriority.Normal);

        /// <summary>
        /// Synchronously invokes the given work action on the dispatcher thread.
        /// </summary>
        /// <param name="work">The action to execute.</param>
        /// <param name="priority">The priority of the operation (default: <see cref="DispatcherPriority.Normal"/>).</param>
        void Invoke(Action work, DispatcherPriority priority = DispatcherPriority.Normal);

        /// <summary>
        /// Synchronously invokes the given work function on the dispatcher thread and returns its result.
        /// </summary>
        /// <typeparam name="T">The type of the function result.</typeparam>
        /// <param name="work">The function to execute.</param>
        /// <param name="priority">The priority of the operation (default: <see cref="DispatcherPriority.Normal"/>).</param>
        /// <returns>The result produced by the function.</returns>
        T Invoke<T>(Func<T> work, DispatcherPriority priority = DispatcherPriority.Normal);

        /// <summary>
        /// Determines whether the current thread has access to the dispatcher.
        /// </summary>
        /// <returns><c>true</c> if called on the dispatcher thread; otherwise, <c>false</c>.</returns>
        bool CheckAccess();
    }
}
