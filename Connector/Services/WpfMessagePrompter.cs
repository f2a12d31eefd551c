/*
 * Implements IMessagePrompter with WPF message boxes for messages and yes/no questions, and
 * OpenFileDialog and OpenFolderDialog for choices. Each prompt runs through OnUiThread, so a call
 * from a worker thread blocks until the UI thread has shown and closed it.
 */
using System;
using System.Windows;
using Connector.Interfaces;
using Microsoft.Win32;

namespace Connector.Services
{
    /// <summary>
    /// IMessagePrompter with WPF message boxes and the Windows file and folder dialogs, shown on
    /// the UI thread whichever thread asks.
    /// </summary>
    public class WpfMessagePrompter : IMessagePrompter
    {
        public void ShowMessage(string title, string message)
        {
            // Only an OK button is offered; the MessageBoxResult is returned through OnUiThread
            // and discarded.
            OnUiThread(() => MessageBox.Show(message, title));
        }

        public bool AskYesNo(string title, string message)
        {
            return OnUiThread(() => MessageBox.Show(message, title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes);
        }

        public string PickFile(string filter, string initialDirectory)
        {
            return OnUiThread(() =>
            {
                // A null filter or directory is passed to the dialog as an empty string.
                var dialog = new OpenFileDialog { Filter = filter ?? string.Empty, InitialDirectory = initialDirectory ?? string.Empty };
                // ShowDialog returns a nullable bool; false and null both mean the dialog was
                // cancelled, which is reported as null.
                return dialog.ShowDialog() == true ? dialog.FileName : null;
            });
        }

        public string PickFolder(string initialFolder)
        {
            return OnUiThread(() =>
            {
                var dialog = new OpenFolderDialog { InitialDirectory = initialFolder ?? string.Empty };
                return dialog.ShowDialog() == true ? dialog.FolderName : null;
            });
        }

        private static T OnUiThread<T>(Func<T> prompt)
        {
            var dispatcher = Application.Current?.Dispatcher;
            // Runs inline when there is no WPF Application or when already on its dispatcher
            // thread. Otherwise, Invoke blocks the caller until the prompt returns.
            return dispatcher == null || dispatcher.CheckAccess() ? prompt() : dispatcher.Invoke(prompt);
        }
    }
}
