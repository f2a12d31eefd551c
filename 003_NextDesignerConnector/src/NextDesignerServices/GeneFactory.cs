/*
 * Factory type that has only an empty parameterless constructor.
 */
namespace NextDesignerConnector.NextDesignerServices
{
    public class GeneFactory
    {
        public GeneFactory()
        {

        }
    }
}
