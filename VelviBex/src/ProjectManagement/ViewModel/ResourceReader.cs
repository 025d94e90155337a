/*
 * Looks up a localized string by key in one of two resource tables, chosen by the Type value. It
 * falls back to the key itself when the table has no entry, the Type matches neither case, or the
 * lookup throws ArgumentException.
 */
using VelviBex.ProjectManagement.View;
using System;
using System.Resources;
using System.Text;

namespace VelviBex.ProjectManagement.ViewModel
{
    class ResourceReader
    {
        public enum Type { LoadProject, WorkingFolder}
        

        public static string GetLocalizedString(string key, Type type)
        {
            string loc = null;
            try
            {
                switch (type)
                {
                    case Type.WorkingFolder:
                        loc = WorkingFolder_Res.ResourceManager.GetString(key);
                        return loc == null ? key.ToString() : loc;

                    case Type.LoadProject:
                        loc = LoadProject_Res.ResourceManager.GetString(key);
                        return loc == null ? key.ToString() : loc;
                        
                    // Reached only for Type values outside the two named members.
                    default: return key.ToString();
                }
            }

            catch (ArgumentException)
            {
                return key.ToString();
            }
        }
    }
}
