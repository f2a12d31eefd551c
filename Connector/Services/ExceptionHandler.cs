/*
 * Sends exceptions to the logger and, when asked, to the user through IDialogService. A cancelled
 * file or folder dialog is treated as a normal outcome rather than an error.
 */
using System;
using Connector.Exceptions;
using Connector.Interfaces;
using Microsoft.Extensions.Logging;

namespace Connector.Services
{
    /// <summary>
    /// Logs exceptions and shows their message on request. A cancelled dialog is only logged.
    /// </summary>
    public class ExceptionHandler : IExceptionHandler
    {
        private readonly ILogger<ExceptionHandler> _logger;
        private readonly IDialogService _dialogService;

        public ExceptionHandler(ILogger<ExceptionHandler> logger, IDialogService dialogService)
        {
            _logger = logger;
            _dialogService = dialogService;
        }

        public void HandleException(Exception exception, bool showDialog)
        {
            // A cancel is logged at Information level with its message only and is never shown,
            // even when showDialog is true.
            if (exception is UserCancelledDialogException)
            {
                _logger.LogInformation(exception.Message);
                return;
            }
            // Every other exception is logged as an error with the exception object before any
            // dialog opens.
            _logger.LogError(exception, exception.Message);
            if (showDialog)
                _dialogService.ShowDialog("Error", exception.Message);
        }
    }
}
