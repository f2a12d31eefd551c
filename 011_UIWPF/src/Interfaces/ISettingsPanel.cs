namespace UI_WPF.Interfaces
{
    /// <summary>
    /// A view model shown as a settings panel.
    /// </summary>
    public interface ISettingsPanel
    {
    }
}
