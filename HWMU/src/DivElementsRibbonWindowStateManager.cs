namespace HWMU {
    using System.Windows;

    /// <summary>
    /// Keeps the place, size and state of a dialog window that is opened and closed many times
    /// during one run (help and other side windows), in a <see cref="WindowStateInfo"/>.
    /// </summary>
    public class DivElementsRibbonWindowStateManager : WindowStateManager {
        public DivElementsRibbonWindowStateManager(WindowStateInfo stateInfo, Window window)
            : base(stateInfo, window) {
        }
    }
}
