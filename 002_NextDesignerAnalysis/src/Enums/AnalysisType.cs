namespace NextDesignerAnalysis.Enums
{
    /// <summary>
    /// Selects whether Analyze returns ray-level results along with the pass flags.
    /// </summary>
    public enum AnalysisType
    {
        /// <summary>
        /// Faster method but provides no extra information for Scene visualization
        /// </summary>
        Rapid,

        /// <summary>
        /// Method is slower than rapid analysis but provides ResultElements with additional information for visualization
        /// </summary>
        WithRayResults
    }
}
