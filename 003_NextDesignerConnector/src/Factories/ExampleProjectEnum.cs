/*
 * Example project choices with implicit values 0 to 2.
 */
namespace NextDesignerConnector.Factories
{
    public enum ExampleProjectEnum
    {
        Example1,
        Example2,
        Example3,
    }
}
