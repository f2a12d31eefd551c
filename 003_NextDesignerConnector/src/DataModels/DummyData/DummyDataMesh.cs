/*
 * Turns two DummyBuildingMass samples into render meshes. Each method builds a new mass on every
 * call and returns its ToRenderMesh result, so the class keeps no state.
 */
using NextDesignerGeometry.Geometry;

namespace NextDesignerConnector.DataModels.DummyData
{
    public class DummyDataMesh
    {
        public Mesh BuildgingMassMesh1Level()
        {
            var building = DummyBuildingMass.CreateWith1Level();

            return building.ToRenderMesh();
        }
        public Mesh BuildgingMassMesh5Levels()
        {
            var building = DummyBuildingMass.CreateWith5Levels();

            return building.ToRenderMesh();
        }
    }
}
