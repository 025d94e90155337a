namespace VelviBex.Model
{
    /// <summary>
    /// The kind of link ConToPcb opened last; Closed while no link is open.
    /// </summary>
    public enum ConnectedByType
    {
        Closed,
        USB,
        LAN,
        WebSocket
    }
}
