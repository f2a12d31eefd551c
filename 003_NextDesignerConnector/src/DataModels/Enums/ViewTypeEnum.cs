/*
 * Seven distinct view kinds, numbered 0 to 6, followed by aliases that reuse those values. Because
 * aliases share numbers, ToString may return either name, and a switch cannot list both as cases.
 */
namespace NextDesignerConnector.DataModels.Enums
{
    public enum ViewTypeEnum
    {
        BuildingMassView,
        FlatMassView,
        SunResultsView,
        ObstructionResultsView,
        AnalyticalView,
        InputView,
        Section,
        // Names the pages ask for, each the view it is built as.
        Site3D = InputView,
        Site = InputView,
        OverlapZone = InputView,
        TotalModel = InputView,
        AnalyticalModel = AnalyticalView,
        BuildingMass = BuildingMassView,
        FlatMass = FlatMassView,
        FlattenSection = FlatMassView,
        SunResult = SunResultsView,
        ObstructionResult = ObstructionResultsView
    }
}
