/*
 * Resolves the local folders the launcher uses: the Java home, a temp folder, a per-user base
 * folder under the roaming application data directory, and a cache folder inside the base folder.
 * The base and cache getters create their folder on each call if it is missing, so callers can
 * write into the returned path right away.
 */
using Microsoft.Win32;
using System;
using System.IO;

namespace RenroLor.tools
{
    class MCPaths
    {
        /// <summary>
        /// JAVA_HOME wins when it is set and non-empty. Otherwise the runtime's CurrentVersion
        /// value under HKLM names the subkey that holds JavaHome. If the key or either value is
        /// absent, this throws.
        /// </summary>
        public static string getJavaDirectory()
        {
            string javaHome = Environment.GetEnvironmentVariable("JAVA_HOME");
            if (!string.IsNullOrEmpty(javaHome))
            {
                return javaHome;
            }
            string key = @"SOFTWARE\JavaSoft\Java Runtime Environment\";
            using(RegistryKey localKey = Registry.LocalMachine.OpenSubKey(key))
            {
                string javaVersion = localKey.GetValue("CurrentVersion").ToString();
                using(RegistryKey javaKey = localKey.OpenSubKey(javaVersion))
                {
                    return javaKey.GetValue("JavaHome").ToString();
                }
            }
        }

        public static string getTempDirectory()
        {
            FileChecker.CreateDirectories(Path.GetTempPath() + "pixlaunch");
            return Path.GetTempPath() + "pixlaunch";
        }

        public static string getBaseDirectory()
        {
            if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\.velrora"))
            {
                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\.velrora");
            }
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\.velrora";
        }

        public static string getLibraryCache()
        {
            string cache = getBaseDirectory();
            cache += "\\cache";
            if (!Directory.Exists(cache))
            {
                Directory.CreateDirectory(cache);
            }
            return cache;
        }
    }
}
