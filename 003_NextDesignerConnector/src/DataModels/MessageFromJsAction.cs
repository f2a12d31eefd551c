using System.Text.Json;
using System.Text.Json.Serialization;

namespace NextDesignerConnector.DataModels
{
    /// <summary>
    /// Carries no members.
    /// </summary>
    public class MessageFromJsAction
    {
        
    }
}
