/*
 * Takes either an IHandler or an existing IData task and returns a task of IData.
 */
using Connector.Interfaces;
using System.Threading.Tasks;

namespace NextDesignerConnector.Interfaces
{
    public interface ITaskHandler
    {
        Task<IData> Run(IHandler handler);
        Task<IData> Run(Task<IData> handler);
    }
}
