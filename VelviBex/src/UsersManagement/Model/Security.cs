using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using VelviBex.Model;
using VelviBex.ViewModel;

namespace VelviBex.UsersManagement.Model
{
    /// <summary>
    /// Users and icon groups of a project, written to the controller as the JSON file "urom" and
    /// kept in the project file. Group 0 is the administrators' group: it always exists, cannot be
    /// removed and holds the first user.
    /// </summary>
    public class Security
    {
        private CorrelationsManager _correlations;

        [JsonProperty("users")]
        public User[] Users { get; set; } = new User[0];

        [JsonProperty("groups")]
        public Group[] Groups { get; set; } = new Group[0];

        /// <summary>
        /// A new project's security: the administrators' group and its user "admin" with no
        /// password yet.
        /// </summary>
        public static Security CreateNew(CorrelationsManager correlations, HomeDrawingViewModel homeDrawingViewModel)
        {
            return new Security
            {
                _correlations = correlations,
                Users = new[] { new User { Login = "admin", Password = string.Empty, Group = 0 } },
                Groups = new[] { new Group(0, "Administrators") }
            };
        }

        /// <summary>
        /// Ties the groups to the project's objects: ids of objects no longer registered are
        /// dropped from every group before it is serialized.
        /// </summary>
        public void SubscribeToEvents(CorrelationsManager correlations)
        {
            _correlations = correlations;
        }

        public void AddGroup(Group group)
        {
            Groups = Groups.Concat(new[] { group }).ToArray();
        }

        /// <summary>
        /// Removes the group with that id; group 0 stays.
        /// </summary>
        public void DeleteGroup(int id)
        {
            if (id != 0)
            {
                Groups = Groups.Where(g => g.Id != id).ToArray();
            }
        }

        /// <summary>
        /// A group with the next free id, not yet added; null when a group already has that name.
        /// </summary>
        public Group GetNewGroup(string name)
        {
            if (Groups.Any(g => g.Name == name))
            {
                return null;
            }

            return new Group(Groups.Select(g => g.Id).DefaultIfEmpty(-1).Max() + 1, name);
        }

        [OnSerializing]
        private void DropRemovedObjects(StreamingContext context)
        {
            if (_correlations == null)
            {
                return;
            }

            foreach (var group in Groups)
            {
                foreach (var id in group.FullControl.Where(i => !_correlations.IdsToReferences.ContainsKey(i)))
                {
                    group.RemoveFromFullControl(id);
                }

                foreach (var id in group.ReadOnly.Where(i => !_correlations.IdsToReferences.ContainsKey(i)))
                {
                    group.RemoveFromReadOnly(id);
                }
            }
        }
    }
}
