/*
 * Event arguments carrying one read-only flag that tells whether a task succeeded.
 */
using System;

namespace NextDesignerConnector.DataModels
{
    public class TaskCompleteEventArgs : EventArgs
    {
        public bool Success { get; }
        public TaskCompleteEventArgs(bool success)
        {
            Success = success;
        }
    }
}
