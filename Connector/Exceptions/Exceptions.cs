using System;

namespace Connector.Exceptions
{
    /// <summary>
    /// The user closed a dialog without choosing; handled without an error message.
    /// </summary>
    public class UserCancelledDialogException : Exception
    {
        public UserCancelledDialogException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The user chose a path that cannot be used.
    /// </summary>
    public class UserInvalidPathException : Exception
    {
        public UserInvalidPathException(string message) : base(message)
        {
        }
    }
}
