using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;

namespace SoftwareUpdateClient
{
    /// <summary>
    /// 
    /// Simple INI file access for .NET CF or .NET.
    /// 
    /// </summary>
    public static class INIFileAccess
    {
        /// <summary>
        /// Starts empty and is replaced wholesale by Load, so any values added with Set before the
        /// first load are dropped when loading happens.
        /// </summary>
        private static Dictionary<string, string> settingsDictionary = new Dictionary<string, string>();
        // Lazy loading
        private static bool loaded = false;

        /// <summary>
        /// The file sits next to the executing assembly; CodeBase gives its location, so the
        /// settings file travels with the program.
        /// </summary>
        public static string SettingsFilePath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath) + "\\SoftwareUpdateClient.ini";

        public static string Get(string key)
        {
            // Loads once; with the file missing the settings start empty and a later Load call
            // picks the file up.
            if (!loaded) Load();
            // Default 
            string value = "";
            // TryGetValue sets value to null on a miss, so a missing key returns null rather than
            // the empty string.
            settingsDictionary.TryGetValue(key, out value);
            return value;
        }

        /// <summary>
        /// Returns the value associated wit hthe specified key, else throws an exception if key does not exist
        /// Use this method if you want to enforce a requirement for the ini file to have key value pairs
        /// 
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetOrThrowIfNotExists(string key)
        {
            if (!loaded) Load();
            // Default 
            string value = "";
            if (!settingsDictionary.TryGetValue(key, out value))
                throw new Exception(string.Format("Key '{0}' missing from configuration file {1}", key, SettingsFilePath));
            return value;
        }

        public static string GetValueOrDefault(string key, string defaultValue)
        {
            if (!loaded) Load();
            // Default 
            string value = defaultValue;
            // A miss overwrites value with null, so the default has to be assigned again here.
            if (!settingsDictionary.TryGetValue(key, out value))
                value = defaultValue;
            return value;
        }

        public static void Set(string key, string value)
        {
            if (!loaded) Load();
            settingsDictionary[key] = value;
        }

        public static void SetAndSave(string key, string value)
        {
            if (!loaded) Load();
            settingsDictionary[key] = value;
            Save();
        }

        public static void Remove(string key)
        {
            if (!loaded) Load();
            settingsDictionary.Remove(key);
        }

        // Public
        public static void Load()
        {
            // With no file present the dictionary is cleared, and it counts as loaded so that
            // values set afterwards are kept until saved.
            if (File.Exists(SettingsFilePath))
            {
                settingsDictionary = LoadFromFile(SettingsFilePath);
                loaded = true;
            }
            else
            {
                settingsDictionary = new Dictionary<string, string>();
                loaded = true;
            }
        }

        public static void Save()
        {
            if (!loaded)
            {
                Load();
            }
            SaveToFile(settingsDictionary, SettingsFilePath);
        }

        public static Dictionary<string, string> LoadFromFile(string path)
        {
            var dictionary = new Dictionary<string, string>();
            using (var sr = new StreamReader(path))
            {
                while (!sr.EndOfStream)
                {
                    string line = sr.ReadLine();
                    // use first equals
                    int index = line.IndexOf('=');
                    // Index 0 (empty key) and lines without '=' are skipped; only the first '='
                    // splits, so values may contain '='.
                    if ((index > 0) && index < line.Length)
                    {
                        string key = line.Substring(0, index);
                        string value = line.Substring(index + 1);
                        // A key repeated on a later line takes that line's value.
                        dictionary[key] = value;
                    }
                }
            }
            return dictionary;
        }

        public static void SaveToFile(Dictionary<string, string> dictionary, string path)
        {
            using (var sr = new StreamWriter(path))
            {
                foreach (var pair in dictionary)
                {
                    // Entries are written back without comments or section headers, so any such
                    // lines in the original file are lost on save.
                    sr.WriteLine("" + pair.Key + "=" + pair.Value);
                }
            }
        }
    }
}
