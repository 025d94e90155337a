/*
 * Cloud holds a list of entries, each pairing a login with a cloudLogin and an integer
 * unpairedByHc.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VelviBex.UsersManagement.Model
{
    class Cloud
    {
        public List<CloudEntry> users;
    }

    class CloudEntry
    {
        public string login { get; set; }
        public string cloudLogin { get; set; }
        public int unpairedByHc { get; set; }
    }
}
