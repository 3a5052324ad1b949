/*
 * Backs the main window. It exposes commands that launch, edit, create, delete and pin profiles.
 * It also lists addons and plugins from the shared manifests, sorted by upper-cased name.
 * CurrentEditProfile holds the profile open in the editor: EditProfile sets it and CloseProfile
 * clears it. The constructor subscribes to both manifests and forwards their Plugins and Addons
 * changes, on the UI thread, as changes of this view model's properties with the same names. A
 * Status change on the core also refreshes Plugins.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using Launcher.Utilities;

namespace Launcher.ViewModels
{
    internal class CoreViewModel : ViewModel<Core>
    {
        private Profile currenteditprofile;
        /// <summary>
        /// Set by ShowHiddenPluginsCommand and not cleared anywhere here. While it is true, hidden
        /// plugins are listed too.
        /// </summary>
        private bool showhiddenplugins;

        public CoreViewModel(Core core)
            : base(core)
        {
            // Every profile command except CloseProfile takes the profile as its parameter, and
            // its can-execute check rejects null.
            LaunchCommand = new RelayCommand<Profile>(Launch, CanLaunch);

            EditProfileCommand = new RelayCommand<Profile>(EditProfile, CanEditProfile);
            CloseProfileCommand = new RelayCommand<object>(CloseProfile);
            CreateProfileCommand = new RelayCommand<object>(CreateProfile);
            DeleteProfileCommand = new RelayCommand<Profile>(DeleteProfile, CanDeleteProfile);
            PinProfileCommand = new RelayCommand<Profile>(PinProfile, CanPinProfile);

            ShowHiddenPluginsCommand = new RelayCommand<object>(ShowHiddenPlugins);

            // Both manifests feed one handler, which tells them apart only by property name.
            Manifest.Instance.PropertyChanged += DispatchManifestPropertyChanged;
            AddonManifest.Instance.PropertyChanged += DispatchManifestPropertyChanged;
        }

        public ICommand LaunchCommand { get; private set; }

        public ICommand EditProfileCommand { get; private set; }
        public ICommand CloseProfileCommand { get; private set; }

        public ICommand CreateProfileCommand { get; private set; }
        public ICommand DeleteProfileCommand { get; private set; }
        public ICommand PinProfileCommand { get; private set; }

        public RelayCommand<object> ShowHiddenPluginsCommand { get; set; }

        public static IEnumerable<Profile> Profiles { get { return Profile.Profiles; } }

        public Profile CurrentEditProfile
        {
            get { return currenteditprofile; }
            set { currenteditprofile = value; NotifyPropertyChanged(); }
        }

        public IEnumerable<Addon> Addons
        {
            // Upper-casing in the current UI culture makes the order ignore case, so "alpha" sorts
            // before "Beta".
            get { return AddonManifest.Instance.Addons.OrderBy(a => a.Name.ToUpper(CultureInfo.CurrentUICulture)); }
        }

        public IEnumerable<Plugin> Plugins
        {
            get
            {
                // A plugin is listed if it is installed, not hidden, or hidden plugins are being
                // shown. Required plugins are never listed, even when installed.
                return Manifest.Instance.Plugins
                    .Where(p => (showhiddenplugins || p.IsInstalled || !p.IsHidden) && !p.IsRequired)
                    .OrderBy(p => p.Name.ToUpper(CultureInfo.CurrentUICulture));
            }
        }

        private void Launch(Profile profile)
        {
            Model.Launch(profile);
        }

        private bool CanLaunch(Profile profile)
        {
            return profile != null;
        }

        private void EditProfile(Profile profile)
        {
            CurrentEditProfile = profile;
        }

        private bool CanEditProfile(Profile profile)
        {
            return profile != null;
        }

        private void CloseProfile(object o)
        {
            CurrentEditProfile = null;
        }

        /// <summary>
        /// Tries names built from the localized "Profile.New" text with the numbers 1, 2, 3 and so
        /// on, until TryCreateProfile accepts one. For example, if the names for 1 and 2 are taken,
        /// the new profile gets 3. The loop ends only when a name succeeds. The new profile is then
        /// imported and opened in the editor.
        /// </summary>
        private void CreateProfile(object o)
        {
            var converter = new LocalizedResourceConverter();
            Profile profile = null;
            uint number = 1;
            var success = false;
            while (!success)
            {
                // The number is the only format argument to the "Profile.New" resource.
                // TryCreateProfile decides whether the resulting name is usable.
                success = Profile.TryCreateProfile(converter.Convert(new object[] { number }, typeof(string), "Profile.New", CultureInfo.CurrentUICulture) as string, out profile);
                number++;
            }

            // The profile is taken from the call that returned true, which is the last one, since
            // the loop stops there.
            profile.Import();
            EditProfile(profile);
        }

        private void DeleteProfile(Profile profile)
        {
            // Deletion is by name alone. CanDeleteProfile refuses a null profile or a blank name,
            // so the profile with an empty name cannot be deleted through this command.
            Profile.DeleteProfile(profile.Name);
        }

        private bool CanDeleteProfile(Profile profile)
        {
            return profile != null && !string.IsNullOrWhiteSpace(profile.Name);
        }

        /// <summary>
        /// Writes a desktop shortcut (.lnk) that starts this assembly with a -p argument carrying
        /// the profile name, working in the assembly's folder.
        /// </summary>
        private void PinProfile(Profile profile)
        {
            var converter = new LocalizedResourceConverter();
            var name = profile.Name;
            // EscapedCodeBase is a file URI. Its LocalPath gives the assembly's path on disk, with
            // escapes such as %20 turned back into characters.
            var path = new Uri(typeof(CoreViewModel).Assembly.EscapedCodeBase).LocalPath;
            var shell = (IShellLink)new ShellLink();
            shell.SetPath(path);
            // Backslashes are doubled only before a quote or the closing quote, as the command line
            // keeps every other backslash as it is. They are doubled before quotes are escaped, or
            // the backslashes added for the quotes would be doubled too. Example: My"Pro\ becomes
            // -p="My\"Pro\\".
            shell.SetArguments("-p=\"" + Regex.Replace(profile.Name, @"(\\+)(?=""|\z)", "$1$1").Replace("\"", "\\\"") + "\"");
            shell.SetWorkingDirectory(Path.GetDirectoryName(path));

            // An empty name only changes the shortcut's file name, which then uses the localized
            // "Profile.Default" text. The -p argument set above still carries the empty name.
            if (string.IsNullOrEmpty(name))
                name = converter.Convert(new object[0], typeof(string), "Profile.Default", CultureInfo.CurrentUICulture) as string;
            // Strips every character not allowed in a file name, for example "A/B:C" becomes
            // "ABC". The localized "Profile.Shortcut" pattern is applied afterwards.
            name = Path.GetInvalidFileNameChars().Aggregate(name, (current, c) => current.Replace(c.ToString(), string.Empty));
            var shortcutname = converter.Convert(new object[] { name }, typeof(string), "Profile.Shortcut", CultureInfo.CurrentUICulture) as string;

            // The file is saved as the shortcut name plus ".lnk" in the user's desktop folder.
            var desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            ((IPersistFile)shell).Save(Path.Combine(desktop, shortcutname + ".lnk"), false);
        }

        private bool CanPinProfile(Profile profile)
        {
            return profile != null;
        }

        private void ShowHiddenPlugins(object o)
        {
            // Re-raising Plugins makes bindings read the list again with the wider filter.
            showhiddenplugins = true;
            NotifyPropertyChanged("Plugins");
        }

        protected override void ModelPropertyChanged(string property)
        {
            // The Plugins filter reads IsInstalled, so a Status change on the core also re-raises
            // Plugins before Status itself is forwarded.
            if (property == "Status")
                NotifyPropertyChanged("Plugins");
            base.ModelPropertyChanged(property);
        }

        private void DispatchManifestPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var property = e.PropertyName;

            // Manifest events may arrive on worker threads. They are queued on the UI thread, as
            // ViewModel does. Only Plugins and Addons are forwarded; every other property is
            // dropped.
            if (property == "Plugins")
                if (Dispatcher.Thread == Thread.CurrentThread)
                    ModelPropertyChanged(property);
                else
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<string>(ModelPropertyChanged), property);
            else if (property == "Addons")
                if (Dispatcher.Thread == Thread.CurrentThread)
                    ModelPropertyChanged(property);
                else
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<string>(ModelPropertyChanged), property);
        }
    }
}
