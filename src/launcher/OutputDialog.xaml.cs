/*
 * A window titled after the profile that collects the game's output lines as they arrive.
 */
using RenroLor.launcher.profile;
using System;
using System.Windows;

namespace RenroLor.launcher
{
    /// <summary>
    /// The game's output while it runs.
    /// </summary>
    public partial class OutputDialog : Window
    {
        public OutputDialog(Profile profile)
        {
            InitializeComponent();
            Title = profile.Name;
        }

        public void addLine(string line)
        {
            // Null lines are dropped; the others are queued to the UI thread, and the list scrolls
            // to the newest one.
            if (line == null)
                return;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Lines.Items.Add(line);
                Lines.ScrollIntoView(line);
            }));
        }
    }
}
