/*
 * Downloads a plain-text list over HTTP and turns each line holding exactly four '!'-separated
 * fields into a Mirror whose properties take those fields in order.
 */
using System.Collections.Generic;
using System.Net;

namespace RenroLor.minecraft.version
{
    public class Mirror
    {
        public string Name { get; set; }
        public string ImageURL { get; set; }
        public string ClickURL { get; set; }
        public string URL { get; set; }

        /// <summary>
        /// Reads Forge's mirror list: one mirror a line, name!imageURL!clickURL!url.
        /// An unreachable list gives no mirrors.
        /// </summary>
        public static List<Mirror> GetFromSite(string url)
        {
            List<Mirror> mirrors = new List<Mirror>();
            // A null address gives an empty list without making any request.
            if (url == null)
            {
                return mirrors;
            }
            try
            {
                using (WebClient client = new WebClient())
                {
                    // No proxy is used, so the request goes straight to the host.
                    client.Proxy = null;
                    foreach (string line in client.DownloadString(url).Split('\n'))
                    {
                        // Trim removes the '\r' that CRLF line ends leave behind. A blank line, or
                        // a line with a '!' inside a field, does not split into four parts and is
                        // skipped.
                        string[] split = line.Trim().Split('!');
                        if (split.Length == 4)
                        {
                            mirrors.Add(new Mirror { Name = split[0], ImageURL = split[1], ClickURL = split[2], URL = split[3] });
                        }
                    }
                }
            }
            catch (WebException)
            {
            }
            return mirrors;
        }
    }
}
