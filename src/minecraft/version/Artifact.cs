/*
 * Turns a maven name into its path inside a repository.
 */
namespace RenroLor.minecraft.version
{
    /// <summary>
    /// A maven name "group:name:version" and its path in a repository.
    /// </summary>
    public class Artifact
    {
        private string[] parts;

        public Artifact(string name)
        {
            // The name is split into at most three parts, so any further colons stay in the
            // version.
            this.parts = name.Split(new char[] { ':' }, 3);
        }

        internal string getPath(string classifier)
        {
            // For example, a.b:c:1 with classifier x gives a/b/c/1/c-1-x.jar.
            string file = parts[1] + "-" + parts[2] + (classifier == null ? "" : "-" + classifier) + ".jar";
            return parts[0].Replace('.', '/') + "/" + parts[1] + "/" + parts[2] + "/" + file;
        }

        public string getLocalPath(string root)
        {
            return root + getPath(null).Replace('/', '\\');
        }
    }
}
