using System;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using Microsoft.Win32;
using Xunit;

// The tests share the launcher directory, the registry and the static state of Profile and the
// manifests, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Launcher.Tests
{
    internal static class Fixture
    {
        public static readonly string[] PlayOnlineKeys = { "PlayOnline", "PlayOnlineUS", "PlayOnlineEU" };

        /// <summary>
        /// Clears what earlier tests left in the launcher directory and the registry, opts out of
        /// analytics and loads the profiles anew.
        /// </summary>
        public static void Reset()
        {
            foreach (var folder in new[] { "plugins", "addons" })
                if (Directory.Exists(Path.Combine(Core.LocalPath, folder)))
                    Directory.Delete(Path.Combine(Core.LocalPath, folder), true);
            foreach (var file in new[] { "settings.xml", "addons.zip", "addons.xml", "pol.log" })
                File.Delete(Path.Combine(Core.LocalPath, file));
            using (var software = LocalMachine().CreateSubKey("SOFTWARE"))
                foreach (var key in PlayOnlineKeys)
                    software.DeleteSubKeyTree(key, false);
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Rennetia"))
                key.SetValue("AnalyticsOptOut", 1);
            Profile.Load();
        }

        /// <summary>
        /// Registers the folder as a client's install folder under the PlayOnline key named.
        /// </summary>
        public static void Register(string key, string folder)
        {
            using (var installfolder = LocalMachine().CreateSubKey(@"SOFTWARE\" + key + @"\InstallFolder"))
            {
                installfolder.SetValue("0001", folder);
                installfolder.SetValue("1000", folder);
            }
        }

        public static RegistryKey LocalMachine()
        {
            return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
        }

        /// <summary>
        /// Keeps this thread's dispatcher running, so that view models get the events raised on
        /// the task queue, until the condition holds.
        /// </summary>
        public static void Wait(Func<bool> condition)
        {
            var dispatcher = Dispatcher.CurrentDispatcher;
            var frame = new DispatcherFrame();
            ThreadPool.QueueUserWorkItem(o =>
            {
                SpinWait.SpinUntil(condition, 30000);
                dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => frame.Continue = false));
            });
            Dispatcher.PushFrame(frame);
            Assert.True(condition());
        }

        /// <summary>
        /// The lines that the stand-in pol.exe has written, once it has written count of them.
        /// </summary>
        public static string[] PolLog(int count)
        {
            var path = Path.Combine(Core.LocalPath, "pol.log");
            SpinWait.SpinUntil(() => File.Exists(path) && File.ReadAllLines(path).Length >= count, 10000);
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }
    }
}
