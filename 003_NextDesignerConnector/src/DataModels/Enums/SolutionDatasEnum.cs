/*
 * Solution fields; Starred is 0 and so is the default value.
 */
namespace NextDesignerConnector.DataModels.Enums
{
    public enum SolutionDatasEnum
    {
        Starred,
        Name,
        Generation
    }
}
