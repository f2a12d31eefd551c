/*
 * Contract for types that can produce an Element from the Extensions namespace.
 */
using NextDesignerGeometry.Extensions;

namespace NextDesignerGeometry.Interfaces
{
    public interface IElementConvertable
    {
        Element ToElement();
    }
}
