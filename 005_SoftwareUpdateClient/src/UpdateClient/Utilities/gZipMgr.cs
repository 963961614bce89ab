/*
 * Unpacks a zip archive into a folder one entry at a time, creating every folder an entry's path
 * needs and overwriting existing files through File.Create, and reports to the caller's IProgress
 * after each entry as entries done out of the total.
 */
using System.IO;
using System.IO.Compression;

namespace UpdateClient.Utilities
{
    public static class gZipMgr
    {
        /// <summary>
        /// Extracts every entry of the zip archive into the folder, keeping its sub-folders and
        /// replacing files already there.
        /// </summary>
        public static void UnZip(string zipFile, string folder, IProgress progress)
        {
            Directory.CreateDirectory(folder);
            using (ZipArchive archive = ZipFile.OpenRead(zipFile))
            {
                for (int i = 0; i < archive.Entries.Count; i++)
                {
                    ZipArchiveEntry entry = archive.Entries[i];
                    // Backslashes in the stored name become forward slashes before the name is
                    // joined to the target folder.
                    string target = Path.Combine(folder, entry.FullName.Replace('\\', '/'));
                    // A name ending in either separator is a folder entry. The test uses the raw
                    // FullName, so both kinds of separator count.
                    if (entry.FullName.EndsWith("/") || entry.FullName.EndsWith("\\"))
                    {
                        Directory.CreateDirectory(target);
                    }
                    else
                    {
                        // An archive can list a file without a separate entry for its folder, so
                        // the parent folder is created first.
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        using (Stream input = entry.Open())
                        using (FileStream output = File.Create(target))
                        {
                            input.CopyTo(output);
                        }
                    }
                    // Folder entries also count. For a four-entry archive the calls are 1/4, 2/4,
                    // 3/4 and 4/4, and progress must not be null.
                    progress.TaskProgress(i + 1, archive.Entries.Count);
                }
            }
        }
    }
}
