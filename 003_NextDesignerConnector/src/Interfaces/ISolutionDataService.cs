namespace NextDesignerConnector.Interfaces
{
    /// <summary>
    /// Service that turns generated solutions into SolutionData records (SolutionDataService).
    /// </summary>
    public interface ISolutionDataService
    {
    }
}
