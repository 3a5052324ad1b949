using System;
using System.Configuration;
using System.Threading;
using NDesk.Options;
using Path = System.IO.Path;
using Process = System.Diagnostics.Process;

namespace Launcher
{
    /// <summary>
    /// Defines the current status of the FFXI Launcher application.
    /// </summary>
    internal enum ApplicationStatus
    {
        /// <summary>
        /// The application is initializing.
        /// </summary>
        Initializing = 0,

        /// <summary>
        /// The application is running, but is not doing anything.
        /// </summary>
        Running = 1,

        /// <summary>
        /// The application is running and is launching FFXI.
        /// </summary>
        Launching = 2,

        /// <summary>
        /// The application is running and is attempting to close.
        /// </summary>
        Closing = 3,

        /// <summary>
        /// The application has closed.
        /// </summary>
        Closed = 4,
    }

    /// <summary>
    /// Flags: each value is its own bit, so Error | Ipc = 10.
    /// </summary>
    [Flags]
    internal enum Logs
    {
        None = 0,
        Debug = 1,
        Error = 2,
        Input = 4,
        Ipc = 8
    }

    internal static class Program
    {
        private const string NoClientMessage = "No PlayOnline client is installed.";

        [STAThread]
        public static int Main(string[] args)
        {
            string profilename = null;
            var options = new LauncherOptions();
            new OptionSet
            {
                { "p|profile=", v => profilename = v },
                { "hide", v => options.Hide = v != null },
                { "quit", v => options.Quit = v != null },
                { "skip", v => options.Skip = v != null },
            }.Parse(args);

            var settings = ConfigurationManager.AppSettings;
            var core = new Core(options, new Uri(settings["Manifest"]), new Uri(settings["AddonTree"]), new Uri(settings["AddonArchive"]));

            if (!options.Hide)
                return RunWindow(core, profilename);

            var exitcode = 0;
            var done = new ManualResetEvent(false);
            core.LaunchFailed += (s, e) => { Console.Error.WriteLine(NoClientMessage); exitcode = 1; };
            // Start-up ends with the launch of the profile, if any, so Running or Closed means
            // that both are done.
            core.PropertyChanged += (s, e) => { if (core.Status == ApplicationStatus.Running || core.Status == ApplicationStatus.Closed) done.Set(); };
            if (!Start(core, profilename))
                return 1;

            done.WaitOne();
            return exitcode;
        }

        private static bool Start(Core core, string profilename)
        {
            if (core.Start(profilename))
                return true;

            Console.Error.WriteLine("No profile is named \"{0}\".", profilename);
            return false;
        }

        /// <summary>
        /// Every WPF type stays in this method, so a hidden start never loads one.
        /// </summary>
        private static int RunWindow(Core core, string profilename)
        {
            var application = new System.Windows.Application();
            core.LaunchFailed += (s, e) => application.Dispatcher.BeginInvoke(new Action(() => System.Windows.MessageBox.Show(NoClientMessage)));
            core.PropertyChanged += (s, e) =>
            {
                if (core.Status == ApplicationStatus.Closed)
                    application.Dispatcher.BeginInvoke(new Action(application.Shutdown));
            };
            if (!Start(core, profilename))
                return 1;

            return application.Run(new Views.MainView { DataContext = new ViewModels.CoreViewModel(core) });
        }
    }
}
