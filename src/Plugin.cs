using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Launcher.Extensions;

namespace Launcher {
    /// <summary>
    /// One plugin of the manifest. A relative address resolves against the manifest's own address,
    /// which the element carries as its base URI.
    /// </summary>
    internal class Plugin : INotifyPropertyChanged {
        private bool installed;

        public Plugin(XElement element) {
            this.Name = element.Element("name").GetValue(string.Empty);
            this.IsHidden = element.Element("hidden").GetValue(false);
            this.IsRequired = element.Element("required").GetValue(false);
            this.Uri = new Uri(new Uri(element.BaseUri), element.Element("url").GetValue(string.Empty));
            this.installed = File.Exists(this.Path);
        }

        public string Name { get; private set; }
        public bool IsHidden { get; private set; }
        public bool IsRequired { get; private set; }
        public Uri Uri { get; private set; }

        /// <summary>
        /// Where the plugin is installed: plugins/Name.dll under the launcher directory.
        /// </summary>
        public string Path {
            get { return System.IO.Path.Combine(Core.LocalPath, "plugins", this.Name + ".dll"); }
        }

        public bool IsInstalled {
            get { return this.installed; }
            set {
                this.installed = value;
                this.NotifyPropertyChanged();
            }
        }

        // the signature of PropertyChanged is made to match the use case of this type
        public event PropertyChangedEventHandler PropertyChanged = delegate {};

        private void NotifyPropertyChanged([CallerMemberName]string property = null) {
            this.PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
    }
}
