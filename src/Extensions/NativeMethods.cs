/*
 * Declares the User32 import that maps keys between scan codes and virtual keys, with its map-type
 * constants.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Launcher.Extensions
{
    [SecurityCritical]
    internal static class NativeMethods
    {
        [DllImport("User32.dll", EntryPoint = "MapVirtualKeyEx")]
        internal static extern uint MapVirtualKeyEx(uint uCode, uint uMapType, IntPtr dwhkl);

        /// <summary>
        /// Scan code to virtual key, telling left and right keys apart.
        /// </summary>
        internal const uint MAPVK_VSC_TO_VK_EX = 3;
        internal const uint MAPVK_VK_TO_VSC = 0;
    }
}
