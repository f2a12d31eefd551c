/*
 * A seedable source of random doubles and integers that can be reset.
 */
namespace NextDesignerConnector.Interfaces
{
    public interface IRandomizerService
    {
        int Seed { get; set; }

        void Reset();

        double GetNextDouble();

        int GetNextInt();
    }
}
