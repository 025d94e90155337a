namespace VelviBex.ProjectManagement.Model.UPnP
{
    /// <summary>
    /// A device that answered the search, as its description document names it.
    /// </summary>
    public class UPnPDevice
    {
        public string SerialNumber { get; set; }

        public string FriendlyName { get; set; }

        /// <summary>
        /// URL of the device's description document (the LOCATION of its answer).
        /// </summary>
        public string DocumentURL { get; set; }
    }
}
