/*
 * Contract for types that can produce a Mesh for rendering.
 */
using NextDesignerGeometry.Geometry;

namespace NextDesignerGeometry.Interfaces
{
    public interface IMeshRenderable
    {
        Mesh ToRenderMesh();
    }
}
