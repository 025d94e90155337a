namespace VelviBex.ProjectManagement.Model
{
    /// <summary>
    /// The link to one server: its connection data and the folder its projects are kept in.
    /// </summary>
    public class PcbModel
    {
        public PcbConnectionData ConnectionData { get; set; }

        /// <summary>
        /// Folder name under the working folder, without the solution extension.
        /// </summary>
        public string FolderName { get; set; }
    }
}
