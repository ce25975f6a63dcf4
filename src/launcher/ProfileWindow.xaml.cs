/*
 * A dialog that edits a profile in place. The Velrora and Forge boxes are filled from the two
 * install managers, and dropped files become mods. Mod changes go into the copy made in the
 * constructor; the Velrora version is written as it changes, while the name and Forge version are
 * written only in OK_Click.
 */
using RenroLor.launcher.profile;
using RenroLor.tools;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RenroLor.launcher
{
    /// <summary>
    /// Edits a new profile or a clone; the caller keeps it when the dialog answers true.
    /// </summary>
    public partial class ProfileWindow : Window
    {
        private readonly Profile profile;

        public ProfileWindow(Profile profile)
        {
            InitializeComponent();
            this.profile = profile;
            ModList.ItemsSource = profile.GetModsList();
            // A clone shares its original's mods; a copy keeps them apart until OK.
            profile.Mods = new ObservableCollection<Mod>(profile.Mods);
            ProfileName.Text = profile.Name;
            VelroraVersion.ItemsSource = MainWindow.VelroraInstallManager.Installs.Select(i => i.Version).ToList();
            VelroraVersion.SelectedItem = profile.VelroraVersion;
            ForgeVersion.ItemsSource = MainWindow.ForgeInstallManager.Installs.Select(i => i.Version).ToList();
            // An explicit Forge choice wins; otherwise the profile's base Forge version is
            // preselected, and a value missing from the list leaves nothing selected.
            ForgeVersion.SelectedItem = profile.Forge ?? profile.BaseForgeVersion;
        }

        private void VelroraVersion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            profile.VelroraVersion = (string)VelroraVersion.SelectedItem;
            // Without an explicit Forge, the Forge box follows BaseForgeVersion, which is read
            // after the new Velrora version has been set.
            if (profile.Forge == null)
                ForgeVersion.SelectedItem = profile.BaseForgeVersion;
        }

        private void Window_Drop(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
                return;
            foreach (string file in (string[])e.Data.GetData(DataFormats.FileDrop))
            {
                // Each file is copied into the library cache under its file name, overwriting any
                // cached file of that name, and added to the profile only once.
                Mod mod = new Mod { Name = Path.GetFileName(file) };
                string cached = MCPaths.getLibraryCache() + @"\mods\" + mod.Name;
                FileChecker.CreateDirectories(cached);
                File.Copy(file, cached, true);
                if (!profile.ContainsMod(mod))
                    profile.Mods.Add(mod);
            }
            // The list source is rebuilt so the new mods show.
            ModList.ItemsSource = profile.GetModsList();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            profile.Name = ProfileName.Text;
            profile.VelroraVersion = (string)VelroraVersion.SelectedItem;
            profile.Forge = (string)ForgeVersion.SelectedItem;
            // Setting DialogResult closes the dialog and makes ShowDialog return true.
            DialogResult = true;
        }
    }
}
