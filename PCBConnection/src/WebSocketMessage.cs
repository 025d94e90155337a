/*
 * Base JSON shape of a server message; the lowercase property names match the field names on the
 * wire.
 */
namespace PCBConnection
{
    public class WebSocketMessage
    {
        public string action_name { get; set; }
		public string source { get; set; }
		public string status { get; set; }
    }
}
