using System.Drawing;

namespace NextDesignerGeometry
{
    /// <summary>
    /// Settings for coloring elements in Draft engine
    /// </summary>
    public static class ColorSettings
    {
        /// <summary>
        /// Colro for edges while rendering Polylines in Draft engine
        /// </summary>
        public static Color EdgeColor = Color.Black;
        /// <summary>
        /// Color for nodes/vertices while rendering Polylines in Draft engine
        /// </summary>
        public static Color NodeColor = Color.Indigo;
    }
}
