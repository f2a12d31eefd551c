namespace Connector.Interfaces
{
    /// <summary>
    /// Marks data passed between handlers.
    /// </summary>
    public interface IData
    {
    }
}
