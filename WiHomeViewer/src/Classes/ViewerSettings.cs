namespace WiHomeViewer.Classes {
    using System;
    using HWMU;

    /// <summary>
    /// The settings this program keeps between runs.
    /// </summary>
    [Serializable]
    public class ViewerSettings {
        public WindowStateInfo MainWindowStateInfo { get; set; } = new WindowStateInfo();
    }
}
