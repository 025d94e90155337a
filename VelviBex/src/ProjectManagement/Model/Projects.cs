using System.Collections.Generic;

namespace VelviBex.ProjectManagement.Model
{
    /// <summary>
    /// A list of projects, as the management windows show them.
    /// </summary>
    public class Projects : List<ProjectModel>
    {
    }
}
