/*
 * Describes where one resource lives and opens it as a read-only stream. The source can be an
 * absolute file, a file under RootDir, an entry in the assembly's "<name>.g" resources, or a file
 * and a resource tried in the order FilesBeforeResources sets. GetStream picks the strategy from
 * LookupType. In the combined mode, the first attempt runs without throwing so that a miss falls
 * through to the second attempt, which does throw. ResourceDescriptorBag groups descriptors under
 * a name.
 */
using System;
using System.IO;
using System.Reflection;
using System.Globalization;
using System.Resources;
using System.Collections.Generic;

namespace Utils.IO
{
    // Describes which directories should be used to lookup resources
    public enum ResourceLookupType { RelativeResourceOrFile, AbsoluteFileOnly, RelativeFileOnly, RelativeResourceOnly,
        /// <summary>
        /// These aliases share values with the four basic kinds, so FileSystem and LibraryRelative
        /// behave exactly like RelativeFileOnly, and FileSystemCurrentDir behaves like
        /// RelativeResourceOrFile.
        /// </summary>
        Resource = RelativeResourceOnly, FileSystem = RelativeFileOnly, FileSystemCurrentDir = RelativeResourceOrFile, LibraryRelative = RelativeFileOnly };

    /// <summary>
    /// The list is created in the constructor and its setter is private, so callers fill this one
    /// list rather than replacing it.
    /// </summary>
    public class ResourceDescriptorBag
    {
        public ResourceDescriptorBag()
        {
            ResourceDescriptors = new List<ResourceDescriptor>();
        }

        public string Name { get; set; }
        public List<ResourceDescriptor> ResourceDescriptors { get; private set; }
    }

    public class ResourceDescriptor
    {
        string fPath;

        /// <summary>
        /// Nothing here validates the arguments. A null rootDir or assembly only fails later,
        /// inside the lookup that needs it.
        /// </summary>
        public ResourceDescriptor(string path, ResourceLookupType lookupType, string rootDir, string rootResourcePrefix, Assembly assembly, bool filesBeforeResources)
        {
            Path = path;
            RootDir = rootDir;
            RootResourcePrefix = rootResourcePrefix;
            AssemblyWithResources = assembly;
            LookupType = lookupType;
            FilesBeforeResources = filesBeforeResources;
        }

        // A file under rootDir, without an assembly to look up resources in
        public ResourceDescriptor(string path, ResourceLookupType lookupType, string rootDir)
            : this(path, lookupType, rootDir, null, null, true)
        {
        }

        /// <summary>
        /// Copies every lookup setting to a new path. Bag is not copied.
        /// </summary>
        public ResourceDescriptor RootClone(string path)
        {
            return new ResourceDescriptor(path, LookupType, RootDir, RootResourcePrefix, AssemblyWithResources, FilesBeforeResources);
        }

        // Path to resource
        public string Path
        {
            get { return fPath; }
            // Stored paths use backslashes, so "a/b.png" becomes "a\b.png". A null value throws
            // here.
            set { fPath = value.Replace("/", @"\"); }
        }

        // Directory under which the resource is embedded in assembly
        public string RootDir { get; set; }

        // Prefix that is put in front of the path when the resource key is built
        //  for a lookup in the "<AssemblyNameWithoutExtension>.g" resources of the assembly.
        public string RootResourcePrefix { get; set; }

        // Assembly with embedded resources
        public Assembly AssemblyWithResources { get; set; }

        // How we should lookup resources
        public ResourceLookupType LookupType { get; set; }

        // The name of the file/resource
        public string FileName { get { return System.IO.Path.GetFileName(Path); } }

        // The name of the file/resource without extension
        public string FileNameWithoutExtension { get { return System.IO.Path.GetFileNameWithoutExtension(Path); } }

        // Direction of lookup - files take higher prioerity then resources or vice versa
        //  This property is used in RelativeResourceOrFile type of lookup
        public bool FilesBeforeResources { get; set; }

        /// <summary>
        /// Neither constructor nor RootClone sets this property.
        /// </summary>
        public ResourceDescriptorBag Bag { get; set; }

        public override string ToString()
        {
            string p = Path ?? "null";
            string r = RootDir ?? "null";
            string rp = RootResourcePrefix ?? "null";
            string a = AssemblyWithResources == null ? "null" : AssemblyWithResources.ToString();
            string f = FilesBeforeResources ? "true" : "false";
            string l = LookupType.ToString();
            return string.Format("ResourceDescriptor: Path = '{0}'; RootDir = '{1}'; ResourcePrefix = '{2}'; LookupType = '{3}'; AssemblyWithResources = '{4}';FilesBeforeResources = '{5}';",
                p, r, rp, l, a, f);
        }

        // Returns stream depending on lookup type
        public Stream GetStream()
        {
            // Because the enum aliases share values, they reach these same cases. Only values
            // outside the four kinds reach the default.
            switch (LookupType)
            {
                case ResourceLookupType.RelativeResourceOrFile:
                    return GetStreamForRelativeResourceOrFile();

                case ResourceLookupType.AbsoluteFileOnly:
                    return GetStreamForAbsoluteOnly();

                case ResourceLookupType.RelativeFileOnly:
                    return GetStreamForRelativeFileOnly(true);

                case ResourceLookupType.RelativeResourceOnly:
                    return GetStreamForRelativeResourceOnly(true);

                default:
                    throw new Exception("ResourceDescriptor.GetStream: invalid LookupType!");
            }
        }

        // Return stream
        private Stream GetStreamForRelativeResourceOrFile()
        {
            // Lookup in files might have priority
            if (FilesBeforeResources)
            {
                // Passing false turns a missing file into null, so the resource lookup still runs.
                // Only that fallback throws. Note that it throws ArgumentException when
                // AssemblyWithResources is null.
                var stream = GetStreamForRelativeFileOnly(false);
                if (stream != null) return stream;
                return GetStreamForRelativeResourceOnly(true);
            }
            else // or lookup in embedded resources might have priority
            {
                // Even in non-throwing mode, a null AssemblyWithResources throws before any file
                // is tried, so this order needs an assembly.
                var stream = GetStreamForRelativeResourceOnly(false);
                if (stream != null) return stream;
                return GetStreamForRelativeFileOnly(true);
            }
        }

        // Return stream
        private Stream GetStreamForAbsoluteOnly()
        {
            // Path is used as given, and RootDir is ignored.
            if (!File.Exists(Path))
            {
                string m = string.Format("ResourceDescriptor.GetStreamForAbsoluteOnly: Unable to find '{0}' file!", Path);
                throw new Exception(m);
            }
            // The caller owns the returned stream and must dispose it. FileShare.Read still lets
            // other readers open the file.
            return new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        // Return stream
        private Stream GetStreamForRelativeFileOnly(bool withExceptionIfNotFound)
        {
            // If Path is already rooted, Combine returns it unchanged. A null RootDir throws.
            string fullPath = System.IO.Path.Combine(RootDir, Path);
            if (!File.Exists(fullPath))
            {
                if (!withExceptionIfNotFound) return null;

                string m = string.Format("ResourceDescriptor.GetStreamForRelativeFileOnly: Unable to find '{0}' file!", fullPath);
                throw new Exception(m);
            }
            return new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        // Return stream
        private System.IO.Stream GetStreamForRelativeResourceOnly(bool withExceptionIfNotFound)
        {
            var assembly = AssemblyWithResources;
            if (assembly == null) throw new ArgumentException("ResourceDescriptor.GetStreamForRelativeResourceOnly: AssemblyWithResources is null");

            // Resources are looked up in the manifest set named after the assembly's simple name
            // plus ".g".
            var resourceName = assembly.GetName().Name + ".g";
            var rm = new ResourceManager(resourceName, assembly);
            try
            {
                // The second argument loads the set if needed, and the third falls back through
                // parent cultures when the current culture has no set.
                using (var resourceSet = rm.GetResourceSet(CultureInfo.CurrentCulture, true, true))
                {
                    // For example, prefix "img" and Path "icons\A.png" give "img\icons\A.png",
                    // which the next line turns into the key "img/icons/a.png".
                    var resourceKey = !string.IsNullOrEmpty(RootResourcePrefix) ? System.IO.Path.Combine(RootResourcePrefix, Path) : Path;
                    // The key uses forward slashes and lower case, and GetObject is asked to
                    // ignore case. An entry that is not an UnmanagedMemoryStream throws
                    // InvalidCastException.
                    var os = (UnmanagedMemoryStream)resourceSet.GetObject(resourceKey.Replace(@"\", "/").ToLowerInvariant(), true);
                    if (os != null)
                    {
                        return os;
                    }
                    else
                    {
                        if (withExceptionIfNotFound)
                        {
                            string m = string.Format("ResourceDescriptor.GetStreamForRelativeResourceOnly: Unable to find '{0}' resource in the '{1}' assembly!", resourceKey, assembly);
                            throw new Exception(m);
                        }
                    }
                }
            }
            catch (MissingManifestResourceException)
            {
                // This exception means the assembly has no "<name>.g" resource set at all. In
                // non-throwing mode it becomes a null result.
                if (withExceptionIfNotFound)
                {
                    string m = string.Format("ResourceDescriptor.GetStreamForRelativeResourceOnly: Unable to find resources in the '{0}' assembly!", assembly);
                    throw new Exception(m);
                }
            }

            // This is reached only on a miss when exceptions are turned off.
            return null;
        }
    }
}
