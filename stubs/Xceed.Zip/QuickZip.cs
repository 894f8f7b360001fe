// Stand-in for Xceed.Zip (QuickZip and Licenser): extraction handed on to System.IO.Compression.
using System.IO;
using System.IO.Compression;
using System.IO.Enumeration;
using System.Linq;

namespace Xceed.Zip
{
    public static class Licenser
    {
        public static string LicenseKey { get; set; }
    }

    public static class QuickZip
    {
        /// <summary>
        /// Extracts the entries whose names match one of the filters (wildcards) into the folder.
        /// </summary>
        public static void Unzip(string zipFileName, string destinationFolder, bool replaceExistingFiles, bool recursive, bool preservePaths, params string[] filesToUnzip)
        {
            using (var zip = ZipFile.OpenRead(zipFileName))
            {
                foreach (var entry in zip.Entries)
                {
                    if (entry.Name.Length == 0 || (!recursive && entry.FullName.Contains('/')))
                        continue;
                    if (!filesToUnzip.Any(filter => FileSystemName.MatchesSimpleExpression(filter, entry.Name)))
                        continue;
                    var target = Path.Combine(destinationFolder, preservePaths ? entry.FullName : entry.Name);
                    if (!replaceExistingFiles && File.Exists(target))
                        continue;
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    entry.ExtractToFile(target, true);
                }
            }
        }
    }
}
