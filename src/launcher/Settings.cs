/*
 * Loads the launcher settings from JSON and creates the file with default values on the first run.
 */
using Newtonsoft.Json;
using RenroLor.minecraft;
using RenroLor.tools;
using System.IO;

namespace RenroLor.launcher
{
    /// <summary>
    /// settings.json in the base directory, written with the defaults when it is absent.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Keeps this default when the file leaves the value out, because the object is built
        /// before its properties are read.
        /// </summary>
        public string JavaArgs { get; set; } = "-Xmx2G";
        public string AuthServer { get; set; }

        internal static Settings Load()
        {
            string path = MCPaths.getBaseDirectory() + @"\settings.json";
            Settings settings = new Settings();
            if (File.Exists(path))
                settings = JsonConvert.DeserializeObject<Settings>(File.ReadAllText(path));
            else
                File.WriteAllText(path, JsonConvert.SerializeObject(settings, Formatting.Indented));
            // Only a non-empty AuthServer replaces the global authentication server.
            if (!string.IsNullOrEmpty(settings.AuthServer))
                MojangConstants.authServer = settings.AuthServer;
            return settings;
        }
    }
}
