/*
 * Stores and reads password records in RegistryManager, keyed by a GUID, through one lazily
 * created shared instance. Encrypt hashes a password with CryptUtils.Crypt and builds a "$6$" salt
 * when none is given.
 */
using VelviBex.Controls.Trustee;
using System;

namespace VelviBex.ProjectManagement.ViewModel
{
    public class Trustee
    {

        private static Trustee instance;

        public static Trustee Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Trustee();
                }
                return instance;
            }
        }


        private Trustee() { }

        public bool WritePassword(string guid, String passwordEncrypted, string myHashedPassword)
        {
            if (!string.IsNullOrEmpty(guid))
            {
                // The stored value joins both arguments with "$"; for example "abc" and "h" become
                // "abc$h".
                return RegistryManager.Instance.Write(guid, passwordEncrypted + "$" + myHashedPassword);
            }
            // A null or empty guid writes nothing and returns false.
            return false;
        }

        public string Encrypt(string password)
        {
            return Encrypt(password, CryptUtils.MakeSalt("$6$"));
        }

        public string Encrypt(string password, string salt)
        {
            string hashedPassword = null;
            if (salt != null)
            {
                hashedPassword = CryptUtils.Crypt(password, salt);
            }
            else
            {
                // A null salt goes through the one-argument overload, which always supplies a
                // salt, so this recursion stops after one step.
                hashedPassword = Encrypt(password);
            }
            return hashedPassword;
        }



        public string ReadPassword(string guid)
        {
            // Returns the whole joined string as stored; it is not split back at "$".
            return (string)(RegistryManager.Instance.Read(guid));
        }

    }

}
