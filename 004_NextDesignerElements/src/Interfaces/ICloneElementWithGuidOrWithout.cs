using System;

namespace NextDesignerElements.Interfaces
{
    /// <summary>
    /// Element which sets the Guid.
    /// </summary>
    public interface ICloneElementWithGuidOrWithout<T>
    {
        /// <summary>
        /// Clone element. Could clone either with or without guid.
        /// </summary>
        /// <param name="createNewGuid">Set to true to create new guid in the element, set to false to clone with the same guid as the parent.</param>
        /// <returns>A clone of element.</returns>
        T Clone(bool createNewGuid = false);
    }
}
