namespace UI_WPF.Interfaces
{
    /// <summary>
    /// The main page content that WindowService puts into the main window.
    /// </summary>
    public interface IMainPage
    {
    }
}
