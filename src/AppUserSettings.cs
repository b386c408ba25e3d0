namespace MWLLLauncher
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// The user's settings, kept in the config file MWLLLauncher/user.config under the application-data folder,
    /// one Name=Value line a setting. A setting that isn't there reads as an empty string.
    /// </summary>
    public static class AppUserSettings
    {
        /// <summary>
        /// Path of the config file, whether or not its folder exists yet
        /// </summary>
        private static readonly string ConfigPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify),
            "MWLLLauncher", "user.config");

        /// <summary>
        /// The settings, read from the config file on first use
        /// </summary>
        private static readonly Dictionary<string, string> Settings = Load();

        /// <summary>
        /// GameSpy login username
        /// </summary>
        public static string GSUsername { get { return Get("GSUsername"); } set { Settings["GSUsername"] = value; } }

        /// <summary>
        /// GameSpy password
        /// </summary>
        public static string GSPassword { get { return Get("GSPassword"); } }

        /// <summary>
        /// Writes all the settings back to the config file.
        /// </summary>
        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            List<string> Lines = new List<string>();
            foreach (KeyValuePair<string, string> Setting in Settings) Lines.Add(Setting.Key + "=" + Setting.Value);
            File.WriteAllLines(ConfigPath, Lines);
        }

        private static string Get(string Name)
        {
            string Value;
            return Settings.TryGetValue(Name, out Value) ? Value : string.Empty;
        }

        private static Dictionary<string, string> Load()
        {
            Dictionary<string, string> Loaded = new Dictionary<string, string>();
            if (!File.Exists(ConfigPath)) return Loaded;

            foreach (string Line in File.ReadAllLines(ConfigPath))
            {
                int Split = Line.IndexOf('=');
                if (Split > 0) Loaded[Line.Substring(0, Split)] = Line.Substring(Split + 1);
            }

            return Loaded;
        }
    }
}
