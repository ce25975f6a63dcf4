/*
 * Static helpers that check local files before or after download. They compare a file's MD5 with a
 * server ETag, test whether a file opens as a zip, recognize archive kinds by a marker entry, and
 * check each listed jar entry against a checksum file whose own hash must be in a given list. Most
 * checks catch all exceptions and answer false, so callers learn only pass or fail.
 * CreateDirectories is also used by DownloadFile and MCPaths to prepare parent folders.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Windows;

namespace RenroLor.tools
{
    public class FileChecker
    {
        /// <summary>
        /// Success only means the archive's directory could be read; entry contents are not
        /// decompressed or checked.
        /// </summary>
        public static bool isValidZipFile(String filename)
        {
            try
            {
                ZipFile.OpenRead(filename).Dispose();
                return true;
            }
            catch(Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// True when the file exists and either its lowercase hex MD5 equals md5, or md5 is null or
        /// empty and the file opens as a zip. A missing file, or a non-empty md5 that does not
        /// match, gives false without the zip fallback. The comparison is case-sensitive, and
        /// progress must be non-null because it is used before any check.
        /// </summary>
        internal static bool md5Equals(RenroLor.launcher.InstallProgress progress, String md5, string destPath)
        {
            progress.ReportProgress("Validating " + Path.GetFileName(destPath), 0);
            if (File.Exists(destPath))
            {
                if (md5 != null && md5.Length != 0)
                {
                    using (var md5Instance = MD5.Create())
                    {
                        using (var stream = File.OpenRead(destPath))
                        {
                            var hashResult = md5Instance.ComputeHash(stream);
                            // BitConverter gives dash-separated uppercase pairs; removing dashes
                            // and lowercasing yields a 32-character lowercase hex string.
                            String md5File = BitConverter.ToString(hashResult).Replace("-", "").ToLower();

                            if (md5 == md5File)
                            {
                                progress.ReportProgress("Validating " + Path.GetFileName(destPath), 100);
                                return true;
                            }
                        }
                    }
                }
                else if (FileChecker.isValidZipFile(destPath))
                {
                    progress.ReportProgress("Validating " + Path.GetFileName(destPath), 100);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Requests the address and keeps its ETag header only if, once quotes are removed, it is
        /// exactly 32 characters long, the length of an MD5 hex digest. Any error, a missing header
        /// or another length returns an empty result, which sends md5Equals to its zip check.
        /// </summary>
        public static string getETag(string address)
        {
            string etag = "";
            try
            {
                // Raises the process-wide connection limit per host as a side effect of every
                // call.
                ServicePointManager.DefaultConnectionLimit = 1000;
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(address);
                request.Proxy = null;
                request.ContentLength = 0;
                using (HttpWebResponse httpres = (HttpWebResponse)request.GetResponse())
                {
                    string header = httpres.GetResponseHeader("ETag");
                    if (header != null)
                    {
                        header = header.Replace("^\"|\"$", "");
                        // Removes every double quote, so a quoted tag keeps only the text between
                        // the quotes.
                        header = header.Replace("\"", "");
                        if (header.Length == 32)
                        {
                            etag = header;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error in getETag for " + address);
            }

            return etag;
        }

        /// <summary>
        /// True only when the mcmod.info entry contains both "velrora" and "forgeversion". Text
        /// with the first but not the second shows the unsupported-version box. Text without the
        /// first, or an unreadable archive, shows the invalid-jar box. A missing entry returns
        /// false with no box at all.
        /// </summary>
        public static bool IsVelroraJar(Window owner, string file)
        {
            try
            {
                using (ZipArchive zip = ZipFile.OpenRead(@file))
                {
                    ZipArchiveEntry data = zip.GetEntry("mcmod.info");
                    if (data == null)
                    {
                        return false;
                    }
                    using (StreamReader sr = new StreamReader(data.Open(), System.Text.Encoding.UTF8))
                    {
                        string json = sr.ReadToEnd();
                        if (json.Contains("velrora"))
                        {
                            if (json.Contains("forgeversion"))
                            {
                                return true;
                            }
                            else
                            {
                                MessageBox.Show(owner, "Unsupported Velrora version!");
                                return false;
                            }

                        }
                    }
                }
            }
            catch (Exception e)
            {

            }
            MessageBox.Show(owner, "Not a valid Velrora Jar!");
            return false;

        }

        /// <summary>
        /// Expects a file path and makes sure its containing folder chain exists; CreateDirectory
        /// also creates any missing intermediate folders.
        /// </summary>
        public static void CreateDirectories(string destPath)
        {
            string dirs = Path.GetDirectoryName(destPath);
            if (!Directory.Exists(dirs))
                Directory.CreateDirectory(dirs);
        }

        /// <summary>
        /// Recognizes the archive only by an install_profile.json entry; an unreadable file counts
        /// as false.
        /// </summary>
        internal static bool IsForgeInstallerJar(string file)
        {
            try
            {
                using (ZipArchive zip = ZipFile.OpenRead(@file))
                {
                    ZipArchiveEntry data = zip.GetEntry("install_profile.json");
                    if (data == null)
                    {
                        return false;
                    }
                    return true;
                }
            }
            catch (Exception e)
            {

            }
            return false;
        }

        /// <summary>
        /// Checks a jar in two stages. First every entry is hashed with SHA-1 into zipMap, and the
        /// hash of the checksums.sha1 entry must appear in list. Then each non-blank line of that
        /// entry is read as "hash name", and the named entry's computed hash must equal the listed
        /// one. Any mismatch, a missing checksums.sha1 entry, a listed name not in the archive,
        /// duplicate entry names or a read error ends in false. Entries not named in the checksum
        /// file are not checked.
        /// </summary>
        internal static bool ValidateJar(RenroLor.launcher.InstallProgress progress, string file, System.Collections.Generic.List<string> list)
        {
            progress.ReportProgress("Validating " + Path.GetFileName(file), 0);
            try
            {
                using (ZipArchive zip = ZipFile.OpenRead(@file))
                {
                    System.Collections.Generic.List<string> sha1List = new System.Collections.Generic.List<string>();
                    System.Collections.Generic.Dictionary<string, string> zipMap = new System.Collections.Generic.Dictionary<string,string>();
                    foreach(ZipArchiveEntry e in zip.Entries)
                    {
                        //Get sha1 list
                        if(e.FullName == "checksums.sha1")
                        {
                            using (StreamReader sr = new StreamReader(e.Open(), System.Text.Encoding.UTF8))
                            {
                                while(!sr.EndOfStream)
                                {
                                    sha1List.Add(sr.ReadLine());
                                }
                            }
                        }
                        string zipsha1 = null;
                        using (SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider())
                        {
                            using (Stream reader = e.Open())
                            {
                                byte[] array = ReadAllBytes(reader);
                                // Hashes are compared as lowercase hex, so hashes in list and in
                                // the checksum file only match if they are lowercase too.
                                zipsha1 = ByteArrayToString(sha1.ComputeHash(array)).ToLower();
                            }
                        }
                        zipMap.Add(e.FullName, zipsha1);
                    }
                    //Contains sha1 list sig 
                    if(!list.Contains(zipMap["checksums.sha1"]))
                    {
                        return false;
                    }

                    foreach(string line in sha1List)
                    {
                        if(line.Trim() != "" && line.Contains(" "))
                        {
                            // Only the first two space-separated fields are used: "<hash>
                            // lib/A.class" gives the hash and "lib/A.class", and a name containing
                            // a space is cut at that space.
                            string[] split = line.Split(' ');
                            string sha1Check = split[0];
                            string filename = split[1];
                            string sha1File = zipMap[filename];
                            if(!zipMap.ContainsKey(filename) || sha1File == null)
                            {
                                return false;
                            }
                            if (sha1File != sha1Check)
                            {
                                return false;
                            }
                        }
                    }
                    progress.ReportProgress("Validating " + Path.GetFileName(file), 100);
                    return true;
                }
            }
            catch (Exception e)
            {

            }
            return false;
        }

        /// <summary>
        /// Copies the stream into memory in 4096-byte chunks until Read returns 0, so the whole
        /// entry is held in memory at once.
        /// </summary>
        public static byte[] ReadAllBytes(Stream reader)
        {
            using (var ms = new MemoryStream())
            {
                byte[] buffer = new byte[4096];
                int read;
                while ((read = reader.Read(buffer, 0, buffer.Length)) != 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Writes two uppercase hex digits per byte, so the bytes 0x0A and 0xFF give "0AFF".
        /// </summary>
        private static string ByteArrayToString(byte[] arrInput)
        {
            int i;
            System.Text.StringBuilder sOutput = new System.Text.StringBuilder(arrInput.Length);
            for (i = 0; i < arrInput.Length; i++)
            {
                sOutput.Append(arrInput[i].ToString("X2"));
            }
            return sOutput.ToString();
        }

        /// <summary>
        /// Recognizes the archive only by a setup.json entry; an unreadable file counts as false.
        /// </summary>
        internal static bool IsPixSetup(string file)
        {
            try
            {
                using (ZipArchive zip = ZipFile.OpenRead(@file))
                {
                    ZipArchiveEntry data = zip.GetEntry("setup.json");
                    if (data == null)
                    {
                        return false;
                    }

                    return true;
                }
            }
            catch (Exception e)
            {

            }
            return false;

        }
    }
}
