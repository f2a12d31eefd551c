using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connector.Containers;
using Connector.DataModels.EventArgs;
using Connector.Interfaces;
using Connector.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using NextDesigner.Tests.ProjectJobs;
using NextDesignerConnector;
using NextDesignerConnector.DataModels;
using NextDesignerConnector.DataModels.Enums;
using NextDesignerConnector.DataServices;
using NextDesignerConnector.Factories;
using NextDesignerConnector.Interfaces;
using NextDesignerConnector.NextDesignerServices;
using NextDesignerConnector.Repositories;
using NextDesignerConnector.Resources;
using NextDesignerElements;
using NextDesignerImportExport;
using Xunit;
using TaskStatus = Connector.Enums.TaskStatus;

namespace NextDesigner.Tests.Generation
{
    /// <summary>
    /// A copy of Example1 opened as the user opens a project, with SolutionDataService and the
    /// channel containers started as App starts them. Start runs the generator the way
    /// ApplicationConnector.RunGenerator does behind its licence check, with optimization settings
    /// a user can set on the generate page: a first random batch of two, a pool of one, and a
    /// genetic difference threshold above the largest distance of the normalized genes, so that
    /// once a solution is pooled every further candidate counts as its duplicate and is not
    /// evaluated. A run thus costs only its first two candidates, each of them tens of seconds in
    /// the kernel's rail tuner. The service draws a new seed for every run, so the tests hold for
    /// whatever solutions the run makes.
    /// </summary>
    public sealed class ExampleRun : IAsyncDisposable
    {
        public readonly ProjectJobsHost Host = new();
        public readonly ConcurrentQueue<TaskStatusEventArgs> Events = new();
        public readonly CancellationTokenSource Cancellation = new();
        private readonly TaskCompletionSource<TaskStatus> _ended = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public string Folder => Host.In("Example1");
        public INextDesignerGeneratorService Generator => Host.Services.GetRequiredService<INextDesignerGeneratorService>();
        public IDocumentManager Documents => Host.Documents;
        public IEnumerable<GeneratorData> Progress => Events.Select(e => e.Data).OfType<GeneratorData>();
        public HashSet<Guid> Processed => Progress.SelectMany(p => p.data).Select(d => d.Guid).ToHashSet();
        public List<string> SolutionFiles(int generation = 1) =>
            Directory.Exists(Path.Combine(Folder, "Generation_" + generation)) ? Directory.GetFiles(Path.Combine(Folder, "Generation_" + generation)).ToList() : new List<string>();
        public Solution Saved(Guid guid) => Solution.FromJson(File.ReadAllText(Path.Combine(Folder, "Generation_1", guid + ".ndsolution")));

        public static async Task<ExampleRun> Open()
        {
            var run = new ExampleRun();
            Directory.CreateDirectory(run.Folder);
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Resources", "files", "Example1", "InitialSolution.json"), Path.Combine(run.Folder, "InitialSolution.json"));
            run.Host.Prompter.Folder = run.Folder;
            bool? opened = null;
            await run.Host.App.OpenProjectFile((_, e) => opened = e.Success);
            Assert.True(opened);

            var solutionData = run.Host.Services.GetRequiredService<SolutionDataService>();
            run.Host.Services.GetRequiredService<ChannelContainer<Solution>>().Run();
            run.Host.Services.GetRequiredService<ChannelContainer<SolutionData>>().Run();
            _ = solutionData.Run();
            return run;
        }

        public async Task Start(int solutionsLimit)
        {
            var settings = OptimalizationSettingsFactory.Create(SettingsPresetsEnum.Initial);
            settings.FirstSize.Value = 2;
            settings.PopulationSize.Value = 1;
            settings.SolutionsLimit.Value = solutionsLimit;
            settings.GeneticDifferenceTreshold.Value = 3;
            Documents.OptimalisationSettings = settings;

            await Documents.SaveActiveProject();
            _ = Generator.Reset();
            await Task.Run(() => Generator.GenerateSolutionsRuns((_, e) =>
            {
                Events.Enqueue(e);
                if (e.Status is TaskStatus.Success or TaskStatus.Faulted) _ended.TrySetResult(e.Status);
            }, Cancellation));
        }

        public async Task<TaskStatus> Ended()
        {
            await Task.WhenAny(_ended.Task, Task.Delay(System.TimeSpan.FromMinutes(5)));
            return _ended.Task.IsCompleted ? _ended.Task.Result : TaskStatus.Running;
        }

        public async Task WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 3000 && !condition(); i++) await Task.Delay(100);
            Assert.True(condition());
        }

        public ValueTask DisposeAsync()
        {
            Cancellation.Cancel();
            Host.Dispose();
            return ValueTask.CompletedTask;
        }
    }

    /// <summary>
    /// The generator run that ends on its solution limit of one.
    /// </summary>
    public sealed class GeneratedExample : IAsyncLifetime
    {
        public ExampleRun Run;
        public TaskStatus Ending;

        public async Task InitializeAsync()
        {
            Run = await ExampleRun.Open();
            await Run.Start(solutionsLimit: 1);
            Ending = await Run.Ended();
            // The progress that reached the limit is reported once the stop is done.
            if (Ending == TaskStatus.Success) await Run.WaitFor(() => Run.Processed.Count > 0);
        }

        public async Task DisposeAsync() => await Run.DisposeAsync();
    }

    /// <summary>
    /// The export's dialogs on the user's side: messages are recorded, the export folder is not opened.
    /// </summary>
    internal sealed class ExportDialogs : IDialogService
    {
        public readonly List<string> Messages = new();
        public string OpenedFolder;

        public void ShowDialog(string title, string message) => Messages.Add(title + ": " + message);
        public Task ShowDialogYesNo(string title, string message, Action yes = null, Action no = null) { yes?.Invoke(); return Task.CompletedTask; }
        public Task<T> ShowDialogYesNo<T>(string title, string message, Func<T> yes, Func<T> no = null) => Task.FromResult(yes());
        public string ShowFileDialogWindow(string filter = null, string initialDirectory = null) => throw new NotSupportedException();
        public string ShowFolderDialogWindow(string initialFolder) => throw new NotSupportedException();
        public void ShowFolderExplorerWindow(string path) => OpenedFolder = path;
    }

    // The generator runs take the machine's cores: they run one after the other and not beside
    // the kernel's own tests, whose generator waits for its progress.
    [Collection("CallaNex")]
    public class GeneratedSolutionsTests : IClassFixture<GeneratedExample>
    {
        private readonly GeneratedExample _example;
        private ExampleRun Run => _example.Run;

        public GeneratedSolutionsTests(GeneratedExample example) => _example = example;

        private Guid FirstSolution => Guid.Parse(Path.GetFileNameWithoutExtension(Run.SolutionFiles().First()));

        [Fact]
        public void GenerationRun_EndsOnItsSolutionLimit_WithSolutionFilesIconsAndProgress()
        {
            Assert.Equal(TaskStatus.Success, _example.Ending);
            var statuses = Run.Events.Select(e => e.Status).ToList();
            Assert.DoesNotContain(TaskStatus.Faulted, statuses);
            // The progress that reaches the limit stops the run before it is reported itself.
            Assert.Equal(TaskStatus.Started, statuses[0]);
            Assert.True(statuses.IndexOf(TaskStatus.Stopping) < statuses.IndexOf(TaskStatus.Success));
            Assert.Contains(Run.Events, e => e.Status == TaskStatus.Running && e.Data is GeneratorData { data.Count: > 0 });

            // The consumer shows these fields; the run stopped once the limit of one was processed.
            var last = Run.Progress.Last();
            Assert.True(last.TotalSolutionsGenerated >= 1);
            Assert.True(last.TotalSolutionsProgress >= 1.0);
            Assert.Equal(1, last.SolutionsInPool);
            Assert.All(Run.Progress.SelectMany(p => p.data), d => Assert.True(d.FA > 0 && d.Rank >= 1 && File.Exists(d.IconPath)));

            // Only the final solution of a pool of one is kept; every file has its icon.
            var file = Assert.Single(Run.SolutionFiles());
            Assert.Equal(".ndsolution", Path.GetExtension(file));
            var guid = Guid.Parse(Path.GetFileNameWithoutExtension(file));
            Assert.Contains(guid, Run.Processed);
            var saved = Run.Saved(guid);
            Assert.Equal(guid, saved.Guid);
            Assert.NotEmpty(saved.PhysicalModel.BuildingMasses);
            // Evaluated and ranked by the kernel: rank one of the pool, with its fitness.
            Assert.Equal("1", saved.Data["Optimization_rank"]);
            Assert.True(double.IsFinite(double.Parse(saved.Data["Optimization_objectives"].Split(':').Last(), System.Globalization.CultureInfo.InvariantCulture)));
            Assert.True(int.Parse(saved.Data["SolutionName"]) >= 1);
            using (var icon = new Bitmap(Path.Combine(Run.Folder, "icons", guid + ".bmp")))
                Assert.True(icon.Width > 0 && icon.Height > 0);
            Assert.Equal(1, Run.Documents.ActiveProject.CurrentGenerationID);
        }

        [Fact]
        public async Task Gallery_ReadsGenerationsAndSolutionsAndWritesTheStarBack()
        {
            var generation = Assert.Single(await Run.Documents.GetGenerationsData());
            Assert.Equal("Generation 1", generation.Name);
            var guid = Assert.Single(generation.SolutionGuids);
            Assert.Equal(FirstSolution, guid);

            var data = Assert.Single(await Run.Documents.GetSolutionData(generation));
            Assert.Equal(guid, data.Guid);
            Assert.True(data.FA > 0 && data.BA > 0 && data.GA >= data.FA);
            Assert.True(File.Exists(data.IconPath));
            Assert.False(data.IsStar);

            var loader = ActivatorUtilities.CreateInstance<SolutionLoaderService>(Run.Host.Services);
            var streamed = new List<SolutionData>();
            await foreach (var item in loader.StreamSolutionsAsync(new[] { guid, guid }))
                streamed.Add(item);
            var card = Assert.Single(streamed);
            Assert.Equal(guid, card.Guid);

            // The gallery card's star is written into the solution file when the project is saved.
            card.IsStar = true;
            await Run.Documents.SaveActiveProject();
            Assert.Equal("True", Run.Saved(guid).Data[SolutionDatasEnum.Starred.ToString()]);
            Assert.False(card.IsChanged);

            // Opened again, the gallery's card carries the saved star.
            await Run.Host.App.OpenProjectFile((_, _) => { });
            streamed.Clear();
            await foreach (var item in loader.StreamSolutionsAsync(new[] { guid }))
                streamed.Add(item);
            Assert.True(Assert.Single(streamed).IsStar);
        }

        // The browser page's views; the generate page's preview (FlattenSection) is FlatMass.
        [Theory]
        [InlineData(ViewTypeEnum.TotalModel)]
        [InlineData(ViewTypeEnum.AnalyticalModel)]
        [InlineData(ViewTypeEnum.BuildingMass)]
        [InlineData(ViewTypeEnum.FlatMass)]
        [InlineData(ViewTypeEnum.SunResult)]
        [InlineData(ViewTypeEnum.ObstructionResult)]
        public async Task SolutionView_GivesANonEmptyScene(ViewTypeEnum view)
        {
            var scene = await Run.Host.App.GetSolutionModel(view, FirstSolution);
            Assert.NotNull(scene);
            Assert.NotEmpty(scene.Elements);
        }

        [Fact]
        public async Task BakeSolution_ExportsEveryFormatAndTheDxfReadsBack()
        {
            var dialogs = new ExportDialogs();
            var services = Run.Host.Services;
            var app = new ApplicationConnector(services.GetRequiredService<IStringLocalizer<ElementSceneDictionary>>(), services.GetRequiredService<ILogger<IApplicationService>>(),
                services.GetRequiredService<IAuthenticationService>(), services.GetRequiredService<IHostEnvironment>(), dialogs, services.GetRequiredService<IDataService>(),
                services.GetRequiredService<ISettings>(), Run.Generator, Run.Documents, services.GetRequiredService<IExceptionHandler>(),
                services.GetRequiredService<RecentProjectService>(), services.GetRequiredService<ExampleProjectService>(), null);
            var guid = FirstSolution;
            bool? exported = null;

            await app.BakeSolution(guid, (_, e) => exported = e.Success);

            Assert.True(exported, string.Join("\n", dialogs.Messages));
            string export = Path.Combine(Run.Folder, "export");
            Assert.Equal(export + Path.DirectorySeparatorChar, dialogs.OpenedFolder);
            string path = Path.Combine(export, guid.ToString());
            foreach (var extension in new[] { ".dxf", ".bim", ".md", ".html", ".obj" })
                Assert.True(new FileInfo(path + extension).Length > 0, extension);
            Assert.NotEmpty(Directory.GetFiles(Path.Combine(export, "csv"), guid + "_*.csv"));
            using (var icon = new Bitmap(Path.Combine(export, "img", guid + ".bmp")))
                Assert.True(icon.Width > 0);
            Assert.Contains(Path.Combine("img", guid + ".bmp"), File.ReadAllText(path + ".md"));
            Assert.Contains("<article class=\"markdown-body\">", File.ReadAllText(path + ".html"));
            Assert.Contains("markdown-body", File.ReadAllText(path + ".html").Split("</style>")[0]);

            var geometries = DxfTools.TryGetGeometriesFromDxfFile(path + ".dxf", out var report);
            Assert.NotEmpty(geometries);
        }
    }

    [Collection("CallaNex")]
    public class GeneratorStopTests
    {
        [Fact]
        public async Task RunGenerator_WithoutALicence_RefusesAndReportsCanceled()
        {
            await using var run = await ExampleRun.Open();
            var statuses = new List<TaskStatus>();

            await run.Host.App.RunGenerator((_, e) => statuses.Add(e.Status));

            Assert.Equal(TaskStatus.Canceled, Assert.Single(statuses));
            Assert.Contains(run.Host.Prompter.Messages, m => m.StartsWith("No Licence"));
            Assert.Empty(Directory.GetDirectories(run.Folder, "Generation_*"));
            Assert.Equal(0, run.Documents.ActiveProject.CurrentGenerationID);
        }

        [Fact]
        public async Task StopWithOneStarredSolution_KeepsOnlyTheFinalAndTheStarred_AndResetClearsTheRepositories()
        {
            await using var run = await ExampleRun.Open();
            await run.Start(solutionsLimit: 100);
            await run.WaitFor(() => run.Processed.Count > 0);
            var card = run.Progress.First(p => p.data.Count > 0).data[0];
            var starred = card.Guid;

            // The card's star button marks it; the stop button cancels the run and then stops it
            // with the starred solutions.
            card.IsStar = true;
            run.Cancellation.Cancel();
            await run.Generator.StopGeneration(new List<Guid> { starred });

            Assert.Equal(TaskStatus.Success, await run.Ended());
            var kept = run.SolutionFiles().Select(f => Guid.Parse(Path.GetFileNameWithoutExtension(f))).ToHashSet();
            Assert.Contains(starred, kept);
            Assert.Equal("true", run.Saved(starred).Data[SolutionDatasEnum.Starred.ToString()]);
            // Besides the starred one at most the pool of one remains, all of them solutions the run processed.
            Assert.True(kept.Count <= 2);
            await run.WaitFor(() => kept.IsSubsetOf(run.Processed));
            Assert.All(kept, guid => Assert.True(File.Exists(Path.Combine(run.Folder, "icons", guid + ".bmp"))));

            var solutions = run.Host.Services.GetRequiredService<SolutionRepository<Solution>>();
            var solutionData = run.Host.Services.GetRequiredService<SolutionDataRepository<SolutionData>>();
            Assert.NotEmpty(run.Documents.ActiveProject.Solutions);
            Assert.NotEmpty(solutionData.GetAll());

            await run.Generator.Reset();
            run.Host.Services.GetRequiredService<SolutionDataService>().Restart();

            Assert.Empty(solutions.GetAll());
            Assert.Empty(solutionData.GetAll());
            Assert.Empty(run.Documents.ActiveProject.Solutions);
        }
    }
}
