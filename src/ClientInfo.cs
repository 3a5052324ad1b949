/*
 * Gathers facts about the local machine from the 32-bit registry view and from the operating
 * system. It reports which Region values have an install folder, whether a steam class key and any
 * listed app id are registered, and a browser-style user agent string. The user agent is built
 * once, when the class is first used. The other properties query the registry again on every
 * access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace Launcher {
    static class ClientInfo {
        private const PlatformID MonoUnix = (PlatformID)128;

        /// <summary>
        /// Checked in this order, and SteamAppId returns the first one that has a registry entry.
        /// </summary>
        private static readonly string[] steamappids = new string[] {
            "23360",
            "23390",
            "39250",
            "39260",
        };

        private static readonly string useragent = GetUserAgent();

        public static string UserAgent {
            get { return useragent; }
        }

        /// <summary>
        /// Every Region value whose install directory lookup returns non-null, as a fresh read-only
        /// list on each read.
        /// </summary>
        public static IEnumerable<Region> InstalledRegions {
            get {
                return Enum.GetValues(typeof(Region))
                    .Cast<Region>()
                    .Where(r => GetPlayOnlineInstallDirectory(r) != null)
                    .ToList()
                    .AsReadOnly();
            }
        }

        public static bool IsSteamInstalled {
            get {
                using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry32)) {
                    using (RegistryKey subkey = key.OpenSubKey(@"steam")) {
                        return subkey != null;
                    }
                }
            }
        }

        public static string SteamAppId {
            get {
                using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)) {
                    foreach (string appid in steamappids) {
                        using (RegistryKey subkey = key.OpenSubKey(@"SOFTWARE\Valve\Steam\Apps\" + appid)) {
                            if (subkey != null) {
                                return appid;
                            }
                        }
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Returns the string in value 1000 of the region's InstallFolder subkey, but only when
        /// that subkey also holds value 0001 or 0015. Otherwise it returns null, including when the
        /// region key is absent.
        /// </summary>
        public static string GetPlayOnlineInstallDirectory(Region region) {
            using (RegistryKey key = GetPlayOnlineRegistryKey(region)) {
                if (key != null) {
                    using (RegistryKey subkey = key.OpenSubKey(@"InstallFolder")) {
                        if (subkey != null && (subkey.GetValue("0001") != null || subkey.GetValue("0015") != null)) {
                            return (string)subkey.GetValue("1000");
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns an open key that the caller owns and must dispose, or null when the key doesn't
        /// exist. The finally block disposes the key only if an exception occurs before it is
        /// handed back, because key is cleared just before the return.
        /// </summary>
        public static RegistryKey GetPlayOnlineRegistryKey(Region region) {
            using (RegistryKey localmachinekey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)) {
                RegistryKey key = null;
                try {
                    // The Japanese client uses the bare key name; the US and European clients append
                    // their enum member name.
                    string path = string.Format(System.Globalization.CultureInfo.InvariantCulture, @"SOFTWARE\PlayOnline{0}", region == Region.JP ? string.Empty : region.ToString());
                    key = localmachinekey.OpenSubKey(path);
                    RegistryKey result = key;
                    key = null; // prevent disposing the result
                    return result;
                } finally {
                    if (key != null) {
                        key.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Builds a string of the form product/major.minor (platform details). Example: version 1.4
        /// in a 64-bit process on 64-bit Windows NT 10.0 yields .../1.4 (Windows NT 10.0; Win64;
        /// x64). A 32-bit process there gets ; WOW64 instead, and an unrecognized platform leaves
        /// empty parentheses.
        /// </summary>
        private static string GetUserAgent() {
            StringBuilder sb = new StringBuilder();
            Version version = typeof(ClientInfo).Assembly.GetName().Version;
            sb.Append(@"Rennetia/").Append(version.Major).Append('.').Append(version.Minor);
            sb.Append(" (");
            OperatingSystem os = Environment.OSVersion;
            switch (os.Platform) {
                case PlatformID.Win32Windows:
                    // For the 9x family the minor version alone picks the name, and other minors
                    // fall back to the numeric form.
                    switch (os.Version.Minor) {
                        case 0:
                            sb.Append(@"Windows 95");
                            break;

                        case 10:
                            sb.Append(@"Windows 98");
                            break;

                        case 90:
                            sb.Append(@"Windows 98; Win 9x 4.90");
                            break;

                        default:
                            sb.Append("Win 9x ");
                            sb.Append(os.Version.Major).Append('.').Append(os.Version.Minor);
                            break;
                    }
                    break;

                case PlatformID.Win32NT:
                    sb.Append(@"Windows NT ");
                    sb.Append(os.Version.Major).Append('.').Append(os.Version.Minor);
                    if (Environment.Is64BitOperatingSystem) {
                        sb.Append(Environment.Is64BitProcess ? @"; Win64; x64" : @"; WOW64");
                    }
                    break;

                case PlatformID.Unix:
                case PlatformID.MacOSX:
                case MonoUnix:
                    // If GetOsName returns null, Append adds nothing and only the architecture
                    // suffix remains.
                    string osname = GetOsName();
                    if (osname == "Darwin") {
                        sb.Append(@"Macintosh; Intel Mac OS X ");
                        sb.Append(os.Version.Major).Append('.').Append(os.Version.Minor);
                    } else {
                        sb.Append(osname).Append(Environment.Is64BitOperatingSystem ? @"; x86_64" : @"; i686");
                    }
                    break;

                default:
                    break;
            }

            sb.Append(')');
            return sb.ToString();
        }

        /// <summary>
        /// Calls POSIX uname into an oversized unmanaged buffer and reads the first field, the
        /// system name, as a NUL-terminated string. Returns null if the call fails, and the buffer
        /// is freed in all cases.
        /// </summary>
        private static string GetOsName() {
            IntPtr buf = IntPtr.Zero;
            try {
                const int utsname_size = 8192; // large enough for any struct utsname
                buf = Marshal.AllocHGlobal(utsname_size);
                if (NativeMethods.uname(buf) == 0) {
                    return Marshal.PtrToStringAnsi(buf);
                }
            } finally {
                if (buf != IntPtr.Zero) {
                    Marshal.FreeHGlobal(buf);
                }
            }

            return null;
        }
    }
}
