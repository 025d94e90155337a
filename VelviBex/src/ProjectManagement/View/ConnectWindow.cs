/*
 * Lets the user pick a server for a project by one of three routes: an installation found by a
 * UPnP search, four typed IP octets, or a cloud WebSocket service looked up by email. The list and
 * IP routes both set selectedServer, which the Run button copies into the project passed in. The
 * cloud route instead fills the project's PCB connection data and then asks for a password. UPnP
 * and socket callbacks can arrive off the UI thread, so their UI work is queued on a dispatcher.
 * The UPnP subscription made in the constructor is removed when the window closes.
 */
using VelviBex.ProjectManagement.Model;
using VelviBex.ProjectManagement.ViewModel;
using VelviBex.Utils;
using Newtonsoft.Json;
using PCBConnection;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WebSocket4Net;
using WebSocket = WebSocket4Net.WebSocket;

namespace VelviBex.ProjectManagement.View
{
    /// <summary>
    /// Interaction logic for ConnectWindow.xaml
    /// </summary>
    public partial class ConnectWindow : Window
    {
        /// <summary>
        /// Cloud resources from the latest successful get_client_resources reply; rebuilt on each
        /// reply and searched by UniqueId when a status update arrives.
        /// </summary>
        private readonly List<WebSocketResource> _clientResources = new List<WebSocketResource>();
        /// <summary>
        /// Starts unsignalled; set when the socket opens and after each resource status update.
        /// </summary>
        private readonly AutoResetEvent _statusLock = new AutoResetEvent(false);
        private bool closeUnconditionally;
        /// <summary>
        /// The project passed in; Run copies the chosen server into it, and the cloud route writes
        /// its connection data.
        /// </summary>
        private ProjectModel projectModel;
        /// <summary>
        /// Set by a list selection or by a valid typed IP, whichever happened last.
        /// </summary>
        private ProjectModel selectedServer;
        private WebSocket _tempWebSocket;
        /// <summary>
        /// Captured by StartCloudConnection so socket callbacks can queue UI work on the thread
        /// that started the connection.
        /// </summary>
        private System.Windows.Threading.Dispatcher _wsDispatcher;
        /// <summary>
        /// Resource picked in the selection window; null if the user picked none.
        /// </summary>
        private WebSocketResource _myServer;

        public ConnectWindow(ProjectModel pm)
        {
            InitializeComponent();
            projectModel = pm;
            Loaded += ConnectWindow_Loaded;
            // The loader is a shared instance, so this handler is removed again in
            // RibbonWindow_Closing, so the loader no longer calls back into a closed window.
            ProjectLoader.Instance.UPnPcompleted += Instance_uPnPcompleted;
            // The filters are attached to the four IP boxes; the instance itself is not kept.
            new IPTextBoxFilters(textBoxIPA,textBoxIPB,textBoxIPC,textBoxIPD);
        }

        public Projects FoundInstallationsList { get; set; }

        void ConnectWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Shows the installations already known without starting a new search; on an
                // exception the list stays empty and the error is only traced.
                FoundInstallationsList = ProjectLoader.Instance.FoundInstallationsList();
                installationsListView.ItemsSource = FoundInstallationsList;
            }
            catch (Exception exc)
            {
                Trace.Write("ManageProjects_Loaded:Instalations: " + exc.Message);
            }
        }

        void anyTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            gotFocus(null, e);
            if (sender is TextBox)
            {
                TextBox tb = (TextBox)sender;
                tb.SelectAll();
            }
            else if (sender is PasswordBox)
            {
                PasswordBox pb = (PasswordBox)sender;
                pb.SelectAll();
            }
            // Re-checks the four IP boxes so that focusing any box updates the Run button; the
            // null argument is not read there.
            textBoxIP_TextChanged(sender, null);
        }

        void gotFocus(object sender, RoutedEventArgs e)
        {
            // Clears the list selection only when the sender is the IP panel itself.
            if (dockPanelIPValues.Equals(sender))
            {
                installationsListView.UnselectAll();
            }
        }

        private void Load()
        {
            CloseUnconditionally();
        }

        private void runBtn_Click(object sender, RoutedEventArgs e)
        {
            // A non-template project may only be connected to a server with the same name; for
            // example, project "A" with server "B" shows ServerMismatch and leaves this dialog
            // open.
            if (projectModel!=null && selectedServer != null && !projectModel.IsTemplate() && projectModel.Name != selectedServer.Name)
            {
                ServerMismatch sm = new ServerMismatch();
                sm.ShowDialog();
                return;
            }
            if (selectedServer != null)
            {
                // Copies the server into the project and marks it as a load from an installation,
                // even when the server came from typed IP boxes.
                projectModel.Copy(selectedServer);
                projectModel.Status = ProjectModel.EStatus.loadFromInstallation;
                DialogResult = true;
            }
            // Closes the window whether or not a server was chosen; with no selection,
            // DialogResult stays unset.
            Load();
        }

        private void CloseUnconditionally()
        {
            closeUnconditionally = true;
            Close();
        }

        /// <summary>
        /// Returns true in both branches, so neither Cancel nor the Closing handler ever stops a
        /// close.
        /// </summary>
        private bool CloseAtUserRequest()
        {
            if (closeUnconditionally)
            {
                return true;
            }

            return true;
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            if (CloseAtUserRequest())
            {
                CloseUnconditionally();
            }
        }

        private void installationsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An item that is not a ProjectModel, such as the "Searching" placeholder, gives null
            // and disables Run.
            selectedServer = installationsListView.SelectedItem as ProjectModel;
            if (selectedServer!=null)
            {
                // This status makes SetButtonRun show the "connect" wording with the server's
                // DisplayDir.
                selectedServer.Status = ProjectModel.EStatus.loadFromInstallation;
            }
            SetButtonRun(selectedServer);
        }

        private void searchAgain_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ItemsSource must be cleared before Items.Add, because WPF throws if Items is
                // changed while ItemsSource is set; the list and button stay disabled until the
                // completion handler turns them back on.
                installationsListView.ItemsSource = null;
                installationsListView.Items.Add(ConnectWindow_Res.Searching);
                installationsListView.IsEnabled = false;
                searchAgain.IsEnabled = false;

                // The search runs on its own thread; its results come back only through the
                // UPnPcompleted event.
                Thread uPnPSearchThread = new Thread(new ThreadStart(StartUPnPSearch));
                uPnPSearchThread.Start();
            }
            catch (Exception exc)
            {
                Trace.Write("ManageProjects_search again click: " + exc.Message);
            }
        }

        void Instance_uPnPcompleted(int count)
        {
            // The event may be raised off the UI thread, so the list refresh is queued on the
            // window's dispatcher.
            Dispatcher.BeginInvoke(new ParameterizedThreadStart(internaluPnpCompleted),new object[]{ count });
        }

        private void StartUPnPSearch()
        {
            ProjectLoader.Instance.StartUpnPSearch();
        }

        private void internaluPnpCompleted(object oCount)
        {
            // The placeholder must be cleared first, because WPF throws if ItemsSource is set
            // while Items still has content.
            installationsListView.Items.Clear();
            FoundInstallationsList = ProjectLoader.Instance.FoundInstallationsList();
            installationsListView.ItemsSource = FoundInstallationsList;
            installationsListView.IsEnabled = true;
            searchAgain.IsEnabled = true;
        }

        private void RibbonWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ProjectLoader.Instance.UPnPcompleted -= Instance_uPnPcompleted;
            if (!CloseAtUserRequest())
            {
                e.Cancel = true;
            }
        }

        private void SetButtonRun(ProjectModel p)
        {
            // With no server, Run is disabled and shows the "not chosen" text.
            if (p == null)
            {
                runBtn.Content = ManageProjects_Res.notChosen;
                runBtn.IsEnabled = false;
                return;
            }
            else
            {
                runBtn.IsEnabled = true;
            }
            string text = null;
            // The status picks the wording: connect statuses show DisplayDir, disk statuses show
            // Display, and any other status leaves the button empty.
            switch (p.Status)
            {
                case ProjectModel.EStatus.loadFromInstallation:
                case ProjectModel.EStatus.loadFromLastConnections:
                case ProjectModel.EStatus.loadFromIp:
                    text = ManageProjects_Res.connect + " " + p.DisplayDir;
                    break;
                case ProjectModel.EStatus.loadFromDisc:
                case ProjectModel.EStatus.loadFromDiscAlone:
                    text = ManageProjects_Res.load + " " + p.Display;
                    break;
            }
            runBtn.Content = text;
        }

        private void textBoxIP_TextChanged(object sender, TextChangedEventArgs e)
        {
            // All four boxes must hold integers from 0 to 255; for example, "192","168","0","300"
            // fails on the last box and Run is disabled.
            if (textBoxIPA.Text != string.Empty
           && textBoxIPB.Text != string.Empty
           && textBoxIPC.Text != string.Empty
           && textBoxIPD.Text != string.Empty
           )
            {
                int valueA = 0;
                int valueB = 0;
                int valueC = 0;
                int valueD = 0;
                if (int.TryParse(textBoxIPA.Text, out valueA)
                    && int.TryParse(textBoxIPB.Text, out valueB)
                    && int.TryParse(textBoxIPC.Text, out valueC)
                    && int.TryParse(textBoxIPD.Text, out valueD)
                    && valueA >= 0
                    && valueA <= 0xFF
                    && valueB >= 0
                    && valueB <= 0xFF
                    && valueC >= 0
                    && valueC <= 0xFF
                    && valueD >= 0
                    && valueD <= 0xFF
                )
                {
                    // The model is built from the typed strings, not the parsed values, so "007"
                    // is passed on as typed.
                    selectedServer = new ProjectModel(textBoxIPA.Text, textBoxIPB.Text, textBoxIPC.Text, textBoxIPD.Text);
                    SetButtonRun(selectedServer);
                    return;
                }
            }
            SetButtonRun(null);
        }

        private void CloudConnect_Click(object sender, RoutedEventArgs e)
        {
            StartCloudConnection();
        }
        
        private void StartCloudConnection()
        {
            try
            {
                // Called from a click or key handler, so this is the UI thread's dispatcher.
                _wsDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
                // The socket is reused on later clicks, so its handlers are attached once, when it
                // is created, and each message is handled once.
                if (_tempWebSocket == null)
                {
                    _tempWebSocket = new WebSocket("wss://cloud.example/webapp-interface/");
                    _tempWebSocket.MessageReceived += TempWebSocketOnOnMessage;
                    _tempWebSocket.Closed += TempWebSocketOnOnClose;
                    _tempWebSocket.Error += TempWebSocketOnOnError;
                    _tempWebSocket.Opened += TempWebSocketOnOpened;
                }
                // Sets TLS 1.2 for the whole process through ServicePointManager, and also for
                // this socket's own SSL settings.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                _tempWebSocket.Security.EnabledSslProtocols = System.Security.Authentication.SslProtocols.Tls12;
                // Open returns before the connection is made; later failures arrive through the
                // Error and Closed handlers, not this catch.
                _tempWebSocket.Open();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.ToString());
                // The socket object is kept after closing and reopened on the next attempt.
                _tempWebSocket?.Close();
            }
        }

        private void TempWebSocketOnOpened(object sender, EventArgs e)
        {
            _statusLock.Set();
        }

        private void TempWebSocketOnOnError(object sender, SuperSocket.ClientEngine.ErrorEventArgs errorEventArgs)
        {
            Debug.WriteLine($"WS disconnected: {errorEventArgs.Exception}");
        }

        private void TempWebSocketOnOnClose(object sender, EventArgs eventArgs)
        {
            Debug.WriteLine("WS disconnected");
        }

        private void TempWebSocketOnOnMessage(object sender, MessageReceivedEventArgs e)
        {
            try
            {
                // Runs on the socket's thread; a reply that fails to parse or lacks action_name or
                // status throws and is only logged by the catch below.
                var dataAsJson = (WebSocketMessage) JsonConvert.DeserializeObject(e.Message, typeof(WebSocketMessage));
                Debug.WriteLine(e.Message);
                Debug.WriteLine($"dataAsJson==null? {dataAsJson == null}");
                if (dataAsJson == null) return;
                // Any message other than a resource list or a status update, including the first
                // one after connecting, triggers a resource request; a refused resource request
                // is not sent again.
                if (dataAsJson.action_name.Equals("get_client_resources") && dataAsJson.status.Equals("ok"))
                    _wsDispatcher.BeginInvoke(new Action(() => RunProjectFromWs(e.Message)));
                else if (dataAsJson.action_name.Equals("check_resource_status"))
                {
                    // The message is parsed again as a flat string map. Single throws unless
                    // exactly one resource has this unique_id, and the catch logs that. A resource
                    // counts as online only when the value is exactly "online".
                    var dataDict = (Dictionary<string,string>) JsonConvert.DeserializeObject(e.Message, typeof(Dictionary<string, string>));
                    var clientResourceOnline = _clientResources.Single(p => p.UniqueId == dataDict["unique_id"]);
                    clientResourceOnline.Online = dataDict["resource_session_status"] == "online";
                    _statusLock.Set();
                }
                else if (!dataAsJson.action_name.Equals("get_client_resources")) _wsDispatcher.BeginInvoke(new Action(SendWsMessage));
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
            }
        }

        private void RunProjectFromWs(string message)
        {
            // The reply is a flat map with indexed keys: the number of "unique_id_" keys gives n,
            // and index 0 to n-1 is read. For example, unique_id_0 and unique_id_1 make two
            // resources with Ids 0 and 1. A missing key such as avatar_id_1 throws here, outside
            // the message handler's try.
            var dataList = (Dictionary<string, string>) JsonConvert.DeserializeObject(message,
                typeof(Dictionary<string, string>));
            var numOfServers = dataList.Count(p => p.Key.StartsWith("unique_id_"));
            _clientResources.Clear();
            for (var i = 0; i < numOfServers; i++)
            {
                // Each resource starts as online; later status updates can change this.
                var wsResource = new WebSocketResource
                {
                    Id = i,
                    AvatarId = dataList[$"avatar_id_{i}"],
                    FriendlyName = dataList[$"friendly_name_{i}"],
                    ResourceType = dataList[$"resource_type_{i}"],
                    UniqueId = dataList[$"unique_id_{i}"],
                    Online = true
                };
                _clientResources.Add(wsResource);
            }
            // The socket is closed before the modal selection window opens.
            _tempWebSocket.Close();
            SelectResource(_clientResources);
            // If nothing was picked, the dialog stays open with the project unchanged.
            if (_myServer == null) return;
            // The connection data stores the cloud service address, the typed email, and the
            // chosen resource's id and name.
            projectModel.PcbModel.ConnectionData = new PcbConnectionData
            {
                IP = "wss://cloud.example/webapp-interface/",
                Email = cloudEmailTextBox.Text,
                ServerUID = _myServer.UniqueId,
                ServerNameWS = _myServer.FriendlyName
            };
            var password = new Password(projectModel){Owner = this};
            // A cancelled password dialog leaves this dialog open; DialogResult = true already
            // closes a modal window.
            if (password.ShowDialog() != true) return;
            DialogResult = true;
            Close();
        }

        private void SelectResource(List<WebSocketResource> clientResources)
        {
            // ShowDialog blocks until the window closes; the selection is then read from its list
            // and is null if nothing was selected.
            var selectCloudResourceWindow = new SelectCloudResourceWindow(clientResources) { Owner = this };
            selectCloudResourceWindow.ShowDialog();
            _myServer = (WebSocketResource) selectCloudResourceWindow.LvServers.SelectedItem;
        }

        private void SendWsMessage()
        {
            Debug.WriteLine("Sending data get_client_resources");
            // This runs on the dispatcher thread, so that thread pauses for half a second before
            // sending.
            Thread.Sleep(TimeSpan.FromSeconds(0.5));
            // The request is JSON holding the action name and the typed email; the reply is
            // handled in TempWebSocketOnOnMessage.
            var request = JsonConvert.SerializeObject(new { action_name = "get_client_resources", email = cloudEmailTextBox.Text });
            _tempWebSocket.Send(request);
            Debug.WriteLine(request);
            Debug.WriteLine("Sent get_client_resources");
        }

        private void CloudEmailTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // The only check is that an "@" appears anywhere: "a@" enables the button, "abc"
            // disables it.
            CloudConnectButton.IsEnabled = cloudEmailTextBox.Text.Contains("@");
        }

        private void CloudEmailTextBox_OnKeyUp(object sender, KeyEventArgs e)
        {
            // Enter starts the cloud connection only while the Connect button is enabled.
            if (e.Key != Key.Return) return;
            if (!CloudConnectButton.IsEnabled) return;
            StartCloudConnection();
        }
    }
}
