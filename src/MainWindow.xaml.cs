/*
 * The launcher's main window builds the shared settings and install managers, lists profiles,
 * signs the user in, and installs or launches the selected profile. Files from the command line or
 * a drop all pass through processArguments, which sends setups to SetupWindow and Forge or Velrora
 * jars to their managers. Other windows read the static Instance, Settings and install managers,
 * so the constructor fills them before anything else runs. The profile manager calls back into
 * ProfileChanged, and EndInstall and updateProfileImage move their work onto the UI thread so
 * callers on other threads can use them.
 */
using Newtonsoft.Json;
using RenroLor.launcher.forgeInstalls;
using RenroLor.launcher.profile;
using RenroLor.launcher.profile.serverSetup;
using RenroLor.launcher.velroraInstalls;
using RenroLor.minecraft;
using RenroLor.minecraft.users;
using RenroLor.tools;
using RenroLor.tools.security;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace RenroLor.launcher
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set first in the constructor; SoundHandler and SetupWindow reach the main window through
        /// it.
        /// </summary>
        public static MainWindow Instance;
        public static VelroraInstallManager VelroraInstallManager;
        public static ForgeInstallManager ForgeInstallManager;
        public static Settings Settings;

        /// <summary>
        /// Stays null when the Java directory cannot be found, and PlayButton_Click then refuses to
        /// launch.
        /// </summary>
        public string javaPath;
        public SoundHandler Soundhandler;
        internal User user;
        internal ProfileManager profileManager = new ProfileManager();
        /// <summary>
        /// Holds the signed-in user serialized with BinaryFormatter; it is rewritten after every
        /// login, token refresh or sound change.
        /// </summary>
        private readonly string userFile = MCPaths.getBaseDirectory() + @"\user.dat";

        public MainWindow()
        {
            // Instance is set before SoundHandler.playSound runs, because playSound reads the user
            // through it.
            Instance = this;
            MojangConstants.Architecture = Environment.Is64BitOperatingSystem ? "64" : "32";
            // Settings load before any sign-in, because Load may replace the authentication
            // server.
            Settings = Settings.Load();
            VelroraInstallManager = new VelroraInstallManager();
            ForgeInstallManager = new ForgeInstallManager();
            // InitializeComponent must come before profileManager.Load, whose ProfileChanged
            // callback uses ProfileList and PlayButton.
            InitializeComponent();
            try
            {
                // A failed lookup is swallowed so the window still opens, and javaPath stays null.
                javaPath = MCPaths.getJavaDirectory() + @"\bin\java.exe";
            }
            catch (Exception)
            {
            }
            Soundhandler = new SoundHandler();
            profileManager.Load();
            ProfileList.ItemsSource = profileManager.Profiles;
            // The user is loaded before the music starts, so playSound follows that user's SoundOn
            // choice.
            loadUser();
            Soundhandler.playSound();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The first command-line element is the program itself, so it is skipped.
            processArguments(Environment.GetCommandLineArgs().Skip(1).ToArray());
        }

        private void Window_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                processArguments((string[])e.Data.GetData(DataFormats.FileDrop));
        }

        /// <summary>
        /// Server setups open the setup window, Forge installers and Velrora jars are added.
        /// </summary>
        public void processArguments(string[] args)
        {
            // Each file is handled on its own: missing paths are skipped, a failure shows its
            // message and the loop goes on, and files that match no check are ignored.
            foreach (string file in args)
            {
                if (!File.Exists(file))
                    continue;
                try
                {
                    // The checks run in this order, so a file that passes an earlier check is
                    // never tried against a later one.
                    if (FileChecker.IsPixSetup(file))
                        openSetup(file);
                    else if (FileChecker.IsForgeInstallerJar(file))
                        MessageBox.Show(this, "Forge " + ForgeInstallManager.Add(file).Version + " added.");
                    else if (FileChecker.IsVelroraJar(this, file))
                        MessageBox.Show(this, "Velrora " + VelroraInstallManager.Add(file).Version + " added.");
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, ex.Message);
                }
            }
        }

        private void openSetup(string file)
        {
            // setup.json is read from the archive root; if it is missing, GetEntry returns null,
            // Open throws, and processArguments shows the message.
            ServerSetup setup;
            using (ZipArchive zip = ZipFile.OpenRead(file))
            using (StreamReader sr = new StreamReader(zip.GetEntry("setup.json").Open()))
            {
                setup = JsonConvert.DeserializeObject<ServerSetup>(sr.ReadToEnd());
            }
            // The archive path is kept so SetupWindow can reopen the archive for bundled mods and
            // the Forge installer.
            setup.FileLocation = file;
            new SetupWindow(setup) { Owner = this }.Show();
        }

        public void ProfileChanged()
        {
            Profile p = profileManager.SelectedProfile;
            // Load replaces the list, and calls this before the constructor can show it.
            ProfileList.ItemsSource = profileManager.Profiles;
            // Setting SelectedItem raises SelectionChanged, but the handler does nothing because
            // this profile is already selected.
            ProfileList.SelectedItem = p;
            // With no profile there is nothing to play or install, so the button is hidden.
            PlayButton.Visibility = p == null ? Visibility.Hidden : Visibility.Visible;
            if (p == null)
                return;
            p.LoadStyle();
            PlayButton.Content = p.Installed ? "Play" : "Install";
        }

        public void LoadBanner(BitmapImage image)
        {
            Banner.Source = image;
        }

        public void EndInstall()
        {
            // Invoke moves the change onto the UI thread, so install code on a worker thread can
            // call this.
            Dispatcher.Invoke(() =>
            {
                PlayButton.Content = "Play";
                profileManager.Save();
            });
        }

        private void ProfileList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This check keeps the selection made in ProfileChanged from selecting the same
            // profile again.
            if (ProfileList.SelectedItem is Profile p && p != profileManager.SelectedProfile)
                profileManager.SetSelectedProfile(p);
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            Profile p = new Profile();
            if (new ProfileWindow(p) { Owner = this }.ShowDialog() == true)
                profileManager.Add(p);
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            Profile p = profileManager.SelectedProfile;
            if (p == null)
                return;
            // Edits go to a clone, so a cancelled dialog leaves the profile untouched.
            Profile clone = p.Clone();
            if (new ProfileWindow(clone) { Owner = this }.ShowDialog() != true)
                return;
            // A changed Velrora version removes the old one from the profile before the edits are
            // copied in.
            if (clone.VelroraVersion != p.VelroraVersion)
                p.RemoveVelrora();
            p.Update(clone);
            profileManager.Save();
            // Refresh redraws the list so a renamed profile shows its new name.
            ProfileList.Items.Refresh();
            ProfileChanged();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            Profile p = profileManager.SelectedProfile;
            if (p == null || MessageBox.Show(this, "Delete " + p.Name + " and its files?", "Delete", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                return;
            p.DeleteLocalFiles();
            profileManager.Profiles.Remove(p);
            profileManager.Save();
            ProfileChanged();
        }

        private void OpenFolder_Click(object sender, RoutedEventArgs e)
        {
            profileManager.SelectedProfile?.OpenFolder();
        }

        private async void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            Profile p = profileManager.SelectedProfile;
            if (p == null)
                return;
            // A profile that is not installed gets installed instead of launched; the button reads
            // Install in that case.
            if (!p.Installed)
            {
                await install(p);
                return;
            }
            if (user == null)
            {
                MessageBox.Show(this, "Please log in first.");
                return;
            }
            // Launching needs a signed-in user and an existing java.exe; if either is missing, the
            // problem is reported and nothing runs.
            if (javaPath == null || !File.Exists(javaPath))
            {
                MessageBox.Show(this, "Java was not found. Please install Java.");
                return;
            }
            try
            {
                // Music pauses for the game and resumes only if Run throws.
                Soundhandler.pause();
                p.Run(user);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message);
                Soundhandler.playSound();
            }
        }

        internal async Task install(Profile p)
        {
            // The install window is shown without blocking and passed to Install, which can report
            // progress into it.
            InstallWindow window = new InstallWindow(p) { Owner = this };
            window.Show();
            try
            {
                await p.Install(window);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message);
                window.Close();
            }
        }

        private void Login_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each login sends a new client token: a GUID written as 32 hex digits without
                // hyphens.
                AuthResponse response = Authenticator.authenticate(Username.Text, Password.Password, Guid.NewGuid().ToString("N"));
                // An error can arrive in the response's error field or through getError; either
                // one stops the login and shows its message.
                if (response.error != null)
                {
                    MessageBox.Show(this, response.errorMessage);
                    return;
                }
                if (response.getError() != null)
                {
                    MessageBox.Show(this, response.getErrorMessage(), response.getError());
                    return;
                }
                // The user keeps the typed name alongside the response and is saved at once, so
                // the next start can refresh it.
                user = new User(Username.Text, response);
                saveUser();
                showUser(null);
            }
            catch (WebException ex)
            {
                MessageBox.Show(this, ex.Message);
            }
        }

        private void loadUser()
        {
            if (!File.Exists(userFile))
                return;
            try
            {
                // Any failure here, from reading the file to a rejected refresh, clears the user
                // and asks for a new login.
                using (Stream stream = File.Open(userFile, FileMode.Open))
                {
                    user = (User)new BinaryFormatter().Deserialize(stream);
                }
                // The stored tokens are refreshed at every start and the result is saved, so the
                // file always holds the latest tokens.
                AuthResponse response = Authenticator.refresh(user.AccessToken, user.ClientToken);
                if (response.error != null)
                    throw new InvalidOperationException(response.errorMessage);
                user.Update(response);
                saveUser();
                showUser(null);
            }
            catch (Exception)
            {
                user = null;
                showUser("Please log in again.");
            }
        }

        private void saveUser()
        {
            // FileMode.Create truncates an existing file, so the file only ever holds the current
            // user.
            using (Stream stream = File.Open(userFile, FileMode.Create))
            {
                new BinaryFormatter().Serialize(stream, user);
            }
        }

        private void showUser(string message)
        {
            // The login panel and the message appear only when nobody is signed in; otherwise the
            // text shows the display name.
            LoginPanel.Visibility = user == null ? Visibility.Visible : Visibility.Collapsed;
            UserText.Text = user == null ? message : user.DisplayName;
            // With no user the music box stays checked, which matches SoundHandler playing when
            // nobody is signed in.
            Music.IsChecked = user == null || user.SoundOn;
            updateProfileImage();
            // The face download is started but not awaited.
            if (user != null)
                _ = user.getFace(CancellationToken.None);
        }

        public void updateProfileImage()
        {
            // Invoke lets callers off the UI thread set the image; with no user the image is
            // cleared to null.
            Dispatcher.Invoke(() => Face.Source = user?.loadImage());
        }

        private void Music_Click(object sender, RoutedEventArgs e)
        {
            // The choice is stored on the user and saved only when someone is signed in.
            bool on = Music.IsChecked == true;
            if (user != null)
            {
                user.SoundOn = on;
                saveUser();
            }
            if (on)
                Soundhandler.playSound();
            else
                Soundhandler.pause();
        }
    }
}
