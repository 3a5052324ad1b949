/*
 * Declares Desktop Window Manager imports for checking composition, setting window attributes and
 * extending the frame into the client area.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Launcher.Views
{
    [SecurityCritical]
    internal static class NativeMethods
    {
        /// <summary>
        /// Returns an HRESULT; the enabled state comes back through the out parameter.
        /// </summary>
        [DllImport("Dwmapi.dll", EntryPoint = "DwmIsCompositionEnabled")]
        internal static extern int DwmIsCompositionEnabled
        (
            [MarshalAs(UnmanagedType.Bool)] out Boolean pfEnabled
        );

        [DllImport("Dwmapi.dll", EntryPoint = "DwmSetWindowAttribute")]
        internal static extern int DwmSetWindowAttribute
        (
            IntPtr hwnd,
            UInt32 dwAttribute,
            [In] ref UInt32 pvAttribute,
            UInt32 cbAttribute
        );

        [DllImport("Dwmapi.dll", EntryPoint = "DwmExtendFrameIntoClientArea")]
        internal static extern int DwmExtendFrameIntoClientArea
        (
            IntPtr hwnd,
            [In]
            ref MARGINS pMarInset
        );

        /// <summary>
        /// Fields follow the native layout order: left, right, top, bottom.
        /// </summary>
        internal struct MARGINS
        {
            public Int32 cxLeftWidth;
            public Int32 cxRightWidth;
            public Int32 cyTopHeight;
            public Int32 cyBottomHeight;
        }

        /// <summary>
        /// Non-client rendering policy attribute, passed as dwAttribute with a four-byte value.
        /// </summary>
        internal const UInt32 DWMWA_NCRENDERING_POLICY = 2;
    }
}
