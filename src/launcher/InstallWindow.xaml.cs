/*
 * A progress window for InstallProgress. Each report is queued onto the window's dispatcher with
 * BeginInvoke, so installers on worker threads can call it without waiting, and InstallFinished
 * closes the window the same way.
 */
using RenroLor.launcher.profile;
using RenroLor.tools;
using System;
using System.Windows;

namespace RenroLor.launcher
{
    /// <summary>
    /// Shows the progress of a profile's install; reports arrive from worker threads.
    /// </summary>
    public partial class InstallWindow : Window, InstallProgress
    {
        private readonly Profile profile;

        public InstallWindow(Profile profile)
        {
            InitializeComponent();
            this.profile = profile;
            Title = "Installing " + profile.Name;
        }

        public void ReportProgress(string status, int percent)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                StatusText.Text = status;
                Progress.Value = percent;
            }));
        }

        public void ReportProgressTitle(string title, int percent)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                TitleText.Text = title;
                Progress.Value = percent;
            }));
        }

        public void InstallFinished()
        {
            Dispatcher.BeginInvoke(new Action(Close));
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Requests cancellation of the profile's token, if it has one, and of the download
            // helper, then closes without waiting for either.
            profile.cts?.Cancel();
            DownloadFile.Cancel();
            Close();
        }
    }
}
