using System.Collections.Generic;
using System.IO;
using SoftwareUpdateClient;

namespace UpdateClient
{
    /// <summary>
    /// The device's software-update config file: which software group and version it has, kept
    /// as key=value lines. A missing file or key reads as "".
    /// </summary>
    public static class SoftwareUpdateConfigTxt
    {
        public static string SoftwareUpdateConfigTxtPath;

        public static string SoftwareGroup
        {
            get { return Read("SoftwareGroup"); }
            set { Write("SoftwareGroup", value); }
        }

        public static string Version
        {
            get { return Read("Version"); }
            set { Write("Version", value); }
        }

        private static Dictionary<string, string> Load()
        {
            return File.Exists(SoftwareUpdateConfigTxtPath) ? INIFileAccess.LoadFromFile(SoftwareUpdateConfigTxtPath) : new Dictionary<string, string>();
        }

        private static string Read(string key)
        {
            string value;
            return Load().TryGetValue(key, out value) ? value : "";
        }

        private static void Write(string key, string value)
        {
            Dictionary<string, string> settings = Load();
            settings[key] = value;
            INIFileAccess.SaveToFile(settings, SoftwareUpdateConfigTxtPath);
        }
    }
}
