/*
 * Plain data holder for a cloud resource entry: its identifiers, display name, type and online
 * flag.
 */
namespace PCBConnection
{
    public class WebSocketResource
    {
        public string AvatarId { get; set; }
        public string FriendlyName { get; set; }
        public string ResourceType { get; set; }
        public string UniqueId { get; set; }
        public int Id { get; set; }
        public bool Online { get; set; }
    }
}
