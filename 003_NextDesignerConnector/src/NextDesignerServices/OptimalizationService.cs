/*
 * Declares a class with an empty constructor and an Optimize method returning Task.
 */
using System.Threading.Tasks;

namespace NextDesignerConnector.NextDesignerServices
{
    public class OptimalizationService
    {
        public OptimalizationService()
        {

        }

        public Task Optimize() 
        {
            return null;
        }

    }
}
