using System;
using System.Threading.Tasks;

namespace Connector.Interfaces
{
    /// <summary>
    /// Messages, questions and file or folder choices put to the user. A cancelled file or folder
    /// dialog throws UserCancelledDialogException.
    /// </summary>
    public interface IDialogService
    {
        void ShowDialog(string title, string message);
        Task ShowDialogYesNo(string title, string message, Action yes = null, Action no = null);
        /// <summary>
        /// Returns the result of the callback for the answer given, or default when it is null.
        /// </summary>
        Task<T> ShowDialogYesNo<T>(string title, string message, Func<T> yes, Func<T> no = null);
        string ShowFileDialogWindow(string filter = null, string initialDirectory = null);
        string ShowFolderDialogWindow(string initialFolder);
        void ShowFolderExplorerWindow(string path);
    }
}
