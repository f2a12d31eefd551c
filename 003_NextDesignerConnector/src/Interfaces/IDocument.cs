/*
 * An implementing document must expose only one read-write ElementScene property.
 */
using NextDesignerGeometry.Extensions;

namespace NextDesignerConnector.Interfaces
{
    public interface IDocument
    {
        ElementScene ElementScene { get; set; }
    }
}
