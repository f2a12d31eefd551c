/*
 * Pairs a message type string with a payload string, both stored exactly as passed to the
 * constructor.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace NextDesignerConnector.DataModels
{
    public class MessageFromJsAction
    {
        public string type { get; set; }
        public string payload { get; set; }
        public MessageFromJsAction(string type, string payload)
        {
            this.type = type;
            this.payload = payload;
        }


    }
}
