using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Connector.DataModels;
using Connector.DataServices;
using Newtonsoft.Json;
using Xunit;

namespace NextDesigner.Tests.Connector
{
    public class DataServiceTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "ConnectorTests_" + Guid.NewGuid().ToString("N"));
        private readonly DataService _store = new();
        private readonly List<FileLoadedEventArgs> _loaded = new();

        public DataServiceTests()
        {
            _store.FileLoaded += (sender, e) => _loaded.Add(e);
        }

        public void Dispose()
        {
            if (Directory.Exists(_root))
                Directory.Delete(_root, true);
        }

        [Fact]
        public async Task StoreThenLoad_RoundTripsThroughNewFolder()
        {
            string folder = Path.Combine(_root, "Generation_1");
            string path = Path.Combine(folder, "solution.ndsolution");
            var data = new Dictionary<string, double> { ["Area"] = 12.5, ["Levels"] = 4 };

            Assert.Empty(await _store.GetDataInContainer(folder));
            await _store.StoreDataAsync(data, path);
            var loaded = await _store.LoadDataAsync<Dictionary<string, double>>(path, JsonConvert.DeserializeObject<Dictionary<string, double>>, true);

            Assert.Equal(data, loaded);
            Assert.Equal(new[] { path }, await _store.GetDataInAllContainers(_root));
            Assert.False(await _store.IsContainerEmpty(folder));
            Assert.True(Assert.Single(_loaded).Success);
        }

        [Theory]
        [InlineData("site.json", true)]
        [InlineData("site.dxf", false)]
        public async Task Load_GivesJsonAsTextAndOtherFilesAsPath(string name, bool expectText)
        {
            string path = Path.Combine(_root, name);
            await _store.StoreDataAsync("0\nSECTION", path, text => text);

            string received = await _store.LoadDataAsync<string>(path, input => input);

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
        public async Task Load_LoaderResultOfAnotherTypeThrows()
        {
            string path = Path.Combine(_root, "settings.json");
            await _store.StoreDataAsync("{}", path);

            await Assert.ThrowsAsync<InvalidCastException>(() => _store.LoadDataAsync<Uri>(path, text => text));
        }
    }
}
