/*
 * Holds one add-on's name, its files and its descriptive text, plus an Installed flag that raises
 * PropertyChanged whenever it is set. AddonFile pairs a file's repository path with its hash and
 * download location. AddonManifest builds these objects and compares their hashes to find changed
 * files.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Launcher {
    internal class Addon : INotifyPropertyChanged {
        public Addon(string name, IEnumerable<AddonFile> files) {
            this.Name = name;
            this.Files = files;
        }

        public string Name { get; private set; }
        public string Author { get; set; }
        public string Description { get; set; }
        public string Readme { get; set; }
        public string BugTracker { get; set; }
        public string Support { get; set; }

        private bool installed;
        public bool Installed {
            get { return this.installed; }
            // Raises PropertyChanged on every assignment, even when the value is unchanged.
            set {
                this.installed = value;
                this.NotifyPropertyChanged();
            }
        }

        public IEnumerable<AddonFile> Files { get; private set; }

        // the signature of PropertyChanged is made to match the use case of this type
        public event PropertyChangedEventHandler PropertyChanged = delegate {};

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so Installed reports "Installed".
        /// The empty delegate on the event means no null check is needed.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName]string property = null) {
            this.PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
    }

    internal class AddonFile {
        public AddonFile(string hash, string path, string uri) {
            this.Hash = hash;
            this.Path = path;
            this.Uri = uri;
        }

        public string Hash { get; private set; }
        public string Path { get; private set; }
        public string Uri { get; private set; }
    }
}
