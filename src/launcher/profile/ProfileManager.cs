/*
 * Keeps the list of profiles and the index of the selected one, and persists both to profiles.dat
 * in the base directory by binary serialization. Selecting a profile, directly or through adding
 * or installing one, saves the file and notifies the main window when a profile is selected.
 */
namespace RenroLor.launcher.profile
{
    using RenroLor.launcher.profile;
    using RenroLor.tools;
    using System;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Windows;
    using System.Windows.Controls;
    [Serializable]
    public class ProfileManager
    {
        /// <summary>
        /// A field rather than a read-only property, so that Load can swap in the deserialized
        /// list.
        /// </summary>
        public ObservableCollection<Profile> Profiles = new ObservableCollection<Profile>();
        private int selectedIndex;

        /// <summary>
        /// Null when the index is past the end, for example index 0 on an empty list.
        /// </summary>
        public Profile SelectedProfile { get {
                return selectedIndex < Profiles.Count ? Profiles[selectedIndex] : null; } }

        /// <summary>
        /// A missing file, or one that fails to deserialize, leaves the current profiles and
        /// selection untouched, because the exception is swallowed.
        /// </summary>
        public void Load() {
            if (File.Exists(MCPaths.getBaseDirectory() + @"\profiles.dat"))
            {
                using (Stream stream = File.Open(MCPaths.getBaseDirectory() + @"\profiles.dat", FileMode.Open))
                {
                    try
                    {
                        var bformatter = new BinaryFormatter();
                        ProfileManager pm = (ProfileManager)bformatter.Deserialize(stream);
                        this.Profiles = pm.Profiles;
                        this.selectedIndex = pm.selectedIndex;
                        if(SelectedProfile!=null)
                            MainWindow.Instance.ProfileChanged();
                    }
                    catch (Exception)
                    {

                    }
                }
            }
        }
        public void Save() {
            using (Stream stream = File.Open(MCPaths.getBaseDirectory() + @"\profiles.dat", FileMode.Create))
            {
                var bformatter = new BinaryFormatter();
                bformatter.Serialize(stream, this);
            }
        }

        /// <summary>
        /// If value is not in the list, the index stays as it was, but the window is still notified
        /// and the file saved.
        /// </summary>
        internal void SetSelectedProfile(Profile value)
        {
            if (this.Profiles.Contains(value))
                this.selectedIndex = this.Profiles.IndexOf(value);
            if (SelectedProfile!=null)
                MainWindow.Instance.ProfileChanged();
            this.Save();
        }

        /// <summary>
        /// Returns the first profile with exactly this name, or null.
        /// </summary>
        internal Profile GetProfile(string name)
        {
            foreach(Profile p in Profiles)
            {
                if(p.Name == name)
                {
                    return p;
                }
            }
            return null;
        }

        /// <summary>
        /// Reuses the profile with the setup's name or creates one, marks it as not installed so
        /// that it is installed again, and selects it.
        /// </summary>
        internal void Install(serverSetup.ServerSetup setup)
        {
            bool add = false;
            Profile p = GetProfile(setup.Name);
            if (p == null)
            {
                p = new Profile();
                add = true;
            }
            p.Name = setup.Name;
            p.Installed = false;
            if (add)
            {
                Profiles.Add(p);
            }
            SetSelectedProfile(p);
        }

        /// <summary>
        /// Names act as keys: a profile whose name already exists is ignored.
        /// </summary>
        internal void Add(Profile p)
        {
            if (GetProfile(p.Name) != null)
                return;
            Profiles.Add(p);
            SetSelectedProfile(p);
            Save();
        }
    }
}
