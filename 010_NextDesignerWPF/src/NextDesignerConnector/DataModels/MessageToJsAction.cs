/*
 * Holds a message bound for script code, addressed to a component by its Guid, with any payload
 * object stored as JSON text, and a second type holding a bare message string.
 */
using System;
using System.Text.Json;

namespace NextDesignerConnector.DataModels
{
    public class MessageJsAction
    {
        public string Type { get; set; }
        public string Message { get; set; }
        public Guid ComponentId { get; set; }

        public MessageJsAction(string type, object message, Guid componentId)
        {
            this.Type = type;
            // Serialization happens once at construction, so a string payload is stored as a
            // quoted JSON string.
            this.Message = JsonSerializer.Serialize(message);
            ComponentId = componentId;
        }


    }

    public class MessageJsScript
    {
        public string Message { get; set; }
    }
}
