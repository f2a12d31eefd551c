/*
 * Settings presets; Initial is 0 and so equals default(SettingsPresetsEnum).
 */
namespace NextDesignerConnector.DataModels.Enums
{
    public enum SettingsPresetsEnum
    {
        Initial,
        Standard,
        Extended
    }
}
