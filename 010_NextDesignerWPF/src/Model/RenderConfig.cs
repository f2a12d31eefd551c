/*
 * Render settings: an integer width and height and a background colour as text.
 */
using NextDesignerWPF.Components.ThreeJsViewport;

namespace NextDesignerWPF.Model
{
    public class RenderConfig
    {
        public int Width { get; set; } = 0;
        public int Height { get; set; }

        public string BackgroundColor { get; set; }
    }

}
