/*
 * Names a resource pack and whether the profile should enable it.
 */
namespace RenroLor.launcher.profile.serverSetup
{
    public class ResourcePack
    {
        public string Name { get; set; }
        public bool Activated { get; set; }
    }
}
