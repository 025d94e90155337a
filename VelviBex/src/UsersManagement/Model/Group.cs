/*
 * Models a group with an id, a name and two sets of int ids, full control and read-only, mapped to
 * JSON keys through Newtonsoft attributes. The array properties hand out copies of the private
 * lists, so changes go through the Add and Remove methods, which ignore duplicates and absent ids.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VelviBex.UsersManagement.Model
{
    public class Group
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("fullControl")]
        public int[] FullControl
        {
            get { return _fullControl.ToArray(); }
            // Assigning appends the given ids instead of replacing the list, and any duplicates in
            // the array are kept.
            set { _fullControl.AddRange(value); }
        }


        [JsonProperty("readOnly")]
        public int[] ReadOnly
        {
            get { return _readOnly.ToArray(); }
            set { _readOnly.AddRange(value); }
        }

        readonly List<int> _fullControl;
        readonly List<int> _readOnly;

        internal Group(int id, string name)
        {
            Id = id;
            Name = name;
            _fullControl = new List<int>();
            _readOnly = new List<int>();
        }

        /// <summary>
        /// Both lists must exist here because the array setters append to them.
        /// </summary>
        public Group()
        {
            _fullControl = new List<int>();
            _readOnly = new List<int>();
        }

        public void RemoveFromFullControl(int id)
        {
            if (_fullControl.Contains(id)) _fullControl.Remove(id);
        }

        public void RemoveFromReadOnly(int id)
        {
            if (_readOnly.Contains(id)) _readOnly.Remove(id);
        }


        public void AddToFullControl(int id)
        {
            if (!_fullControl.Contains(id)) _fullControl.Add(id);
        }

        public void AddToReadOnly(int id)
        {
            if (!_readOnly.Contains(id)) _readOnly.Add(id);
        }
    }
}
