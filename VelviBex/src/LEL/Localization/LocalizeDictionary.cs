using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;

namespace LEL.Localization
{
    /// <summary>
    /// Looks up localized values in the string tables (.resx) compiled into an assembly, by
    /// assembly name, table name and key.
    /// </summary>
    public class LocalizeDictionary
    {
        private static readonly LocalizeDictionary instance = new LocalizeDictionary();

        private LocalizeDictionary()
        {
            Culture = Thread.CurrentThread.CurrentUICulture;
        }

        public static LocalizeDictionary Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// The culture lookups use; starts as the UI culture of the thread that first used the
        /// dictionary.
        /// </summary>
        public CultureInfo Culture { get; set; }

        public string GetAssemblyName(Assembly assembly)
        {
            return assembly.GetName().Name;
        }

        /// <summary>
        /// Finds the table of a loaded assembly whose manifest name ends with the dictionary name
        /// (e.g. "ResStrings" finds "X.EnumResStrings.resources") and returns the key's value.
        /// </summary>
        /// <exception cref="ArgumentException">The assembly, the table or, with throwIfMissing,
        /// the key is not found.</exception>
        public T GetLocizedObject<T>(string assemblyName, string dictionary, string key, bool throwIfMissing, CultureInfo culture)
        {
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName);
            string table = assembly?.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(dictionary + ".resources", StringComparison.Ordinal));
            if (table == null)
            {
                throw new ArgumentException(string.Format("No string table {0} in {1}.", dictionary, assemblyName));
            }

            object value = new ResourceManager(table.Substring(0, table.Length - ".resources".Length), assembly).GetObject(key, culture);
            if (value == null && throwIfMissing)
            {
                throw new ArgumentException(string.Format("No key {0} in {1}.", key, table));
            }

            return (T)value;
        }
    }
}
