/*
 * Collects the full paths of all "*.xml" files under a directory. It works depth-first, so files
 * in subdirectories come before the files of the directory that contains them. Any IO exception,
 * such as a missing or inaccessible directory, passes to the caller.
 */
using System.IO;
using System.Collections.Generic;

namespace Utils.IO
{
    public static class XmlFilesProvider
    {
        public static List<string> GetXmlFiles(string rootDirectory)
        {
            var files = new List<string>();
            AnalyzeRecurrent(rootDirectory, files);
            return files;
        }

        private static void AnalyzeRecurrent(string startDir, ICollection<string> files)
        {
            string[] dirs = Directory.GetDirectories(startDir);
            if (dirs.Length > 0)
            {
                foreach (string dir in dirs) AnalyzeRecurrent(dir, files);
            }

            string[] fs = Directory.GetFiles(startDir, "*.xml");
            foreach (string f in fs) files.Add(f);

        }
    }
}
