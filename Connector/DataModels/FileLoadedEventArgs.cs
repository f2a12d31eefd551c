namespace Connector.DataModels
{
    public class FileLoadedEventArgs : System.EventArgs
    {
        public FileLoadedEventArgs(bool success, object fileStream)
        {
            Success = success;
            FileStream = fileStream;
        }

        public bool Success { get; }
        /// <summary>
        /// The loaded object, null when loading failed.
        /// </summary>
        public object FileStream { get; }
    }
}
