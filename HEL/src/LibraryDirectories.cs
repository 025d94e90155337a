/*
 * Works out where the element library lives on disk and gathers XML element descriptors from both
 * the assembly's embedded resources and the library folders. LibraryRootDir is computed once, from
 * the "LibraryRootDirectory" app setting or else the executing assembly's folder, plus "Library",
 * and every other folder property combines it with a fixed subfolder name. The listing properties
 * first add embedded resources, then loose XML files from a category folder and its direct
 * subfolders, grouping descriptors into bags named after the folder they came from. A file is
 * skipped when its bag already holds a descriptor with a matching path, so embedded resources win.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Resources;
using System.Configuration;
using System.Collections;

using Utils.IO;

namespace HEL
{
    public static class LibraryDirectories
    {
        public const string LibraryDirName = "Library";
        public const string VSEDirName = "VectorSubElements";
        public const string VEDirName = "VectorElements";
        public const string SharedPropertiesDirName = @"SharedProperties";
        /// <summary>
        /// These names contain a backslash, so combining them with the root yields a folder nested
        /// inside SharedProperties rather than a single-level name.
        /// </summary>
        public const string SharedPropertiesBrushesDirName = @"SharedProperties\Brushes";
        public const string SharedPropertiesPensDirName = @"SharedProperties\Pens";

#region Everything      
        /// <summary>
        /// Each check makes repeated calls harmless; the listing properties read these folders with
        /// Directory.GetFiles/GetDirectories, which throw when a folder is missing, so this should
        /// run before them.
        /// </summary>
        public static void EnsureDirectoriesExist()
        {
            if (!Directory.Exists(LibraryRootDir))
                Directory.CreateDirectory(LibraryRootDir);
            if (!Directory.Exists(LibraryVectorElementsDir))
                Directory.CreateDirectory(LibraryVectorElementsDir);
            if (!Directory.Exists(LibraryVectorSubElementsDir))
                Directory.CreateDirectory(LibraryVectorSubElementsDir);
            //SharedProperties directories
            if (!Directory.Exists(LibrarySharedPropertiesDir))
                Directory.CreateDirectory(LibrarySharedPropertiesDir);
            if (!Directory.Exists(LibrarySharedPropertiesBrushesDir))
                Directory.CreateDirectory(LibrarySharedPropertiesBrushesDir);
            if (!Directory.Exists(LibrarySharedPropertiesPensDir))
                Directory.CreateDirectory(LibrarySharedPropertiesPensDir);
        }

        /// <summary>
        /// Recomputed on every read and not cached, unlike LibraryRootDir.
        /// </summary>
        public static string AppRootDir
        {
            get
            {
                Assembly a = System.Reflection.Assembly.GetExecutingAssembly();
                return Path.GetDirectoryName(a.Location);
            }
        }
        /// <summary>
        /// Null means not yet resolved; once set it is never re-read, so later config changes are
        /// ignored for the life of the process.
        /// </summary>
        private static string keepLibraryRootDir = null;
        public static string LibraryRootDir
        {
            get
            {
                if (keepLibraryRootDir == null)
                {
                    Assembly a = System.Reflection.Assembly.GetExecutingAssembly();
                    string relativeDir;
                    try
                    {
                        //if we can't read, just default to the execution path
                        AppSettingsReader r = new AppSettingsReader();
                        // A missing key makes AppSettingsReader throw, which lands in the catch
                        // and falls back to the assembly folder; e.g. a setting "D:\Data" gives
                        // "D:\Data\Library", while a relative setting stays relative to the
                        // working directory.
                        string s = (string)r.GetValue("LibraryRootDirectory", typeof(string));
                        relativeDir = s;
                    }
                    catch
                    {
                        relativeDir = Path.GetDirectoryName(a.Location);

                    }
                    keepLibraryRootDir = Path.Combine(relativeDir, LibraryDirName);
                }
                return keepLibraryRootDir;
            }
        }

        /// <summary>
        /// A fixed relative name, not combined with the library root.
        /// </summary>
        public static string LibraryResourcesRootDir
        {
            get { return "Help"; }
        }

#endregion
        public static string LibraryVectorElementsDir
        {
            get { return Path.Combine(LibraryRootDir, VEDirName); }
        }

        /// <summary>
        /// Drops folder and extension only, e.g. "...\VectorElements\Box.xml" gives "Box".
        /// </summary>
        public static string GetVEName(string filePath)
        {
            return Path.GetFileNameWithoutExtension(filePath);
        }

        #region Convenience/Querying

        /// <summary>
        /// Builds a new list on every read: resource bags first, then loose root files in the bag
        /// named "", then one bag per direct subfolder; deeper nesting is not scanned.
        /// </summary>
        public static System.Collections.Generic.List<ResourceDescriptorBag> VectorElementsSubDirs
        {
            get
            {
                List<ResourceDescriptorBag> ret = new List<ResourceDescriptorBag>();
                PullXmlFilesFromResource(ret, LibraryDirectories.VEDirName);
                List<string> fileNamesInRoot = Directory.GetFiles(LibraryVectorElementsDir, "*.xml").ToList();
                if(fileNamesInRoot.Count > 0)
                {
                    PullXmlFilesFromRootDir(ret, fileNamesInRoot); 
                }
                List<string> directories = Directory.GetDirectories(LibraryVectorElementsDir).ToList();
                for (int i = 0; i < directories.Count; i++)
                {
                    List<string> files = Directory.GetFiles(directories[i], "*.xml").ToList();
                    PullXmlFilesFromRootSubDirs(ret, directories[i], files);
                }
                return ret;
            }
        }

        /// <summary>
        /// Clears Bag on each descriptor, so callers of the flat list get descriptors detached from
        /// any group.
        /// </summary>
        public static List<ResourceDescriptor> VectorElementsFlatList
        {
            get
            {
                List<ResourceDescriptor> ret = new List<ResourceDescriptor>();
                foreach (ResourceDescriptorBag bag in LibraryDirectories.VectorElementsSubDirs)
                {
                    foreach (ResourceDescriptor des in bag.ResourceDescriptors)
                    {
                        des.Bag = null;
                        ret.Add(des);
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Reads only the embedded resources, so it touches no folders and works even when the
        /// library directories do not exist.
        /// </summary>
        public static List<ResourceDescriptor> VectorElementsFlatListForResourcesOnly
        {
            get
            {
                List<ResourceDescriptorBag> ret = new List<ResourceDescriptorBag>();
                PullXmlFilesFromResource(ret, LibraryDirectories.VEDirName);
                List<ResourceDescriptor> result = new List<ResourceDescriptor>();
                foreach (ResourceDescriptorBag bag in ret)
                {
                    foreach (ResourceDescriptor des in bag.ResourceDescriptors)
                    {
                        des.Bag = null;
                        result.Add(des);
                    }
                }
                return result;
            }
        }

        #endregion

        #region Vector Sub-Elements
        public static string LibraryVectorSubElementsDir
        {
            get { return Path.Combine(LibraryRootDir, VSEDirName); }
        }

        public static string GetVSEName(string filePath)
        {
            return Path.GetFileNameWithoutExtension(filePath);
        }

        /// <summary>
        /// Same gathering order and duplicate rules as VectorElementsSubDirs, applied to the
        /// sub-element folder.
        /// </summary>
        public static System.Collections.Generic.List<ResourceDescriptorBag> VectorSubElementsSubDirs
        {
            get
            {
                List<ResourceDescriptorBag> ret = new List<ResourceDescriptorBag>();
                PullXmlFilesFromResource(ret, LibraryDirectories.VSEDirName);
                List<string> fileNamesInRoot = Directory.GetFiles(LibraryVectorSubElementsDir, "*.xml").ToList();
                if(fileNamesInRoot.Count > 0)
                {
                    PullXmlFilesFromRootDir(ret, fileNamesInRoot);
                }
                List<string> directories = Directory.GetDirectories(LibraryVectorSubElementsDir).ToList();
                for(int i = 0; i < directories.Count; i++)
                {
                    List<string> files = Directory.GetFiles(directories[i], "*.xml").ToList();
                    PullXmlFilesFromRootSubDirs(ret, directories[i], files);
                }
                return ret;
            }
        }
        #endregion

        #region SharedSubElements
        public static string LibrarySharedPropertiesDir
        {
            get { return Path.Combine(LibraryRootDir, SharedPropertiesDirName); }
        }
        public static string LibrarySharedPropertiesBrushesDir
        {
            get { return Path.Combine(LibraryRootDir, LibraryDirectories.SharedPropertiesBrushesDirName); }
        }
        public static string LibrarySharedPropertiesPensDir
        {
            get { return Path.Combine(LibraryRootDir, LibraryDirectories.SharedPropertiesPensDirName); }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// returns the file name relative to the library root dir.
        /// Assumptions: name is a full path that starts with the library root dir
        /// </summary>
        public static string GetRelativePath(string name)
        {
            // Uses the default culture-sensitive, case-sensitive StartsWith, so a path differing
            // from the root only in letter case is rejected.
            if (!name.StartsWith(LibraryRootDir))
                throw new ArgumentException(string.Format("HEL.LibraryDirectories.GetRelativePath: {0}", name));
            // Replace strips every occurrence of the root, and Substring(1) drops the leading
            // separator; e.g. root "C:\App\Library" and "C:\App\Library\VectorElements\A.xml" give
            // "VectorElements\A.xml". A name equal to the root leaves an empty string and
            // Substring throws.
            return name.Replace(LibraryRootDir, "").Substring(1);
        }
        #endregion

        #region Private methods

        private static void PullXmlFilesFromResource(List<ResourceDescriptorBag> ret, string subDirName)
        {
            Assembly assembly = Assembly.GetAssembly(typeof(LibraryDirectories));
            // Looks up the compiled resource set named "<assembly name>.g" in the assembly that
            // defines this class.
            string aspName = assembly.GetName().Name + ".g";
            ResourceManager rm = new ResourceManager(aspName, assembly);

            // If that resource set is absent, the MissingManifestResourceException is swallowed
            // and the list is left unchanged, so disk files alone are listed.
            try
            {
                //Get the resource set
                using (ResourceSet rs = rm.GetResourceSet(System.Globalization.CultureInfo.CurrentCulture, true, true))
                {
                    // Resource keys are compared against the lowercased folder name; StartsWith
                    // and EndsWith here are still case-sensitive on the key.
                    string lowerSubDirName = subDirName.ToLower(); //ignore case

                    foreach (DictionaryEntry obj in rs)
                    {
                        if (obj.Key is string)
                        {
                            string name = (string)obj.Key;
   
                            // The prefix test also accepts keys such as "vectorelementsextra/..."
                            // that merely begin with the folder name.
                            if (name.StartsWith(lowerSubDirName) && name.EndsWith(".xml"))
                            {
                                //we have a match
                                string subPath = System.IO.Path.GetDirectoryName(name.Replace(lowerSubDirName, ""));
                                string normalDir = subPath;
                                if(normalDir.StartsWith(@"\"))//directoryName isn't capable of creating a directory name relative to directory delim
                                    normalDir = normalDir.Substring(1);
                                // Bags are matched by name ignoring case; a resource directly in
                                // the category folder gets the empty-named bag also used for loose
                                // root files.
                                ResourceDescriptorBag bag = ret.Find(obj2 => obj2.Name.Equals(normalDir, StringComparison.InvariantCultureIgnoreCase));
                                if (bag == null)
                                {
                                    bag = new ResourceDescriptorBag() { Name = normalDir };
                                    ret.Add(bag);
                                }

                                // The descriptor keeps the full resource key as its path and is
                                // marked as a resource lookup.
                                ResourceDescriptor des = new ResourceDescriptor(name, ResourceLookupType.Resource, LibraryRootDir, null, System.Reflection.Assembly.GetAssembly(typeof(LibraryDirectories)), false) { Bag = bag };
                                bag.ResourceDescriptors.Add(des);

                            }
                        }
                    }
                }
            }
            catch (MissingManifestResourceException)
            {

            }
        }

        private static void PullXmlFilesFromRootDir(List<ResourceDescriptorBag> ret, IEnumerable<string> filesInRootDir)
        {
            // Matches a bag whose name is null or empty, which may already hold root-level
            // resources added earlier.
            ResourceDescriptorBag bag = ret.Find(obj => string.IsNullOrEmpty(obj.Name));
            if (bag == null)
            {
                bag = new ResourceDescriptorBag() { Name = "" };
                ret.Add(bag);
            }
           
            foreach (string filesInRootDirName in filesInRootDir)
            {
                // Path relative to the library root, e.g. "VectorElements\A.xml", found the same
                // way as GetRelativePath but without its prefix check.
                string fpath = filesInRootDirName.Replace(LibraryRootDir, "").Substring(1);
                // The match is a case-insensitive substring test on existing descriptor paths;
                // because resources are added first, a matching resource keeps its place and the
                // file is ignored.
                ResourceDescriptor des = bag.ResourceDescriptors.Find(obj => obj.Path.ToLower().Contains(fpath.ToLower()));
                if (des != null)
                {
                    continue; //at least don't add duplicates, preferring the priority
                }

                des = new ResourceDescriptor(fpath, ResourceLookupType.FileSystem, LibraryRootDir, null, System.Reflection.Assembly.GetAssembly(typeof(LibraryDirectories)), false) { Bag = bag };
                bag.ResourceDescriptors.Add(des);
            }
        }

        private static void PullXmlFilesFromRootSubDirs(List<ResourceDescriptorBag> ret, string subDir, ICollection<string> files)
        {
            // Empty subfolders produce no bag at all.
            if (!files.Count.Equals(0))
            {
                // The bag name comes from GetFileNameWithoutExtension, so a folder "shapes.old" is
                // grouped under "shapes", and folders matching an existing resource bag's name
                // share it.
                ResourceDescriptorBag bag = ret.Find(obj => obj.Name.Equals(Path.GetFileNameWithoutExtension(subDir), StringComparison.InvariantCultureIgnoreCase));
                if (bag == null)
                {
                    bag = new ResourceDescriptorBag() { Name = Path.GetFileNameWithoutExtension(subDir) };
                    ret.Add(bag);
                }
                foreach (string name in files)
                {
                    // Same relative-path and duplicate rules as for root files, so a file whose
                    // path is contained in an existing descriptor's path in this bag is skipped.
                    string fpath = name.Replace(LibraryRootDir, "").Substring(1);
                    ResourceDescriptor des = bag.ResourceDescriptors.Find(obj => obj.Path.ToLower().Contains(fpath.ToLower()));
                    if (des != null)
                    {
                        continue; //at least don't add duplicates, preferring the priority
                    }
                    else
                    {
                        des = new ResourceDescriptor(fpath, ResourceLookupType.FileSystem, LibraryRootDir, null, System.Reflection.Assembly.GetAssembly(typeof(LibraryDirectories)), false) { Bag = bag };
                        bag.ResourceDescriptors.Add(des);
                    }
                }
            }
        }
        #endregion
    }
}
