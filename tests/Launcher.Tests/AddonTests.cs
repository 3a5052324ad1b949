using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using Ionic.Zip;
using Launcher.Tasks;
using Launcher.ViewModels;
using Xunit;

namespace Launcher.Tests
{
    /// <summary>
    /// Plugins and add-ons from a manifest, a repository tree and an archive that the test makes,
    /// at file:// addresses.
    /// </summary>
    public class AddonTests
    {
        /// <summary>
        /// Paths are pasted into the JSON unescaped, so they must contain no quotes or backslashes.
        /// </summary>
        private static string Tree(params string[] paths)
        {
            // Every hash is new, so each load finds every file changed.
            return "{\"tree\":[" + string.Join(",", paths.Select(p =>
                "{\"type\":\"blob\",\"sha\":\"" + Guid.NewGuid() + "\",\"path\":\"" + p + "\",\"url\":\"u\"}")) + "]}";
        }

        private static Stream Stream(string text)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(text));
        }

        private static bool IsInstalled(string path)
        {
            return File.Exists(Path.Combine(Core.LocalPath, path));
        }

        /// <summary>
        /// Runs Core's start-up against the repository and returns the view model on it.
        /// </summary>
        private static CoreViewModel StartUp(List<string> changes = null)
        {
            Fixture.Reset();
            // Each start-up gets a fresh temporary server folder, so runs never share a manifest
            // or archive.
            var server = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            File.WriteAllText(Path.Combine(server, "manifest.xml"),
                "<manifest><plugins>" +
                "<plugin><name>Required</name><url>files/Required.dll</url><required>true</required></plugin>" +
                "<plugin><name>Hidden</name><url>files/Hidden.dll</url><hidden>true</hidden></plugin>" +
                "<plugin><name>Secret</name><url>files/Secret.dll</url><hidden>true</hidden></plugin>" +
                "<plugin><name>Shown</name><url>files/Shown.dll</url></plugin>" +
                "</plugins></manifest>");
            Directory.CreateDirectory(Path.Combine(server, "files"));
            foreach (var name in new[] { "Required", "Hidden", "Secret", "Shown" })
                File.WriteAllText(Path.Combine(server, "files", name + ".dll"), name);
            // Ghost is listed in the tree but missing from the archive, so installing it fails.
            // Notes has no .lua file named after its folder, and libs is fetched at start-up
            // without being an add-on.
            File.WriteAllText(Path.Combine(server, "tree.json"), Tree(
                "addons/addons.xml", "addons/Timer/timer.lua", "addons/Timer/data/sounds.xml",
                "addons/Clock/Clock.lua", "addons/Ghost/Ghost.lua", "addons/Notes/readme.md", "addons/libs/util.lua"));
            using (var zip = new ZipFile())
            {
                zip.AddEntry("Lua-live/addons/addons.xml",
                    "<addons><addon><name>timer</name><author>Me</author><description>Counts down.</description></addon></addons>");
                // Each file's text is its own path, so a fresh copy can be told apart from the
                // "old" local one.
                foreach (var path in new[] { "Timer/timer.lua", "Timer/data/sounds.xml", "Clock/Clock.lua", "Notes/readme.md", "libs/util.lua" })
                    zip.AddEntry("Lua-live/addons/" + path, path);
                zip.Save(Path.Combine(server, "live.zip"));
            }

            // Secret and Clock are installed already.
            Directory.CreateDirectory(Path.Combine(Core.LocalPath, "plugins"));
            File.WriteAllText(Path.Combine(Core.LocalPath, "plugins", "Secret.dll"), "old");
            Directory.CreateDirectory(Path.Combine(Core.LocalPath, "addons", "Clock"));
            File.WriteAllText(Path.Combine(Core.LocalPath, "addons", "Clock", "Clock.lua"), "old");

            var core = new Core(new LauncherOptions(), new Uri(Path.Combine(server, "manifest.xml")),
                new Uri(Path.Combine(server, "tree.json")), new Uri(Path.Combine(server, "live.zip")));
            var vm = new CoreViewModel(core);
            // The handler is subscribed before Start so that changes raised during start-up are
            // recorded.
            if (changes != null)
                vm.PropertyChanged += (s, e) => changes.Add(e.PropertyName);
            Assert.True(core.Start(null));
            // A true return from Start does not yet mean Running, so the test waits for that
            // status.
            Fixture.Wait(() => core.Status == ApplicationStatus.Running);
            return vm;
        }

        [Fact]
        public void StartUpListsPluginsAndAddonsAndInstallsRequiredPluginsAndUpdates()
        {
            var changes = new List<string>();
            var vm = StartUp(changes);

            Assert.Contains("Plugins", changes);
            // Required is installed but left off the list. Hidden appears only after
            // ShowHiddenPluginsCommand. Secret is already installed, so it is listed either way.
            Assert.Equal(new[] { "Secret", "Shown" }, vm.Plugins.Select(p => p.Name));
            vm.ShowHiddenPluginsCommand.Execute(null);
            Assert.Equal(new[] { "Hidden", "Secret", "Shown" }, vm.Plugins.Select(p => p.Name));
            Assert.True(IsInstalled("plugins/Required.dll"));

            // Add-ons come sorted by name. Timer is found through its lower-case timer.lua, and it
            // takes its metadata from the addons.xml entry named "timer".
            Assert.Equal(new[] { "Clock", "Ghost", "Timer" }, vm.Addons.Select(a => a.Name));
            var timer = vm.Addons.Last();
            Assert.Equal("Me", timer.Author);
            Assert.Equal("Counts down.", timer.Description);
            Assert.Equal(new[] { true, false, false }, vm.Addons.Select(a => a.Installed));
            // The installed add-on and the libs are brought up to date.
            Assert.Equal("Clock/Clock.lua", File.ReadAllText(Path.Combine(Core.LocalPath, "addons", "Clock", "Clock.lua")));
            Assert.True(IsInstalled("addons/libs/util.lua"));
        }

        [Fact]
        public void PluginInstallCommandInstallsAndEnablesThePlugin()
        {
            var vm = StartUp();
            var plugin = new PluginViewModel(vm.Plugins.Single(p => p.Name == "Shown"));

            plugin.InstallCommand.Execute(vm.Model);
            // The wait ends on any state from Done onward, so it also returns when the task fails.
            Fixture.Wait(() => plugin.Task.State >= TaskState.Done);

            Assert.Equal(TaskState.Done, plugin.Task.State);
            Assert.True(plugin.Model.IsInstalled);
            Assert.Equal("Shown", File.ReadAllText(Path.Combine(Core.LocalPath, "plugins", "Shown.dll")));
            // Reloading shows that enabling the plugin was written to the settings.
            Profile.Load();
            Assert.True(plugin.IsEnabled);
            plugin.IsEnabled = false;
            Profile.Load();
            Assert.Empty(Profile.EnabledPlugins);
        }

        [Fact]
        public void AddonInstallCommandExtractsTheFilesAndAFailureDoesNotStopTheQueue()
        {
            var vm = StartUp();
            var ghost = new AddonViewModel(vm.Addons.Single(a => a.Name == "Ghost"));
            var timer = new AddonViewModel(vm.Addons.Single(a => a.Name == "Timer"));

            // Both installs go into one queue. Waiting for Timer, which is queued second, shows
            // that Ghost's failure did not stop it.
            ghost.InstallCommand.Execute(vm.Model);
            timer.InstallCommand.Execute(vm.Model);
            Fixture.Wait(() => timer.Task.State >= TaskState.Done);

            Assert.Equal(TaskState.Failed, ghost.Task.State);
            Assert.False(ghost.Model.Installed);
            Assert.Equal(TaskState.Done, timer.Task.State);
            Assert.True(timer.Model.Installed);
            Assert.True(IsInstalled("addons/Timer/timer.lua") && IsInstalled("addons/Timer/data/sounds.xml"));
            Profile.Load();
            Assert.Equal(new[] { "Ghost", "Timer" }, Profile.EnabledAddons);
            timer.IsEnabled = false;
            Assert.Equal(new[] { "Ghost" }, Profile.EnabledAddons);
        }

        [Fact]
        public void AStartUpWhoseDownloadFailsKeepsTheListsAndRuns()
        {
            var vm = StartUp();
            // This second Core points at a manifest that does not exist and has no tree or
            // archive. The lists from the first start-up must survive it.
            var core = new Core(new LauncherOptions(), new Uri(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())), null, null);

            Assert.True(core.Start(null));
            Fixture.Wait(() => core.Status == ApplicationStatus.Running);

            Assert.Equal(new[] { "Secret", "Shown" }, vm.Plugins.Select(p => p.Name));
            Assert.Equal(3, vm.Addons.Count());
        }

        [Fact]
        public void AddonManifestFindsAddonsByTheirMainFileAndUpdatesChangedFiles()
        {
            Fixture.Reset();
            var manifest = AddonManifest.Instance;
            // Nothing is written at this archive path.
            var archive = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName, "live.zip");
            Directory.CreateDirectory(Path.Combine(Core.LocalPath, "addons", "Foo"));
            File.WriteAllText(Path.Combine(Core.LocalPath, "addons", "Foo", "FOO.lua"), "");
            // Only Foo counts as an add-on. FOO.lua matches its folder despite the case, Bar has
            // no .lua file, and Baz's entry is a tree rather than a blob. Blobs under addons/libs
            // count at any depth, and other/libs does not.
            var tree = "{\"tree\":[" +
                "{\"type\":\"blob\",\"sha\":\"1\",\"path\":\"addons/Foo/FOO.lua\",\"url\":\"u\"}," +
                "{\"type\":\"blob\",\"sha\":\"2\",\"path\":\"addons/Bar/readme.md\",\"url\":\"u\"}," +
                "{\"type\":\"tree\",\"sha\":\"3\",\"path\":\"addons/Baz/Baz.lua\",\"url\":\"u\"}," +
                "{\"type\":\"blob\",\"sha\":\"4\",\"path\":\"addons/libs/x.lua\",\"url\":\"u\"}," +
                "{\"type\":\"blob\",\"sha\":\"5\",\"path\":\"addons/libs/sub/y.lua\",\"url\":\"u\"}," +
                "{\"type\":\"blob\",\"sha\":\"6\",\"path\":\"other/libs/z.lua\",\"url\":\"u\"}]}";

            manifest.Load(Stream(tree), archive);
            Assert.Equal(new[] { "Foo" }, manifest.Addons.Select(a => a.Name));
            Assert.True(manifest.Addons.Single().Installed);
            Assert.Equal(new[] { "addons/Foo/FOO.lua", "addons/libs/x.lua", "addons/libs/sub/y.lua" }, manifest.UpdatedFiles.Select(f => f.Path));

            // With unchanged hashes, the installed file is not listed again.
            manifest.Load(Stream(tree), archive);
            Assert.DoesNotContain("addons/Foo/FOO.lua", manifest.UpdatedFiles.Select(f => f.Path));

            manifest.Load(Stream(tree.Replace("\"sha\":\"1\"", "\"sha\":\"7\"")), archive);
            Assert.Contains("addons/Foo/FOO.lua", manifest.UpdatedFiles.Select(f => f.Path));

            // Truncated JSON leaves the add-ons from the last good load in place.
            manifest.Load(Stream("{\"tree\":"), archive);
            Assert.Equal(new[] { "Foo" }, manifest.Addons.Select(a => a.Name));
        }
    }
}
