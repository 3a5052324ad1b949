using System.IO;
using System.Linq;

namespace Launcher.Tasks {
    internal class InstallAddonTask : Task {
        private readonly Addon addon;

        public InstallAddonTask(Addon addon) {
            this.addon = addon;
        }

        /// <summary>
        /// Extracts the file from the repository archive to its path under the launcher directory.
        /// </summary>
        public static bool Extract(AddonFile file) {
            string path = Path.Combine(Core.LocalPath, file.Path);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return AddonManifest.Instance.Extract(file, path);
        }

        /// <summary>
        /// Stops at the first file that the archive lacks; the add-on is then not installed.
        /// </summary>
        protected override bool Execute() {
            if (!this.addon.Files.All(Extract)) {
                return false;
            }

            this.addon.Installed = true;
            return true;
        }
    }
}
