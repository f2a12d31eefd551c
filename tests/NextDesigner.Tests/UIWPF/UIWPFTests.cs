/*
 * Tests the WPF view models and helpers without opening a window. It covers time requirement lists
 * against their presets and validation limits, time zone and span conversions, user mode
 * visibility, flat type ratios, and how the settings panel writes back into a project. Classes
 * that touch VisibilityService's static state share the xUnit collection "VisibilityService", so
 * xUnit runs them one after another instead of in parallel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using NextDesigner.Tests.ProjectJobs;
using NextDesignerConnector.DataModels;
using NextDesignerElements;
using NextDesignerElements.Enums;
using NextDesignerElements.Factories;
using NextDesignerElements.Parameters;
using NextDesignerMathematics.Data;
using UI_WPF.Components;
using UI_WPF.Extensions;
using UI_WPF.Services;
using UI_WPF.Validators;
using NextDesignerWPF.ViewModel;
using Xunit;
using TimeSpan = System.TimeSpan;

namespace NextDesigner.Tests.UIWPF
{
    public class TimeRequirementsTests
    {
        /// <summary>
        /// Reduces each requirement to its window bounds and its span in milliseconds, so lists can
        /// be compared as plain tuples.
        /// </summary>
        private static (DateTime, DateTime, long)[] Times(IEnumerable<TimeRequirement> list) =>
            list.Select(x => (x.TimeIntervalAvailable.Start, x.TimeIntervalAvailable.End, x.TimeSpanToPass.Milliseconds)).ToArray();

        [Fact]
        public void PresetList_IsRecognisedAndGivenBackUnchanged()
        {
            var data = TimeRequirementFactory.GetByPresetType(TimeRequirementPresetType.PolandAutumnNotDowntown);

            var vm = new TimeRequirementsComponentViewModel(data);

            // A list equal to a preset is recognised as that preset, and GetData returns it within
            // tolerance.
            Assert.Equal(TimeRequirementPresetType.PolandAutumnNotDowntown, vm.Preset);
            Assert.True(TimeRequirement.ToleranceEquals(data, vm.GetData()));
        }

        [Fact]
        public void AddAndRemove_RenumberEntriesAndFollowMatchingPreset()
        {
            var vm = new TimeRequirementsComponentViewModel(TimeRequirementFactory.GetByPresetType(TimeRequirementPresetType.PolandAutumnNotDowntown));

            // The preset has one entry, so adding one gives entries 1 and 2, and the list no
            // longer matches the preset.
            vm.AddItem();
            Assert.Equal(new[] { 1, 2 }, vm.TimeRequirements.Select(x => x.Id));
            Assert.Equal(TimeRequirementPresetType.Custom, vm.Preset);

            // Removing the added entry makes the list match the preset again.
            vm.RemoveItem();
            Assert.Equal(TimeRequirementPresetType.PolandAutumnNotDowntown, vm.Preset);

            vm.RemoveItem();
            Assert.Empty(vm.TimeRequirements);
            // With no entries left, the remove command is disabled.
            Assert.False(vm.RemoveItemCommand.CanExecute(null));

            vm.AddItem();
            // Adding to an empty list gives the Custom preset's default entry.
            Assert.Equal(Times(TimeRequirementFactory.GetByPresetType(TimeRequirementPresetType.Custom)), Times(vm.GetData()));
        }

        [Fact]
        public void ChoosingPreset_ReplacesEntriesWithThePresets()
        {
            // An empty list is shown as Custom with one default entry.
            var vm = new TimeRequirementsComponentViewModel(new List<TimeRequirement>());
            Assert.Equal(TimeRequirementPresetType.Custom, vm.Preset);
            Assert.Single(vm.TimeRequirements);

            vm.Preset = TimeRequirementPresetType.PolandDowntown;

            Assert.Equal(Times(TimeRequirementFactory.GetByPresetType(TimeRequirementPresetType.PolandDowntown)), Times(vm.GetData()));
        }

        [Theory]
        [InlineData(180, true)]
        [InlineData(300, false)]    // the window (10 h) must exceed twice the span
        [InlineData(660, false)]    // longer than the window
        [InlineData(1440, false)]   // a whole day
        [InlineData(14, false)]     // under 15 minutes
        public void TimeSpanValidators_AcceptSpansFrom15MinutesToUnderHalfTheWindow(int minutes, bool valid)
        {
            // The window runs from 08:00 to 18:00, which is 600 minutes. A span of 180 passes
            // because 180 is at least 15 and 2 × 180 = 360 is below 600. A span of 300 fails
            // because 600 is not below 600, and 14 fails as under the 15 minute floor.
            var window = new TimeInterval(new DateTime(2024, 6, 1, 8, 0, 0, DateTimeKind.Utc), new DateTime(2024, 6, 1, 18, 0, 0, DateTimeKind.Utc));
            // The span starts as a valid 3 hours, so any error comes from the new value.
            var vm = new TimeRequirementViewModel(new TimeRequirement(window, new NextDesignerElements.TimeSpan(0, 3, 0, 0)));
            Assert.False(vm.HasErrors);
            var span = TimeSpan.FromMinutes(minutes);

            vm.TimeSpanToPass = span;

            Assert.Equal(!valid, vm.HasErrors);
            // The attribute, given the view model as its validation context, must agree with
            // HasErrors.
            Assert.Equal(valid, new SettingsPanelValidatorAttribute().GetValidationResult(span, new ValidationContext(vm)) == ValidationResult.Success);
        }

        [Fact]
        public void DateTimeConversions_ConvertBetweenZoneAndUtcAndBothTimeSpans()
        {
            var zone = TimeZoneInfo.CreateCustomTimeZone("Test+05:30", new TimeSpan(5, 30, 0), "Test", "Test");
            var utc = new DateTime(2024, 3, 20, 6, 0, 0, DateTimeKind.Utc);

            // With the zone at +05:30, 06:00 UTC becomes 11:30 with Kind Local. ToUtc undoes that
            // and leaves a UTC value unchanged, and GetOffset gives the offset in hours, 5.5.
            var local = utc.ToLocal(zone);

            Assert.Equal(new DateTime(2024, 3, 20, 11, 30, 0), local);
            Assert.Equal(DateTimeKind.Local, local.Kind);
            Assert.Equal(utc, local.ToUtc(zone));
            Assert.Equal(utc, utc.ToUtc(zone));
            Assert.Equal(5.5, utc.GetOffset(zone));
            var span = new NextDesignerElements.TimeSpan(0, 1, 30, 0);
            // 1 h 30 min converts to 90 minutes and back with the same milliseconds.
            Assert.Equal(TimeSpan.FromMinutes(90), span.ToSystem());
            Assert.Equal(span.Milliseconds, span.ToSystem().ToNextDesinger().Milliseconds);
        }
    }

    [Collection("VisibilityService")]
    public class VisibilityTests
    {
        /// <summary>
        /// In the cases given, a parameter is visible when its level is at or below the current
        /// mode. Developer sees Basic and PublicMode, Basic sees PublicMode but not Developer, and
        /// equal levels see each other.
        /// </summary>
        [Theory]
        [InlineData(UserMode.Developer, UserMode.PublicMode, true)]
        [InlineData(UserMode.Developer, UserMode.Basic, true)]
        [InlineData(UserMode.Basic, UserMode.PublicMode, true)]
        [InlineData(UserMode.Basic, UserMode.Developer, false)]
        [InlineData(UserMode.Advanced, UserMode.Advanced, true)]
        public void IsParameterVisable_FollowsTheModeLevels(UserMode current, UserMode parameter, bool visible)
        {
            // The mode is static state, which is why this class is in the shared collection.
            VisibilityService.CurrentVisiblityState = current;

            Assert.Equal(visible, VisibilityService.IsParameterVisable(parameter));
        }
    }

    // StructureDisplayViewModel listens to VisibilityService's static event, so it shares the collection.
    [Collection("VisibilityService")]
    public class FlatMixTests
    {
        [Fact]
        public void FlatMix_IsInvalidUnlessRatiosSumToOne()
        {
            // Every flat type gets the same ranges and parking data; only the name and ratio
            // differ.
            FlatTypeData Flat(string name, double ratio) =>
                new(name, ratio, new Interval1D(30, 50), new Interval1D(5, 7), new Interval1D(8, 10), 1) { AreaOfOneParkingPlace = 25, AdditionalPlaces = 2 };
            // The zero ratio drops OtherFlat from the list, and 0.4 + 0.6 = 1 leaves no error.
            var vm = new StructureDisplayViewModel(new List<FlatTypeData> { Flat("M1", 0.4), Flat("M2", 0.6), Flat("OtherFlat", 0) });
            // The view model is disposed at once, and the edits and GetData calls below still work
            // on it.
            vm.Dispose();
            Assert.Equal(new[] { "M1", "M2" }, vm.FlatTypesVms.Select(x => x.Name));
            Assert.False(vm.HasErrors);

            Assert.PropertyChanged(vm.FlatTypesVms[0], nameof(FlatTypeViewModel.Ratio), () => vm.FlatTypesVms[0].Ratio = 0.5);

            // 0.5 + 0.6 = 1.1, so the sum check reports an error, while GetData still returns the
            // edited ratios without OtherFlat.
            Assert.True(vm.HasErrors);
            Assert.Equal(new[] { 0.5, 0.6 }, vm.GetData().Select(x => x.Ratio));

            // The shared parking area edited once reaches every flat type.
            vm.ParkingArea = 30;
            Assert.All(vm.GetData(), x => Assert.Equal(30, x.AreaOfOneParkingPlace));
        }
    }

    // SettingsWindowParameterViewModel listens to VisibilityService's static event, so it shares the collection.
    [Collection("VisibilityService")]
    public class SettingsPanelTests
    {
        [Fact]
        public async Task ZoneEdit_ThroughTheSettingsPanel_IsInTheProjectZoneAfterTheSelectionMovesOn()
        {
            using var host = new ProjectJobsHost();
            await host.App.CreateProject(new DradalioProjectInfo("Site", "", host.In("Site"), null), (_, _) => { });
            // Example3's solution gives the project building zones and check zones to select.
            host.Prompter.File = Path.Combine(AppContext.BaseDirectory, "Resources", "files", "Example3", "InitialSolution.json");
            await host.App.ImportInputModel((_, _) => { });
            var model = host.Documents.ActiveProject.InputModel;
            var zone = model.BuildingZones.First();
            var checkZone = model.CheckZones.First();

            // The site page's viewport and render are WPF's, so the page is made without its
            // constructor and given the panel its LoadData builds for the selected zone.
            var page = (PageSiteInputViewModel)RuntimeHelpers.GetUninitializedObject(typeof(PageSiteInputViewModel));
            page.SelectedElementViewModel = new SettingsWindowParameterViewModel(host.Documents.GetSelectedElement(zone.Guid) as ParameterGroup, zone.Guid);
            // Setting Loading must raise PropertyChanged on the panel.
            Assert.PropertyChanged(page.SelectedElementViewModel, nameof(SettingsWindowParameterViewModel.Loading), () => page.SelectedElementViewModel.Loading = true);
            // Only the panel's parameter changes here; the zone is not touched until the panel is
            // stored.
            page.SelectedElementViewModel.Parameters.OfType<ParameterDouble>().Single(p => p.PropertyName == nameof(BuildingZone.BuildingAtticHeight)).Value = 2.5;

            // A new selection first stores the panel being left (OnSelectedElementChangedAsync),
            // then gets the panel of the element selected.
            typeof(PageSiteInputViewModel).GetMethod("StoreSelectedElementData", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, null);
            page.SelectedElementViewModel = new SettingsWindowParameterViewModel(host.Documents.GetSelectedElement(checkZone.Guid) as ParameterGroup, checkZone.Guid);

            // The zone is read again from the model, which now holds the value the panel stored.
            Assert.Equal(2.5, model.BuildingZones.First().BuildingAtticHeight);
        }
    }
}
