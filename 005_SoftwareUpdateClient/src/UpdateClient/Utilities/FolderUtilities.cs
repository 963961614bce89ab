using System.IO;

namespace UpdateClient.Utilities
{
    public static class FolderUtilities
    {
        /// <summary>
        /// Empties the folder of its files and sub-folders, creating it when it is missing.
        /// </summary>
        public static void ClearContents(string folder)
        {
            Directory.CreateDirectory(folder);
            foreach (string file in Directory.GetFiles(folder))
                File.Delete(file);
            foreach (string subFolder in Directory.GetDirectories(folder))
                Directory.Delete(subFolder, true);
        }
    }
}
