/*
 * Wraps an Addon for binding. InstallCommand queues an install task on the Core passed as the
 * command parameter, keeps that task in Task so its progress can be shown, and marks the addon
 * enabled. IsEnabled reads and writes the profile's enabled-addon list by the addon's name.
 */
using System.Linq;
using System.Windows.Input;
using Launcher.Tasks;
using Launcher.Utilities;

namespace Launcher.ViewModels
{
    internal class AddonViewModel : ViewModel<Addon>
    {
        private Task task;

        public AddonViewModel(Addon addon)
            : base(addon)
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
            get { return Profile.EnabledAddons.Where(p => p == Model.Name).Any(); }
            set
            {
                if (value)
                    Profile.EnableAddon(Model.Name);
                else
                    Profile.DisableAddon(Model.Name);
                NotifyPropertyChanged();
            }
        }

        private void Install(Core core)
        {
            Task = core.AddTask(new InstallAddonTask(Model));
            // Goes through the setter so the profile is updated and bindings are notified. This
            // happens as soon as the task is queued, not when it completes.
            IsEnabled = true;
        }
    }
}
