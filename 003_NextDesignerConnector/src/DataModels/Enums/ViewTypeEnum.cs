namespace NextDesignerConnector.DataModels.Enums
{
    /// <summary>
    /// View passed to GetSolutionModel and GetInputModelView to choose which scene is built.
    /// </summary>
    public enum ViewTypeEnum
    {
        BuildingMassView,
        FlatMassView,
        SunResultsView,
        ObstructionResultsView,
        AnalyticalView,
        InputView,
        Section
    }
}
