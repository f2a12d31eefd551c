/*
 * Three page kinds: SiteInput 0, ZoneInput 1, SolutionDisplay 2.
 */
namespace NextDesignerConnector.DataModels.Enums
{
    public enum PageTypeEnum
    {
        SiteInput,
        ZoneInput,
        SolutionDisplay,
    }

}
