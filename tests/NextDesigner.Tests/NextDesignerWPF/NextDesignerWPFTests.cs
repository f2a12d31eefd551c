using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Connector.Interfaces;
using Connector.Services;
using Microsoft.Extensions.DependencyInjection;
using NextDesigner.Tests.ProjectJobs;
using NextDesignerGeometry.Extensions;
using NextDesignerWPF.Interfaces;
using NextDesignerWPF.Model;
using NextDesignerConnector.DataModels;
using NextDesignerWPF.Services;
using NextDesignerWPF.ViewModel;
using UI_WPF.Containers;
using UI_WPF.Interfaces;
using UI_WPF.ViewModel;
using Xunit;

namespace NextDesigner.Tests.NextDesignerWPF
{
    /// <summary>
    /// Pages carrying the simple names of the program's pages: NavigationNextBackService finds the
    /// current page in its order by that name.
    /// </summary>
    public static class Pages
    {
        /// <summary>
        /// The theory builds these with Activator.CreateInstance, which relies on their implicit
        /// parameterless constructors.
        /// </summary>
        public class PageStartViewModel : PageViewModelBase { }
        public class PageSiteInputViewModel : PageViewModelBase { }
        public class PageArchitectureInputViewModel : PageViewModelBase { }
        public class PageGenerateViewModel : PageViewModelBase { }
        public class PageSolutionsGalleryViewModel : PageViewModelBase { }
        public class PageSolutionBrowserViewModel : PageViewModelBase { }
    }

    public class NavigationNextBackServiceTests
    {
        /// <summary>
        /// Notes the page types asked for; the page itself is left empty.
        /// </summary>
        private class Factory : IPageViewModelFactory
        {
            /// <summary>
            /// Each request adds one entry, so Assert.Single proves that one navigation built
            /// exactly one page.
            /// </summary>
            public List<Type> Asked { get; } = new();

            public T CreateViewModel<T>()
            {
                Asked.Add(typeof(T));
                return default;
            }
        }

        [Theory]
        [InlineData(typeof(Pages.PageStartViewModel), typeof(PageUrbanInputViewModel))]
        [InlineData(typeof(Pages.PageSolutionBrowserViewModel), typeof(PageStartViewModel))]
        public void Next_WalksTheWorkflowOrderAndWrapsAtTheEnd(Type current, Type expected)
        {
            var factory = new Factory();
            var pages = new PageContainer { CurrentViewModel = (PageViewModelBase)Activator.CreateInstance(current) };
            var service = new NavigationNextBackService(pages, factory);

            service.NavigateToNextPage();

            Assert.Equal(expected, Assert.Single(factory.Asked));
        }

        [Fact]
        public void Ends_HaveNoFurtherPageAndBackShowsANewPageOfThePreviousType()
        {
            var factory = new Factory();
            var pages = new PageContainer { CurrentViewModel = new Pages.PageStartViewModel() };
            var service = new NavigationNextBackService(pages, factory);

            // The start page is first in the order, so it has no previous page.
            Assert.False(service.CanGoPrevious);
            Assert.True(service.CanGoNext);

            // The container's page is changed here without going through the service, and
            // CanGoNext is expected to follow, so the service must read the current page on each
            // query.
            pages.CurrentViewModel = new Pages.PageSolutionBrowserViewModel();
            Assert.False(service.CanGoNext);

            // Going back from the last page is expected to request exactly one PageStartViewModel
            // from the factory.
            service.NavigateBack();
            Assert.Equal(typeof(PageStartViewModel), Assert.Single(factory.Asked));
        }
    }

    /// <summary>
    /// The gallery's filters and sort work on its cards alone. Its constructor and its card
    /// loading go through WPF's dispatcher, which does not load here, so the page is made without
    /// them and given its cards directly.
    /// </summary>
    public class PageSolutionsGalleryViewModelTests
    {
        /// <summary>
        /// The arguments map in order to Rank, FA, BA, DayLightScore, ObscuringScore and IsStar.
        /// </summary>
        private static SolutionData Data(int rank, double fa, double ba, double daylight, double obstruction, bool star)
        {
            // SolutionData's constructor computes these scores from a full generated solution.
            var data = (SolutionData)RuntimeHelpers.GetUninitializedObject(typeof(SolutionData));
            data.Guid = Guid.NewGuid();
            (data.Rank, data.FA, data.BA, data.DayLightScore, data.ObscuringScore, data.IsStar) = (rank, fa, ba, daylight, obstruction, star);
            return data;
        }

        private static PageSolutionsGalleryViewModel Gallery()
        {
            // Neither the constructor nor the field initializers run, so every member the tests
            // touch must be assigned here, including the viewer and the starting sort option.
            var vm = (PageSolutionsGalleryViewModel)RuntimeHelpers.GetUninitializedObject(typeof(PageSolutionsGalleryViewModel));
            vm.SolutionViewerViewModel = new SolutionViewerViewModel();
            vm.SelectedSortingOption = "RANK";
            // The cards are added as ranks 2, 1, 3, which is the order the unknown-sort case
            // expects to see unchanged. FA runs 300, 100, 200, and BA runs the reverse of that.
            foreach (var data in new[] { Data(2, 300, 100, 0.9, 0.2, false), Data(1, 100, 300, 0.4, 0.8, true), Data(3, 200, 200, 0.7, 0.5, false) })
                vm.SolutionViewerViewModel.ResultsViewModels.Add(new SolutionViewModel(data, (_, _) => { }));
            return vm;
        }

        /// <summary>
        /// Ranks are read in the collection's current order, so a sort shows up as reordering. With
        /// visibleOnly set, hidden cards are dropped but the order is kept.
        /// </summary>
        private static int[] Ranks(PageSolutionsGalleryViewModel vm, bool visibleOnly = false) =>
            vm.SolutionViewerViewModel.ResultsViewModels.Where(x => !visibleOnly || x.Visable).Select(x => x.SolutionData.Rank).ToArray();

        [Fact]
        public void Filters_HideCardsBelowEachEnabledThreshold()
        {
            var vm = Gallery();
            vm.SetScore(vm.SolutionViewerViewModel.ResultsViewModels.Select(x => x.SolutionData).ToHashSet());
            // SetScore sets the slider ranges from the smallest and largest FA and BA across the
            // cards, which is 100 to 300 for both here.
            Assert.Equal((100.0, 300.0, 100.0, 300.0), (vm.MaxFAMinValue, vm.MaxFAMaxValue, vm.MaxBAMinValue, vm.MaxBAMaxValue));

            vm.StarOnly = true;
            Assert.Equal(new[] { 1 }, Ranks(vm, true));

            vm.StarOnly = false;
            // The threshold is set before the filter is enabled. A daylight threshold of 0.6 hides
            // rank 1 (0.4) and keeps ranks 2 (0.9) and 3 (0.7).
            vm.MaxDayligthValue = 0.6;
            vm.MaxDaylight = true;
            Assert.Equal(new[] { 2, 3 }, Ranks(vm, true));

            // Filters combine: with daylight still on, an FA threshold of 250 also hides rank 3
            // (200), leaving only rank 2 (300).
            vm.MaxFAValue = 250;
            vm.MaxFA = true;
            Assert.Equal(new[] { 2 }, Ranks(vm, true));

            vm.MaxDaylight = vm.MaxFA = false;
            // A card exactly at the threshold stays visible: rank 3 has 0.5 and passes, while rank
            // 2 with 0.2 is hidden.
            vm.MaxObstructingValue = 0.5;
            vm.MaxObstructing = true;
            Assert.Equal(new[] { 1, 3 }, Ranks(vm, true));
        }

        /// <summary>
        /// Rank sorts ascending and the scores sort descending; for example DL values 0.9, 0.7, 0.4
        /// give ranks 2, 3, 1. An unknown option leaves the cards in their added order and the
        /// selected option at RANK.
        /// </summary>
        [Theory]
        [InlineData("RANK", new[] { 1, 2, 3 })]
        [InlineData("FA", new[] { 2, 3, 1 })]
        [InlineData("BA", new[] { 1, 3, 2 })]
        [InlineData("DL", new[] { 2, 3, 1 })]
        [InlineData("OB", new[] { 1, 3, 2 })]
        [InlineData("UNKNOWN", new[] { 2, 1, 3 })]
        public void Sort_OrdersByRankUpOrByTheScoreDown(string option, int[] expected)
        {
            var vm = Gallery();

            vm.SortSettings(option);

            Assert.Equal(expected, Ranks(vm));
            Assert.Equal(option == "UNKNOWN" ? "RANK" : option, vm.SelectedSortingOption);
        }
    }

    public class PageNewProjectViewModelTests
    {
        /// <summary>
        /// No viewer is shown here: the page only asks whether it is ready and clears it.
        /// </summary>
        private sealed class NoRender : IRender
        {
            public IRenderHost RenderHost => null;
            public bool IsInitialized { get; set; }
            public event EventHandler<ViewPortEvent> SelectionChanged { add { } remove { } }
            public Task InitializeAsync() => Task.CompletedTask;
            public Task LoadSceneAsync(ElementScene scene, bool wireframe = false, bool zoomExtents = true) => Task.CompletedTask;
            public void ClearScene() { }
            public void SetCamera(CameraConfig cameraConfig) { }
            public void ZoomExtents() { }
            public Task SelectObject(Guid objectGuid) => Task.CompletedTask;
            public void Resize(int width, int height) { }
            public void Dispose() { }
        }

        private sealed class Navigation : INavigationService
        {
            /// <summary>
            /// TrySetResult keeps only the first page requested; any later navigation is ignored
            /// instead of throwing.
            /// </summary>
            public readonly TaskCompletionSource<Type> Page = new();
            public void NavigateTo<TViewModel>() where TViewModel : PageViewModelBase => Page.TrySetResult(typeof(TViewModel));
        }

        [Fact]
        public async Task CreateProject_MakesTheProjectInANewFolderNamedAfterIt()
        {
            using var host = new ProjectJobsHost();
            var navigation = new Navigation();
            // The initializer sets Location and Name after construction, so the project is
            // expected in Root/Site.
            var page = new PageNewProjectViewModel(host.App, navigation, host.Services.GetRequiredService<RecentProjectService>(),
                new NoRender(), host.Services.GetRequiredService<IExceptionHandler>())
            { Location = host.Root, Name = "Site" };

            page.CreateProject();

            // The wait ends when the page navigates to site input. If that does not happen within
            // 30 seconds, WaitAsync throws TimeoutException and the test fails.
            Assert.Equal(typeof(PageSiteInputViewModel), await navigation.Page.Task.WaitAsync(TimeSpan.FromSeconds(30)));
            Assert.Equal(host.In("Site"), host.Documents.ActiveProject.ProjectPath);
            // An empty list means the scripted prompter showed no message or question while the
            // project was being created.
            Assert.Empty(host.Prompter.Messages);
        }
    }
}
