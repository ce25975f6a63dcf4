using System.Collections.Generic;

namespace RenroLor.minecraft.version
{
    public class Library
    {
        public static string librariesURL = "https://libraries.minecraft.net/";

        public string Name { get; set; }
        public string Url { get; set; }
        public bool Clientreq { get; set; }
        public List<string> CheckSums { get; set; }
        public Natives Natives { get; set; }
        public List<Rule> Rules { get; set; }

        public string getArtifactPath()
        {
            return getArtifactPath(null);
        }

        public string getArtifactPath(string classifier)
        {
            return new Artifact(Name).getPath(classifier);
        }

        /// <summary>
        /// Libraries without a url come from the libraries server; the others from their url,
        /// or from the chosen mirror when there are mirrors.
        /// </summary>
        public string getDownloadUrl(string path, ForgeVersion version)
        {
            if (Url == null)
            {
                return librariesURL + path;
            }
            return (version.Mirror != null ? version.Mirror.URL : Url) + path;
        }

        /// <summary>
        /// With rules, the last rule that fits Windows decides.
        /// </summary>
        public bool shouldInstall()
        {
            if (Rules == null)
            {
                return true;
            }
            bool allow = false;
            foreach (Rule rule in Rules)
            {
                if (rule.Os == null || rule.Os.Name == "windows")
                {
                    allow = rule.Action == "allow";
                }
            }
            return allow;
        }
    }

    public class Natives
    {
        public string Windows { get; set; }
    }

    public class Rule
    {
        public string Action { get; set; }
        public OS Os { get; set; }
    }

    public class OS
    {
        public string Name { get; set; }
    }
}
