namespace HWMU {
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Interop;

    /// <summary>
    /// Helpers for the windows of the desktop.
    /// </summary>
    public static class SystemWindows {
        /// <summary>
        /// Brings the window in front of the windows of all programs and gives it the focus, restoring it when minimised.
        /// </summary>
        public static void GlobalActivate(Window window) {
            if(window.WindowState == WindowState.Minimized) window.WindowState = WindowState.Normal;
            window.Activate();
            window.Topmost = true;
            window.Topmost = false;
            SetForegroundWindow(new WindowInteropHelper(window).Handle);
            window.Focus();
        }

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
