/*
 * Drives the project jobs end to end through ProjectJobsHost. Its App runs the create, open,
 * import and edit jobs, and its Documents hold the active project. Its Prompter answers each
 * dialog with the Folder or File set just before the call and keeps every message shown. The
 * helpers set the prompter, await the job and read the outcome from the callback the job fires.
 * DXF input is built as text in the test. Each test builds its own host and disposes it at the
 * end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Connector.Containers;
using Connector.DataModels;
using Connector.DataModels.EventArgs;
using Connector.Interfaces;
using Connector.Services;
using Microsoft.Extensions.DependencyInjection;
using NextDesignerAnalysis.Obstructing;
using NextDesignerConnector.DataModels;
using NextDesignerConnector.DataModels.Enums;
using NextDesignerConnector.Factories;
using NextDesignerConnector.Repositories;
using NextDesignerElements;
using NextDesignerElements.Parameters;
using Xunit;
using TaskStatus = Connector.Enums.TaskStatus;

namespace NextDesigner.Tests.ProjectJobs
{
    public class ProjectJobsTests
    {
        /// <summary>ASCII DXF with one closed LWPOLYLINE per (layer, x0, y0, x1, y1) rectangle.</summary>
        private static string Dxf(params (string Layer, double X0, double Y0, double X1, double Y1)[] rectangles)
        {
            // DXF lines come in pairs, a group code and then its value. Code 0 starts a record and
            // code 2 names the section, so every entity written below lands in the ENTITIES
            // section.
            var dxf = new StringBuilder("0\nSECTION\n2\nENTITIES\n");
            foreach (var (layer, x0, y0, x1, y1) in rectangles)
            {
                // Code 8 carries the layer and code 90 the vertex count, which is 4 here. Code 70
                // with flag 1 marks the polyline closed, so the last corner joins the first
                // without being repeated.
                dxf.Append($"0\nLWPOLYLINE\n8\n{layer}\n90\n4\n70\n1\n");
                // For (0, 0, 100, 80) the corners are (0,0), (100,0), (100,80) and (0,80).
                // InvariantCulture keeps 12.5 written as "12.5" on machines whose culture uses a
                // decimal comma.
                foreach (var (x, y) in new[] { (x0, y0), (x1, y0), (x1, y1), (x0, y1) })
                    dxf.Append(string.Format(CultureInfo.InvariantCulture, "10\n{0}\n20\n{1}\n", x, y));
            }
            // ENDSEC closes the section and EOF closes the file.
            return dxf.Append("0\nENDSEC\n0\nEOF\n").ToString();
        }

        /// <summary>
        /// A 100 by 80 check zone holds an 80 by 60 building zone set 10 units in from each edge.
        /// The tests expect the import to make the check zone the building zone's parent.
        /// </summary>
        private static string Site => Dxf(("checkzone", 0, 0, 100, 80), ("buildingzone", 10, 10, 90, 70));

        /// <summary>
        /// Returns a host whose active project was just created in host.In(name).
        /// </summary>
        private static async Task<ProjectJobsHost> WithNewProject(string name = "Site")
        {
            var host = new ProjectJobsHost();
            // This stays null until the callback runs, so Assert.True fails both when the job
            // never reports and when it reports failure.
            bool? created = null;
            await host.App.CreateProject(new DradalioProjectInfo(name, "", host.In(name), null), (_, e) => created = e.Success);
            Assert.True(created);
            return host;
        }

        /// <summary>
        /// Returns the job's Success flag and its FileStream, which the tests expect to be the
        /// opened Project on success.
        /// </summary>
        private static async Task<(bool Success, object Loaded)> Open(ProjectJobsHost host, string folder)
        {
            host.Prompter.Folder = folder;
            FileLoadedEventArgs loaded = null;
            await host.App.OpenProjectFile((_, e) => loaded = e);
            // The callback must have run before the await returns, or loaded is still null here.
            return (loaded.Success, loaded.FileStream);
        }

        private static async Task<TaskStatus?> Import(ProjectJobsHost host, string file)
        {
            host.Prompter.File = file;
            // A null result means the import never reported a status.
            TaskStatus? status = null;
            await host.App.ImportInputModel((_, e) => status = e.Status);
            return status;
        }

        [Fact]
        public async Task CreateProject_WritesTheProjectFolderAndMakesItActive()
        {
            using var host = await WithNewProject();
            string folder = host.In("Site");

            // Creating a project writes the solution file and the icons and export folders. It
            // then makes the project active and records its folder as the last project.
            Assert.True(File.Exists(Path.Combine(folder, "InitialSolution.json")));
            Assert.True(Directory.Exists(Path.Combine(folder, "icons")));
            Assert.True(Directory.Exists(Path.Combine(folder, "export")));
            var project = host.Documents.ActiveProject;
            Assert.Equal(folder, project.ProjectPath);
            // A new project starts with exactly one analysis setting, and it is an
            // ObstructingPL23.
            Assert.IsType<ObstructingPL23>(Assert.Single(project.AnalysisSettings));
            Assert.Equal(folder, host.Services.GetRequiredService<RecentProjectService>().GetLastProjectContainer());

            var saved = Solution.FromJson(File.ReadAllText(Path.Combine(folder, "InitialSolution.json")));
            Assert.Equal("Site", saved.Input.ProjectData.ProjectName);
            // The saved file carries the defaults: 6 for the distance between buildings and one
            // daylight time requirement.
            Assert.Equal(6, saved.Input.ProjectData.MinimumDistanceBetweenBuildings);
            Assert.Single(saved.Input.ProjectData.DaylightTimeRequirements);
        }

        // Update of a solution not yet in memory reads it from its file, and LoadAll after that
        // keeps one entry per solution.
        [Fact]
        public async Task SolutionRepository_ReadsAStoredSolutionBackOnce()
        {
            using var host = await WithNewProject();
            var solutions = host.Services.GetRequiredService<SolutionRepository<Solution>>();
            var stored = Solution.FromJson(File.ReadAllText(Path.Combine(host.In("Site"), "InitialSolution.json")));
            await solutions.Store(stored);

            // Update runs on the thread pool with a 20 second limit, so a hang fails the test
            // instead of blocking the whole run.
            Assert.True(Task.Run(() => solutions.Update(stored)).Wait(System.TimeSpan.FromSeconds(20)));
            using var channel = new ChannelContainer<Solution>();
            await solutions.LoadAll(channel);

            Assert.Equal(stored.Guid, Assert.Single(solutions.GetAll()).Guid);
            Assert.NotNull(await solutions.Get(stored.Guid));

            // A solution file that does not read fails LoadAll.
            string broken = Directory.GetFiles(host.In("Site"), "*.ndsolution", SearchOption.AllDirectories).Single();
            // A fresh Guid name beside the stored file gives a second solution file whose content
            // "{" is cut-off JSON.
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(broken), Guid.NewGuid() + ".ndsolution"), "{");
            using var failing = new ChannelContainer<Solution>();
            // Any exception type passes, because only the failure itself is checked.
            await Assert.ThrowsAnyAsync<Exception>(() => solutions.LoadAll(failing));
        }

        [Theory]
        [InlineData("existing folder", "Project already exists")]
        [InlineData("folder under a file", null)]
        public async Task CreateProject_RefusesAFolderInUseOrAnInvalidPath(string kind, string message)
        {
            using var host = new ProjectJobsHost();
            string path;
            // In the first case the existing folder is made non-empty with keep.txt. In the other
            // case the project path lies under a regular file, so no directory can be made there.
            if (kind == "existing folder")
            {
                path = host.In("Used");
                Directory.CreateDirectory(path);
                File.WriteAllText(Path.Combine(path, "keep.txt"), "");
            }
            else
                path = Path.Combine(host.Write("file.txt", ""), "Project");
            bool? created = null;

            await host.App.CreateProject(new DradalioProjectInfo("P", "", path, null), (_, e) => created = e.Success);

            // In both cases no project becomes active, no solution file is written and exactly one
            // message is shown. Only the in-use case checks the message text.
            Assert.False(created);
            Assert.Null(host.Documents.ActiveProject);
            Assert.False(File.Exists(Path.Combine(path, "InitialSolution.json")));
            Assert.Single(host.Prompter.Messages);
            if (message != null)
                Assert.Contains(message, host.Prompter.Messages[0]);
        }

        [Fact]
        public async Task OpenProject_LoadsTheSavedProjectBackWithItsInput()
        {
            string folder;
            using (var first = await WithNewProject())
            {
                folder = first.In("Site");
                Assert.Equal(TaskStatus.Completed, await Import(first, first.Write("site.dxf", Site)));
                // Saving writes the imported zones to the project folder so the second host can
                // read them back.
                await first.Documents.SaveActiveProject();

                // Another project is open when this one is opened.
                using var second = await WithNewProject("Other");
                // The opened project replaces "Other" as the second host's active document.
                var (success, loaded) = await Open(second, folder);

                Assert.True(success);
                var project = Assert.IsType<Project>(loaded);
                Assert.Same(project, second.Documents.ActiveProject);
                Assert.Equal("Site", project.Name);
                Assert.Single(project.InputModel.CheckZones);
                // Guids survive the save and reopen, and the building zone keeps its ParentGuid
                // link to the check zone.
                Assert.Equal(first.Documents.ActiveProject.InputModel.BuildingZones.Single().Guid, project.InputModel.BuildingZones.Single().Guid);
                Assert.Equal(project.InputModel.CheckZones[0].Guid, project.InputModel.BuildingZones[0].ParentGuid);
            }
        }

        [Fact]
        public async Task OpenProject_RefusesTheOldTwoFileFormat()
        {
            using var host = new ProjectJobsHost();
            string folder = host.In("Old");
            Directory.CreateDirectory(folder);
            // Only the two older files are written, with no InitialSolution.json; the open job
            // rejects this layout.
            File.WriteAllText(Path.Combine(folder, "InputModel.json"), InputModel.GetWithEmptyLists().ToJson());
            File.WriteAllText(Path.Combine(folder, "ProjectData.json"), ProjectData.GetDefault().ToJson());

            var (success, _) = await Open(host, folder);

            Assert.False(success);
            Assert.Null(host.Documents.ActiveProject);
            Assert.Contains("Old format not supported.", Assert.Single(host.Prompter.Messages));
        }

        /// <summary>
        /// ApplicationConnector.OpenExampleFile hands the activation to WPF's dispatcher, which
        /// cannot load here, so its steps are taken in its order through the services it joins.
        /// </summary>
        [Theory]
        [InlineData(ExampleProjectEnum.Example1)]
        public async Task OpenExample_CopiesItToTheExamplesFolderAndOpensIt(ExampleProjectEnum example)
        {
            using var host = new ProjectJobsHost();
            var settings = host.Services.GetRequiredService<ISettings>();
            var dataService = host.Services.GetRequiredService<IDataService>();
            // The example goes under the settings' example folder, in a subfolder named after the
            // enum value, such as Example1.
            string folder = Path.Combine(settings.GetPathToExampleProject(), example.ToString());

            var solution = await host.Services.GetRequiredService<ExampleProjectService>().LoadExampleProject(example);
            // Storing the loaded solution as InitialSolution.json lets LoadProject read this
            // folder like any other project folder.
            await dataService.StoreDataAsync(solution, Path.Combine(folder, "InitialSolution.json"));
            var project = await host.Documents.LoadProject(folder);
            Assert.True(host.Documents.SetActiveDocument(project));

            // The example's resource key resolves to Resources/files/<name> beside the test
            // binaries.
            Assert.Equal(Path.Combine(AppContext.BaseDirectory, "Resources", "files", example.ToString()), settings.GetPathToRecource(ExampleProjectInputFactory.GetResourceKey(example)));
            Assert.Equal(example.ToString(), project.ProjectData.ProjectName);
            Assert.Same(project, host.Documents.ActiveProject);
            Assert.False(project.IsEmpty());
            Assert.NotEmpty(project.ProjectData.DaylightTimeRequirements);
            // Every building zone of the example hangs under the first check zone.
            Assert.All(project.InputModel.BuildingZones, zone => Assert.Equal(project.InputModel.CheckZones[0].Guid, zone.ParentGuid));
        }

        [Fact]
        public async Task ImportInputModel_FromDxfOrJson_ReplacesTheInputModel()
        {
            using var host = await WithNewProject();

            Assert.Equal(TaskStatus.Completed, await Import(host, host.Write("site.dxf", Site)));
            var model = host.Documents.ActiveProject.InputModel;
            Assert.Single(model.CheckZones);
            Assert.Equal(model.CheckZones[0].Guid, Assert.Single(model.BuildingZones).ParentGuid);
            // The site pages show the imported model in each view mode they ask for.
            foreach (var view in new[] { ViewTypeEnum.Site3D, ViewTypeEnum.Site, ViewTypeEnum.OverlapZone })
                Assert.Contains((await host.App.GetInputModelView(view)).Elements, e => e.Guid == model.CheckZones[0].Guid);

            // A whole solution file can also be imported, and its input model replaces the current
            // one. Assert.Equal compares the Guid sequences element by element, so the building
            // zones must also come in the file's order.
            string example = Path.Combine(AppContext.BaseDirectory, "Resources", "files", "Example3", "InitialSolution.json");
            Assert.Equal(TaskStatus.Completed, await Import(host, example));
            Assert.Equal(Solution.FromJson(File.ReadAllText(example)).Input.InputModel.BuildingZones.Select(x => x.Guid),
                host.Documents.ActiveProject.InputModel.BuildingZones.Select(x => x.Guid));
        }

        [Fact]
        public async Task ImportInputModel_DxfWithoutCheckZone_IsRefused()
        {
            using var host = await WithNewProject();
            // This reference is kept to prove, with Assert.Same, that a refused import leaves the
            // model object in place.
            var before = host.Documents.ActiveProject.InputModel;

            // The file has only a building zone layer and no checkzone layer.
            var status = await Import(host, host.Write("zones.dxf", Dxf(("buildingzone", 10, 10, 90, 70))));

            Assert.Equal(TaskStatus.Failed, status);
            Assert.Same(before, host.Documents.ActiveProject.InputModel);
            Assert.Contains("Dxf need to have at least one CheckZone", host.Prompter.Messages.Last());
        }

        [Fact]
        public async Task EditElements_AddsAndRemovesZonesParcelAndTerrain()
        {
            using var host = await WithNewProject();
            var app = host.App;
            var model = host.Documents.ActiveProject.InputModel;
            var statuses = new List<TaskStatus>();
            // One handler collects the status of each add, and all four adds below must report
            // Completed.
            EventHandler<TaskStatusEventArgs> added = (_, e) => statuses.Add(e.Status);

            // Each add asks the prompter for a file, so File is set right before each call. Every
            // file uses layer "0", so the element kind comes from the type argument, not from the
            // layer.
            host.Prompter.File = host.Write("check.dxf", Dxf(("0", 0, 0, 100, 80)));
            var checkZone = await app.AddNewElement<CheckZone>(added);
            host.Prompter.File = host.Write("building.dxf", Dxf(("0", 10, 10, 90, 70)));
            // The building zone is added under the check zone's Guid, which becomes its
            // ParentGuid.
            var buildingZone = await app.AddNewElement<BuildingZone>(checkZone.Guid, added);
            host.Prompter.File = host.Write("excluded.dxf", Dxf(("0", 40, 30, 50, 40)));
            var excludedZone = await app.AddNewElement<ExcludedZone>(added);
            // This is an ESRI ASCII grid of 3 by 3 cells of 50 units each. It covers 150 by 150
            // from the origin, with heights from 0 to 4.
            host.Prompter.File = host.Write("terrain.asc", "ncols 3\nnrows 3\nxllcorner 0\nyllcorner 0\ncellsize 50\nNODATA_value -9999\n0 1 2\n1 2 3\n2 3 4\n");
            var terrain = await app.AddNewElement<Terrain>(added);

            Assert.Equal(Enumerable.Repeat(TaskStatus.Completed, 4), statuses);
            Assert.Same(checkZone, Assert.Single(model.CheckZones));
            Assert.Same(buildingZone, Assert.Single(model.BuildingZones));
            Assert.Equal(checkZone.Guid, buildingZone.ParentGuid);
            Assert.Same(excludedZone, Assert.Single(model.ExcludedZones));
            Assert.Same(terrain, model.Terrain);

            // A parcel drawn for the selected zone becomes that zone's boundary, reversed (PageViewportViewModelBase.AddParcel).
            host.Prompter.File = host.Write("parcel.dxf", Dxf(("0", 20, 20, 60, 50)));
            // The handler is null, so the parcel's status is not collected.
            var parcel = await app.AddNewElement<Parcel>(null);
            var boundary = parcel.Boundary;
            boundary.Reverse();
            await host.Documents.UpdateElement(buildingZone.Guid, boundary);
            // Points are compared as distinct, sorted (X, Y) pairs, so neither the reversal nor a
            // repeated closing point matters. Here the set is (20,20), (20,50), (60,20) and
            // (60,50).
            Assert.Equal(boundary.Points.Select(p => (p.X, p.Y)).Distinct().OrderBy(p => p),
                model.BuildingZones.Single().Boundary.Points.Select(p => (p.X, p.Y)).Distinct().OrderBy(p => p));

            // A zone moved 100 km off is refused, and the model keeps the zone where it was.
            var far = model.BuildingZones.Single().Clone();
            far.Move(new NextDesignerGeometry.Geometry.Vector(100_000, 0, 0));
            await Assert.ThrowsAnyAsync<Exception>(() => host.Documents.UpdateElement(far));
            // The model is read again from the active project before the check that its extent
            // stays within 5 000. The removals below also work on this re-read model.
            model = host.Documents.ActiveProject.InputModel;
            Assert.False(model.IsTooLarge(5_000));

            var removed = new List<bool>();
            await app.RemoveElement(terrain.Guid, nameof(Terrain), (_, e) => removed.Add(e.Success));
            await app.RemoveElement(excludedZone.Guid, nameof(ExcludedZone), (_, e) => removed.Add(e.Success));
            // Removing the check zone also removes its child building zone, as the empty
            // BuildingZones list below shows.
            await app.RemoveElement(checkZone.Guid, nameof(CheckZone), (_, e) => removed.Add(e.Success));

            Assert.Equal(new[] { true, true, true }, removed);
            Assert.Null(model.Terrain);
            Assert.Empty(model.ExcludedZones);
            Assert.Empty(model.CheckZones);
            Assert.Empty(model.BuildingZones);
        }

        [Fact]
        public async Task ProjectData_ChangedThroughParameterGroup_IsThereAfterSaveAndReopen()
        {
            using var host = await WithNewProject();
            // ProjectData is exposed as a ParameterGroup. Its parameters are edited and then
            // written back one at a time with TrySetParameter, which returns true when it accepts
            // the value.
            ParameterGroup data = host.Documents.GetActiveProjectData();
            var parameters = data.GetParameters();
            var distance = parameters.OfType<ParameterDouble>().Single(p => p.PropertyName == nameof(ProjectData.MinimumDistanceBetweenBuildings));
            var downtown = parameters.OfType<ParameterBool>().Single(p => p.PropertyName == nameof(ProjectData.IsDowntown));
            distance.Value = 12.5;
            downtown.Value = true;

            Assert.True(data.TrySetParameter(distance));
            Assert.True(data.TrySetParameter(downtown));
            // The project is saved and then opened in a new host, so the values can only come from
            // the file.
            await host.Documents.SaveActiveProject();

            using var reopened = new ProjectJobsHost();
            var (success, loaded) = await Open(reopened, host.In("Site"));
            Assert.True(success);
            var projectData = ((Project)loaded).ProjectData;
            Assert.Equal(12.5, projectData.MinimumDistanceBetweenBuildings);
            Assert.True(projectData.IsDowntown);
        }
    }
}
