/*
 * Generic message that carries an integer Id, a task token string and a typed payload.
 */
using NextDesignerConnector.Interfaces;

namespace NextDesignerConnector.Messenger
{
    public class Message<TMessage> : IMessage<TMessage>
    {
        public int Id { get; set; }
        public string TaskToken { get; set; }
        public TMessage SetOfData { get; set; }
    }
}
