/*
 * Event data that carries the elapsed time a timer reports to its handlers.
 */
using System;

namespace Connector.DataModels.EventArgs
{
    public class TimerEventArgs : System.EventArgs
    {
        public TimerEventArgs(TimeSpan elapsedTime)
        {
            ElapsedTime = elapsedTime;
        }

        public TimeSpan ElapsedTime { get; }
    }
}
