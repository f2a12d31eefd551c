/*
 * An empty internal class that holds no state.
 */
using HelixToolkit.Wpf;
using System.Windows.Media.Media3D;

namespace NextDesignerWPF.HelixToolkitExtentions
{
    internal class ElementSceneExtention
    {
        public ElementSceneExtention()
        {
        }
    }
}
