/*
 * Maps containers to folders and data to files. Query methods treat a missing folder as empty
 * instead of throwing, and they return finished tasks because their work is synchronous.
 * LoadDataAsync passes the loader the file's text for listed extensions and the path otherwise.
 * StoreDataAsync chooses among a serializer, a string, a Save(string) method and JSON. CopyData
 * and StoreDataAsync create the destination folder first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Connector.DataModels;
using Connector.Interfaces;
using Newtonsoft.Json;

namespace Connector.DataServices
{
    /// <summary>
    /// IDataService on the file system. A container that does not exist holds no data.
    /// </summary>
    public class DataService : IDataService
    {
        /// <summary>
        /// Matched case-insensitively, so ".JSON" also counts as text.
        /// </summary>
        private static readonly string[] TextExtensions = { ".json", ".ndsolution" };

        /// <summary>
        /// Handlers may run off the caller's thread, because the text read resumes without the
        /// captured context.
        /// </summary>
        public event EventHandler<FileLoadedEventArgs> FileLoaded;

        public bool IsContainerReady(string path) => Directory.Exists(path);

        public bool DataExists(string path) => File.Exists(path);

        public Task CreateContainer(string path)
        {
            // Does nothing when the folder already exists.
            Directory.CreateDirectory(path);
            return Task.CompletedTask;
        }

        public Task<bool> IsContainerEmpty(string path)
        {
            // A missing folder gives true. A folder that holds only a subfolder gives false,
            // because folders are counted too.
            return Task.FromResult(!Directory.Exists(path) || !Directory.EnumerateFileSystemEntries(path).Any());
        }

        public Task<IEnumerable<string>> GetContainers(string path)
        {
            // Returns the full paths of the immediate subfolders only.
            return Task.FromResult<IEnumerable<string>>(Directory.Exists(path) ? Directory.GetDirectories(path) : Array.Empty<string>());
        }

        public Task<List<string>> GetDataInContainer(string path)
        {
            return Task.FromResult(Files(path, SearchOption.TopDirectoryOnly).ToList());
        }

        public Task<IEnumerable<string>> GetDataInAllContainers(string path)
        {
            return Task.FromResult<IEnumerable<string>>(Files(path, SearchOption.AllDirectories));
        }

        public Task<IEnumerable<string>> GetDataNamesInContainer(string path)
        {
            return Task.FromResult(Files(path, SearchOption.TopDirectoryOnly).Select(Path.GetFileName));
        }

        /// <summary>
        /// For a path that does not exist, this returns a fixed early time instead of throwing.
        /// </summary>
        public Task<DateTime> GetCreationDate(string path)
        {
            return Task.FromResult(Directory.GetCreationTime(path));
        }

        public Task CopyData(string sourcePath, string destinationPath)
        {
            CreateFolderOf(destinationPath);
            // An existing destination is overwritten. A missing source throws.
            File.Copy(sourcePath, destinationPath, true);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The loader's result is cast to T, so a wrong type throws InvalidCastException and is
        /// reported like any other load failure.
        /// </summary>
        public async Task<T> LoadDataAsync<T>(string path, Func<string, object> loader, bool raiseFileLoaded = false)
        {
            T data;
            try
            {
                // A path without an extension gives "", so the loader receives the path.
                bool isText = TextExtensions.Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase);
                string input = isText ? await File.ReadAllTextAsync(path).ConfigureAwait(false) : path;
                data = (T)loader(input);
            }
            catch
            {
                // Handlers get Success false with no object, then the original exception is
                // rethrown with its stack trace.
                if (raiseFileLoaded)
                    FileLoaded?.Invoke(this, new FileLoadedEventArgs(false, null));
                throw;
            }
            // This is raised outside the try, so a handler that throws is not reported as a failed
            // load.
            if (raiseFileLoaded)
                FileLoaded?.Invoke(this, new FileLoadedEventArgs(true, data));
            return data;
        }

        public async Task StoreDataAsync<T>(T data, string path, Func<T, string> serializer = null)
        {
            CreateFolderOf(path);
            // A serializer takes precedence even when data is a string.
            if (serializer != null)
            {
                await File.WriteAllTextAsync(path, serializer(data)).ConfigureAwait(false);
            }
            else if (data is string text)
            {
                await File.WriteAllTextAsync(path, text).ConfigureAwait(false);
            }
            else if (data?.GetType().GetMethod("Save", new[] { typeof(string) }) is { } save)
            {
                // Images and other objects that write their own file; System.Drawing is not
                // referenced, so this store also works where that library is absent.
                save.Invoke(data, new object[] { path });
            }
            else
            {
                // This is also reached for null data; Newtonsoft then writes the text "null".
                await File.WriteAllTextAsync(path, JsonConvert.SerializeObject(data)).ConfigureAwait(false);
            }
        }

        private static IEnumerable<string> Files(string path, SearchOption option)
        {
            // The "*" pattern matches every file. With AllDirectories, files in all subfolders are
            // returned as full paths.
            return Directory.Exists(path) ? Directory.GetFiles(path, "*", option) : Array.Empty<string>();
        }

        private static void CreateFolderOf(string path)
        {
            string folder = Path.GetDirectoryName(path);
            // A bare file name has no folder part, so nothing is created and the file goes to the
            // current directory.
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);
        }
    }
}
