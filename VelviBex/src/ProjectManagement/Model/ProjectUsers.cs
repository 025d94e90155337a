namespace VelviBex.ProjectManagement.Model
{
    /// <summary>
    /// The phone book of a project: the security user and users 1 to 4.
    /// </summary>
    public class ProjectUsers
    {
        public string user0Name { get; set; }
        public string user0Number { get; set; }
        public string user1Name { get; set; }
        public string user1Number { get; set; }
        public string user2Name { get; set; }
        public string user2Number { get; set; }
        public string user3Name { get; set; }
        public string user3Number { get; set; }
        public string user4Name { get; set; }
        public string user4Number { get; set; }

        public ProjectUsers Copy()
        {
            return (ProjectUsers)MemberwiseClone();
        }
    }
}
