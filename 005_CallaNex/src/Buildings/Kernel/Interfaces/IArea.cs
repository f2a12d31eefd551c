/*
 * Contract for read-only area and count figures of a design, plus a Structure value and its
 * precision.
 */
using NextDesignerElements;

namespace CallaNex.Buildings.Kernel.Interfaces
{
    public interface IArea
    {
        double FootPrintArea { get; }
        double GrossArea { get; }
        double FlatArea { get; }
        double CirculationArea { get; }
        double NoOfFlats { get; }
        double NoOfCores { get; }
        double StructurePrecision { get; }
        Structure Structure { get; }
    }
}
