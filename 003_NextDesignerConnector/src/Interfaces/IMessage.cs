/*
 * A generic message that carries an id and a task token with its payload.
 */
namespace NextDesignerConnector.Interfaces
{
    public interface IMessage<TData>
    {
        int Id { get; set; }

        string TaskToken { get; set; }

        TData SetOfData { get; set; }
    }
}
