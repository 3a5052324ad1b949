using System.IO;

namespace Launcher.Tasks {
    internal class InstallPluginTask : Task {
        private readonly Plugin plugin;

        public InstallPluginTask(Plugin plugin) {
            this.plugin = plugin;
        }

        protected override bool Execute() {
            // The folder has to exist before DownloadFile can write into it. Creating a folder
            // that already exists does nothing.
            Directory.CreateDirectory(Path.GetDirectoryName(this.plugin.Path));
            using (var client = Core.CreateWebClient()) {
                client.DownloadFile(this.plugin.Uri, this.plugin.Path);
            }

            // A failed download throws before this line, so IsInstalled stays false.
            this.plugin.IsInstalled = true;
            return true;
        }
    }
}
