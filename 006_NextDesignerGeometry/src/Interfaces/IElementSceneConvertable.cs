/*
 * Contract for types that can produce an ElementScene from the Extensions namespace.
 */
using NextDesignerGeometry.Extensions;

namespace NextDesignerGeometry.Interfaces
{
    public interface IElementSceneConvertable
    {
        ElementScene ToElementScene();
    }
}
