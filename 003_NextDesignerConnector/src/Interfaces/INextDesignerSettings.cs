/*
 * Resolves the paths of named settings files and of stored solutions.
 */
namespace NextDesignerConnector.Interfaces
{
    public interface INextDesignerSettings
    {
        string GetPathSettings(string fileName);

        string GetPathToSolutions();
    }
}
