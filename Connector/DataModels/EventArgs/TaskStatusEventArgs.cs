/*
 * Event data that pairs a task's reported status with an optional payload, which is null when none
 * is given.
 */
using Connector.Enums;

namespace Connector.DataModels.EventArgs
{
    public class TaskStatusEventArgs : System.EventArgs
    {
        public TaskStatusEventArgs(TaskStatus status, object data = null)
        {
            Status = status;
            Data = data;
        }

        public TaskStatus Status { get; }
        public object Data { get; }
    }
}
