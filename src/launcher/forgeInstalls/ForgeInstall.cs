/*
 * One added Forge version and the path of its stored install profile.
 */
namespace RenroLor.launcher.forgeInstalls
{
    public class ForgeInstall
    {
        public string Version { get; set; }
        public string JsonLocation { get; set; }
    }
}
