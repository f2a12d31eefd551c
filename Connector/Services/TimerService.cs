/*
 * Pairs a stopwatch with a threading timer: while running, the timer fires every 100 ms and each
 * tick raises TimeChanged with the elapsed time. As a hosted service it starts with the host and
 * pauses when the host stops. Start, Pause and RestartTimer can also be called directly. Pause and
 * RestartTimer each raise one extra event so listeners see the final or reset value.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Connector.DataModels.EventArgs;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Connector.Services
{
    /// <summary>
    /// Stopwatch run as a hosted service: while it runs, TimeChanged reports the elapsed time
    /// every tenth of a second. Pause keeps the elapsed time, RestartTimer sets it back to zero.
    /// </summary>
    public class TimerService : IHostedService, IAsyncDisposable
    {
        private static readonly TimeSpan Interval = TimeSpan.FromMilliseconds(100);
        private readonly ILogger<TimerService> _logger;
        private readonly Stopwatch _stopwatch = new();
        private readonly Timer _timer;

        public event EventHandler<TimerEventArgs> TimeChanged;

        public TimerService(ILogger<TimerService> logger)
        {
            _logger = logger;
            // The timer is created without a schedule and stays idle until Start calls Change. Its
            // callback runs on a thread-pool thread, so TimeChanged handlers are not called on the
            // UI thread.
            _timer = new Timer(_ => OnTimeChanged());
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            _logger.LogDebug("Timer started");
            Start();
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken = default)
        {
            _logger.LogDebug("Timer stopped");
            Pause();
            return Task.CompletedTask;
        }

        public void Start()
        {
            _stopwatch.Start();
            // A due time of zero gives a first event at once, then one every Interval.
            _timer.Change(TimeSpan.Zero, Interval);
        }

        public void Pause()
        {
            _stopwatch.Stop();
            // Infinite due time and period stop the timer without disposing it, so a later Start
            // can resume from the kept elapsed time.
            _timer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            OnTimeChanged();
        }

        public void RestartTimer()
        {
            // Restart keeps a running stopwatch going from zero, while Reset leaves a paused one
            // stopped at zero. For example, paused at 5.3 s it reports 0 and counts from 0 after
            // Start.
            if (_stopwatch.IsRunning)
                _stopwatch.Restart();
            else
                _stopwatch.Reset();
            OnTimeChanged();
        }

        public async ValueTask DisposeAsync()
        {
            await _timer.DisposeAsync();
        }

        private void OnTimeChanged()
        {
            TimeChanged?.Invoke(this, new TimerEventArgs(_stopwatch.Elapsed));
        }
    }
}
