/*
 * Converts between text, enum values, keyboard key codes and raw bytes for the rest of the
 * launcher. The two GetValue overloads parse a string or an XML element's text into the type of a
 * fallback value, returning that fallback whenever parsing fails or the input is missing. The two
 * Map overloads translate between WPF keys and the launcher's Key enum, naming keys whose scan
 * code is ambiguous and asking Windows for the scan code or virtual key otherwise. WriteStruct and
 * ReadStruct copy a marshaled struct to or from a memory-mapped view at a given offset.
 */
namespace Launcher.Extensions
{
    using System.Linq;

    /// <summary>
    /// Defines useful generic extensions on several types.
    /// </summary>
    internal static class ExtensionMethods
    {
        /// <summary>
        /// Gets a value associated with the specified string based on the type of the defaultvalue parameter.
        /// </summary>
        /// <param name="s">The input string to parse.</param>
        /// <param name="defaultvalue">The default value to return if parsing fails.</param>
        /// <returns>A value corresponding to the specified string.</returns>
        public static T GetValue<T>(this string s, T defaultvalue)
        {
            // Enum names are matched ignoring case, so for a member Red both "red" and "RED"
            // succeed, but a numeric string such as "1", a comma-separated flags list or null
            // matches no name and returns defaultvalue.
            if (typeof(T).IsEnum)
            {
                var values = typeof(T).GetEnumNames()
                    .Where(n => n.Equals(s, System.StringComparison.OrdinalIgnoreCase))
                    .Select(n => (T)System.Enum.Parse(typeof(T), n));

                if (!values.Any())
                {
                    return defaultvalue;
                }

                // If two names differ only by case, the one listed first by GetEnumNames wins.
                return values.First();
            }
            else if (typeof(T) == typeof(float))
            {
                float f;
                // NumberStyles.Any with the invariant culture reads '.' as the decimal point and
                // ',' as a group separator whatever the user's locale, so "1,000.5" gives 1000.5;
                // exponents, parentheses for negatives and surrounding spaces are also accepted.
                if (float.TryParse(s, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out f))
                {
                    // Boxing to object and unboxing to T is needed because the compiler cannot
                    // convert float to an open T; this branch guarantees T is float, so the unbox
                    // cannot fail.
                    return (T)(object)f;
                }

                return defaultvalue;
            }
            else if (typeof(T) == typeof(double))
            {
                double d;
                // Same parsing rules and boxing pattern as the float branch.
                if (double.TryParse(s, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out d))
                {
                    return (T)(object)d;
                }

                return defaultvalue;
            }
            else if (typeof(T) == typeof(decimal))
            {
                decimal m;
                if (decimal.TryParse(s, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out m))
                {
                    return (T)(object)m;
                }

                return defaultvalue;
            }
            else if (typeof(T) == typeof(string))
            {
                // A null string returns defaultvalue, but an empty string is returned as it is
                // rather than replaced.
                return s == null ? defaultvalue : (T)(object)s;
            }
            else
            {
                // Any other type is parsed through its own TryParse(string, out T) found by
                // reflection, such as int, bool or Guid; those methods use their own default style
                // and culture, not the invariant culture above. Types without that exact
                // signature, including nullable types such as int?, always get defaultvalue.
                var method = typeof(T).GetMethod("TryParse", new System.Type[] { typeof(string), typeof(T).MakeByRefType() });
                if (method != null)
                {
                    // Invoke writes the out argument back into parameters[1], which is why the
                    // result is read from the array after the call.
                    var parameters = new object[] { s, default(T) };
                    if ((bool)method.Invoke(null, parameters))
                    {
                        return (T)parameters[1];
                    }
                }
            }

            return defaultvalue;
        }

        /// <summary>
        /// Gets the value of the XElement based on the type of the defaultvalue parameter.
        /// </summary>
        /// <param name="e">The XElement that contains a string value.</param>
        /// <param name="defaultvalue">The default value to return if parsing fails.</param>
        /// <returns>The value of the XElement.</returns>
        public static T GetValue<T>(this System.Xml.Linq.XElement e, T defaultvalue)
        {
            // The explicit conversion gives null for a null element and the element's text
            // otherwise, so a missing element returns defaultvalue in the enum, number and string
            // branches.
            var s = (string)e;

            return s.GetValue(defaultvalue);
        }

        /// <summary>
        /// Returns the Name of an InternalNameAttribute on the enum member, else the value's
        /// ToString text. A combined flags value ("A, B") or an undefined number ("5") matches no
        /// member by that name and is returned as that text unchanged.
        /// </summary>
        internal static string DisplayName<T>(this T value) where T : struct
        {
            var text = value.ToString();

            var members = typeof(T).GetMember(text);
            if (members.Length > 0)
            {
                var attributes = members[0].GetCustomAttributes(typeof(InternalNameAttribute), false);
                if (attributes.Length > 0)
                {
                    text = ((InternalNameAttribute)attributes[0]).Name;
                }
            }

            return text;
        }

        /// <summary>
        /// Keys listed in the switch are mapped by name; the rest go through the Windows
        /// virtual-key to scan-code mapping, whose result is cast straight to Key, so that path
        /// works only where a Key value equals the scan code.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Cannot be simplified any further.")]
        internal static Key Map(this System.Windows.Input.Key value)
        {
            // These keys are named because their scan code without the extended prefix is shared
            // with another key: right Ctrl and left Ctrl both give 0x1D, and Insert gives 0x52
            // like numpad 0.
            switch (value)
            {
                case System.Windows.Input.Key.Insert:
                    return Key.Insert;

                case System.Windows.Input.Key.Delete:
                    return Key.Delete;

                case System.Windows.Input.Key.Home:
                    return Key.Home;

                case System.Windows.Input.Key.End:
                    return Key.End;

                case System.Windows.Input.Key.Prior:
                    return Key.PageUp;

                case System.Windows.Input.Key.Next:
                    return Key.PageDown;

                case System.Windows.Input.Key.Up:
                    return Key.Up;

                case System.Windows.Input.Key.Down:
                    return Key.Down;

                case System.Windows.Input.Key.Left:
                    return Key.Left;

                case System.Windows.Input.Key.Right:
                    return Key.Right;

                case System.Windows.Input.Key.RightCtrl:
                    return Key.RightControl;

                case System.Windows.Input.Key.RightAlt:
                    return Key.RightAlt;

                case System.Windows.Input.Key.LWin:
                    return Key.LeftWindows;

                case System.Windows.Input.Key.RWin:
                    return Key.RightWindows;

                case System.Windows.Input.Key.Apps:
                    return Key.AppMenu;

                case System.Windows.Input.Key.Sleep:
                    return Key.Sleep;

                case System.Windows.Input.Key.BrowserBack:
                    return Key.WebBack;

                case System.Windows.Input.Key.BrowserForward:
                    return Key.WebForward;

                case System.Windows.Input.Key.BrowserStop:
                    return Key.WebStop;

                case System.Windows.Input.Key.BrowserRefresh:
                    return Key.WebRefresh;

                case System.Windows.Input.Key.BrowserHome:
                    return Key.WebHome;

                case System.Windows.Input.Key.BrowserSearch:
                    return Key.WebSearch;

                case System.Windows.Input.Key.BrowserFavorites:
                    return Key.WebBookmarks;

                case System.Windows.Input.Key.VolumeUp:
                    return Key.VolumeUp;

                case System.Windows.Input.Key.VolumeDown:
                    return Key.VolumeDown;

                case System.Windows.Input.Key.VolumeMute:
                    return Key.Mute;

                case System.Windows.Input.Key.MediaNextTrack:
                    return Key.NextTrack;

                case System.Windows.Input.Key.MediaPreviousTrack:
                    return Key.PreviousTrack;

                case System.Windows.Input.Key.MediaPlayPause:
                    return Key.PlayPause;

                case System.Windows.Input.Key.MediaStop:
                    return Key.Stop;

                case System.Windows.Input.Key.LaunchMail:
                    return Key.Mail;

                case System.Windows.Input.Key.LaunchApplication1:
                    return Key.Computer;

                case System.Windows.Input.Key.LaunchApplication2:
                    return Key.Calculator;

                case System.Windows.Input.Key.SelectMedia:
                    return Key.MediaSelect;

                case System.Windows.Input.Key.KanaMode:
                    return Key.Kana;

                case System.Windows.Input.Key.HanjaMode:
                    return Key.Kanji;

                case System.Windows.Input.Key.ImeConvert:
                    return Key.Convert;

                case System.Windows.Input.Key.ImeNonConvert:
                    return Key.NoConvert;

                case System.Windows.Input.Key.Divide:
                    return Key.NumPadDivide;

                case System.Windows.Input.Key.Snapshot:
                    return Key.PrintScreen;
            }

            // For example the letter A has virtual key 0x41 and scan code 0x1E, which is returned
            // as (Key)0x1E when Key defines that value; a scan code with no defined Key value
            // returns Key.None.
            var scanCode = NativeMethods.MapVirtualKeyEx((uint)System.Windows.Input.KeyInterop.VirtualKeyFromKey(value), NativeMethods.MAPVK_VK_TO_VSC, System.IntPtr.Zero);
            if (!System.Enum.IsDefined(typeof(Key), (Key)scanCode))
            {
                return Key.None;
            }

            return (Key)scanCode;
        }

        /// <summary>
        /// Named cases come first; any other Key value is itself treated as a scan code and
        /// converted with MAPVK_VSC_TO_VK_EX, which returns side-specific virtual keys such as left
        /// Shift rather than the generic Shift.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Cannot be simplified any further.")]
        internal static System.Windows.Input.Key Map(this Key value)
        {
            switch (value)
            {
                // Numpad scan codes convert back to the navigation virtual key on the same
                // physical key, e.g. 0x52 gives Insert rather than NumPad0, so the numpad cases
                // are listed by name.
                case Key.NumPad0:
                    return System.Windows.Input.Key.NumPad0;

                case Key.NumPad1:
                    return System.Windows.Input.Key.NumPad1;

                case Key.NumPad2:
                    return System.Windows.Input.Key.NumPad2;

                case Key.NumPad3:
                    return System.Windows.Input.Key.NumPad3;

                case Key.NumPad4:
                    return System.Windows.Input.Key.NumPad4;

                case Key.NumPad5:
                    return System.Windows.Input.Key.NumPad5;

                case Key.NumPad6:
                    return System.Windows.Input.Key.NumPad6;

                case Key.NumPad7:
                    return System.Windows.Input.Key.NumPad7;

                case Key.NumPad8:
                    return System.Windows.Input.Key.NumPad8;

                case Key.NumPad9:
                    return System.Windows.Input.Key.NumPad9;

                case Key.NumPadPeriod:
                    return System.Windows.Input.Key.Decimal;

                case Key.Insert:
                    return System.Windows.Input.Key.Insert;

                case Key.Delete:
                    return System.Windows.Input.Key.Delete;

                case Key.Home:
                    return System.Windows.Input.Key.Home;

                case Key.End:
                    return System.Windows.Input.Key.End;

                case Key.PageUp:
                    return System.Windows.Input.Key.Prior;

                case Key.PageDown:
                    return System.Windows.Input.Key.Next;

                case Key.Up:
                    return System.Windows.Input.Key.Up;

                case Key.Down:
                    return System.Windows.Input.Key.Down;

                case Key.Left:
                    return System.Windows.Input.Key.Left;

                case Key.Right:
                    return System.Windows.Input.Key.Right;

                case Key.RightControl:
                    return System.Windows.Input.Key.RightCtrl;

                case Key.RightAlt:
                    return System.Windows.Input.Key.RightAlt;

                case Key.LeftWindows:
                    return System.Windows.Input.Key.LWin;

                case Key.RightWindows:
                    return System.Windows.Input.Key.RWin;

                case Key.AppMenu:
                    return System.Windows.Input.Key.Apps;

                case Key.NumPadDivide:
                    return System.Windows.Input.Key.Divide;

                case Key.PrintScreen:
                    return System.Windows.Input.Key.Snapshot;

                case Key.Sleep:
                    return System.Windows.Input.Key.Sleep;

                case Key.WebBack:
                    return System.Windows.Input.Key.BrowserBack;

                case Key.WebForward:
                    return System.Windows.Input.Key.BrowserForward;

                case Key.WebStop:
                    return System.Windows.Input.Key.BrowserStop;

                case Key.WebRefresh:
                    return System.Windows.Input.Key.BrowserRefresh;

                case Key.WebHome:
                    return System.Windows.Input.Key.BrowserHome;

                case Key.WebSearch:
                    return System.Windows.Input.Key.BrowserSearch;

                case Key.WebBookmarks:
                    return System.Windows.Input.Key.BrowserFavorites;

                case Key.VolumeUp:
                    return System.Windows.Input.Key.VolumeUp;

                case Key.VolumeDown:
                    return System.Windows.Input.Key.VolumeDown;

                case Key.Mute:
                    return System.Windows.Input.Key.VolumeMute;

                case Key.NextTrack:
                    return System.Windows.Input.Key.MediaNextTrack;

                case Key.PreviousTrack:
                    return System.Windows.Input.Key.MediaPreviousTrack;

                case Key.PlayPause:
                    return System.Windows.Input.Key.MediaPlayPause;

                case Key.Stop:
                    return System.Windows.Input.Key.MediaStop;

                case Key.Mail:
                    return System.Windows.Input.Key.LaunchMail;

                case Key.Computer:
                    return System.Windows.Input.Key.LaunchApplication1;

                case Key.Calculator:
                    return System.Windows.Input.Key.LaunchApplication2;

                case Key.MediaSelect:
                    return System.Windows.Input.Key.SelectMedia;

                case Key.Kana:
                    return System.Windows.Input.Key.KanaMode;

                case Key.Kanji:
                    return System.Windows.Input.Key.HanjaMode;

                case Key.Convert:
                    return System.Windows.Input.Key.ImeConvert;

                case Key.NoConvert:
                    return System.Windows.Input.Key.ImeNonConvert;
            }

            // A scan code with no virtual key yields 0, which KeyInterop turns into Key.None.
            return System.Windows.Input.KeyInterop.KeyFromVirtualKey((int)NativeMethods.MapVirtualKeyEx((uint)value, NativeMethods.MAPVK_VSC_TO_VK_EX, System.IntPtr.Zero));
        }

        /// <summary>
        /// Marshal.SizeOf gives the unmanaged size of T, which follows its marshaling layout and
        /// can differ from its managed size; that many bytes are written at offset, and WriteArray
        /// throws if they run past the view's end.
        /// </summary>
        internal static void WriteStruct<T>(this System.IO.MemoryMappedFiles.MemoryMappedViewAccessor view, long offset, T data)
        {
            var size = System.Runtime.InteropServices.Marshal.SizeOf(typeof(T));
            var bytes = new byte[size];
            var ptr = System.IntPtr.Zero;
            try
            {
                ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
                // fDeleteOld is false because the buffer was just allocated and holds no earlier
                // structure whose fields would need freeing.
                System.Runtime.InteropServices.Marshal.StructureToPtr(data, ptr, false);
                System.Runtime.InteropServices.Marshal.Copy(ptr, bytes, 0, size);
            }
            finally
            {
                // ptr stays zero if AllocHGlobal throws, so only a real allocation is freed; the
                // managed copy in bytes outlives the buffer and is what gets written.
                if (ptr != System.IntPtr.Zero)
                {
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
                }
            }

            view.WriteArray(offset, bytes, 0, size);
        }

        /// <summary>
        /// Reverses WriteStruct: reads the marshaled size of T at offset and rebuilds the struct,
        /// so a value round-trips only when both sides use the same T and offset. If any step
        /// throws, data is not assigned and the exception reaches the caller.
        /// </summary>
        internal static void ReadStruct<T>(this System.IO.MemoryMappedFiles.MemoryMappedViewAccessor view, long offset, out T data)
        {
            var size = System.Runtime.InteropServices.Marshal.SizeOf(typeof(T));
            var bytes = new byte[size];
            view.ReadArray(offset, bytes, 0, size);
            var ptr = System.IntPtr.Zero;
            try
            {
                ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
                System.Runtime.InteropServices.Marshal.Copy(bytes, 0, ptr, size);
                data = (T)System.Runtime.InteropServices.Marshal.PtrToStructure(ptr, typeof(T));
            }
            finally
            {
                if (ptr != System.IntPtr.Zero)
                {
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
                }
            }
        }
    }
}
