/*
 * Selects Max or Average as the method for moving onto terrain.
 */
namespace NextDesignerElements.Enums
{
    public enum MoveOnTerrainMethod
    {
        Max,
        Average
    }
}
