using System;

namespace Connector.Interfaces
{
    public interface IExceptionHandler
    {
        /// <summary>
        /// Logs the exception and, when showDialog is set, shows its message to the user.
        /// </summary>
        void HandleException(Exception exception, bool showDialog);
    }
}
