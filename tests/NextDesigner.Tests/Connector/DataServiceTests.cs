/*
 * Stores text to files and loads it back through DataService, inside a directory that is unique to
 * each test instance. The load's outcome depends on the file extension: a .json file hands its
 * text to the converter, while any other file hands over its path. Loading a missing file throws
 * and raises FileLoaded with a failure. Optimizer settings are written to JSON and read back.
 * xUnit creates a new instance per test, so each test has its own directory and event list, and
 * Dispose removes the directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Connector.DataModels;
using Connector.DataServices;
using NextDesignerConnector.DataModels;
using Xunit;

namespace NextDesigner.Tests.Connector
{
    public class DataServiceTests : IDisposable
    {
        /// <summary>
        /// The 32-digit "N" GUID keeps instances apart. The directory is not created here, so
        /// StoreDataAsync writes into a path that does not exist yet.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "ConnectorTests_" + Guid.NewGuid().ToString("N"));
        private readonly DataService _store = new();
        private readonly List<FileLoadedEventArgs> _loaded = new();

        public DataServiceTests()
        {
            // Every FileLoaded event, whether success or failure, is recorded for the assertions.
            _store.FileLoaded += (sender, e) => _loaded.Add(e);
        }

        public void Dispose()
        {
            // The missing-file test never stores anything, so the directory may not exist.
            if (Directory.Exists(_root))
                Directory.Delete(_root, true);
        }

        [Theory]
        [InlineData("site.json", true)]
        [InlineData("site.dxf", false)]
        public async Task Load_GivesJsonAsTextAndOtherFilesAsPath(string name, bool expectText)
        {
            string path = Path.Combine(_root, name);
            // The same DXF-like text is stored under each name with an identity converter.
            await _store.StoreDataAsync("0\nSECTION", path, text => text);

            string received = await _store.LoadDataAsync<string>(path, input => input);

            // For .dxf, the converter receives the path instead of the stored text.
            Assert.Equal(expectText ? "0\nSECTION" : path, received);
        }

        [Fact]
        public async Task Load_MissingFileThrowsAndReportsFailure()
        {
            await Assert.ThrowsAnyAsync<IOException>(() => _store.LoadDataAsync<object>(Path.Combine(_root, "missing.json"), text => text, true));

            var failure = Assert.Single(_loaded);
            Assert.False(failure.Success);
            Assert.Null(failure.FileStream);
        }

        [Fact]
        public void OptimisationSettings_SmallerThanTheDefaults_ReadBackFromTheirJson()
        {
            var settings = new OptimalizationGeneratorSettings { Optimize = true, NumberOfGenerations = 5, PopulationSize = 20, NumberOfSolutions = 3, Seed = 9 };
            // The first population size, 40, is set after the initializer and is larger than the
            // later population size of 20.
            settings.FirstPopulationSize = 40;

            var back = OptimalizationGeneratorSettings.FromJson(settings.ToJson());

            Assert.Equal(settings.ToJson(), back.ToJson());
            Assert.Equal((40, 20), (back.FirstPopulationSize, back.PopulationSize));
        }
    }
}
