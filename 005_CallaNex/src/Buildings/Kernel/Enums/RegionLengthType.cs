/*
 * Three region length classes coded 0 to 2; Regular is the default.
 */
namespace CallaNex.Buildings.Kernel.Enums
{
   public enum RegionLengthType
    {
        Regular = 0,
        Short = 1,
        TooShort = 2
    }
}
