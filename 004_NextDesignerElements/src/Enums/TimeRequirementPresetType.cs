/*
 * Preset sets of time requirements, mostly Poland variants by season and downtown status, plus
 * Custom.
 */
namespace NextDesignerElements.Enums
{
    public enum TimeRequirementPresetType
    {
        PolandDowntown,
        PolandNotDowntown,
        PolandSpringNotDowntown,
        PolandSpringDowntown,
        PolandAutumnNotDowntown,
        PolandAutumnDowntown,
        Custom,
        NorwegianSquare
    }
}
