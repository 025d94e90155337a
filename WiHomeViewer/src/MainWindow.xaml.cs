/*
 * Hosts an embedded CefSharp browser that shows either a mobile panel or help pages, driven by
 * navigation requests taken from a queue. A queued request can switch the UI culture, give page
 * script a password object, clear history when the kind of content changes, and load its URI.
 * Requests that arrive before the browser is initialized wait until its IsBrowserInitialized
 * property turns true. Browser callbacks reach the UI through the Dispatcher, and URLs outside
 * local files, about: pages and known panels are sent to explorer.exe instead.
 */
namespace WiHomeViewer {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;

    using CefSharp;

    using HWMU;

    using WiHomeViewer.Classes;
    using WiHomeViewer.Resources.Localization;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged {
        public WiHomeViewerLabels Labels {
            get {
                return this.labels;
            }
        }

        protected void OnPropertyChanged(string propertyName) {
            // Copying the delegate to a local first means a handler that unsubscribes between the
            // null check and the call cannot cause a null reference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if(handler != null) {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public void ChangeCurrentCulture(CultureInfo cultureInfo) {
            WiHomeViewerLabels.Culture = cultureInfo;
            // Setting the resource culture alone does not refresh bound text; raising a change for
            // Labels makes bindings on it read every label again in the new culture.
            this.OnPropertyChanged("Labels");
        }

        public MainWindow() {
            this.InitializeComponent();

            WindowStateManager windowStateManager
                = new WindowStateManager(WiHomeSettings.ApplicationSettings.MainWindowStateInfo, this);

            // The window is its own DataContext, so bindings can reach Labels.
            this.DataContext = this;

            webView.PropertyChanged += webView_PropertyChanged;
            webView.LoadCompleted += webView_LoadCompleted;
            webView.RequestHandler = new RequestHandler(requestHandler_ValidateRequest);
            webView.LoadHandler = new LoadHandler(loadHandler_LoadError);
            // The same validation delegate serves both the request handler and the popup handler,
            // so new windows follow the same URL rules.
            webView.LifeSpanHandler = new LifeSpanHandler(requestHandler_ValidateRequest);
            queue.NewNavigationRequest += queue_NewNavigationRequest;
            // The handler is attached before Initialize, so it is already in place when the queue
            // starts.
            queue.Initialize();
        }

        private void queue_NewNavigationRequest() {
            // The event may be raised off the UI thread; BeginInvoke queues the drain on the
            // window's dispatcher, where the browser and controls can be used.
            this.Dispatcher.BeginInvoke(new Action(() => {
                ExecuteQueueItems();
            }));
        }

        private void loadHandler_LoadError() {
            this.Dispatcher.BeginInvoke(new Action(() => {
                try {
                    // Send priority runs this ahead of other pending dispatcher work. The blank
                    // page replaces the failed content before the error box appears, and any
                    // exception is swallowed.
                    webView.Load("about:blank");
                    MessageBox.Show(this, WiHomeViewerLabels.BrowseError, WiHomeViewerLabels.ErrorTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                } catch {
                }
            }), DispatcherPriority.Send);
        }

        private bool requestHandler_ValidateRequest(string url) {
            if(url != null && (url.StartsWith("file:///") || url.StartsWith("about:") ||
                (knownPanels.IsUrlOfKnownPanel(url) && url.IndexOf("software") == -1))) {
                // Not interfering.
                this.Dispatcher.BeginInvoke(new Action(() => {
                    indicator.Visibility = Visibility.Visible;
                }));
                return false;
            } else {
                // If we are browsing outside the panel or help - switch to external browser just in case.
                try {
                    // Wraps the URL in quotes and doubles any quote inside it, so a"b becomes
                    // "a""b" and explorer gets it as one argument.
                    url = "\"" + url.Replace("\"", "\"\"") + "\"";
                    Process.Start(
                        new ProcessStartInfo() {
                            FileName="explorer.exe",
                            Arguments = url
                        });
                } catch {
                }
                return true;
            }
        }

        private void webView_LoadCompleted(object sender, LoadCompletedEventArgs url) {
            this.Dispatcher.BeginInvoke(new Action(() => {
                // Hides the indicator that the validator showed and refreshes Back and Forward
                // from the new history.
                indicator.Visibility = Visibility.Hidden;
                this.ResetButtons();
            }));
        }

        private WiHomeViewerLabels labels = new WiHomeViewerLabels();

        public event PropertyChangedEventHandler PropertyChanged;

        private NavigationQueue queue = new NavigationQueue();

        /// <summary>
        /// Starts as Unknown, so a first request of any other type clears history.
        /// </summary>
        private RequestType lastRequestType = RequestType.Unknown;

        /// <summary>
        /// Holds panel addresses from MobilePanel requests; the validator lets their URLs load
        /// inside the window.
        /// </summary>
        private KnownPanels knownPanels = new KnownPanels();

        private void ResetButtons() {
            Prev.IsEnabled = webView.CanGoBack;
            Next.IsEnabled = webView.CanGoForward;
        }

        protected void ExecuteQueueItems() {
            NavigationRequest request = null;
            // Before initialization nothing is taken from the queue, and webView_PropertyChanged
            // drains it later. Once ready, the loop handles requests in order until GetNextRequest
            // returns null.
            if(webView.IsBrowserInitialized)
                while((request = queue.GetNextRequest()) != null) {
                    if(request.IsValid()) {
                        if(request.Culture != null) ChangeCurrentCulture(request.Culture);
                        // A non-blank password is given to page script as the object FHome, with
                        // the culture name, or an empty string when there is none.
                        if(request.Password != null && request.Password.Trim() != "")
                            webView.RegisterJsObject("FHome", new PasswordStore(request.Password, request.Culture != null ? request.Culture.ToString() : "", this.Dispatcher));
                        // Reset interface
                        if(request.RequestType != lastRequestType || request.RequestType == RequestType.MobilePanel) {
                            // History is cleared on every switch between panel and help and before
                            // every panel request, so Back never returns to an earlier panel.
                            webView.ClearHistory();
                            this.ResetButtons();
                            lastRequestType = request.RequestType;
                        }
                        // Panels hide the navigation buttons; help shows them.
                        buttonsPanel.Visibility = (request.RequestType == RequestType.MobilePanel) ? Visibility.Collapsed : Visibility.Visible;
                        this.Title = (request.RequestType == RequestType.MobilePanel) ?
                            String.Format(WiHomeViewerLabels.WindowTitlePanel, request.ToString()) : WiHomeViewerLabels.WindowTitleHelp;
                        // Browse
                        if(request.RequestType == RequestType.MobilePanel) {
                            // The panel is registered before the load below, so the validator
                            // already knows it when the load starts.
                            knownPanels.Add(request.ToString());
                        }
                        // Only a non-blank URI is loaded, and only then is the window brought to
                        // the front.
                        if(request.CompleteUri() != null && request.CompleteUri().Trim() != "") {
                            webView.Load(request.CompleteUri());
                            SystemWindows.GlobalActivate(this);
                        }
                    }
                }
        }

        private void webView_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if(e.PropertyName == "IsBrowserInitialized") {
                if(webView.IsBrowserInitialized) {
                    // Peek leaves the request in the queue; ExecuteQueueItems takes it out.
                    NavigationRequest peekRequest = queue.PeekNextRequest();
                    if(peekRequest != null)
                        this.Dispatcher.BeginInvoke(new Action(() => {
                            ExecuteQueueItems();
                        }), DispatcherPriority.Send);
                }
            }
        }

        private void Prev_Click(object sender, RoutedEventArgs e) {
            if(webView.IsBrowserInitialized)
                webView.Back();
        }

        private void Next_Click(object sender, RoutedEventArgs e) {
            if(webView.IsBrowserInitialized)
                webView.Forward();
        }

        private void Print_Click(object sender, RoutedEventArgs e) {
            if(webView.IsBrowserInitialized)
                webView.Print();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e) {
            // Only left Ctrl counts. Each shortcut needs a ready browser, and Back and Forward
            // also need history in that direction.
            if(Keyboard.IsKeyDown(Key.LeftCtrl)) {
                if(e.Key == Key.Left && webView.IsBrowserInitialized && webView.CanGoBack)
                    { webView.Back(); e.Handled = true; }
                if((e.Key == Key.Right && webView.IsBrowserInitialized) && webView.CanGoForward)
                    { webView.Forward(); e.Handled = true; }
                if(e.Key == Key.P && webView.IsBrowserInitialized)
                    { webView.Print(); e.Handled = true; }
            }
            // Escape closes the window whether or not Ctrl is held, and the key is not marked
            // handled.
            if(e.Key == Key.Escape) { this.Close(); }
        }
    }
}
