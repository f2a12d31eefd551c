/*
 * Carries the project that became the active document to the handlers of that change.
 */
namespace Connector.DataModels.EventArgs
{
    public class ActiveDocumentChangedEventArgs : System.EventArgs
    {
        public ActiveDocumentChangedEventArgs(ProjectInfo projectInfo)
        {
            ProjectInfo = projectInfo;
        }

        public ProjectInfo ProjectInfo { get; }
    }
}
