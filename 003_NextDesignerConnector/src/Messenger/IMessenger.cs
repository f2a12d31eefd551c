using System;

namespace NextDesignerConnector.Messenger
{
    /// <summary>
    /// Message bus that Messenger implements: receivers registered per recipient and optional context.
    /// </summary>
    public interface IMessenger
    {
        void Register<T>(object recipient, Action<T> action);
        void Register<T>(object recipient, Action<T> action, object context);
        void Unregister(object recipient);
        void Unregister(object recipient, object context);
        void Send<T>(T message);
        void Send<T>(T message, object context);
    }
}
