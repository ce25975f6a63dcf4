using RenroLor.minecraft.users;
using System;
using System.Windows.Media;

namespace RenroLor.launcher
{
    /// <summary>
    /// Loops music.wav beside the exe while the signed-in user wants sound, or nobody is signed in.
    /// </summary>
    public class SoundHandler
    {
        private readonly MediaPlayer player = new MediaPlayer();

        public SoundHandler()
        {
            player.Open(new Uri(AppDomain.CurrentDomain.BaseDirectory + "music.wav"));
            player.MediaEnded += (sender, e) =>
            {
                player.Position = TimeSpan.Zero;
                player.Play();
            };
        }

        public void playSound()
        {
            User user = MainWindow.Instance.user;
            if (user == null || user.SoundOn)
                player.Play();
        }

        public void pause()
        {
            player.Pause();
        }
    }
}
