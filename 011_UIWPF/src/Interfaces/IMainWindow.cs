namespace UI_WPF.Interfaces
{
    /// <summary>
    /// The shell window (a Window, ContentControl or Page) that WindowService fills with the main page.
    /// </summary>
    public interface IMainWindow
    {
    }
}
