namespace Connector.Enums
{
    /// <summary>
    /// State of a long-running task as its producers report it.
    /// </summary>
    public enum TaskStatus
    {
        Started,
        Running,
        Paused,
        Stopping,
        Completed,
        Success,
        Canceled,
        Aborted,
        Failed,
        Faulted
    }

    /// <summary>
    /// Resource files named in the settings under "Resource" + member name.
    /// </summary>
    public enum ResourceTypeEnum
    {
        Icon,
        KeyExampleProject1,
        KeyExampleProject2,
        KeyExampleProject3
    }

    /// <summary>
    /// Kinds of files offered in file dialogs.
    /// </summary>
    public enum FileType
    {
        InputModel
    }
}
