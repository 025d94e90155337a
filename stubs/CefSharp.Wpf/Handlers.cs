// Stands in for CefSharp 1.x's handler interfaces, reduced to the address of the page, and its load event.
namespace CefSharp {
    using System;

    /// <summary>
    /// Asked before the browser navigates to a page.
    /// </summary>
    public interface IRequestHandler {
        /// <returns>true to cancel the navigation.</returns>
        bool OnBeforeBrowse(string url);
    }

    /// <summary>
    /// Told when a page cannot be loaded.
    /// </summary>
    public interface ILoadHandler {
        /// <returns>true when the error is handled and the browser shows no error page.</returns>
        bool OnLoadError(string url, int errorCode);
    }

    /// <summary>
    /// Asked before a page opens a new window.
    /// </summary>
    public interface ILifeSpanHandler {
        /// <returns>true to cancel the new window.</returns>
        bool OnBeforePopup(string url);
    }

    public class LoadCompletedEventArgs : EventArgs {
    }

    public delegate void LoadCompletedEventHandler(object sender, LoadCompletedEventArgs url);
}
