/*
 * Adds the payload and credentials. WebSocket deserializes incoming messages into this type and
 * serializes outgoing requests from it.
 */
namespace PCBConnection
{
    public class WebSocketServerMessage : WebSocketMessage
    {
        public string payload { get; set; }
		public string password { get; set; }
		public string login { get; set; }
    }
}
