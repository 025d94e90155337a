/*
 * Restores a window's saved place, size and state when the manager is built, and writes them back
 * into the same WindowStateInfo as the window closes. The constructor should run before the window
 * is shown, because the manual startup location only applies then.
 */
namespace HWMU {
    using System.ComponentModel;
    using System.Windows;

    /// <summary>
    /// Restores a window's place, size and state from a <see cref="WindowStateInfo"/> and records them back when the window closes.
    /// </summary>
    public class WindowStateManager {
        private readonly WindowStateInfo stateInfo;

        private readonly Window window;

        public WindowStateManager(WindowStateInfo stateInfo, Window window) {
            this.stateInfo = stateInfo;
            this.window = window;
            Rect screen = new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop,
                SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);
            Rect bounds = new Rect(stateInfo.Left, stateInfo.Top, stateInfo.Width, stateInfo.Height);
            // A zero size means nothing was ever recorded; bounds wholly off the desktop are
            // skipped so the window opens where WPF places it.
            if(stateInfo.Width > 0 && stateInfo.Height > 0 && screen.IntersectsWith(bounds)) {
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.Left = bounds.Left;
                window.Top = bounds.Top;
                window.Width = bounds.Width;
                window.Height = bounds.Height;
                // A window closed while minimised reopens in its normal state.
                window.WindowState = (stateInfo.WindowState == WindowState.Minimized) ? WindowState.Normal : stateInfo.WindowState;
            }
            window.Closing += Window_Closing;
        }

        private void Window_Closing(object sender, CancelEventArgs e) {
            // RestoreBounds gives the normal-state bounds even when maximised; empty bounds leave
            // the stored place unchanged.
            Rect bounds = window.RestoreBounds;
            if(!bounds.IsEmpty) {
                stateInfo.Left = bounds.Left;
                stateInfo.Top = bounds.Top;
                stateInfo.Width = bounds.Width;
                stateInfo.Height = bounds.Height;
            }
            stateInfo.WindowState = window.WindowState;
        }
    }
}
