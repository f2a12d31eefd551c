/*
 * Four corner kinds coded 1 to 4, so the default value 0 matches none.
 */
namespace CallaNex.Buildings.Kernel.Enums
{
    public enum CornerType
    {
        NSWE = 1,
        WENS = 2,
        WEWE = 3,
        NSNS = 4
    }
}
