namespace NextDesignerAnalysis
{
    /// <summary>
    /// Stores all of the NextDesignerAnalysis Library setting, introduces constant values to library.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// The line Ray represented.
        /// </summary>
        public static double RayLineLength = 50.0;
    }
}
