using System;
using Microsoft.Win32;

namespace VelviBex.Controls.Trustee
{
    /// <summary>
    /// Keeps per-server values (stored passwords) under the current user's registry key.
    /// </summary>
    public class RegistryManager
    {
        private const string KeyPath = @"Software\VelviBex\Trustee";

        private static RegistryManager instance;

        public static RegistryManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new RegistryManager();
                }
                return instance;
            }
        }

        private RegistryManager() { }

        /// <summary>
        /// Writes the value under the name; false when the registry refuses it.
        /// </summary>
        public bool Write(string key, string value)
        {
            try
            {
                using (var regKey = Registry.CurrentUser.CreateSubKey(KeyPath))
                {
                    regKey.SetValue(key, value);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the value stored under the name, or null.
        /// </summary>
        public object Read(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }
            using (var regKey = Registry.CurrentUser.OpenSubKey(KeyPath))
            {
                return regKey?.GetValue(key);
            }
        }
    }
}
