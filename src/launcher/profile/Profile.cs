/*
 * Holds one game profile's settings (name, folder, mod-loader and Velrora versions, mods) and
 * carries out its install, launch, cleanup and styling. Install copies the Velrora jar into the
 * profile's mods folder, then awaits the Minecraft jar, library and asset steps in order before
 * installing each mod. Run reads the same Forge version data to build a javaw command line and
 * streams the game's output into a dialog. The folder path is derived lazily from the name under
 * the base directory, and most file operations depend on it. Runtime fields for the process,
 * dialog, worker and cancellation are non-serialized, so only settings are persisted with the
 * profile list.
 */
namespace RenroLor.launcher.profile
{
    using RenroLor.launcher.forgeInstalls;
    using RenroLor.launcher.velroraInstalls;
    using RenroLor.minecraft;
    using RenroLor.minecraft.users;
    using RenroLor.minecraft.version;
    using RenroLor.tools;
    using RenroLor.tools.tasks;
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media.Imaging;
    using System.Xml;

    [Serializable]
    public class Profile
    {
        private string name;
        private string location;
        /// <summary>
        /// Persisted install flag; the Installed getter clears it whenever the profile folder is
        /// missing.
        /// </summary>
        private bool installed;
        /// <summary>
        /// Fields marked NonSerialized are skipped by binary serialization, so they are null after
        /// a profile is loaded from disk.
        /// </summary>
        [NonSerialized]
        public BackgroundWorker InstallWorker;
        /// <summary>
        /// Created fresh on each Install call; cancelling it makes the next checkpoint throw, which
        /// Install swallows, so the steps already done stay done.
        /// </summary>
        [NonSerialized]
        public CancellationTokenSource cts;
        /// <summary>
        /// Output window of the current Run; dataReceived and proc_Exited check it for null before
        /// using it.
        /// </summary>
        [NonSerialized]
        private OutputDialog od;
        [NonSerialized]
        public Process runProcess;

        /// <summary>
        /// Location is left null so that the first read derives it from the name.
        /// </summary>
        public Profile()
        {
            this.Name = "New Profile";
            this.Mods = new ObservableCollection<Mod>();
        }

        /// <summary>
        /// Looks up the Velrora install matching VelroraVersion; the result can be null, which
        /// BaseForgeVersion and RemoveVelrora check for.
        /// </summary>
        internal VelroraInstall GetVelroraInstall()
        {
            return MainWindow.VelroraInstallManager.Get(this.VelroraVersion);
        }

        /// <summary>
        /// Steps run in a fixed order: directories, mods folder cleanup, jar copy, then the three
        /// awaited tasks, which all take the same ForgeVersion and profile location. Progress is
        /// reported per phase as a title plus a percentage. Because of ConfigureAwait(false), code
        /// after the first await may continue off the UI thread.
        /// </summary>
        public async Task Install(InstallProgress progressWindow)
        {
            this.cts = new CancellationTokenSource();
            try
            {
                VelroraInstall pi = this.GetVelroraInstall();
                progressWindow.ReportProgress("Creating Directories", 0);
                FileChecker.CreateDirectories(this.Location);
                // Target path for the jar: with the jar at C:\x\velrora.jar and the profile
                // location C:\p, this gives C:\p\mods\velrora.jar.
                string velroraLocation = this.Location + @"\mods\" + Path.GetFileName(pi.Location);
                progressWindow.ReportProgress("Creating Directories", 50);
                // Every file directly inside mods is deleted first, so mod files from an earlier
                // install do not remain; subfolders are left in place.
                if (Directory.Exists(this.Location + @"\mods\"))
                {
                    foreach (string lib in Directory.EnumerateFiles(this.Location + @"\mods\"))
                    {
                        File.Delete(lib);
                    }
                }
                FileChecker.CreateDirectories(velroraLocation);
                this.cts.Token.ThrowIfCancellationRequested();
                progressWindow.ReportProgress("Creating Directories", 100);
                progressWindow.ReportProgress("Copying Velrora Jar", 0);
                // The copy is skipped when a file with the same byte length already exists; only
                // the size is compared, not the content.
                if (!File.Exists(velroraLocation) || new FileInfo(pi.Location).Length != new FileInfo(velroraLocation).Length)
                    File.Copy(pi.Location, velroraLocation, true);
                this.cts.Token.ThrowIfCancellationRequested();
                progressWindow.ReportProgress("Copying Velrora Jar", 100);
                ForgeVersion v = this.GetForgeVersion();
                InstallMCJar imc = new InstallMCJar(v, this.Location);
                await imc.run(progressWindow, this.cts.Token).ConfigureAwait(false);
                progressWindow.ReportProgressTitle("Installing Libraries", 0);
                // Library metadata comes from the cached index JSON named after the Velrora
                // install's Minecraft version.
                VersionInfo info = VersionInfo.GetVersion(pi.MinecraftVersion, MCPaths.getBaseDirectory() + @"\indexes\"
                    + pi.MinecraftVersion + ".json");
                InstallLibraries il = new InstallLibraries(v, info, this.Location);
                await il.run(progressWindow, this.cts.Token).ConfigureAwait(false);
                progressWindow.ReportProgressTitle("Installing Assets", 0);
                InstallAssets ia = new InstallAssets(v, MCPaths.getBaseDirectory());
                await ia.run(progressWindow, this.cts.Token).ConfigureAwait(false);
                // The profile counts as installed once the assets finish, before any mod is
                // installed.
                this.Installed = true;

                progressWindow.ReportProgressTitle("Installing Mods", 0);
                // index is read before it is incremented, so 4 mods report 0, 25, 50 and 75. With
                // no mods the loop never runs and never divides by the zero count.
                int index = 0;
                foreach (Mod m in Mods)
                {
                    this.cts.Token.ThrowIfCancellationRequested();
                    m.Install(this);
                    progressWindow.ReportProgressTitle("Installing Mods", (int)(((float)index++ / this.Mods.Count) * 100f));
                }
                // Completion is signalled only when no cancellation happened; a cancelled install
                // returns quietly through the catch below.
                MainWindow.Instance.EndInstall();
                progressWindow.InstallFinished();
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Reads the Forge JSON of the install named by Forge and fetches its mirror list from the
        /// install's mirror source. It picks one mirror at random; when the list is empty, the
        /// Mirror value from the JSON stays.
        /// </summary>
        internal ForgeVersion GetForgeVersion()
        {
            ForgeInstall forgeInstall = MainWindow.ForgeInstallManager.Get(this.Forge);
            ForgeVersion data = null;
            using (StreamReader r = new StreamReader(forgeInstall.JsonLocation))
            {
                string json = r.ReadToEnd();
                data = Newtonsoft.Json.JsonConvert.DeserializeObject<ForgeVersion>(json);
            }
            data.Mirrors = Mirror.GetFromSite(data.Install.MirrorList);
            Random r1 = new Random();
            if (data.Mirrors.Count > 0)
                data.Mirror = data.Mirrors[r1.Next(data.Mirrors.Count)];
            return data;
        }

        public string Name { get => this.name;
            set => this.name = value;
        }

        public bool LocationCreated { get; set; }

        /// <summary>
        /// When nothing has been set, this falls back to getLocation; for example, a profile named
        /// "My Pack" resolves to the base directory plus \My_Pack.
        /// </summary>
        public string Location { get {
                if (location == null)
                {
                    this.getLocation();
                }
                return this.location;
            }

            set => this.location = value;
        }

        /// <summary>
        /// Sets LocationCreated, which RemoveVelrora requires before it touches any file.
        /// </summary>
        private void getLocation()
        {
            LocationCreated = true;
            this.Location = MCPaths.getBaseDirectory() + @"\" + Name.Replace(' ', '_'); 
        }

        public string VelroraVersion { get; set; }
        public string Forge { get; set; }
        public ObservableCollection<Mod> Mods { get; set; }
        /// <summary>
        /// Reading this has side effects: it may derive Location, and a missing folder resets the
        /// stored flag to false, so deleting the folder marks the profile as not installed.
        /// </summary>
        public bool Installed { get {
                if (this.Location == null)
                {
                    this.getLocation();
                }
                if (!Directory.Exists(this.Location))
                {
                    installed = false;
                }
                return this.installed;
            }
            set => this.installed = value;
        }

        /// <summary>
        /// Merges the Forge version data with the vanilla index for the same Minecraft version and
        /// builds a javaw command from them. It starts the game with redirected output and shows
        /// that output in a new dialog. The game arguments come from the Forge template with its
        /// placeholder tokens replaced; paths are quoted because they may contain spaces.
        /// </summary>
        internal void Run(User user)
        {
            ForgeVersion fv = this.GetForgeVersion();
            VersionInfo info = VersionInfo.GetVersion(fv.Install.Minecraft, MCPaths.getBaseDirectory() + @"\indexes\"
                + fv.Install.Minecraft + ".json");
            VersionInfo combined = fv.VersionInfo.CombineWith(info);
            string launchString = fv.VersionInfo.MinecraftArguments;


            launchString = launchString.Replace("${auth_player_name}", user.DisplayName);
            launchString = launchString.Replace("${version_name}", fv.VersionInfo.ID);
            launchString = launchString.Replace("${game_directory}", "\"" + this.Location + "\"");
            launchString = launchString.Replace("${assets_root}", "\"" + MCPaths.getBaseDirectory() + "\\assets\"");
            launchString = launchString.Replace("${assets_index_name}", fv.VersionInfo.Assets);
            launchString = launchString.Replace("${auth_uuid}", user.Profile.Id);
            launchString = launchString.Replace("${auth_access_token}", user.AccessToken);
            launchString = launchString.Replace("${user_properties}", "{}");
            launchString = launchString.Replace("${user_type}", "mojang");

            string execcmd;
            // User Java arguments from the settings come first, followed by the bin\natives folder
            // inside the profile as the native library path.
            string jvmArguments = MainWindow.Settings.JavaArgs + @" -Djava.library.path=""" + this.Location + @"\bin\natives"" ";
            jvmArguments = jvmArguments + @" -Dminecraft.applet.TargetDirectory=""" + Location + "\"";

            execcmd = " -cp ";

            // Only libraries without natives go on the classpath: each is quoted, forward slashes
            // become backslashes, and ';' separates the entries. The game jar and the main class
            // are appended last.
            foreach (Library lib in combined.Libraries)
            {
                if (lib.Natives == null)
                {
                    string path = lib.getArtifactPath();
                    path = "\"" + MCPaths.getLibraryCache() + "\\" + path + "\"";

                    execcmd += path.Replace("/", "\\") + ";";
                }
            }

            execcmd += "\"" + this.Location + @"\bin\minecraft.jar"" " + fv.VersionInfo.MainClass;

            ProcessStartInfo start = new ProcessStartInfo();
            start.Arguments = jvmArguments + execcmd + " " + launchString;
            // javaw.exe is taken from the same folder as the configured Java path.
            start.FileName = Path.GetDirectoryName(MainWindow.Instance.javaPath) + @"\javaw.exe";
            start.RedirectStandardError = true;
            start.RedirectStandardOutput = true;
            // Redirecting standard output and error requires UseShellExecute to be false.
            start.UseShellExecute = false;
            start.WorkingDirectory = this.Location;
            start.WindowStyle = ProcessWindowStyle.Normal;

            od = new OutputDialog(this);
            od.Owner = MainWindow.Instance;
            od.Show();
            // The command echoed to the dialog shows the access token as asterisks; an empty token
            // is skipped because string.Replace does not accept an empty search string.
            string shownArguments = string.IsNullOrEmpty(user.AccessToken)
                ? start.Arguments
                : start.Arguments.Replace(user.AccessToken, "********");
            od.addLine("javaw.exe " + shownArguments);
            runProcess = new Process();
            runProcess.StartInfo = start;
            runProcess.Start();
            runProcess.EnableRaisingEvents = true;
            runProcess.ErrorDataReceived += new DataReceivedEventHandler(dataReceived);
            runProcess.OutputDataReceived += new DataReceivedEventHandler(dataReceived);
            runProcess.Exited += proc_Exited;
            // Asynchronous reading starts after the handlers are attached; lines then arrive on
            // background threads through dataReceived.
            runProcess.BeginErrorReadLine();
            runProcess.BeginOutputReadLine();
        }

        /// <summary>
        /// Exited fires on a background thread, so UI work goes through the dispatcher. The dialog
        /// is closed only on exit code 0, so the output of a failed run stays visible. The process
        /// is then disposed and a sound is played.
        /// </summary>
        private void proc_Exited(object sender, EventArgs e)
        {
            if (this.od != null && runProcess.ExitCode == 0)
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (this.od != null)
                        this.od.Close();
                });
            runProcess.Dispose();
            Application.Current.Dispatcher.Invoke(() =>
            {
                MainWindow.Instance.Soundhandler.playSound();
            });
        }
        /// <summary>
        /// Each received line is appended to the output dialog; Data is null when a stream closes
        /// and is passed on as it is.
        /// </summary>
        private void dataReceived(object sender, DataReceivedEventArgs e)
        {
            if (this.od != null)
                od.addLine(e.Data);
        }

        /// <summary>
        /// Returns each mod's description, first creating an empty Mods collection if
        /// deserialization left it null.
        /// </summary>
        internal ObservableCollection<string> GetModsList()
        {
            ObservableCollection<string> list = new ObservableCollection<string>();
            if (Mods == null)
            {
                Mods = new ObservableCollection<Mod>();
            }
            foreach (Mod mod in Mods)
            {
                list.Add(mod.GetDescription());
            }
            return list;
        }

        /// <summary>
        /// Recursively removes the whole profile folder, including the mods, jars, style and
        /// banner.
        /// </summary>
        internal void DeleteLocalFiles()
        {
            if (Directory.Exists(this.Location))
            {
                Directory.Delete(this.Location, true);
            }
        }

        /// <summary>
        /// Two mods match only when both name and version are equal; the same name with another
        /// version does not count as a duplicate.
        /// </summary>
        internal bool ContainsMod(Mod newMod)
        {
            if (Mods == null)
            {
                Mods = new ObservableCollection<Mod>();
            }
            foreach (Mod mod in Mods)
            {
                if (mod.Name == newMod.Name && mod.Version == newMod.Version)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Makes sure the folder exists before it is opened in the shell.
        /// </summary>
        internal void OpenFolder()
        {
            FileChecker.CreateDirectories(this.Location);
            Process.Start(this.Location);
        }

        /// <summary>
        /// Uses the install's own BaseForgeVersion when it is set, otherwise the first of its
        /// possible Forge versions; returns null when no Velrora install matches.
        /// </summary>
        public string BaseForgeVersion
        {
            get
            {
                if (GetVelroraInstall() == null)
                {
                    return null;
                }
                else
                {
                    if (GetVelroraInstall().BaseForgeVersion != null)
                        return GetVelroraInstall().BaseForgeVersion;
                    return GetVelroraInstall().PossibleForgeVersions[0];
                }
            }
        }

        /// <summary>
        /// Deletes only the Velrora jar from mods. It returns early when no install matches or when
        /// the location was never derived through getLocation.
        /// </summary>
        internal void RemoveVelrora()
        {
            VelroraInstall pi = this.GetVelroraInstall();
            if (pi == null || !LocationCreated)
                return;
            string path = this.Location + @"\mods\" + Path.GetFileName(pi.Location);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// The copy shares the same Mods collection instance, so edits to the list show up in both
        /// profiles. Reading Installed and Location here can derive the location first.
        /// </summary>
        internal Profile Clone()
        {
            return new Profile
            {
                Forge = Forge,
                Installed = Installed,
                Location = Location,
                Mods = Mods,
                Name = Name,
                VelroraVersion = VelroraVersion
            };
        }

        /// <summary>
        /// Copies settings from another profile onto this one and shares its Mods collection;
        /// runtime fields are left untouched.
        /// </summary>
        internal void Update(Profile profile)
        {
            Forge = profile.Forge;
            Installed = profile.Installed;
            Location = profile.Location;
            Mods = profile.Mods;
            Name = profile.Name;
            VelroraVersion = profile.VelroraVersion;
        }

        /// <summary>
        /// A profile may carry its own style.xaml in its folder.
        /// </summary>
        internal bool HasStyle()
        {
            if (File.Exists(Location + @"\style.xaml"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the application resources from scratch. The base style.xaml next to the
        /// executable is merged first, then the profile's style after it, so its keys take
        /// precedence. At the end, the profile banner or the default banner is loaded into the main
        /// window.
        /// </summary>
        internal void LoadStyle()
        {
            if (HasStyle())
            {
                App.Current.Resources.Clear();
                Uri uri = new Uri(Location + @"\style.xaml", UriKind.Absolute);
                using (XmlTextReader baseStyle = new XmlTextReader(AppDomain.CurrentDomain.BaseDirectory + @"style.xaml"), profileStyle = new XmlTextReader(uri.AbsolutePath))
                {
                    App.Current.Resources.MergedDictionaries.Add((ResourceDictionary)XamlReader.Load(baseStyle));
                    App.Current.Resources.MergedDictionaries.Add((ResourceDictionary)XamlReader.Load(profileStyle));
                }

                MainWindow.Instance.InvalidateVisual();
            }
            else
            {
                App.Current.Resources.Clear();
                using (XmlTextReader baseStyle = new XmlTextReader(AppDomain.CurrentDomain.BaseDirectory + @"style.xaml"))
                    App.Current.Resources.MergedDictionaries.Add((ResourceDictionary)XamlReader.Load(baseStyle));
            }
            MainWindow.Instance.LoadBanner(getBannerImage());
        }

        /// <summary>
        /// Loads banner.png from the profile folder if it exists, otherwise the one beside the
        /// executable. CacheOption.OnLoad decodes the whole image at EndInit, so the stream can be
        /// closed right afterwards. Returns null when loading fails.
        /// </summary>
        private BitmapImage getBannerImage()
        {
            string source = HasBanner() ? Location + @"\banner.png" : AppDomain.CurrentDomain.BaseDirectory + @"banner.png";
            BitmapImage bitmap = new BitmapImage();
            try
            {
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = new FileStream(source, FileMode.Open, FileAccess.Read);
                bitmap.EndInit();
                bitmap.StreamSource.Dispose();
                return bitmap;
            }
            catch (Exception e)
            {
                bitmap.StreamSource?.Dispose();
                // Only a profile banner that cannot be decoded is removed: the default banner and a banner that cannot be read stay.
                if (HasBanner() && !(e is IOException) && !(e is UnauthorizedAccessException))
                {
                    File.Delete(source);
                }
                return null;
            }
        }

        private bool HasBanner()
        {
            if (File.Exists(this.Location + @"\banner.png"))
            {
                return true;
            }
            return false;
        }
    }
}
