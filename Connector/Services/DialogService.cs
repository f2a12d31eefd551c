/*
 * Implements IDialogService by forwarding each call to an IMessagePrompter. Yes/no questions run
 * the chosen callback synchronously and return an already finished task. A null from the file or
 * folder picker becomes UserCancelledDialogException.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Connector.Exceptions;
using Connector.Interfaces;

namespace Connector.Services
{
    /// <summary>
    /// IDialogService that asks the user through an IMessagePrompter.
    /// </summary>
    public class DialogService : IDialogService
    {
        private readonly IMessagePrompter _prompter;

        public DialogService(IMessagePrompter prompter)
        {
            _prompter = prompter;
        }

        public void ShowDialog(string title, string message)
        {
            _prompter.ShowMessage(title, message);
        }

        /// <summary>
        /// The callback for the answer runs before the task is returned, and a null callback for
        /// that answer does nothing. For example, answering No with no callback given only closes
        /// the prompt.
        /// </summary>
        public Task ShowDialogYesNo(string title, string message, Action yes = null, Action no = null)
        {
            (_prompter.AskYesNo(title, message) ? yes : no)?.Invoke();
            return Task.CompletedTask;
        }

        public Task<T> ShowDialogYesNo<T>(string title, string message, Func<T> yes, Func<T> no = null)
        {
            // Answering No with a null no callback gives default(T): false for bool, null for a
            // reference type.
            var answer = _prompter.AskYesNo(title, message) ? yes : no;
            return Task.FromResult(answer == null ? default : answer());
        }

        public string ShowFileDialogWindow(string filter = null, string initialDirectory = null)
        {
            // Callers tell a cancel from a failure by this exception type; ExceptionHandler only
            // logs it.
            return _prompter.PickFile(filter, initialDirectory) ?? throw new UserCancelledDialogException("No file selected");
        }

        public string ShowFolderDialogWindow(string initialFolder)
        {
            return _prompter.PickFolder(initialFolder) ?? throw new UserCancelledDialogException("No folder selected");
        }

        public void ShowFolderExplorerWindow(string path)
        {
            // UseShellExecute lets the shell open the path with its default handler, so a folder
            // opens in a file browser window.
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }
    }
}
