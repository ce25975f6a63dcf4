/*
 * Holds the remote base addresses and small builders that turn a version name, an asset index key
 * or a resource hash into a full URL by string concatenation. It also holds a process-wide
 * Architecture value that any caller can set.
 */
using System;

namespace RenroLor.minecraft
{
    class MojangConstants
    {

        public static String baseURL = "https://s3.amazonaws.com/Minecraft.Download/";
        public static String assetsIndexes = "https://s3.amazonaws.com/Minecraft.Download/indexes/";
        public static String versions = "https://s3.amazonaws.com/Minecraft.Download/versions/";
        public static String assets = "http://resources.download.minecraft.net/";
        public static String versionList = "https://s3.amazonaws.com/Minecraft.Download/versions/versions.json";
        public static String authServer = "https://authserver.mojang.com/";
        /// <summary>
        /// For version "1.7.10" this yields versions + "1.7.10/1.7.10.json"; getVersionDownload
        /// differs only in the ".jar" extension.
        /// </summary>
        public static string getVersionJson(string version)
        {
            return versions + version + "/" + version + ".json";
        }
        public static string getVersionDownload(string version)
        {
            return versions + version + "/" + version + ".jar";
        }
        public static string getAssetsIndex(string assetsKey)
        {
            return assetsIndexes + assetsKey + ".json";
        }
        /// <summary>
        /// Objects are grouped under a folder named by the hash's first two characters, so a hash
        /// "ab12" becomes assets + "ab/ab12". A hash shorter than two characters throws.
        /// </summary>
        public static string getResourceUrl(string hash)
        {
            return assets + hash.Substring(0, 2) + "/" + hash;
        }
        public static string Architecture
        {
            get;
            set;
        }
    }
}
