namespace VelviBex.ProjectManagement.Model
{
    /// <summary>
    /// One note of a project.
    /// </summary>
    public class NoteModel
    {
        public string Date { get; set; }

        public string Text { get; set; }
    }
}
