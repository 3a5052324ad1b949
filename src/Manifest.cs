/*
 * Shared holder for the launcher version, the hook version and the plugin list read from an XML
 * manifest. Load updates each part, and the matching property setter raises PropertyChanged with
 * that property's name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace Launcher {
    [SuppressMessage("Microsoft.Design", "CA1001", Justification = "Manifest is a singleton, and should never be disposed.")]
    class Manifest : INotifyPropertyChanged {
        private static readonly Manifest instance = new Manifest();
        /// <summary>
        /// A default Version is 0.0, so an unloaded or unparsable manifest reports version 0.0.
        /// </summary>
        private Version launcherversion = new Version();
        private Version hookversion = new Version();
        private IEnumerable<Plugin> plugins = new List<Plugin>().AsReadOnly();

        private Manifest() {}

        public static Manifest Instance {
            get { return instance; }
        }

        public Version LauncherVersion {
            get { return this.launcherversion; }
            private set {
                this.launcherversion = value;
                this.NotifyPropertyChanged();
            }
        }

        public Version HookVersion {
            get { return this.hookversion; }
            private set {
                this.hookversion = value;
                this.NotifyPropertyChanged();
            }
        }

        public IEnumerable<Plugin> Plugins {
            get { return this.plugins; }
            private set {
                this.plugins = value;
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// A null document leaves everything as it was. A version is replaced only when its element
        /// exists and Version.TryParse accepts the text, so a missing or malformed version keeps
        /// the earlier value. Version.TryParse rejects a lone number such as 3 but accepts 1.2 or
        /// 1.2.3.4.
        /// </summary>
        public void Load(XDocument document) {
            if (document == null) {
                return;
            }

            XElement root = document.Root;

            XElement launcher = root.Element("launcher");
            Version launcherver;
            if (launcher != null && Version.TryParse((string)launcher.Element("version"), out launcherver)) {
                this.LauncherVersion = launcherver;
            }

            XElement hook = root.Element("hook");
            Version hookver;
            if (hook != null && Version.TryParse((string)hook.Element("version"), out hookver)) {
                this.HookVersion = hookver;
            }

            // Unlike the versions, the plugin list is always replaced, and it becomes empty when
            // there is no plugins element. Each plugin element is handed to the Plugin constructor
            // as is.
            List<Plugin> plugins = new List<Plugin>();
            XElement pluginscontainer = root.Element("plugins");
            if (pluginscontainer != null) {
                foreach (var pluginelement in pluginscontainer.Elements("plugin")) {
                    plugins.Add(new Plugin(pluginelement));
                }
            }

            this.Plugins = plugins.AsReadOnly();
        }

        #region INotifyPropertyChange Members

        // the signature of PropertyChanged is made to match the use case of this type
        public event PropertyChangedEventHandler PropertyChanged = delegate {};

        /// <summary>
        /// Subscribers run synchronously inside the property setter.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName]string property = null) {
            this.PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        #endregion
    }
}
