/*
 * Three repository keys, numbered 0 to 2 in declaration order.
 */
namespace NextDesignerConnector.DataModels.Enums
{
    public enum RepositoryKeyEnum
    {
        SolutionsLoaded,
        SolutionsGenerated,
        ActiveProject
    }
}
