using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Linq;
using Launcher.Analytics;
using Launcher.Tasks;

namespace Launcher {
    /// <summary>
    /// The launcher itself: runs its tasks one at a time off the UI thread, keeps the manifests up
    /// to date at start-up and launches the game with a profile.
    /// </summary>
    internal class Core : INotifyPropertyChanged {
        private static readonly string localpath =
            Path.GetDirectoryName(new Uri(typeof(Core).Assembly.EscapedCodeBase).LocalPath) ?? string.Empty;

        private readonly LauncherOptions options;
        private readonly Uri manifest;
        private readonly Uri addontree;
        private readonly Uri addonarchive;
        private readonly object queuelock = new object();
        private System.Threading.Tasks.Task queue = System.Threading.Tasks.Task.FromResult(0);
        private ApplicationStatus status;

        public Core(LauncherOptions options, Uri manifest, Uri addontree, Uri addonarchive) {
            this.options = options;
            this.manifest = manifest;
            this.addontree = addontree;
            this.addonarchive = addonarchive;
        }

        /// <summary>
        /// The launcher directory, where settings, plugins and add-ons are kept.
        /// </summary>
        public static string LocalPath {
            get { return localpath; }
        }

        public ApplicationStatus Status {
            get { return this.status; }
            private set {
                this.status = value;
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Raised when a launch finds no game client to start.
        /// </summary>
        public event EventHandler LaunchFailed = delegate {};

        public static WebClient CreateWebClient() {
            var client = new WebClient();
            client.Headers[HttpRequestHeader.UserAgent] = ClientInfo.UserAgent;
            return client;
        }

        /// <summary>
        /// Queues the task behind those already queued.
        /// </summary>
        public Task AddTask(Task task) {
            lock (this.queuelock) {
                this.queue = this.queue.ContinueWith(t => task.Run(), System.Threading.Tasks.TaskScheduler.Default);
            }

            return task;
        }

        /// <summary>
        /// Loads the profiles and queues the start-up, which launches the named profile once it is
        /// done. Returns false, and queues nothing, when no profile has that name.
        /// </summary>
        public bool Start(string profilename) {
            Profile.Load();
            Profile profile = null;
            if (profilename != null) {
                profile = Profile.Profiles.FirstOrDefault(p => p.Name == profilename);
                if (profile == null) {
                    return false;
                }
            }

            this.AddTask(new StartupTask(this, profile));
            return true;
        }

        /// <summary>
        /// Starts pol.exe of the profile's ClientRegion with the profile's name as its argument.
        /// </summary>
        public void Launch(Profile profile) {
            this.Status = ApplicationStatus.Launching;
            var region = profile.ClientRegion;
            string directory = ClientInfo.GetPlayOnlineInstallDirectory(region);
            if (directory == null) {
                this.LaunchFailed(this, EventArgs.Empty);
                this.Status = ApplicationStatus.Running;
                return;
            }

            var info = new ProcessStartInfo(Path.Combine(directory, "pol.exe"), "\"" + profile.Name.Replace("\"", "\\\"") + "\"") {
                UseShellExecute = false,
                WorkingDirectory = directory,
            };
            Process.Start(info).Dispose();

            var report = new AnalyticsReport("event");
            report.Add("ec", "launch");
            report.Add("ea", region.ToString());
            // Send can wait for the server, so it must not hold the launch.
            System.Threading.Tasks.Task.Run(() => report.Send());

            if (this.options.Quit) {
                this.Status = ApplicationStatus.Closing;
                this.Status = ApplicationStatus.Closed;
            } else {
                this.Status = ApplicationStatus.Running;
            }
        }

        /// <summary>
        /// Loads the manifest and installs the required plugins, then loads the add-on repository
        /// and brings the files of installed add-ons and the libs up to date.
        /// </summary>
        private void Update() {
            string archive = Path.Combine(LocalPath, "addons.zip");
            using (var client = CreateWebClient()) {
                using (var stream = client.OpenRead(this.manifest)) {
                    using (var reader = XmlReader.Create(stream, null, this.manifest.AbsoluteUri)) {
                        Manifest.Instance.Load(XDocument.Load(reader, LoadOptions.SetBaseUri));
                    }
                }

                foreach (var plugin in Manifest.Instance.Plugins.Where(p => p.IsRequired && !p.IsInstalled)) {
                    new InstallPluginTask(plugin).Run();
                }

                client.DownloadFile(this.addonarchive, archive);
                using (var stream = client.OpenRead(this.addontree)) {
                    AddonManifest.Instance.Load(stream, archive);
                }
            }

            foreach (var file in AddonManifest.Instance.UpdatedFiles) {
                InstallAddonTask.Extract(file);
            }
        }

        private class StartupTask : Task {
            private readonly Core core;
            private readonly Profile profile;

            public StartupTask(Core core, Profile profile) {
                this.core = core;
                this.profile = profile;
            }

            /// <summary>
            /// A failed download leaves the lists as they were, and the launcher runs on.
            /// </summary>
            protected override bool Execute() {
                try {
                    if (!this.core.options.Skip) {
                        this.core.Update();
                    }
                } finally {
                    if (this.profile != null) {
                        this.core.Launch(this.profile);
                    } else {
                        this.core.Status = ApplicationStatus.Running;
                    }
                }

                return true;
            }
        }

        #region INotifyPropertyChange Members

        // the signature of PropertyChanged is made to match the use case of this type
        public event PropertyChangedEventHandler PropertyChanged = delegate {};

        private void NotifyPropertyChanged([CallerMemberName]string property = null) {
            this.PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        #endregion
    }
}
