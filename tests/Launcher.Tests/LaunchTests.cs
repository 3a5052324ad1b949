/*
 * Drives launches through the view model's LaunchCommand and through the built launcher run as a
 * separate process, and checks region detection from the PlayOnline registry keys. Each test
 * starts with Fixture.Reset and registers client installs with Fixture.Register. It then judges
 * each launch by the lines Fixture.PolLog reads back from pol.log in Core.LocalPath.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Launcher.ViewModels;
using Xunit;

namespace Launcher.Tests
{
    /// <summary>
    /// Launches through the stand-in pol.exe beside the tests, which appends its argument to
    /// pol.log there.
    /// </summary>
    public class LaunchTests
    {
        [Fact]
        public void LaunchCommandStartsTheClientOfTheProfilesRegionOrOfTheFirstInstalledForAuto()
        {
            Fixture.Reset();
            var core = new Core(new LauncherOptions(), null, null, null);
            var vm = new CoreViewModel(core);
            var failures = 0;
            // Counts LaunchFailed raisings so the test can show that the first launch fails once
            // and the later ones add none.
            core.LaunchFailed += (s, e) => failures++;
            Profile profile;
            Profile.TryCreateProfile("Europe", out profile);
            profile.Region = Region.EU;

            // No EU client is registered yet, so this launch fails: the event fires once, the
            // status stays Running and no pol.log is written.
            vm.LaunchCommand.Execute(profile);
            Assert.Equal(1, failures);
            Assert.Equal(ApplicationStatus.Running, core.Status);
            Assert.False(File.Exists(Path.Combine(Core.LocalPath, "pol.log")));

            Fixture.Register("PlayOnlineEU", Core.LocalPath);
            vm.LaunchCommand.Execute(profile);
            Assert.Equal(new[] { "Europe" }, Fixture.PolLog(1));
            // The first profile is the default one, with an empty name; with Auto it falls to the
            // first installed region, here EU, the only one, and logs an empty argument.
            vm.LaunchCommand.Execute(Profile.Profiles.First());
            Assert.Equal(new[] { "Europe", "" }, Fixture.PolLog(2));
            Assert.Equal(ApplicationStatus.Running, core.Status);
            Assert.Equal(1, failures);
        }

        [Fact]
        public void InstalledRegionsFollowTheThreePlayOnlineKeys()
        {
            Fixture.Reset();
            Assert.Empty(ClientInfo.InstalledRegions);
            Fixture.Register("PlayOnline", "/jp");
            Fixture.Register("PlayOnlineUS", "/us");
            Fixture.Register("PlayOnlineEU", "/eu");

            // The order follows the keys PlayOnline, PlayOnlineUS and PlayOnlineEU, which map to
            // JP, US and EU.
            Assert.Equal(new[] { Region.JP, Region.US, Region.EU }, ClientInfo.InstalledRegions.ToArray());
            Assert.Equal(new[] { "/jp", "/us", "/eu" }, ClientInfo.InstalledRegions.Select(ClientInfo.GetPlayOnlineInstallDirectory));

            // Removing the 0001 value under the US InstallFolder key is enough to drop US from the
            // list.
            using (var installfolder = Fixture.LocalMachine().CreateSubKey(@"SOFTWARE\PlayOnlineUS\InstallFolder"))
                installfolder.DeleteValue("0001");
            Assert.Equal(new[] { Region.JP, Region.EU }, ClientInfo.InstalledRegions.ToArray());
        }

        /// <summary>
        /// Runs the built launcher without a window, under Mono.
        /// </summary>
        private static int RunLauncher(string arguments)
        {
            var info = new ProcessStartInfo("mono", "Launcher.exe " + arguments)
            {
                UseShellExecute = false,
                WorkingDirectory = Core.LocalPath,
            };
            using (var process = Process.Start(info))
            {
                // Fails the test if the launcher runs longer than 60 seconds, so ExitCode is read
                // only after a real exit.
                Assert.True(process.WaitForExit(60000));
                return process.ExitCode;
            }
        }

        [Fact]
        public void HiddenStartLaunchesTheNamedProfileAndRefusesAnUnknownOne()
        {
            Fixture.Reset();
            Fixture.Register("PlayOnlineUS", Core.LocalPath);
            Profile profile;
            Profile.TryCreateProfile("My Profile", out profile);

            // An unknown profile name gives a nonzero exit code and never starts the client.
            Assert.NotEqual(0, RunLauncher("--profile=Nobody --hide --quit --skip"));
            Assert.False(File.Exists(Path.Combine(Core.LocalPath, "pol.log")));
            // The quotes keep the space inside one argument, so the profile name reaches the
            // launcher whole.
            Assert.Equal(0, RunLauncher("\"--profile=My Profile\" --hide --quit --skip"));
            Assert.Equal(new[] { "My Profile" }, Fixture.PolLog(1));
        }
    }
}
