/*
 * Contract for nearest-neighbour lookup over 2D maps; ValueMap2D implements it.
 */
namespace NextDesignerMathematics.Interfaces
{
    public interface IMap2D
    {
        double InterpolateByNearestNeighbour(double x, double y);
    }
}
