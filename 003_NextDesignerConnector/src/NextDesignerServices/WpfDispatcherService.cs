/*
 * Runs delegates on a WPF UI thread through one Dispatcher. Each method checks access first: on
 * that thread the work runs inline, otherwise it is queued on the dispatcher. The overloads for
 * async delegates complete a TaskCompletionSource inside the queued lambda, so the returned task
 * ends when the delegate's own task ends, not when the dispatcher merely starts it.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;
using Application = System.Windows.Application;

namespace NextDesignerConnector.NextDesignerServices;

public sealed class WpfDispatcherService : IDispatcherService
{
    private readonly Dispatcher _ui;

    /// <summary>
    /// With no argument and no running WPF Application, Application.Current is null and
    /// construction throws.
    /// </summary>
    public WpfDispatcherService(Dispatcher dispatcher = null)
        // Use the application's dispatcher if none passed
        => _ui = dispatcher
               ?? System.Windows.Application.Current?.Dispatcher
               ?? throw new InvalidOperationException(
                   "UI Dispatcher not available. In Revit, construct this on the UI thread or pass a Window/Control.Dispatcher.");


    public bool CheckAccess() => _ui.CheckAccess();

    public void Invoke(Action work, DispatcherPriority priority = DispatcherPriority.Normal)
    {
        if (work is null) throw new ArgumentNullException(nameof(work));
        if (CheckAccess()) { work(); return; }
        _ui.Invoke(work, priority);
    }

    public T Invoke<T>(Func<T> work, DispatcherPriority priority = DispatcherPriority.Normal)
    {
        if (work is null) throw new ArgumentNullException(nameof(work));
        return CheckAccess() ? work() : _ui.Invoke(work, priority);
    }

    /// <summary>
    /// On the UI thread the work runs synchronously, and an exception from it is thrown directly
    /// rather than carried by the returned task.
    /// </summary>
    public Task InvokeAsync(Action work, DispatcherPriority priority = DispatcherPriority.Normal)
    {
        if (work is null) throw new ArgumentNullException(nameof(work));
        if (CheckAccess()) { work(); return Task.CompletedTask; }
        return _ui.InvokeAsync(work, priority).Task;
    }

    public Task<T> InvokeAsync<T>(Func<T> work, DispatcherPriority priority = DispatcherPriority.Normal)
    {
        if (work is null) throw new ArgumentNullException(nameof(work));
        return CheckAccess() ? Task.FromResult(work()) : _ui.InvokeAsync(work, priority).Task;
    }
    // async Task
    public async Task InvokeAsync(Func<Task> work, DispatcherPriority priority = DispatcherPriority.Normal)
    {
        if (work is null) throw new ArgumentNullException(nameof(work));
        if (CheckAccess()) { await work().ConfigureAwait(false); return; }

        // RunContinuationsAsynchronously keeps the awaiting caller from resuming inline inside the
        // dispatcher callback when the result is set.
        var tcs = new TaskCompletionSource<object?>(TaskCreationOptions.RunContinuationsAsynchronously);
        _ = _ui.InvokeAsync<Task>(async () =>
        {
            try { await work().ConfigureAwait(false); tcs.TrySetResult(null); }
            catch (Exception ex) { tcs.TrySetException(ex); }
        }, priority);
        await tcs.Task.ConfigureAwait(false);
    }

    // async Task<T>
    public Task<T> InvokeAsync<T>(Func<Task<T>> work, DispatcherPriority priority = DispatcherPriority.Normal)
    {
        if (work is null) throw new ArgumentNullException(nameof(work));
        // On the UI thread the delegate's own task is returned directly, so a synchronous throw
        // from work escapes at once.
        if (CheckAccess()) return work();

        var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        // The DispatcherOperation is discarded; completion and faults are reported only through
        // tcs.
        _ = _ui.InvokeAsync<Task>(async () =>
        {
            try { T val = await work().ConfigureAwait(false); tcs.TrySetResult(val); }
            catch (Exception ex) { tcs.TrySetException(ex); }
        }, priority);
        return tcs.Task;
    }
}
