/*
 * Produces an IData result asynchronously from a document and a data message.
 */
using Connector.Interfaces;
using System.Threading.Tasks;

namespace NextDesignerConnector.Interfaces
{
    public interface IHandler
    {
        Task<IData> Init(IDocument doucument, IMessage<IData> data);
    }
}
