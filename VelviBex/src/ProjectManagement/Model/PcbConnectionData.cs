/*
 * Holds the connection settings for one board: its address, name, identifier and login
 * credentials. The name and GUID are written to XML as CDATA nodes, while their plain string forms
 * are skipped by the serializer. Password material is loaded lazily from the Trustee store on
 * first read of PasswordEncrypted and split into password, salt, encrypted text and an optional
 * hash. GeneratePassword and SignChallenge then build on those values.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Net;
using VelviBex.ProjectManagement.ViewModel;
using VelviBex.UsersManagement.Model;

namespace VelviBex.ProjectManagement.Model
{
    [Serializable]
    public class PcbConnectionData
    {
        /// <summary>
        /// Static, so it is never serialized, and every endpoint from EndPoint uses it.
        /// </summary>
        static readonly int port = 10001;

        public PcbConnectionData(string ip)
        {
            IP = ip;
        }

        public PcbConnectionData() { }

        private string name;
        [XmlIgnore]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        [XmlElement]
        public XmlCDataSection NAME
        {
            get
            {
                // The document is used only to create the CDATA node, so markup characters in the
                // name need no escaping in the XML.
                var xDoc = new XmlDocument();
                return xDoc.CreateCDataSection(name);
            }
            set
            {
                // On deserialization the node's text becomes the name.
                name = value.Value;
            }
        }

        public string IP { get; set; }
        
        private string guidString;
        [XmlElement]
        public XmlCDataSection GUID
        {
            get
            {
                var xDoc = new XmlDocument();
                return xDoc.CreateCDataSection(guidString);
            }
            set
            {
                guidString = value.Value;
            }
        }
        [XmlIgnore]
        public string GUIDString
        {
            get { return guidString; }
            set { guidString = value; }
        }

        [XmlIgnore]
        public string Password { get; set; }

        [NonSerialized]
        string salt;
        [XmlIgnore]
        public string Salt
        {
            get { return salt; }
            set { salt = value; }
        }

        public string GeneratePassword()
        {
            // Salt is expected to be set already, for example by the split in the
            // PasswordEncrypted getter.
            MyHashedPassword = User.GetHashedPassword(Password);
            return PasswordEncrypted = Trustee.Instance.Encrypt(Password, Salt);
        }

        /// <summary>
        /// The secret the board checks at login: the MD5 form of the key (User.GetHashedPassword),
        /// as the key change sends it to the board and the password store keeps it.
        /// </summary>
        public string MyHashedPassword { get; set; }

        /// <summary>
        /// The answer to the board's login challenge: MD5 over the challenge followed by the
        /// secret. Without a stored or typed password the secret is that of defaultPassword.
        /// </summary>
        public byte[] SignChallenge(byte[] challenge, string defaultPassword)
        {
            // The condition reads PasswordEncrypted first, which may load the store and fill
            // MyHashedPassword before it is checked. A null result means nothing is stored, so the
            // default password is used.
            string secret = PasswordEncrypted == null
                ? User.GetHashedPassword(defaultPassword)
                : MyHashedPassword ?? User.GetHashedPassword(Password);
            using (var md5 = MD5.Create())
            {
                return md5.ComputeHash(challenge.Concat(Encoding.UTF8.GetBytes(secret)).ToArray());
            }
        }

        [NonSerialized]
        string passwordEncrypted;
        [XmlIgnore]
        public string PasswordEncrypted
        {
            get 
            {
                if (passwordEncrypted == null)
                {
                    // When ServerUID is set, its entry replaces the GUID one, even if that second
                    // read returns null.
                    passwordEncrypted = Trustee.Instance.ReadPassword(GUIDString);
                    if(ServerUID != null)
                        passwordEncrypted = Trustee.Instance.ReadPassword(ServerUID);
                    if (passwordEncrypted != null)
                    {
                        // The stored text is '$'-separated: password, two salt parts, the
                        // encrypted part and an optional hash. For example, "pw$a$b$c" gives
                        // Password "pw", Salt "$a$b" and encrypted "$a$b$c". With other counts the
                        // encrypted text stays as read, but Password is still l[0].
                        var l = passwordEncrypted.Split('$');
						if (l.Length == 4)
						{
							Salt = "$";
							Salt += l[1];
							Salt += "$";
							Salt += l[2];
							passwordEncrypted = Salt + '$' + l[3];
						}
						else if(l.Length == 5)
						{
							Salt = "$";
							Salt += l[1];
							Salt += "$";
							Salt += l[2];
							passwordEncrypted = Salt + '$' + l[3];
							MyHashedPassword = l[4];
						}
                        Password = l[0];
                    }
                }
                return passwordEncrypted; 
            }
            set 
            { 
                // Setting null makes the next read load from the store again.
                passwordEncrypted = value; 
            }
        }

        [XmlIgnore]
        public bool StorePassword { get; set; }

        public string Email { get; set; }


        public string ServerUID { get; set; }
        public string ServerNameWS { get; set; }


        public IPEndPoint EndPoint()
        {
            // Parse throws if IP is null or not a valid address.
            IPAddress ipAddress = IPAddress.Parse(IP);
            return new IPEndPoint(ipAddress, port);
        }

        internal void Copy(PcbConnectionData source)
        {
            IP = source.IP;
            // Reading the source's PasswordEncrypted first may trigger its store load, so the
            // hash, salt and password copied below include the loaded values.
            PasswordEncrypted = source.PasswordEncrypted;
            MyHashedPassword = source.MyHashedPassword;
            Salt = source.Salt;
            Name = source.Name;
            GUIDString = source.GUIDString;
            StorePassword = source.StorePassword;
            Email = source.Email;
            Password = source.Password;
            ServerUID = source.ServerUID;
            ServerNameWS = source.ServerNameWS;
        }

        public bool Compare(PcbConnectionData cd)
        {
            // Identity is the GUID only, so two entries with null GUIDs compare equal.
            return GUIDString == cd.GUIDString;
        }
    }
}
