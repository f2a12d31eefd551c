using System;
using NextDesignerGeometry.Geometry;
using NextDesignerMathematics.Interfaces;

namespace NextDesignerElements.Interfaces
{
    /// <summary>
    /// Element in hierarchy.
    /// </summary>
    public interface IHierarchyElement : IGuid, IJsonConvertable
    {
        /// <summary>
        /// Guid of the parent element.
        /// </summary>
        Guid ParentGuid { get; }

        /// <summary>
        /// Move element.
        /// </summary>
        /// <param name="translationVector">The translation vector.</param>
        void Move(Vector translationVector);
    }
}
