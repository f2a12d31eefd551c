/*
 * Four segment layout kinds coded 0 to 3; Simetrical2Flats is the default.
 */
namespace CallaNex.Buildings.Kernel.Enums
{
    public enum SegmentLayoutType
    {
        Simetrical2Flats = 0,
        Simetrical3Flats = 1,
        Simetrical4Flats = 2,
        Asimetrical3Flats = 3
    }
}
