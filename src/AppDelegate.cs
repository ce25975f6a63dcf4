/*
 * Keeps the application to a single instance, forwards the arguments of later launches to the main
 * window on the UI thread, and pauses or restarts the main window's sound as the application loses
 * or regains focus.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using RenroLor.launcher;
using System.Net.Sockets;

namespace RenroLor {
    public partial class App : Application {
        // Enforce single instance. Passed delegate is called when second instance launched.
        private readonly SingletonApplicationEnforcer enforcer = new SingletonApplicationEnforcer(
        new Action<IEnumerable<string>>(DisplayArgs), "RenroLor");
        
        public App()
        {
            try
            {
                // When the enforcer reports that this process should exit, shutdown is requested;
                // any exception from the check is swallowed, so this instance keeps starting.
                if (enforcer.ShouldApplicationExit())
                {
                    Shutdown();
                }
            }catch(Exception)
            {
            }   
        }

        public static void DisplayArgs(IEnumerable<string> args)
        {
            // Could have arrived in a non-ui thread.
            var dispatcher = Application.Current.Dispatcher;
            // BeginInvoke queues PassArgs on the UI thread without making the calling thread wait
            // for it.
            if (!dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(() => PassArgs(args)));
            }
            else
            {
                PassArgs(args);
            }
        }
        
        private static void PassArgs(IEnumerable<string> args)
        {
            var mainWindow = Current.MainWindow as MainWindow;
            // Arguments are dropped when there is no MainWindow or the sequence is null.
            if (mainWindow != null && args != null)
            {
                // processArguments takes a string array, so the sequence is copied into one.
                string[] argsArray = args.ToArray();

                mainWindow.processArguments(argsArray);
            }
        }

        private void Application_Deactivated(object sender, EventArgs e)
        {
            if (Application.Current.MainWindow == null) return;

            MainWindow m = Application.Current.MainWindow as MainWindow;

            if (m.Soundhandler == null) return;
            // Sound pauses while the application is inactive.
            m.Soundhandler.pause();
            
            return;
        }

        private void Application_Activated(object sender, EventArgs e)
        {
            if (Application.Current.MainWindow == null) return;

            MainWindow m = Application.Current.MainWindow as MainWindow;
            if (m.Soundhandler == null) return;
            // Sound restarts once the application is active again.
            m.Soundhandler.playSound();
            return;
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
        }
    }
}
