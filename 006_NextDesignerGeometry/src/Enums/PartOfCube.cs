/*
 * Names six cube faces and four top corners as selectable parts of a cube.
 */
namespace NextDesignerGeometry.Enums
{
    public enum PartOfCube
    {
        TopFace,
        LeftFace,
        FrontFace,
        BottomFace,
        RightFace,
        BackFace,
        TopRightBackCorner,
        TopRightFrontCorner,
        TopLeftBackCorner,
        TopLeftFrontCorner,
    }
}
