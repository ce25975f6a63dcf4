/*
 * Represents one online or offline account: its tokens, display name, profile and sound setting.
 * The account is serializable, but the offline flag is left out of serialization. Avatar images
 * are downloaded to a temp file and moved into the skins folder under the base directory when they
 * are new or differ in size. They are then read back into a WPF BitmapImage, and the main window
 * is told to refresh.
 */
using System;
using System.Threading.Tasks;
using System.IO;
using RenroLor.tools;
using System.Windows.Media.Imaging;
using RenroLor.launcher;
using System.Threading;

namespace RenroLor.minecraft.users
{
    [Serializable]
    public class User
    {

        /// <summary>
        /// NonSerialized, so a deserialized account gets the default false here whatever was saved.
        /// </summary>
        [NonSerialized]
        public bool isOffline;
        public User()
        {
            isOffline = false;
        }

        /// <summary>
        /// Offline account: the name serves as both login and display name, and both tokens get a
        /// fixed value. No Profile is created, so Profile stays null.
        /// </summary>
        public User(string username)
        {
            Username = username;
            DisplayName = username;
            AccessToken = "0";
            ClientToken = "0";
            isOffline = true;
        }

        /// <summary>
        /// Builds an online account from an authentication reply; the display name and Profile come
        /// from the selected profile, so that profile must be non-null or this throws.
        /// </summary>
        public User(string username, RenroLor.tools.security.AuthResponse response)
        {
            isOffline = false;
            Username = username;
            AccessToken = response.AccessToken;
            ClientToken = response.ClientToken;
            DisplayName = response.SelectedProfile.Name;
            Profile = new UserProfile(response.SelectedProfile.Id, response.SelectedProfile.Name);
            SoundOn = true;
        }



        public string Username
        {
            get;
            set;
        }

        public string AccessToken
        {
            get;
            set;
        }

        public string ClientToken
        {
            get;
            set;
        }

        public string DisplayName
        {
            get;
            set;
        }

        public UserProfile Profile
        {
            get;
            set;
        }

        public Boolean SoundOn
        {
            get;
            set;
        }

        public void rotateAccessToken(string newToken)
        {
            AccessToken = newToken;
        }

        /// <summary>
        /// Attempt to grab skin off web
        /// </summary>
        /// <returns>True if new skin found</returns>
        public async Task<bool> getFace(CancellationToken ct)
        {
            try
            {
                // The image goes to the temp folder first, so the stored copy is replaced only
                // after a successful download.
                string destination = MCPaths.getBaseDirectory() + "\\skins\\" + this.DisplayName + ".png";
                string address = "https://avatars.example/avatar/" + this.DisplayName;
                string tempFile = MCPaths.getTempDirectory() + "\\" + this.DisplayName + ".png";
                DownloadFile df = new DownloadFile(null, address, tempFile);
                if (!await df.run(ct))
                {
                    return false;
                }

                ct.ThrowIfCancellationRequested();
                // File length is the only comparison, so a changed image with the same byte size
                // counts as unchanged and its temp copy is deleted.
                if (!File.Exists(destination) || (new FileInfo(tempFile).Length != (new FileInfo(destination)).Length))
                {
                    // File.Move throws if the target exists, so the old copy is removed first.
                    if (File.Exists(destination))
                    {
                        File.Delete(destination);
                    }
                    FileChecker.CreateDirectories(destination);
                    File.Move(tempFile, destination);
                    MainWindow.Instance.updateProfileImage();
                    return true;
                }
                File.Delete(tempFile);
                // The window refresh also runs when nothing changed, so the current stored image
                // is reloaded either way.
                MainWindow.Instance.updateProfileImage();
                return false;
            }
            catch (OperationCanceledException e)
            {
            }

            return false;
        }

        public BitmapImage loadImage()
        {
            return loadImage(MCPaths.getBaseDirectory() + "\\skins\\" + this.DisplayName + ".png");

        }

        public BitmapImage loadImage(String location)
        {
            if (!File.Exists(location))
            {
                return null;
            }
            BitmapImage bmp = new BitmapImage();
            try
            {
                bmp.BeginInit();
                // OnLoad decodes the pixels during EndInit, which lets the stream be disposed
                // right after and leaves the file free to be replaced or deleted later.
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.StreamSource = new FileStream(location, FileMode.Open);
                bmp.EndInit();
                bmp.StreamSource.Dispose();

            }
            catch (Exception e)
            {
                // An unreadable image file is deleted, so the next getFace stores a fresh
                // download. Callers get null for both a missing file and an unreadable one.
                if (bmp.StreamSource != null)
                {
                    bmp.StreamSource.Dispose();
                }
                if (File.Exists(location))
                {
                    File.Delete(location);
                }
                return null;
            }
            return bmp;
        }

        /// <summary>
        /// Updates tokens and profile fields in place from a new reply. Profile must already exist:
        /// that holds for users built from a reply, but not for offline users.
        /// </summary>
        internal void Update(RenroLor.tools.security.AuthResponse response)
        {
            this.ClientToken = response.ClientToken;
            this.AccessToken = response.AccessToken;
            this.Profile.Id = response.SelectedProfile.Id;
            this.Profile.Legacy = response.SelectedProfile.Legacy;
            this.Profile.Name = response.SelectedProfile.Name;
        }
    }
}
