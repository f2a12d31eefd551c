using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Connector.DataModels;

namespace Connector.Interfaces
{
    /// <summary>
    /// Store of data on disk: a container is a folder, a piece of data is a file in it.
    /// </summary>
    public interface IDataService
    {
        /// <summary>
        /// Raised by LoadDataAsync when the caller asks for it, with the loaded object or with
        /// Success false when loading failed.
        /// </summary>
        event EventHandler<FileLoadedEventArgs> FileLoaded;

        bool IsContainerReady(string path);
        bool DataExists(string path);
        Task CreateContainer(string path);
        Task<bool> IsContainerEmpty(string path);
        Task<IEnumerable<string>> GetContainers(string path);
        Task<List<string>> GetDataInContainer(string path);
        Task<IEnumerable<string>> GetDataInAllContainers(string path);
        Task<IEnumerable<string>> GetDataNamesInContainer(string path);
        Task<DateTime> GetCreationDate(string path);
        Task CopyData(string sourcePath, string destinationPath);

        /// <summary>
        /// Reads the file through the loader: JSON documents (.json, .ndsolution) are handed over
        /// as their text, any other file as its path for the loader to open.
        /// </summary>
        Task<T> LoadDataAsync<T>(string path, Func<string, object> loader, bool raiseFileLoaded = false);

        /// <summary>
        /// Writes the data, creating its folder: with the serializer's text when one is given,
        /// else a string as it is, an object with its own Save(path) (a Bitmap) through that, and
        /// anything else as JSON.
        /// </summary>
        Task StoreDataAsync<T>(T data, string path, Func<T, string> serializer = null);
    }
}
