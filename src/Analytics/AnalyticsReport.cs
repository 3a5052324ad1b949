/*
 * Builds one analytics hit as key/value pairs and posts it, form-encoded, to the analytics collect
 * endpoint unless the current user has opted out in the registry. The constructor seeds the fields
 * shared by every hit, callers add more through Add, and Send posts them. The client id is an HMAC
 * of the machine GUID, computed once per process, so the GUID itself is not sent.
 */
namespace Launcher.Analytics
{
    using System.Collections.Generic;
    using System.Linq;

    internal class AnalyticsReport
    {
        private const string trackingid = "UA-00000000-0";

        private static readonly System.Version version = typeof(AnalyticsReport).Assembly.GetName().Version;

        /// <summary>
        /// Shared by every report in the process; see GetClientId for when it changes between runs.
        /// </summary>
        private static readonly string clientid = GetClientId();

        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>
        /// Keys are added with Dictionary.Add, so a later Add of tid, aid, cid, t, an or av throws
        /// ArgumentException.
        /// </summary>
        public AnalyticsReport(string type)
        {
            this.Add("tid", trackingid);
            // Null here is sent as an empty value, aid=.
            this.Add("aid", null);
            this.Add("cid", clientid);
            this.Add("t", type);
            this.Add("an", "Launcher");
            this.Add("av", version);
        }

        public void Add(string key, object value)
        {
            // Booleans are stored as 1 or 0, so Add("x", true) is sent as x=1; other values, null
            // included, are kept as given.
            var v = value as bool?;
            this.values.Add(key, !v.HasValue ? value : (v.Value ? 1 : 0));
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822", Justification = "Method only functions in Release mode.")]
        public void Send()
        {
            var optOut = false;
            // Any nonzero integer in AnalyticsOptOut, read from the 32-bit view of the current
            // user's hive, opts out; a missing key or value, or non-numeric text, leaves reporting
            // on.
            using (var localKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry32))
            using (var subKey = localKey.OpenSubKey(@"Software\Rennetia"))
            {
                if (subKey != null)
                {
                    var setting = subKey.GetValue("AnalyticsOptOut");
                    int value;

                    if (setting != null && int.TryParse(setting.ToString(), out value))
                    {
                        optOut = value != 0;
                    }
                }
            }

            if (!optOut)
            {
                try
                {
                    var request = System.Net.WebRequest.Create("https://ssl.google-analytics.com/collect") as System.Net.HttpWebRequest;
                    if (request != null)
                    {
                        request.Proxy = null;

                        request.UserAgent = ClientInfo.UserAgent;
                        request.Method = "POST";
                        request.Timeout = 15000;
                        request.ReadWriteTimeout = 45000;
                        System.IO.Stream requestStream = null;
                        try
                        {
                            requestStream = request.GetRequestStream();
                            using (var s = new System.IO.StreamWriter(requestStream))
                            {
                                // The StreamWriter now owns the stream, so clearing the local
                                // leaves the finally block to dispose it only if the StreamWriter
                                // constructor threw.
                                requestStream = null;
                                // Each entry follows as &key=value, both sides percent-encoded, in
                                // the dictionary's enumeration order.
                                s.Write("v=1");
                                foreach (var pair in this.values)
                                {
                                    var key = pair.Key;
                                    var value = (pair.Value ?? string.Empty).ToString();

                                    s.Write('&');
                                    s.Write(System.Uri.EscapeDataString(key));
                                    s.Write('=');
                                    s.Write(System.Uri.EscapeDataString(value));
                                }
                            }
                        }
                        finally
                        {
                            if (requestStream != null)
                            {
                                requestStream.Dispose();
                            }
                        }

                        // Only WebException is swallowed below, so any other failure reaches the
                        // caller.
                        request.GetResponse().GetResponseStream().Dispose();
                    }
                }
                catch (System.Net.WebException)
                {
                    // In case we're offline or the analytics service is unavailable, it shouldn't break the whole Launcher.
                }
            }
        }

        private static string GetClientId()
        {
            var guid = default(System.Guid);
            using (var localKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64))
            using (var subKey = localKey.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
            {
                // A missing or unparseable machine GUID is replaced by a random one, so that
                // process gets a client id unlike any other run.
                if (subKey == null || !System.Guid.TryParse(subKey.GetValue("MachineGuid") as string ?? string.Empty, out guid))
                {
                    guid = System.Guid.NewGuid();
                }
            }

            // The 32-byte hash becomes 64 uppercase hex characters, a byte 0x0A giving "0A".
            using (var h = new System.Security.Cryptography.HMACSHA256(guid.ToByteArray()))
            {
                return new string(
                    h.ComputeHash(System.Text.Encoding.ASCII.GetBytes("CLIENT_ID_SALT_PLACEHOLDER"))
                    .SelectMany(x => x.ToString("X2", System.Globalization.CultureInfo.InvariantCulture).ToCharArray())
                    .ToArray());
            }
        }
    }
}
