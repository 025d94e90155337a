using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace VelviBex.UsersManagement.Model
{
    /// <summary>
    /// A login of the controller's user panel and the group whose rights it has.
    /// </summary>
    public class User
    {
        [JsonProperty("login")]
        public string Login { get; set; }

        /// <summary>
        /// The password as the controller checks it: the MD5 hash made by GetHashedPassword.
        /// </summary>
        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("group")]
        public int Group { get; set; }

        /// <summary>
        /// MD5 of the UTF-8 bytes, as 32 lower-case hex digits.
        /// </summary>
        public static string GetHashedPassword(string password)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(password ?? string.Empty)).Select(b => b.ToString("x2")));
            }
        }
    }
}
