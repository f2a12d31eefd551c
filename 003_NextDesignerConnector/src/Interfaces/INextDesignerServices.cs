/*
 * State flags that both the analyzer and the generator service interfaces inherit.
 */
namespace NextDesignerConnector.Interfaces
{
    public interface INextDesignerServices
    {
        bool HasSolutions { get;}

        bool IsRunning { get;}

        bool Autosave { get; set; }
    }
}
