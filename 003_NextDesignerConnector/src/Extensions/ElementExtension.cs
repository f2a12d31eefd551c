/*
 * Adds an extension meant to turn an Element into an ElementMeshBased; as written it returns null
 * for any element, so callers must handle null.
 */
using NextDesignerConnector.DataModels;
using NextDesignerConnector.DataModels.Enums;
using NextDesignerGeometry.Enums;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry;

namespace NextDesignerConnector.Extensions;

public static class ElementExtension
{
    public static ElementMeshBased? ToElementMeshBased(this Element element)
    {
        return null;
    }
}
