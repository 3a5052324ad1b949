/*
 * Lists the active, non-mirroring display adapters through Win32 EnumDisplayDevices and reports
 * each one's current and supported modes through EnumDisplaySettings. GetDisplays builds Display
 * objects that remember the adapter's device name. GetCurrentDisplayMode and GetDisplayModes pass
 * that name back to query the settings.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;

namespace Launcher {
    internal class Display {
        private const uint DisplayDeviceActive = 0x1;
        private const uint DisplayDevicePrimaryDevice = 0x4;
        private const uint DisplayDeviceMirroringDriver = 0x8;

        /// <summary>
        /// An immutable triple of width, height and bits per pixel.
        /// </summary>
        public struct Mode {
            public Mode(int width, int height, int colordepth)
                : this() {
                this.Width = width;
                this.Height = height;
                this.ColorDepth = colordepth;
            }

            public int Width { get; private set; }
            public int Height { get; private set; }
            public int ColorDepth { get; private set; }
        }

        /// <summary>
        /// Lazily enumerates adapters by index until the call fails. The second EnumDisplayDevices
        /// call, given the adapter's device name, asks for its first attached monitor and supplies
        /// Name. If that call fails, Name stays null.
        /// </summary>
        public static IEnumerable<Display> GetDisplays() {
            NativeMethods.DISPLAY_DEVICE displaydevice = new NativeMethods.DISPLAY_DEVICE {
                cb = (uint)Marshal.SizeOf(typeof(NativeMethods.DISPLAY_DEVICE))
            };

            uint i = 0;
            while (NativeMethods.EnumDisplayDevices(null, i++, ref displaydevice, 0)) {
                if ((displaydevice.StateFlags & DisplayDeviceActive) != 0 && (displaydevice.StateFlags & DisplayDeviceMirroringDriver) == 0) {
                    var display = new Display();
                    display.InternalName = displaydevice.DeviceName;
                    display.Adapter = (displaydevice.DeviceString ?? string.Empty).Trim();
                    display.IsPrimary = (displaydevice.StateFlags & DisplayDevicePrimaryDevice) != 0;

                    if (NativeMethods.EnumDisplayDevices(displaydevice.DeviceName, 0, ref displaydevice, 0)) {
                        display.Name = (displaydevice.DeviceString ?? string.Empty).Trim();
                    }

                    yield return display;
                }
            }
        }

        /// <summary>
        /// Throws InvalidOperationException when no active adapter carries the primary flag.
        /// </summary>
        public static Display GetPrimaryDisplay() {
            return GetDisplays().Where(d => d.IsPrimary).First();
        }

        public string InternalName { get; private set; }
        public string Name { get; private set; }
        public string Adapter { get; private set; }
        public bool IsPrimary { get; private set; }

        /// <summary>
        /// Throws Win32Exception, built from the last Win32 error, when the settings can't be read.
        /// </summary>
        public Mode GetCurrentDisplayMode() {
            NativeMethods.DEVMODE displaymode = new NativeMethods.DEVMODE {
                dmSize = (ushort)Marshal.SizeOf(typeof(NativeMethods.DEVMODE))
            };

            if (!NativeMethods.EnumDisplaySettings(InternalName, unchecked((uint)-2), ref displaymode)) {
                throw new Win32Exception();
            }

            return new Mode((int)displaymode.dmPelsWidth, (int)displaymode.dmPelsHeight, (int)displaymode.dmBitsPerPel);
        }

        /// <summary>
        /// Yields only modes whose refresh rate and color depth equal the current mode's and whose
        /// fixed-output setting is zero, so the results differ by resolution. Being an iterator, it
        /// runs nothing until enumerated, so the Win32Exception appears on the first MoveNext
        /// rather than at the call.
        /// </summary>
        public IEnumerable<Mode> GetDisplayModes() {
            NativeMethods.DEVMODE currentmode = new NativeMethods.DEVMODE();
            currentmode.dmSize = (ushort)Marshal.SizeOf(typeof(NativeMethods.DEVMODE));

            if (!NativeMethods.EnumDisplaySettings(InternalName, unchecked((uint)-2), ref currentmode)) {
                throw new Win32Exception();
            }

            NativeMethods.DEVMODE devmode = new NativeMethods.DEVMODE();
            devmode.dmSize = (ushort)Marshal.SizeOf(typeof(NativeMethods.DEVMODE));

            uint i = 0;
            // Mode indexes start at 0, and enumeration stops at the first index the call rejects.
            while (NativeMethods.EnumDisplaySettings(InternalName, i++, ref devmode)) {
                if (devmode.dmDisplayFrequency == currentmode.dmDisplayFrequency &&
                    devmode.dmBitsPerPel == currentmode.dmBitsPerPel &&
                    devmode.dmDisplayFixedOutput == 0) {
                    yield return new Mode((int)devmode.dmPelsWidth, (int)devmode.dmPelsHeight, (int)devmode.dmBitsPerPel);
                }
            }
        }
    }
}
