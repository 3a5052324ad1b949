/*
 * Turns a JSON listing of repository blobs and a zip of that repository into the current set of
 * add-ons and the files that need updating. Load deserializes the listing and extracts
 * addons/addons.xml from the zip for metadata. GetAddons then groups blobs under addons/<name>/
 * into Addon objects, and GetLibs collects addons/libs files. Load compares hashes against the
 * previous Addons to produce UpdatedFiles. Extract later copies single files out of the zip path
 * remembered by Load, so Load must run first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Xml;
using System.Xml.Linq;
using Ionic.Zip;

namespace Launcher {
    [SuppressMessage("Microsoft.Design", "CA1001", Justification = "AddonManifest is a singleton, and should never be disposed.")]
    class AddonManifest : INotifyPropertyChanged {
        [DataContract]
        private class Tree {
            [DataMember(Name = "tree", IsRequired = true)]
            public TreeNode[] Nodes;
        }

        /// <summary>
        /// One listing entry. Only entries whose type is "blob" are used, and Path is a repository
        /// path split on either slash kind.
        /// </summary>
        [DataContract]
        private class TreeNode {
            [DataMember(Name = "type", IsRequired = true)]
            public string Type;

            [DataMember(Name = "sha", IsRequired = true)]
            public string Hash;

            [DataMember(Name = "path", IsRequired = true)]
            public string Path;

            [DataMember(Name = "url", IsRequired = true)]
            public string Uri;
        }

        private static readonly char[] path_splitters = new char[] { '/', '\\' };

        private static readonly AddonManifest instance = new AddonManifest();
        private string repository;
        /// <summary>
        /// Both start as empty read-only lists, so the first Load compares against no old files and
        /// callers never see null.
        /// </summary>
        private IEnumerable<Addon> addons = new List<Addon>().AsReadOnly();
        private IEnumerable<AddonFile> updatedfiles = new List<AddonFile>().AsReadOnly();

        private AddonManifest() {}

        public static AddonManifest Instance {
            get { return instance; }
        }

        /// <summary>
        /// Does nothing when the stream is null or its JSON can't be read, leaving the previous
        /// Addons and UpdatedFiles in place. repo is the path of the zip file, and addons.xml is
        /// written into that file's directory.
        /// </summary>
        public void Load(Stream stream, string repo) {
            if (stream == null) {
                return;
            }

            Tree tree = Deserialize<Tree>(stream);
            if (tree == null) {
                return;
            }

            XDocument manifest = null;

            this.repository = repo; // needed by Extract
            // Example: a repo of C:\data\repo.zip gives C:\data\addons.xml.
            string path = Path.Combine(Path.GetDirectoryName(this.repository), "addons.xml");
            try {
                using (ZipFile zip = new ZipFile(this.repository)) {
                    ZipEntry file = GetEntry(zip, "addons/addons.xml");
                    if (file != null) {
                        using (Stream extractstream = File.Open(path, FileMode.Create)) {
                            file.Extract(extractstream);
                        }
                    }
                }
            } catch (ZipException) {
                // zip could not be opened, ignore
            }

            // This load runs even if extraction failed, so it reads whatever addons.xml already
            // sits at that path. On any of the caught errors manifest stays null and the add-ons
            // are listed without metadata.
            try {
                manifest = XDocument.Load(path);
            } catch (XmlException) {
                // manifest is malformed, ignore
            } catch (FileNotFoundException) {
                // manifest couldn't be saved, ignore
            } catch (InvalidOperationException) {
                // manifest is invalid, ignore
            }

            List<Addon> newAddons = GetAddons(tree, manifest);
            List<AddonFile> newLibs = GetLibs(tree);

            // Read before Addons is replaced, so it refers to the previous add-on list.
            var oldfiles = this.Addons.SelectMany(e => e.Files);
            // A file counts as updated when it belongs to an installed new add-on or is a library,
            // and either no old file has its path or the old hash differs. The query is deferred,
            // so it is evaluated again each time UpdatedFiles is enumerated.
            var updatedfiles =
                (from f in newAddons.SelectMany(e => e.Installed ? e.Files : new AddonFile[0]).Concat(newLibs)
                 let o = oldfiles.SingleOrDefault(e => e.Path == f.Path)
                 where o == null || o.Hash != f.Hash
                 select f);

            this.Addons = newAddons.AsReadOnly();
            this.UpdatedFiles = updatedfiles;
        }

        public IEnumerable<Addon> Addons {
            get { return this.addons; }
            private set {
                this.addons = value;
                this.NotifyPropertyChanged();
            }
        }

        public IEnumerable<AddonFile> UpdatedFiles {
            get { return this.updatedfiles; }
            private set {
                this.updatedfiles = value;
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Copies the zip entry matching file.Path into a file at path, overwriting it. Returns
        /// false when no entry matches or the zip raises ZipException. It reads the zip at the
        /// repository path stored by the last Load.
        /// </summary>
        public bool Extract(AddonFile file, string path) {
            try {
                using (ZipFile zip = new ZipFile(this.repository)) {
                    ZipEntry entry = GetEntry(zip, file.Path);
                    if (entry != null) {
                        using (Stream stream = File.Open(path, FileMode.Create)) {
                            entry.Extract(stream);
                        }
                        return true;
                    }
                }
            } catch (ZipException) {
                // zip is broken or doesn't contain the file requested, return false
            }
            return false;
        }

        /// <summary>
        /// Groups blobs by the second path segment under addons/ and keeps a group only if it holds
        /// a file named after the group with a .lua extension, ignoring case. Example:
        /// addons/timers/Timers.lua splits into addons, timers and Timers.lua. It joins group
        /// timers and matches timers.lua, so timers becomes an add-on holding every blob in that
        /// folder.
        /// </summary>
        private static List<Addon> GetAddons(Tree tree, XDocument manifest) {
            // Directory of the running assembly, used to check whether an add-on's main file
            // already exists locally.
            string localpath =
                Path.GetDirectoryName(new Uri(typeof(AddonManifest).Assembly.EscapedCodeBase).LocalPath)
                ?? string.Empty;

            var groups = new Dictionary<string, List<TreeNode>>();
            foreach (var node in tree.Nodes) {
                if (node.Type == "blob") {
                    // The limit of 3 keeps deeper paths whole in the third part, so
                    // addons/a/b/c.lua gives b/c.lua there, which never matches the main file
                    // name.
                    string[] pathparts = node.Path.Split(path_splitters, 3);
                    if (pathparts.Length >= 3 && pathparts[0] == "addons") {
                        List<TreeNode> group;
                        if (!groups.TryGetValue(pathparts[1], out group)) {
                            group = new List<TreeNode>();
                            groups.Add(pathparts[1], group);
                        }

                        group.Add(node);
                    }
                }
            }

            List<Addon> addons = new List<Addon>();
            foreach (KeyValuePair<string, List<TreeNode>> group in groups) {
                string mainname = group.Key + ".lua";
                TreeNode[] nodes =
                    (from n in @group.Value
                     let file = n.Path.Split(path_splitters, 3)[2]
                     where mainname.Equals(file, StringComparison.OrdinalIgnoreCase)
                     select n).ToArray();

                if (nodes.Any()) {
                    var addon = new Addon(
                        group.Key,
                        from n in @group.Value
                        select new AddonFile(n.Hash, n.Path, n.Uri));

                    // Metadata comes from the first addon element whose name matches the group key
                    // without regard to case. Without a match, the descriptive properties stay
                    // null.
                    if (manifest != null) {
                        var element =
                            (from a in manifest.Root.Elements("addon")
                             where @group.Key.Equals((string)a.Element("name"), StringComparison.OrdinalIgnoreCase)
                             select a).FirstOrDefault();

                        if (element != null) {
                            addon.Author = (string)element.Element("author");
                            addon.Description = (string)element.Element("description");
                            addon.BugTracker = (string)element.Element("bugtracker");
                            addon.Support = (string)element.Element("support");

                            // readme.md is preferred. readme.txt is only tried when the add-on's
                            // folder has no readme.md.
                            AddonFile readme = addon.Files.FirstOrDefault(f => "readme.md".Equals(f.Path.Split(path_splitters, 3)[2], StringComparison.OrdinalIgnoreCase));
                            if (readme == null) {
                                readme = addon.Files.FirstOrDefault(f => "readme.txt".Equals(f.Path.Split(path_splitters, 3)[2], StringComparison.OrdinalIgnoreCase));
                            }

                            if (readme != null) {
                                addon.Readme = "https://github.com/Rennetia/Lua/blob/live/" + readme.Path;
                            }
                        }
                    }

                    // Installed means the main file exists at the same relative path under the
                    // assembly directory, for example <assembly dir>\addons\timers\Timers.lua.
                    if (File.Exists(Path.Combine(localpath, nodes.First().Path))) {
                        addon.Installed = true;
                    }

                    addons.Add(addon);
                }
            }

            return addons;
        }

        /// <summary>
        /// Collects every blob under addons/libs/, at any depth, as a file to keep current,
        /// independent of any add-on.
        /// </summary>
        private static List<AddonFile> GetLibs(Tree tree) {
            List<AddonFile> libs = new List<AddonFile>();

            foreach (var node in tree.Nodes) {
                if (node.Type == "blob") {
                    string[] pathparts = node.Path.Split(path_splitters, 3);
                    if (pathparts.Length == 3 && pathparts[0] == "addons" && pathparts[1] == "libs") {
                        libs.Add(new AddonFile(node.Hash, node.Path, node.Uri));
                    }
                }
            }

            return libs;
        }

        /// <summary>
        /// Finds an entry by its name after the first slash, so the zip's top-level folder is
        /// ignored. For example, root/addons/addons.xml matches addons/addons.xml, ignoring case.
        /// Returns null for a null zip, for no match, or for a ZipException during enumeration.
        /// </summary>
        private static ZipEntry GetEntry(ZipFile zip, string file) {
            try {
                if (zip != null) {
                    foreach (ZipEntry entry in zip) {
                        string path = entry.FileName;
                        int index = path.IndexOf('/');
                        if (index >= 0 && path.Substring(index + 1).Equals(file, StringComparison.OrdinalIgnoreCase)) {
                            return entry;
                        }
                    }
                }
            } catch (ZipException) {
                // just ignore and return null below
            }

            return null;
        }

        /// <summary>
        /// Returns null instead of throwing when the JSON is malformed or doesn't fit T's data
        /// contract, including when required members are missing.
        /// </summary>
        private static T Deserialize<T>(Stream stream) where T : class {
            try {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            } catch (SerializationException) {
                // stream contained illegal data, ignore
            } catch (XmlException) {
                // stream contained illegal data, ignore
            }

            return null;
        }

        #region INotifyPropertyChange Members

        // the signature of PropertyChanged is made to match the use case of this type
        public event PropertyChangedEventHandler PropertyChanged = delegate {};

        private void NotifyPropertyChanged([CallerMemberName]string property = null) {
            this.PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        #endregion
    }
}
