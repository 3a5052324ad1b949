/*
 * Wraps a Plugin for binding. InstallCommand queues an install task on the Core passed as the
 * command parameter, keeps that task in Task so its progress can be shown, and marks the plugin
 * enabled. IsEnabled reads and writes the profile's enabled-plugin list by the plugin's name.
 */
using System.Linq;
using System.Windows.Input;
using Launcher.Tasks;
using Launcher.Utilities;

namespace Launcher.ViewModels
{
    internal class PluginViewModel : ViewModel<Plugin>
    {
        private Task task;

        public PluginViewModel(Plugin plugin)
            : base(plugin)
        {
            InstallCommand = new RelayCommand<Core>(Install);
        }

        public ICommand InstallCommand { get; private set; }

        public Task Task
        {
            get { return task; }
            set { task = value; NotifyPropertyChanged(); }
        }

        public bool IsEnabled
        {
            // An exact name match anywhere in the list counts as enabled.
            get { return Profile.EnabledPlugins.Where(p => p == Model.Name).Any(); }
            set
            {
                if (value)
                    Profile.EnablePlugin(Model.Name);
                else
                    Profile.DisablePlugin(Model.Name);
                NotifyPropertyChanged();
            }
        }

        private void Install(Core core)
        {
            Task = core.AddTask(new InstallPluginTask(Model));
            // Goes through the setter so the profile is updated and bindings are notified. This
            // happens as soon as the task is queued, not when it completes.
            IsEnabled = true;
        }
    }
}
