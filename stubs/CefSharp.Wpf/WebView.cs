// Stands in for CefSharp 1.x's WPF browser control (CefSharp.Wpf.WebView): it hands on to WPF's own WebBrowser
// control and asks the request, load and life-span handlers as CefSharp does.
namespace CefSharp.Wpf {
    using System;
    using System.ComponentModel;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Windows.Controls;
    using System.Windows.Navigation;
    using LoadCompletedEventHandler = CefSharp.LoadCompletedEventHandler;

    /// <summary>
    /// A browser control showing pages through WPF's <see cref="WebBrowser"/>.
    /// </summary>
    public class WebView : ContentControl, INotifyPropertyChanged {
        private WebBrowser browser;

        private bool listening;

        private string scriptName;

        private object scriptObject;

        public WebView() {
            this.CreateBrowser();
            this.Loaded += (sender, e) => {
                if(!this.IsBrowserInitialized) {
                    this.IsBrowserInitialized = true;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsBrowserInitialized"));
                }
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event LoadCompletedEventHandler LoadCompleted;

        public IRequestHandler RequestHandler { get; set; }

        public ILoadHandler LoadHandler { get; set; }

        public ILifeSpanHandler LifeSpanHandler { get; set; }

        public bool IsBrowserInitialized { get; private set; }

        public bool CanGoBack {
            get {
                return browser.CanGoBack;
            }
        }

        public bool CanGoForward {
            get {
                return browser.CanGoForward;
            }
        }

        public void Load(string url) {
            browser.Navigate(new Uri(url));
            this.Listen();
        }

        public void Back() {
            browser.GoBack();
        }

        public void Forward() {
            browser.GoForward();
        }

        public void Print() {
            object document = browser.Document;
            if(document != null)
                document.GetType().InvokeMember("execCommand", BindingFlags.InvokeMethod, null, document, new object[] { "Print", true, null });
        }

        /// <summary>
        /// Starts a new browser in place of the current one, as the WebBrowser control cannot forget its history.
        /// </summary>
        public void ClearHistory() {
            WebBrowser used = browser;
            this.CreateBrowser();
            used.Dispose();
        }

        /// <summary>
        /// Makes the object reachable from the pages' script as window.<paramref name="name"/>.
        /// </summary>
        public void RegisterJsObject(string name, object value) {
            scriptName = name;
            browser.ObjectForScripting = scriptObject = value;
        }

        private void CreateBrowser() {
            browser = new WebBrowser() { ObjectForScripting = scriptObject };
            browser.Navigating += Browser_Navigating;
            browser.Navigated += Browser_Navigated;
            browser.LoadCompleted += (sender, e) => LoadCompleted?.Invoke(this, new LoadCompletedEventArgs());
            listening = false;
            this.Content = browser;
        }

        /// <summary>
        /// Connects to the browser's own events for load errors and new windows, once its engine runs.
        /// </summary>
        private void Listen() {
            IConnectionPointContainer container = typeof(WebBrowser).GetField("_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(browser) as IConnectionPointContainer;
            if(listening || container == null) return;
            Guid events = typeof(IBrowserEvents).GUID;
            IConnectionPoint point;
            int cookie;
            container.FindConnectionPoint(ref events, out point);
            point.Advise(new BrowserEvents(this), out cookie);
            listening = true;
        }

        private void Browser_Navigating(object sender, NavigatingCancelEventArgs e) {
            e.Cancel = RequestHandler != null && RequestHandler.OnBeforeBrowse(e.Uri != null ? e.Uri.AbsoluteUri : "about:blank");
        }

        private void Browser_Navigated(object sender, NavigationEventArgs e) {
            if(scriptName != null) {
                try {
                    browser.InvokeScript("eval", "window." + scriptName + " = window.external;");
                } catch(InvalidOperationException) {
                } catch(COMException) {
                }
            }
        }
    }

    /// <summary>
    /// The events of the browser engine that the WebBrowser control does not raise itself (DWebBrowserEvents2).
    /// </summary>
    [ComImport, Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IBrowserEvents {
        [DispId(271)]
        void NavigateError([MarshalAs(UnmanagedType.IDispatch)] object browser, ref object url, ref object frame, ref object statusCode, ref bool cancel);

        [DispId(273)]
        void NewWindow3([MarshalAs(UnmanagedType.IDispatch)] ref object browser, ref bool cancel, uint flags,
            [MarshalAs(UnmanagedType.BStr)] string urlContext, [MarshalAs(UnmanagedType.BStr)] string url);
    }

    /// <summary>
    /// Hands the engine's load errors to the view's <see cref="ILoadHandler"/> and its new windows to its <see cref="ILifeSpanHandler"/>.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.None)]
    public class BrowserEvents : IBrowserEvents {
        private readonly WebView view;

        internal BrowserEvents(WebView view) {
            this.view = view;
        }

        public void NavigateError(object browser, ref object url, ref object frame, ref object statusCode, ref bool cancel) {
            cancel = view.LoadHandler != null && view.LoadHandler.OnLoadError(url as string, (int)statusCode);
        }

        public void NewWindow3(ref object browser, ref bool cancel, uint flags, string urlContext, string url) {
            cancel = view.LifeSpanHandler != null && view.LifeSpanHandler.OnBeforePopup(url);
        }
    }
}
