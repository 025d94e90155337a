namespace WiHomeViewer.Classes {
    using System;
    using CefSharp;

    /// <summary>
    /// Tells the window when a page cannot be loaded, in place of the browser's error page.
    /// </summary>
    public class LoadHandler : ILoadHandler {
        private readonly Action loadError;

        public LoadHandler(Action loadError) {
            this.loadError = loadError;
        }

        public bool OnLoadError(string url, int errorCode) {
            loadError();
            return true;
        }
    }
}
