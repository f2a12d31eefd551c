using System.Collections.Generic;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics.GraphTheory;
using NextDesignerMathematics.Interfaces;

namespace NextDesignerElements.Interfaces
{
    /// <summary>
    /// Hierarchy of elements and corresponding geometry.
    /// </summary>
    public interface IHierarchyGraph : IJsonConvertable, IElementSceneConvertable
    {
        /// <summary>
        /// Gets the hierarchy of elements.
        /// </summary>
        List<IHierarchyElement> ToHierarchyElements();

        /// <summary>
        /// Gets the hierarchy of elements.
        /// </summary>
        Graph<IHierarchyElement, object> ToHierarchyGraph();
    }
}
