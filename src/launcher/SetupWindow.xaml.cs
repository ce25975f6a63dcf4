/*
 * A window for one server setup archive. The constructor extracts the bundled mods from the
 * archive's mods folder into the library cache, and refresh decides whether installing is
 * possible. Install_Click adds a bundled Forge installer, creates the profile through the main
 * window's profile manager, records the required versions and mods, and applies the setup's
 * extras, servers and resource packs. It then saves, closes the window and starts the install.
 */
using RenroLor.launcher.profile;
using RenroLor.launcher.profile.serverSetup;
using RenroLor.tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;

namespace RenroLor.launcher
{
    /// <summary>
    /// Shows a server setup's required mods and installs its profile once nothing is missing.
    /// </summary>
    public partial class SetupWindow : Window
    {
        private readonly ServerSetup setup;

        public SetupWindow(ServerSetup setup)
        {
            InitializeComponent();
            this.setup = setup;
            SetupName.Text = setup.Name;
            // A setup without a mods list gets an empty one, so the loops and the All check below
            // still work; All on an empty list is true.
            if (setup.Requirements.Mods == null)
                setup.Requirements.Mods = new List<ModRequirement>();
            using (ZipArchive zip = ZipFile.OpenRead(setup.FileLocation))
            {
                foreach (ModRequirement mod in setup.Requirements.Mods)
                {
                    ZipArchiveEntry entry = zip.GetEntry("mods/" + mod.Name);
                    // Only mods marked as bundled whose entry exists are extracted; the rest wait
                    // for a file to be dropped.
                    if (mod.Bundled && entry != null)
                    {
                        string cached = MCPaths.getLibraryCache() + @"\mods\" + mod.Name;
                        FileChecker.CreateDirectories(cached);
                        entry.ExtractToFile(cached, true);
                        mod.checkInstalled();
                    }
                }
            }
            refresh();
        }

        private void refresh()
        {
            // Clearing the source first forces the list to rebind the same collection and show
            // changed install states.
            ModList.ItemsSource = null;
            ModList.ItemsSource = setup.Requirements.Mods;
            bool velrora = MainWindow.VelroraInstallManager.Get(setup.Requirements.Velrora) != null;
            // For example, with Velrora present and two required mods, one of them missing, the
            // button stays disabled until the missing mod is dropped.
            InstallButton.IsEnabled = velrora && setup.Requirements.Mods.All(m => m.Installed);
            Status.Text = velrora ? "" : "Please add Velrora " + setup.Requirements.Velrora + " by dropping its jar on the main window.";
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // Refreshing on activation picks up a Velrora jar dropped on the main window in the
            // meantime.
            refresh();
        }

        private void Mod_Drop(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
                return;
            // The drop target's data context is the requirement for that row; only the first
            // dropped file is used, and it is stored under the requirement's name.
            ModRequirement mod = (ModRequirement)((FrameworkElement)sender).DataContext;
            string cached = MCPaths.getLibraryCache() + @"\mods\" + mod.Name;
            FileChecker.CreateDirectories(cached);
            File.Copy(((string[])e.Data.GetData(DataFormats.FileDrop))[0], cached, true);
            mod.checkInstalled();
            refresh();
        }

        private async void Install_Click(object sender, RoutedEventArgs e)
        {
            Requirements requirements = setup.Requirements;
            MainWindow main = MainWindow.Instance;
            Profile p;
            try
            {
                // A bundled Forge installer is registered with the Forge manager before the
                // profile is set up.
                if (requirements.ForgeBundled)
                {
                    string installer = MCPaths.getTempDirectory() + @"\" + Path.GetFileName(requirements.ForgeFile);
                    using (ZipArchive zip = ZipFile.OpenRead(setup.FileLocation))
                    {
                        zip.GetEntry(requirements.ForgeFile).ExtractToFile(installer, true);
                    }
                    MainWindow.ForgeInstallManager.Add(installer);
                }
                main.profileManager.Install(setup);
                // After Install, the manager's selected profile is taken as the new profile.
                p = main.profileManager.SelectedProfile;
                p.VelroraVersion = requirements.Velrora;
                p.Forge = requirements.Forge;
                foreach (ModRequirement required in requirements.Mods)
                {
                    Mod mod = new Mod { Name = required.Name };
                    // Mods the profile already contains are not added twice.
                    if (!p.ContainsMod(mod))
                        p.Mods.Add(mod);
                }
                setup.ExtractExtras(p);
                setup.InstallServers(p);
                setup.InstallResourcePacks(p);
                main.profileManager.Save();
            }
            catch (Exception ex)
            {
                // A failure keeps the window open, and the install does not start.
                MessageBox.Show(this, ex.Message);
                return;
            }
            // The window closes and the main window refreshes before the install starts, so the
            // new profile is shown while it installs.
            Close();
            main.ProfileChanged();
            await main.install(p);
        }
    }
}
