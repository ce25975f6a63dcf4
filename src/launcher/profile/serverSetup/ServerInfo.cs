/*
 * Holds a server's display name and address for the server list.
 */
using System;

namespace RenroLor.launcher.profile.serverSetup
{
    public class ServerInfo
    {
        public String Name { get; set; }
        public String IP { get; set; }
    }
}
