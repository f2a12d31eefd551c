namespace NextDesignerWPF.Converters
{
    public static class ColorExtensions
    {
        /// <summary>
        /// The same ARGB colour as a WPF media colour.
        /// </summary>
        public static System.Windows.Media.Color ToMediaColour(this System.Drawing.Color color)
        {
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
