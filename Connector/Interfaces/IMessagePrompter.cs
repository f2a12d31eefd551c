namespace Connector.Interfaces
{
    /// <summary>
    /// The user interface that DialogService prompts through. PickFile and PickFolder return null
    /// when the user cancels.
    /// </summary>
    public interface IMessagePrompter
    {
        void ShowMessage(string title, string message);
        bool AskYesNo(string title, string message);
        string PickFile(string filter, string initialDirectory);
        string PickFolder(string initialFolder);
    }
}
