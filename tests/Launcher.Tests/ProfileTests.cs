/*
 * Checks how profiles are created, numbered, deleted and persisted to settings.xml in
 * Core.LocalPath, and how the GetValue extension turns strings into typed values. Changes are made
 * through CoreViewModel commands or ProfileViewModel properties. Profile.Load then rereads the
 * file, so each assertion sees only what was stored. Two tests switch the thread to de-DE, whose
 * decimal comma would break culture-dependent number handling, and restore the old culture in
 * finally.
 */
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Launcher.Extensions;
using Launcher.ViewModels;
using Microsoft.Win32;
using Xunit;

namespace Launcher.Tests
{
    public class ProfileTests
    {
        /// <summary>
        /// Resets the fixture and builds a view model with Skip set, for the tests that need its
        /// commands.
        /// </summary>
        private static CoreViewModel CreateViewModel()
        {
            Fixture.Reset();
            return new CoreViewModel(new Core(new LauncherOptions { Skip = true }, null, null, null));
        }

        [Fact]
        public void CreateProfileNumbersNewProfilesAndImportsTheClientResolution()
        {
            var vm = CreateViewModel();
            Fixture.Register("PlayOnlineUS", Core.LocalPath);
            // Width and height are stored as DWORD values 0001 and 0002 under the US client's
            // FinalFantasyXI key, and new profiles take them as their resolution.
            using (var settings = Fixture.LocalMachine().CreateSubKey(@"SOFTWARE\PlayOnlineUS\SquareEnix\FinalFantasyXI"))
            {
                settings.SetValue("0001", 1280, RegistryValueKind.DWord);
                settings.SetValue("0002", 720, RegistryValueKind.DWord);
            }

            vm.CreateProfileCommand.Execute(null);
            vm.CreateProfileCommand.Execute(null);

            // The default profile has an empty name, and new ones are numbered from 1.
            Assert.Equal(new[] { "", "New Profile 1", "New Profile 2" }, CoreViewModel.Profiles.Select(p => p.Name));
            Assert.Equal("New Profile 2", vm.CurrentEditProfile.Name);
            Assert.Equal(1280, vm.CurrentEditProfile.Width);
            Assert.Equal(720, vm.CurrentEditProfile.Height);
            // Reloading still finds three profiles, so both creations were saved.
            Profile.Load();
            Assert.Equal(3, CoreViewModel.Profiles.Count());
        }

        [Fact]
        public void SettingsAreReadBackFromSettingsXmlInAnyCulture()
        {
            CreateViewModel();
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Profile profile;
                Assert.True(Profile.TryCreateProfile("Tester", out profile));
                // A second profile with the same name is refused.
                Assert.False(Profile.TryCreateProfile("Tester", out profile));
                var edit = new ProfileViewModel(Profile.Profiles.Last());
                edit.SuperSampling = true;
                edit.DebugLog = true;
                edit.IpcLog = true;
                edit.UIScale = 1.5;
                // This value comes back as 2 after the reload.
                edit.MipMapLevel = 2.7;
                Profile.Profiles.Last().Region = Region.EU;

                Profile.Load();
                var read = new ProfileViewModel(Profile.Profiles.Single(p => p.Name == "Tester"));
                Assert.True(read.SuperSampling);
                // Only the two logs switched on are set after the reload; Error and Input stay
                // off.
                Assert.True(read.DebugLog && read.IpcLog && !read.ErrorLog && !read.InputLog);
                Assert.Equal(1.5, read.UIScale);
                Assert.Equal(2, read.MipMapLevel);
                Assert.Equal(Region.EU, read.Model.Region);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void DeleteProfileRemovesAProfileButNeverTheDefault()
        {
            var vm = CreateViewModel();
            Profile profile;
            Profile.TryCreateProfile("Doomed", out profile);

            // The first profile, the default one, cannot be deleted.
            Assert.False(vm.DeleteProfileCommand.CanExecute(Profile.Profiles.First()));
            Assert.True(vm.DeleteProfileCommand.CanExecute(profile));
            vm.DeleteProfileCommand.Execute(profile);

            Profile.Load();
            Assert.Equal(new[] { "" }, Profile.Profiles.Select(p => p.Name));
        }

        [Fact]
        public void MissingOrMalformedSettingsGiveTheDefaultProfileAlone()
        {
            Fixture.Reset();
            // The XML is truncated, and Load falls back to the default profile alone instead of
            // failing.
            System.IO.File.WriteAllText(System.IO.Path.Combine(Core.LocalPath, "settings.xml"), "<settings><profile name=");
            Profile.Load();
            Assert.Equal(new[] { "" }, Profile.Profiles.Select(p => p.Name));
        }

        [Fact]
        public void GetValueParsesEnumsByNameFloatsInvariantlyAndOtherTypesByTryParse()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(Region.EU, "eU".GetValue(Region.Auto));
                // Numeric text is not taken as an enum value, so the default comes back; a flag
                // list such as Debug, Error also yields the default.
                Assert.Equal(Region.Auto, "2".GetValue(Region.Auto));
                Assert.Equal(Logs.None, "Debug, Error".GetValue(Logs.None));
                // The number is parsed with the invariant culture, so the dot works even under
                // de-DE.
                Assert.Equal(1.5f, "1.5".GetValue(0f));
                Assert.Equal(2f, "abc".GetValue(2f));
                Assert.Equal(42, "42".GetValue(0));
                Assert.True("True".GetValue(false));
                // Text that cannot be parsed returns the given default.
                Assert.Equal(7, "x".GetValue(7));
                // An empty string stays empty for a string target, while a null element gives the
                // default.
                Assert.Equal("", "".GetValue("default"));
                Assert.Equal("default", ((XElement)null).GetValue("default"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
