/*
 * Four user modes, implicitly numbered 0 to 3 in declaration order.
 */
namespace CallaNex.Config
{
    public enum UserMode
    {
        Basic,
        Advanced,
        Expert,
        ND_Developer,
    }
}
