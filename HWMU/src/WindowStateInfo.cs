namespace HWMU {
    using System;
    using System.Windows;

    /// <summary>
    /// Place, size and state of a window, kept in the settings between runs.
    /// </summary>
    [Serializable]
    public class WindowStateInfo {
        public double Left { get; set; }

        public double Top { get; set; }

        /// <summary>
        /// Width of the window in its normal state; 0 until the window has been recorded once.
        /// </summary>
        public double Width { get; set; }

        public double Height { get; set; }

        public WindowState WindowState { get; set; }
    }
}
