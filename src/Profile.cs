/*
 * Profile keeps the static profile list and the enabled plugin and add-on names. Load fills them
 * from the settings file, and Save writes all three back as one document. Load must run before the
 * lists are read, and it empties them first, so a second call rebuilds rather than appends. Every
 * property setter goes through NotifyPropertyChanged, which saves, so editing one field of one
 * profile writes the whole file. ClientRegion turns Auto into an installed client region, and
 * Import reads the window size from that client's registry settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Linq;
using Launcher.Extensions;
using Microsoft.Win32;

namespace Launcher {
    /// <summary>
    /// One profile of game settings. All profiles and the enabled plugin and add-on names are kept
    /// in settings.xml in the launcher directory, which is saved again on every change. The
    /// profile with the empty name is the default profile.
    /// </summary>
    internal class Profile : INotifyPropertyChanged {
        /// <summary>
        /// Static and shared by every instance. It is an ObservableCollection, so bindings see
        /// profiles being added and removed.
        /// </summary>
        private static readonly ObservableCollection<Profile> profiles = new ObservableCollection<Profile>();
        /// <summary>
        /// Enable does not add a name twice, but Load takes the file's names as they stand, so the
        /// file can bring in duplicates.
        /// </summary>
        private static readonly List<string> enabledplugins = new List<string>();
        private static readonly List<string> enabledaddons = new List<string>();

        /// <summary>
        /// These starting values are the fallbacks that the XElement constructor passes to
        /// GetValue. A missing element keeps Auto, 0 or 1.0.
        /// </summary>
        private Region region = Region.Auto;
        private WindowMode windowmode;
        private int width;
        private int height;
        private float uiscale = 1.0f;
        private float gamma = 1.0f;
        private float supersampling = 1.0f;
        private int mipmaplevel;
        private Logs logs;

        /// <summary>
        /// Used for new profiles and for the default profile. Every setting keeps its field
        /// default.
        /// </summary>
        private Profile(string name) {
            this.Name = name;
        }

        /// <summary>
        /// For example, &lt;profile&gt;&lt;width&gt;1920&lt;/width&gt;&lt;/profile&gt; gives the
        /// name "" (the default profile), width 1920, height 0, uiscale 1.0 and region Auto.
        /// </summary>
        private Profile(XElement element) {
            this.Name = (string)element.Attribute("name") ?? string.Empty;
            this.region = element.Element("region").GetValue(this.region);
            this.windowmode = element.Element("windowmode").GetValue(this.windowmode);
            this.width = element.Element("width").GetValue(this.width);
            this.height = element.Element("height").GetValue(this.height);
            this.uiscale = element.Element("uiscale").GetValue(this.uiscale);
            this.gamma = element.Element("gamma").GetValue(this.gamma);
            this.supersampling = element.Element("supersampling").GetValue(this.supersampling);
            this.mipmaplevel = element.Element("mipmaplevel").GetValue(this.mipmaplevel);
            // Logs is kept as a number: a flags combination has no member name for GetValue.
            this.logs = (Logs)element.Element("logs").GetValue((int)this.logs);
        }

        /// <summary>
        /// Exposed as IEnumerable so that callers change the lists through the static methods,
        /// which save afterwards.
        /// </summary>
        public static IEnumerable<Profile> Profiles {
            get { return profiles; }
        }

        public static IEnumerable<string> EnabledPlugins {
            get { return enabledplugins; }
        }

        public static IEnumerable<string> EnabledAddons {
            get { return enabledaddons; }
        }

        private static string SettingsPath {
            get { return Path.Combine(Core.LocalPath, "settings.xml"); }
        }

        public string Name { get; private set; }

        public Region Region {
            get { return this.region; }
            set {
                this.region = value;
                this.NotifyPropertyChanged();
            }
        }

        public WindowMode WindowMode {
            get { return this.windowmode; }
            set {
                this.windowmode = value;
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// 0 follows the display.
        /// </summary>
        public int Width {
            get { return this.width; }
            set {
                this.width = value;
                this.NotifyPropertyChanged();
            }
        }

        public int Height {
            get { return this.height; }
            set {
                this.height = value;
                this.NotifyPropertyChanged();
            }
        }

        public float UIScale {
            get { return this.uiscale; }
            set {
                this.uiscale = value;
                this.NotifyPropertyChanged();
            }
        }

        public float Gamma {
            get { return this.gamma; }
            set {
                this.gamma = value;
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// 1 is off.
        /// </summary>
        public float SuperSampling {
            get { return this.supersampling; }
            set {
                this.supersampling = value;
                this.NotifyPropertyChanged();
            }
        }

        public int MipMapLevel {
            get { return this.mipmaplevel; }
            set {
                this.mipmaplevel = value;
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The region whose client runs this profile: its own, or for Auto the first installed.
        /// </summary>
        public Region ClientRegion {
            // With Auto and no installed client, FirstOrDefault yields default(Region), which is
            // 0, so JP and not Auto.
            get { return this.Region == Region.Auto ? ClientInfo.InstalledRegions.FirstOrDefault() : this.Region; }
        }

        public Logs Logs {
            get { return this.logs; }
            set {
                this.logs = value;
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Returns false, with a null profile, when the name is taken.
        /// </summary>
        public static bool TryCreateProfile(string name, out Profile profile) {
            // The out parameter must be set before the early return.
            profile = null;
            // The comparison is ordinal and case-sensitive, so "Main" and "main" can both exist.
            // After Load the empty name is taken by the default profile.
            if (profiles.Any(p => p.Name == name)) {
                return false;
            }

            profile = new Profile(name);
            profiles.Add(profile);
            Save();
            return true;
        }

        public static void DeleteProfile(string name) {
            // ToList copies the matches first, so removing them does not change the collection
            // while the lazy Where is enumerating it. Deleting the default profile lasts only
            // until the next Load, which inserts it again.
            foreach (var profile in profiles.Where(p => p.Name == name).ToList()) {
                profiles.Remove(profile);
            }

            Save();
        }

        public static void EnablePlugin(string name) {
            Enable(enabledplugins, name);
        }

        public static void DisablePlugin(string name) {
            Disable(enabledplugins, name);
        }

        public static void EnableAddon(string name) {
            Enable(enabledaddons, name);
        }

        public static void DisableAddon(string name) {
            Disable(enabledaddons, name);
        }

        /// <summary>
        /// Reads settings.xml again. A missing or malformed file gives the default profile alone,
        /// and the default profile is added whenever the file lacks it.
        /// </summary>
        public static void Load() {
            // Clearing raises a Reset on the observable collection, so bound views empty before
            // the file is read.
            profiles.Clear();
            enabledplugins.Clear();
            enabledaddons.Clear();

            XElement root = null;
            try {
                root = XDocument.Load(SettingsPath).Root;
            } catch (XmlException) {
                // settings are malformed, start anew
            } catch (FileNotFoundException) {
                // no settings yet
            }

            if (root != null) {
                foreach (var element in root.Elements("profile")) {
                    profiles.Add(new Profile(element));
                }

                // A cast to string yields the element's text, so an empty <plugin/> adds the name
                // "".
                enabledplugins.AddRange(root.Elements("plugin").Select(e => (string)e));
                enabledaddons.AddRange(root.Elements("addon").Select(e => (string)e));
            }

            // Inserting at index 0 lists a newly made default profile first. A default profile
            // read from the file keeps its place.
            if (!profiles.Any(p => p.Name == string.Empty)) {
                profiles.Insert(0, new Profile(string.Empty));
            }
        }

        /// <summary>
        /// Takes the window resolution of the game client of ClientRegion. Without a client nothing
        /// changes.
        /// </summary>
        public void Import() {
            // The key can be null when no client is registered. A using block accepts null, and
            // the inner open is skipped.
            using (RegistryKey key = ClientInfo.GetPlayOnlineRegistryKey(this.ClientRegion)) {
                using (RegistryKey settings = key == null ? null : key.OpenSubKey(@"SquareEnix\FinalFantasyXI")) {
                    if (settings != null) {
                        // A missing value returns the current Width. The cast expects a DWORD, so
                        // a value stored as a string throws. Each setter saves, so one Import
                        // writes the file twice.
                        this.Width = (int)settings.GetValue("0001", this.Width);
                        this.Height = (int)settings.GetValue("0002", this.Height);
                    }
                }
            }
        }

        private static void Enable(List<string> names, string name) {
            // Save runs even when the name was already present.
            if (!names.Contains(name)) {
                names.Add(name);
            }

            Save();
        }

        private static void Disable(List<string> names, string name) {
            // List.Remove drops only the first match, so a name the file held twice stays enabled.
            names.Remove(name);
            Save();
        }

        /// <summary>
        /// XElement writes numbers with the invariant culture, which is how GetValue reads them.
        /// </summary>
        private static void Save() {
            // Rewrites the file entirely from the in-memory lists. Enum values are written by
            // name, while Logs is written as a number to match the constructor. Profiles come
            // first, then plugin names, then add-on names.
            new XElement("settings",
                from p in profiles
                select new XElement("profile",
                    new XAttribute("name", p.Name),
                    new XElement("region", p.Region),
                    new XElement("windowmode", p.WindowMode),
                    new XElement("width", p.Width),
                    new XElement("height", p.Height),
                    new XElement("uiscale", p.UIScale),
                    new XElement("gamma", p.Gamma),
                    new XElement("supersampling", p.SuperSampling),
                    new XElement("mipmaplevel", p.MipMapLevel),
                    new XElement("logs", (int)p.Logs)),
                from n in enabledplugins select new XElement("plugin", n),
                from n in enabledaddons select new XElement("addon", n)).Save(SettingsPath);
        }

        #region INotifyPropertyChange Members

        // the signature of PropertyChanged is made to match the use case of this type
        public event PropertyChangedEventHandler PropertyChanged = delegate {};

        private void NotifyPropertyChanged([CallerMemberName]string property = null) {
            this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            // Handlers see the new value before the file is written, and an exception from Save
            // reaches the setter's caller.
            Save();
        }

        #endregion
    }
}
