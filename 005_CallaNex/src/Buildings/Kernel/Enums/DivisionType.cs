/*
 * Five division kinds coded 0 to 4; Pass is the default value.
 */
namespace CallaNex.Buildings.Kernel.Enums
{
    public enum DivisionType
    {
        Pass = 0,
        Corner = 1,
        End = 2,
        EndSun = 3,
        Empty = 4
    }
}
