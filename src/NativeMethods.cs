using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Launcher
{
    /// <summary>
    /// Every import and struct below is only valid for the platform it names: uname comes from libc
    /// and the rest from User32.
    /// </summary>
    [SecurityCritical]
    internal static class NativeMethods
    {
        /// <summary>
        /// Fills buf with a struct utsname; returns 0 on success.
        /// </summary>
        [DllImport("libc", EntryPoint = "uname")]
        internal static extern int uname(IntPtr buf);

        /// <summary>
        /// lpDisplayDevice.cb must hold the struct's marshaled size before the call. A false return
        /// means iDevNum is past the last device.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "EnumDisplayDevicesW", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool EnumDisplayDevices(string lpDevice, uint iDevNum, ref DISPLAY_DEVICE lpDisplayDevice, uint dwFlags);

        /// <summary>
        /// lpDevMode.dmSize must hold the struct's marshaled size before the call, or the call
        /// fails.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "EnumDisplaySettingsW", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool EnumDisplaySettings(string lpszDeviceName, uint iModeNum, ref DEVMODE lpDevMode);

        /// <summary>
        /// The field order and the SizeConst character counts must match the native layout, or
        /// every later field is read at the wrong offset.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct DISPLAY_DEVICE
        {
            public uint cb;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceString;
            public uint StateFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceKey;
        }

        /// <summary>
        /// DEVMODEW with the display side of its unions: dmPosition, dmDisplayOrientation and
        /// dmDisplayFixedOutput, then dmDisplayFlags.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct DEVMODE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmDeviceName;
            public ushort dmSpecVersion;
            public ushort dmDriverVersion;
            public ushort dmSize;
            public ushort dmDriverExtra;
            public uint dmFields;
            public int dmPositionX;
            public int dmPositionY;
            public uint dmDisplayOrientation;
            public uint dmDisplayFixedOutput;
            /// <summary>
            /// These fields lie after the union, so moving a field above them shifts all of them.
            /// </summary>
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmFormName;
            /// <summary>
            /// This is a 16-bit field, so the marshaler pads two bytes before dmBitsPerPel, as the
            /// native alignment does.
            /// </summary>
            public ushort dmLogPixels;
            public uint dmBitsPerPel;
            public uint dmPelsWidth;
            public uint dmPelsHeight;
            public uint dmDisplayFlags;
            public uint dmDisplayFrequency;
            public uint dmICMMethod;
            public uint dmICMIntent;
            public uint dmMediaType;
            public uint dmDitherType;
            public uint dmReserved1;
            public uint dmReserved2;
            public uint dmPanningWidth;
            public uint dmPanningHeight;
        }
    }
}
