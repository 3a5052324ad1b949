/*
 * Code-behind for the main window. Once the native handle exists, it asks the desktop window
 * manager to extend the glass frame over the whole client area. Its handlers drag the window while
 * the left button is held, close it and minimise it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace Launcher.Views
{
    internal partial class MainView
    {
        public MainView()
        {
            InitializeComponent();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // Only from this point does WindowInteropHelper return a real window handle.
            base.OnSourceInitialized(e);

            // Extend the glass frame into the client area
            uint pvAttribute = 2; // DWMNCRP_ENABLED
            // A margin of -1 extends the frame across the entire window.
            var margins = new NativeMethods.MARGINS { cyTopHeight = -1 };
            var window = new WindowInteropHelper(this).Handle;

            // Without the DWM library or its entry points, the load exception is ignored and the
            // window opens without glass. Failed HRESULTs raise other exceptions, which propagate.
            try
            {
                bool enabled;
                Marshal.ThrowExceptionForHR(NativeMethods.DwmIsCompositionEnabled(out enabled));
                // With composition off, the window is left unchanged.
                if (enabled)
                {
                    Marshal.ThrowExceptionForHR(NativeMethods.DwmSetWindowAttribute(window, NativeMethods.DWMWA_NCRENDERING_POLICY, ref pvAttribute, sizeof(int)));
                    Marshal.ThrowExceptionForHR(NativeMethods.DwmExtendFrameIntoClientArea(window, ref margins));
                }
            }
            catch (DllNotFoundException) { }
            catch (EntryPointNotFoundException) { }
        }

        private void MoveWindow(object sender, MouseEventArgs e)
        {
            // DragMove is valid only while the left mouse button is down.
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        private void RequestClose(object sender, EventArgs e)
        {
            Close();
        }

        private void RequestMinimize(object sender, EventArgs e)
        {
            WindowState = WindowState.Minimized;
        }
    }
}
