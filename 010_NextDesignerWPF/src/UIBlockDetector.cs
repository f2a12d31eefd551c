/*
 * Watches UI-thread responsiveness with two 10 ms timers that share one stopwatch. A dispatcher
 * timer restarts the stopwatch on the UI thread, while a thread-pool timer reads its elapsed time.
 * A large reading means the dispatcher has not run its tick recently.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace NextDesignerWPF
{
    public class UIBlockDetector
    {
        /// <summary>
        /// Because the field is static, each new instance replaces the reference held for the
        /// previous one.
        /// </summary>
        private static Timer _timer;

        /// <param name="maxFreezeTimeInMilliseconds">Time, given to UI-thread to iteration pass and "tick" stopwatch</param>
        public UIBlockDetector(Int32 maxFreezeTimeInMilliseconds = 200)
        {
            var sw = new Stopwatch();
            // Send priority puts the restart ahead of other queued UI work, so a growing reading
            // means the thread is busy rather than just running low-priority work.
            var dt = new DispatcherTimer(TimeSpan.FromMilliseconds(10), DispatcherPriority.Send, (sender, args) =>
            {
                lock (sw)
                {
                    sw.Restart();
                }
            }, Application.Current.Dispatcher);

            // init timer. Normal state period 10 ms
            _timer = new Timer((stateInfo) =>
            {
                // The shared lock keeps a read from interleaving with a restart. Before the first
                // dispatcher tick the stopwatch has never started and reads 0.
                lock (sw)
                { 
                    Int64 timerElapsed = sw.ElapsedMilliseconds;
                }
            }, null, TimeSpan.FromMilliseconds(0), TimeSpan.FromMilliseconds(10));
        }
    }

}
