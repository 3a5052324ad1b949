/*
 * Three on/off launcher switches, all false until a caller sets them.
 */
namespace Launcher {
    public class LauncherOptions {
        public bool Hide { get; set; }
        public bool Quit { get; set; }
        public bool Skip { get; set; }

        public LauncherOptions() {
            this.Hide = false;
            this.Quit = false;
            this.Skip = false;
        }
    }
}
