/*
 * Runs a WPF window that takes the user from finding a project to having it loaded. In search mode
 * it runs UPnP discovery on a background thread, and the result count returns through the
 * dispatcher to pick a view. From that view, or from the manage dialog, Load either reads a
 * project straight from disk or starts a chain of PcbProjectLoader callbacks: connect,
 * authenticate, firmware check, server info, project read, version compare and finally HandleLoad.
 * Each step swaps a progress bar for an icon in its row, and most handlers return at once when
 * _loadingProcess is false; StartLoading sets that flag, while StopLoading, errors and the close
 * timer clear it. A cloud path lists resources over a WebSocket and feeds the chosen one into the
 * same chain.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using VelviBex.AddModule.Model;
using VelviBex.Model;
using VelviBex.ProjectManagement.Model;
using VelviBex.ProjectManagement.ViewModel;
using VelviBex.ServerManagement.View;
using VelviBex.UsersManagement.Model;
using VelviBex.Utils;
using VelviBex.ViewModel;
using log4net;
using PCBConnection;
using CheckBox = System.Windows.Controls.CheckBox;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButton = VelviBex.View.Dialogs.MessageBoxButton;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxDefaultButton = System.Windows.Forms.MessageBoxDefaultButton;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using UserControl = System.Windows.Controls.UserControl;
using Application = System.Windows.Application;
using MessageBoxResult = VelviBex.View.Dialogs.MessageBoxResult;

namespace VelviBex.ProjectManagement.View
{
    public partial class LoadProject
    {
        /// <summary>
        /// Chooses which panels SwitchView shows. Searching, OneInstalation, ManyInstalation,
        /// NoInstalation and Manage build on the search layout of Phase1ViewType. Loading,
        /// LoadingDisc and LoadStatus build on the loading layout of Phase2ViewType.
        /// </summary>
        public enum DialogMode
        {
            Searching,
            Loading,
            LoadingDisc,
            LoadStatus,
            Manage,
            OneInstalation,
            ManyInstalation,
            NoInstalation
        }

        private readonly ApplicationMainViewModel _applicationMainViewModel;
        private readonly PcbProjectLoader _pcbProjectLoader;
        /// <summary>
        /// The cloud resource chosen in SelectCloudResourceWindow. It is null when the user picked
        /// nothing, and both RunProjectFromWs and ConnectionStatus then skip Load.
        /// </summary>
        private WebSocketResource _myServer;
        /// <summary>
        /// Dispatcher of the thread that called StartCloudConnection. The socket handlers run on
        /// another thread and post all UI work through it.
        /// </summary>
        private Dispatcher _wsDispatcher;
        private Uri _iErrorBitmapUri32;
        /// <summary>
        /// The single installation reported by UPnP, set by InternaluPnpCompleted before the
        /// OneInstalation view reads its Description and DisplayDir.
        /// </summary>
        private ProjectModel _instalationProjectModel;
        private Uri _iSuccessBitmapUri32;
        /// <summary>
        /// Taken from ProjectLoader.Instance.LastProject when the window loads. It is non-null
        /// whenever the last-project row is visible.
        /// </summary>
        private ProjectModel _lastProjectModel;
        /// <summary>
        /// Tells Cancel which view to return to after a load is abandoned.
        /// </summary>
        private LoadingFrom _loadingFrom;
        /// <summary>
        /// The project being loaded. Its Status picks the branch in ManageProjects, repeat_Click
        /// and HandleLoad, and the connect chain edits its PcbModel along the way.
        /// </summary>
        private ProjectModel _projectModel;
        /// <summary>
        /// A second model filled from the controller by CheckProjectVersion. It is compared with
        /// _projectModel, and the installation branches of HandleLoad save and load it.
        /// </summary>
        private ProjectModel _pcbProjectModel;
        /// <summary>
        /// Goes up by one on each ReadingProgress call and is written straight to the step 3 bar.
        /// </summary>
        private int _progress;
        /// <summary>
        /// True by default, so any close that does not pass through CloseOnly ends the application
        /// in RibbonWindow_Closing.
        /// </summary>
        private bool _shutdownApp = true;
        /// <summary>
        /// The resources the cloud lists for the entered e-mail. RunProjectFromWs rebuilds the
        /// list, and check_resource_status replies update the Online flag of a single entry.
        /// </summary>
        private readonly List<WebSocketResource> _clientResources = new List<WebSocketResource>();
        /// <summary>
        /// Created on the first cloud attempt and reused afterwards, so its four handlers are
        /// attached only once.
        /// </summary>
        private WebSocket4Net.WebSocket _tempWebSocket;
        private bool _cloudConnecting = false;
        /// <summary>
        /// Signalled when the socket opens and after each check_resource_status reply; as an
        /// AutoResetEvent, each Set releases a single waiter.
        /// </summary>
        private readonly AutoResetEvent _statusLock = new AutoResetEvent(false);
        private DispatcherTimer _iCloseWindowTimer;
        /// <summary>
        /// Gate for the whole loading chain. The step handlers, progress callbacks and refreshes
        /// return early while it is false, so callbacks that arrive after a cancel, an error or the
        /// close timer have no effect.
        /// </summary>
        private bool _loadingProcess;

        /// <summary>
        /// Counts AuthenticateStatus calls since the last success or reset. AuthenticateStatus
        /// compares it with the loader's retry count to decide when to give up.
        /// </summary>
        private int _authenticateRetryCounter = 0;

        private enum LoadingFrom
        {
            Undefined,
            Searching,
            Manage,
        }

        /// <summary>
        /// Only stores the view model, builds the PcbProjectLoader and starts from the default
        /// solution. Panels and loader events are set up later, in LoadProject_Loaded, once the
        /// visual tree exists.
        /// </summary>
        public LoadProject(ApplicationMainViewModel a)
        {
            _applicationMainViewModel = a;
            _pcbProjectLoader = new PcbProjectLoader(a);
            _projectModel = ProjectModel.DefaultPcbSolution;
            InitializeComponent();
            Loaded += LoadProject_Loaded;
        }

        /// <summary>
        /// Loads the given project, e.g. a server chosen in ConnectWindow; in Loading mode the
        /// window connects and loads it as soon as it opens.
        /// </summary>
        public LoadProject(ApplicationMainViewModel a, ProjectModel pm) : this(a)
        {
            _projectModel = pm;
        }

        /// <summary>
        /// Backed by application settings, and the setter saves at once so the checkbox choice
        /// survives a restart. ManageProjects turns it off.
        /// </summary>
        public bool LoadLast
        {
            get { return Properties.Settings.Default.LoadLastProject; }
            set
            {
                Properties.Settings.Default.LoadLastProject = value;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Set by the caller before the window is shown. LoadProject_Loaded passes it to
        /// SwitchView, which keeps it current afterwards.
        /// </summary>
        public DialogMode Mode
        {
            get;
            set;
        }

        /// <summary>
        /// Connects each loader report to its step handler: connect to ConnectionStatus,
        /// authenticate to AuthenticateStatus, project read to Step3Status. It also attaches the
        /// progress callbacks of both loaders. Runs once per Loaded event.
        /// </summary>
        private void RegisterEvents()
        {
            ProjectLoader.Instance.UPnPcompleted += Instance_uPnPcompleted;
            _pcbProjectLoader.ConnectStatus += ConnectionStatus;
            _pcbProjectLoader.AuthenticateStatus += AuthenticateStatus;
            _pcbProjectLoader.ReadProjectInfoStatus += ReadProjectInfoStatus;
            _pcbProjectLoader.ReadProjectStatus += Step3Status;
            _pcbProjectLoader.ReadingProgressCallback = ReadingProgress;
            _pcbProjectLoader.LoadingProgressCallback = LoadingProgress;
            ProjectLoader.Instance.LoadingProgressCallback = LoadingProgress;
        }

        /// <summary>
        /// Removes the UPnP completion handler from the shared ProjectLoader singleton so a closed
        /// window gets no further search results.
        /// </summary>
        private void UregisterEvents()
        {
            ProjectLoader.Instance.UPnPcompleted -= Instance_uPnPcompleted;
        }

        /// <summary>
        /// Hides the last-project row until a last project is known. In Loading mode it starts
        /// loading at once and never shows that row. Otherwise it fills the row and, when LoadLast
        /// is on, loads the last project without waiting for a click.
        /// </summary>
        private void LoadProject_Loaded(object sender, RoutedEventArgs e)
        {
            lastProject.Visibility = Visibility.Collapsed;
            lastCheckbox.Visibility = Visibility.Collapsed;
            lastLabel.Visibility = Visibility.Collapsed;
            // Pack URIs of the success and error icons that every step row and the status panel
            // use.
            _iSuccessBitmapUri32 = new Uri("pack://application:,,,/Resources/Icons/32/OKIcon.png");
            _iErrorBitmapUri32 = new Uri("pack://application:,,,/Resources/Icons/32/ErrorExclamationIcon.png");
            SwitchView(Mode);

            // Must run before Load, because Load starts the connect chain whose results arrive
            // only through these handlers.
            RegisterEvents();
            if (Mode == DialogMode.Loading)
            {
                Load();
                return;
            }
            // Lets the checkbox bind to LoadLast on this window.
            lastCheckbox.DataContext = this;
            _lastProjectModel = ProjectLoader.Instance.LastProject;
            if (_lastProjectModel == null)
            {
                return;
            }
            lastProject.Visibility = Visibility.Visible;
            lastCheckbox.Visibility = Visibility.Visible;
            lastLabel.Visibility = Visibility.Visible;
            lastProject.Content = _lastProjectModel.Display;
            lastProject.ToolTip = _lastProjectModel.Description;
            if (LoadLast)
            {
                LoadLastProject();
            }
        }

        /// <summary>
        /// Search layout. The exit button reads cancel when a project is already loaded and exit
        /// otherwise, which matches Exit: only with no project loaded does it shut the application
        /// down.
        /// </summary>
        private void Phase1ViewType()
        {
            Title = ResourceReader.GetLocalizedString("titleSearch", ResourceReader.Type.LoadProject);
            stackPanelSearching.Visibility = Visibility.Visible;
            lastProject.IsEnabled = true;
            exit.Visibility = Visibility.Visible;
            exit.Content = ResourceReader.GetLocalizedString(ProjectLoader.Instance.ProjectLoaded == true ? "cancelButton" : "exitButton", ResourceReader.Type.LoadProject);
            additionalOperation.Visibility = Visibility.Visible;
            additionalOperation.Content = ResourceReader.GetLocalizedString("advancedButton", ResourceReader.Type.LoadProject);
            stackPanelInstalationOne.Visibility = Visibility.Collapsed;
            stackPanelInstalationNo.Visibility = Visibility.Collapsed;
            stackPanelInstalations.Visibility = Visibility.Collapsed;
            stackPanelProgress.Visibility = Visibility.Collapsed;
            stackPanelLoading.Visibility = Visibility.Collapsed;
            stackPanelStatus.Visibility = Visibility.Collapsed;
            RefreshLoading();
        }

        /// <summary>
        /// Loading layout at a fixed height of 350: setting Height, MinHeight and MaxHeight
        /// together stops resizing. Refresh flushes the hidden search panel before the loading
        /// panel appears, and any running UPnP search is stopped.
        /// </summary>
        private void Phase2ViewType()
        {
            Height = MinHeight = MaxHeight = 350;
            Title = ResourceReader.GetLocalizedString("titleLoad", ResourceReader.Type.LoadProject);
            stackPanelSearching.Visibility = Visibility.Collapsed;
            Refresh(stackPanelSearching);
            stackPanelLoading.Visibility = Visibility.Visible;
            ProjectLoader.Instance.StopUpnPSearch();
        }

        /// <summary>
        /// Thread entry point for the UPnP search started from SwitchView.
        /// </summary>
        void StartUpnPSearch()
        {
            ProjectLoader.Instance.StartUpnPSearch();
        }

        /// <summary>
        /// Central view switch. Every call first stops any UPnP search, so only the Searching case
        /// starts a new one. Several cases call back into the loading chain or open dialogs, so
        /// calls can nest.
        /// </summary>
        private void SwitchView(DialogMode newMode)
        {
            var log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            log.Debug("Begin");
            Mode = newMode;
            log.Debug("stopping UPNP");
            ProjectLoader.Instance.StopUpnPSearch();
            log.Debug(Mode.ToString());
            switch (Mode)
            {
                case DialogMode.Searching:
                    // Clears any wait cursor left over from an abandoned load.
                    Mouse.OverrideCursor = null;
                    Phase1ViewType();
                    // With UPnP disabled the progress panel stays hidden and no search runs; the
                    // user reaches projects through the advanced button.
                    if (!Properties.Settings.Default.DisableUPnP)
                    {
                        stackPanelProgress.Visibility = Visibility.Visible;
                        progressPanel.Visibility = Visibility.Visible;
                        Refresh(stackPanelProgress);
                        Refresh(progressPanel);
                        log.Debug("Running thread");
                        // Searches off the UI thread. The result comes back as a count through
                        // Instance_uPnPcompleted.
                        new Thread(StartUpnPSearch).Start();
                    }
                    break;
                case DialogMode.OneInstalation:
                    Phase1ViewType();
                    stackPanelInstalationOne.Visibility = Visibility.Visible;
                    oneInstalation.ToolTip = _instalationProjectModel.Description;
                    oneInstalation.Content = _instalationProjectModel.DisplayDir;
                    break;
                case DialogMode.ManyInstalation:
                    Phase1ViewType();
                    stackPanelInstalations.Visibility = Visibility.Visible;
                    manyInstalation.Content = ResourceReader.GetLocalizedString("manyInstalationsText", ResourceReader.Type.LoadProject);
                    break;
                case DialogMode.NoInstalation:
                    Phase1ViewType();
                    stackPanelInstalationNo.Visibility = Visibility.Visible;
                    noInstalation.Content = ResourceReader.GetLocalizedString("noInstalationsText", ResourceReader.Type.LoadProject);
                    break;
                case DialogMode.Loading:
                    Phase2ViewType();
                    RefreshLoading();
                    stackPanelStatus.Visibility = Visibility.Collapsed;
                    Refresh(stackPanelStatus);
                    break;
                case DialogMode.LoadingDisc:
                    Phase2ViewType();
                    // A disk-only load never talks to the controller, so only the step 4 row is
                    // left visible.
                    stackPanelStep1.Visibility = Visibility.Collapsed;
                    stackPanelStep2.Visibility = Visibility.Collapsed;
                    stackPanelStep3.Visibility = Visibility.Collapsed;
                    RefreshLoading();
                    stackPanelStatus.Visibility = Visibility.Collapsed;
                    Refresh(stackPanelStatus);
                    break;
                case DialogMode.LoadStatus:
                    Phase2ViewType();
                    RefreshLoading();
                    // Shows the status panel with the result text and icon, which SetErrorStatus
                    // and SetSuccessStatusAndCloseWindow fill in.
                    stackPanelStatus.Visibility = Visibility.Visible;
                    Refresh(stackPanelStatus);
                    break;
                case DialogMode.Manage:
                    Phase1ViewType();
                    stackPanelSearching.Visibility = Visibility.Collapsed;
                    Title = ResourceReader.GetLocalizedString("titleManage", ResourceReader.Type.LoadProject);
                    Refresh(stackPanelSearching);
                    // Opens the modal manage dialog from inside SwitchView. Its outcome can call
                    // SwitchView again before this call finishes.
                    ManageProjects();
                    break;
            }
            log.Debug("end");
        }

        /// <summary>
        /// Runs on the UI thread. A count of 1 stores the first entry of the found list and shows
        /// it, 0 shows the no-installation panel, and any other count, negatives included, shows
        /// the many-installations panel.
        /// </summary>
        private void InternaluPnpCompleted(object oCount)
        {
            switch ((int)oCount)
            {
                case 1:
                    Projects list = ProjectLoader.Instance.FoundInstallationsList();
                    _instalationProjectModel = list[0];
                    SwitchView(DialogMode.OneInstalation);
                    break;
                case 0:
                    SwitchView(DialogMode.NoInstalation);
                    break;
                default:
                    SwitchView(DialogMode.ManyInstalation);
                    break;
            }
        }

        /// <summary>
        /// Called from the search thread. The count is boxed into an object array to match
        /// ParameterizedThreadStart and posted to the UI dispatcher.
        /// </summary>
        void Instance_uPnPcompleted(int count)
        {
            Dispatcher.BeginInvoke(new ParameterizedThreadStart(InternaluPnpCompleted), new object[] { count });
        }

        /// <summary>
        /// Opens the loading gate and disables cancel and repeat so they cannot interrupt a running
        /// chain.
        /// </summary>
        private void StartLoading()
        {
            _loadingProcess = true;
            cancel.IsEnabled = false;
            repeat.IsEnabled = false;
        }

        /// <summary>
        /// Closes the gate so later loader callbacks are ignored, and enables cancel and repeat
        /// again.
        /// </summary>
        private void StopLoading()
        {
            _loadingProcess = false;
            cancel.IsEnabled = true;
            repeat.IsEnabled = true;
        }

        /// <summary>
        /// Entry point of every controller load. It shows the loading view, opens the gate and
        /// closes any open controller connection, so the connect step always starts fresh.
        /// </summary>
        public void Load()
        {
            SwitchView(DialogMode.Loading);
            StartLoading();
            if (ConToPcb.Singleton.IsOpened)
            {
                ConToPcb.Singleton.Close();
            }
            // A template is loaded straight from disk unless a cloud resource or, in ConnectWindow,
            // a server was chosen, and the controller is never contacted.
            if (_projectModel.IsTemplate() && _projectModel.PcbModel.ConnectionData == null && !UseWebSocket)
            {
                _projectModel.Status = ProjectModel.EStatus.loadFromDiscAlone;
                SwitchView(DialogMode.LoadingDisc);
                HandleLoad();
                return;
            }

            // Queued rather than called, so Load returns and the loading view can render before
            // ConnectAndLoad starts connecting.
            Dispatcher.BeginInvoke(new ThreadStart(ConnectAndLoad));
        }

        /// <summary>
        /// Turning LoadLast off here stops automatic loading of the last project on the next start.
        /// The Status the dialog leaves on its ProjectModel decides the next action.
        /// </summary>
        private void ManageProjects()
        {
            LoadLast = false;
            var v = new ManageProjects { Owner = this };
            v.ShowDialog();
            _projectModel = v.ProjectModel;

            switch (_projectModel.Status)
            {
                // A project chosen by path goes straight to HandleLoad without Load, so the
                // controller is not contacted.
                case ProjectModel.EStatus.loadFromPath:
                    SwitchView(DialogMode.LoadingDisc);
                    StartLoading();
                    HandleLoad();
                    break;
                case ProjectModel.EStatus.save:
                    ProjectLoader.Instance.SaveProject(_projectModel);
                    break;
                case ProjectModel.EStatus.loadFromInstallation:
                // These statuses need the controller, so they pass through Load, and Cancel will
                // return to the manage view.
                case ProjectModel.EStatus.loadFromLastConnections:
                case ProjectModel.EStatus.loadFromDisc:
                case ProjectModel.EStatus.loadFromIp:
                    _loadingFrom = LoadingFrom.Manage;
                    Load();
                    break;
                // Closes any controller connection as Load would, then loads the project from disk
                // alone.
                case ProjectModel.EStatus.loadFromDiscAlone:
                    SwitchView(DialogMode.LoadingDisc);
                    if (ConToPcb.Singleton.IsOpened)
                    {
                        ConToPcb.Singleton.Close();
                    }
                    StartLoading();
                    _loadingFrom = LoadingFrom.Manage;
                    HandleLoad();
                    break;
                case ProjectModel.EStatus.exit:
                    // Closing from the manage dialog's exit choice ends the application.
                    CloseAndShutdown();
                    break;
                case ProjectModel.EStatus.create:
                    // A created project is handed to ProjectLoader and the window closes with the
                    // application kept running.
                    ProjectLoader.Instance.CreateProject(_projectModel);
                    CloseOnly();
                    break;
                case ProjectModel.EStatus.close:
                    CloseOnly();
                    break;
                case ProjectModel.EStatus.search:
                    SwitchView(DialogMode.Searching);
                    break;
                case ProjectModel.EStatus.error:
                    SwitchView(DialogMode.LoadStatus);
                    break;
            }
        }

        /// <summary>
        /// Sets the flag that RibbonWindow_Closing reads and then closes the window.
        /// </summary>
        private void CloseAndShutdown()
        {
            _shutdownApp = true;
            Close();
        }

        /// <summary>
        /// Clears the flag so RibbonWindow_Closing keeps the application running.
        /// </summary>
        private void CloseOnly()
        {
            _shutdownApp = false;
            Close();
        }

        /// <summary>
        /// With a project already loaded, only the window closes; otherwise the application ends.
        /// </summary>
        private void Exit()
        {
            if (ProjectLoader.Instance.ProjectLoaded == true)
            {
                CloseOnly();
            }
            else
            {
                CloseAndShutdown();
            }
        }

        /// <summary>
        /// Refreshes protocols and gateways through a BaseAddModuleModel built on the main project
        /// view model. Each successful load path calls it after the project is in place.
        /// </summary>
        void UpdateProtocolsAndGateways()
        {
            var a = new BaseAddModuleModel(_applicationMainViewModel.ProjectViewModel);
            a.UpdateProtocolsAndGateways();
        }

        /// <summary>
        /// The flag is set only around StartCloudConnection. That method returns once Open has been
        /// called, so the flag is cleared before any socket reply arrives.
        /// </summary>
        private void CloudConnect_Click(object sender, RoutedEventArgs e)
        {
            if (!_cloudConnecting)
            {
                _cloudConnecting = true;
                StartCloudConnection();
            }

            _cloudConnecting = false;
        }

        /// <summary>
        /// Records the calling dispatcher for later socket replies, creates the socket on first
        /// use, and forces TLS 1.2 both process-wide and on the socket before Open. Open does not
        /// wait for a result; replies come in through the handlers. Any exception is only written
        /// to debug output, and the socket is closed.
        /// </summary>
        private void StartCloudConnection()
        {
            try
            {
                _wsDispatcher = Dispatcher.CurrentDispatcher;
                if (_tempWebSocket == null)
                {
                    // The socket is created once and reused, so its handlers are attached here,
                    // once.
                    _tempWebSocket =
                        new WebSocket4Net.WebSocket("wss://cloud.example/webapp-interface/", "", null, null, "", "",
                            WebSocket4Net.WebSocketVersion.None, null, SslProtocols.None);
                    _tempWebSocket.MessageReceived += TempWebSocketOnOnMessage;
                    _tempWebSocket.Closed += TempWebSocketOnOnClose;
                    _tempWebSocket.Error += TempWebSocketOnOnError;
                    _tempWebSocket.Opened += TempWebSocketOnOpened;
                }

                // ServicePointManager.SecurityProtocol is process-wide, so this setting also
                // applies to every other HTTP connection the application makes.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                _tempWebSocket.Security.EnabledSslProtocols = SslProtocols.Tls12;

                _tempWebSocket.Open();
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
                _tempWebSocket?.Close();
                return;
            }
        }

        /// <summary>
        /// Only signals _statusLock. The resource request is not sent here;
        /// TempWebSocketOnOnMessage sends it in reply to a message from the server.
        /// </summary>
        private void TempWebSocketOnOpened(object sender, EventArgs e)
        {
            _statusLock.Set();
        }

        /// <summary>
        /// Socket errors are only logged; the user sees no message and the window stays as it is.
        /// </summary>
        private void TempWebSocketOnOnError(object sender, SuperSocket.ClientEngine.ErrorEventArgs errorEventArgs)
        {
            Debug.WriteLine($"WS disconnected: {errorEventArgs.Exception}");
            return;
        }

        /// <summary>
        /// A closed socket is only logged. RunProjectFromWs closes it itself after reading the
        /// resource list.
        /// </summary>
        private void TempWebSocketOnOnClose(object sender, EventArgs eventArgs)
        {
            Debug.WriteLine($"WS disconnected");
            return;
        }

        /// <summary>
        /// Runs on the socket's thread and parses each message into WebSocketMessage. Any UI work
        /// is posted to _wsDispatcher. Any exception, including a missing action_name or status, is
        /// caught and logged, so one bad message does not stop later ones.
        /// </summary>
        private void TempWebSocketOnOnMessage(object sender, WebSocket4Net.MessageReceivedEventArgs e)
        {
            try
            {
                var dataAsJson =
                    (WebSocketMessage)Newtonsoft.Json.JsonConvert.DeserializeObject(e.Message, typeof(WebSocketMessage));
                Debug.WriteLine(e.Message);
                Debug.WriteLine($"dataAsJson==null? {dataAsJson == null}");
                if (dataAsJson == null)
                {
                    return;
                }

                // Only a successful get_client_resources reply leads on to selection. Every other
                // action name triggers a get_client_resources request; an error reply to that
                // request is not answered with another one.
                if (dataAsJson.action_name.Equals("get_client_resources") && dataAsJson.status.Equals("ok"))
                {
                    _wsDispatcher.BeginInvoke((Action)(() => RunProjectFromWs(e.Message)));
                }
                else if (dataAsJson.action_name.Equals("check_resource_status"))
                {
                    // Single throws when no resource, or more than one, has the given unique_id,
                    // and the catch below absorbs it. A missing key in dataDict throws in the same
                    // way.
                    var dataDict =
                        (Dictionary<string, string>)Newtonsoft.Json.JsonConvert.DeserializeObject(e.Message, typeof(Dictionary<string, string>));
                    var client = _clientResources.Single(p => p.UniqueId == dataDict["unique_id"]);
                    client.Online = dataDict["resource_session_status"] == "online";
                    _statusLock.Set();
                }
                else if (!dataAsJson.action_name.Equals("get_client_resources"))
                {
                    // SendWsMessage runs on the UI dispatcher, half-second sleep included.
                    _wsDispatcher.BeginInvoke((Action)SendWsMessage);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
                return;
            }
        }

        /// <summary>
        /// Turns a flat reply into WebSocketResource entries. The number of unique_id_ keys gives
        /// n, and indices 0 to n-1 are read. For example, keys unique_id_0 and unique_id_1 give two
        /// resources with Id 0 and 1, each marked online. A missing companion key such as
        /// friendly_name_1 makes the indexer throw. After the list is built, the socket is closed,
        /// the cloud route is switched on and the user is asked to pick a resource.
        /// </summary>
        private void RunProjectFromWs(string message)
        {
            var dataDict =
                (Dictionary<string, string>)Newtonsoft.Json.JsonConvert.DeserializeObject(message, typeof(Dictionary<string, string>));

            //data is formated to dict: for instance "avatar_id_1","00000000-0000-0000-0000-000000000000"
            //for each resource
            //first the numbering starts in 0 since it is counter with ID of 
            var resourcesCount = dataDict.Count(p => p.Key.StartsWith("unique_id_"));

            _clientResources.Clear();

            for (int i = 0; i < resourcesCount; i++)
            {
                var resource = new WebSocketResource
                {
                    Id = i,
                    AvatarId = dataDict[$"avatar_id_{i}"],
                    FriendlyName = dataDict[$"friendly_name_{i}"],
                    ResourceType = dataDict[$"resource_type_{i}"],
                    UniqueId = dataDict[$"unique_id_{i}"],
                    Online = true
                };
                _clientResources.Add(resource);
            }

            // The socket is closed once the list is read. UseWebSocket makes ConnectAndLoad build
            // cloud connection data instead of using the stored address.
            _tempWebSocket.Close();
            UseWebSocket = true;

            _projectModel.Status = ProjectModel.EStatus.loadFromInstallation;
            SelectResource(_clientResources);
            // Loading starts only when a resource was chosen. Otherwise the window stays on its
            // current view.
            if (_myServer != null)
            {
                Load();
            }
        }

        /// <summary>
        /// Opens GUI for selecting BRINOTIA among all HOMERs with specified e-mail
        /// </summary>
        private void SelectResource(List<WebSocketResource> clientResources)
        {
            var winSelectCloudResource = new SelectCloudResourceWindow(clientResources);
            winSelectCloudResource.ShowDialog();
            // SelectedItem is null when nothing was selected, and the cast of null leaves
            // _myServer null, which callers check.
            _myServer = (WebSocketResource)winSelectCloudResource.LvServers.SelectedItem;
        }

        private void SendWsMessage()
        {
            Debug.WriteLine($"Sending data get_client_resources");
            Thread.Sleep(TimeSpan.FromSeconds(0.5));
            _tempWebSocket.Send($"{{\"action_name\":\"get_client_resources\",\"email\":{Newtonsoft.Json.JsonConvert.ToString(cloudEmailTextBox.Text)}}}");
            Debug.WriteLine($"{{\"action_name\":\"get_client_resources\",\"email\":{Newtonsoft.Json.JsonConvert.ToString(cloudEmailTextBox.Text)}}}");
            Debug.WriteLine($"Sent get_client_resources");
        }

        /// <summary>
        /// The only check on the address is that it contains an @ sign; that is enough to enable
        /// the connect button.
        /// </summary>
        private void CloudEmailTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            CloudConnectButton.IsEnabled = cloudEmailTextBox.Text.Contains("@");
        }

        /// <summary>
        /// Minimising this window minimises its Owner as well, so Owner must be set whenever the
        /// window can be minimised.
        /// </summary>
        private void RibbonWindow_StateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Minimized)
            {
                Owner.WindowState = WindowState.Minimized;
            }
        }

        private void lastProject_Click(object sender, RoutedEventArgs e)
        {
            LoadLastProject();
        }

        /// <summary>
        /// Fills the current model from the last project and marks it as a disk load. Load still
        /// connects to the controller, and a cancel returns to the search view.
        /// </summary>
        private void LoadLastProject()
        {
            _projectModel.Copy(_lastProjectModel);
            _projectModel.Status = ProjectModel.EStatus.loadFromDisc;
            _loadingFrom = LoadingFrom.Searching;
            Load();
        }

        private void additionalOperation_Click(object sender, RoutedEventArgs e)
        {
            SwitchView(DialogMode.Manage);
        }

        /// <summary>
        /// Reads the found list again and uses its first entry, the same one InternaluPnpCompleted
        /// showed. A cancel returns to the search view.
        /// </summary>
        private void oneInstalation_Click(object sender, RoutedEventArgs e)
        {
            Projects list = ProjectLoader.Instance.FoundInstallationsList();
            _projectModel.Copy(list[0]);
            _projectModel.Status = ProjectModel.EStatus.loadFromInstallation;
            _loadingFrom = LoadingFrom.Searching;
            Load();
        }

        /// <summary>
        /// Starts a new UPnP search when none was found.
        /// </summary>
        private void noInstalation_Click(object sender, RoutedEventArgs e)
        {
            SwitchView(DialogMode.Searching);
        }

        private void manyInstalation_Click(object sender, RoutedEventArgs e)
        {
            SwitchView(DialogMode.Manage);
        }

        /// <summary>
        /// Resets the authentication counter so a retry gets the full number of attempts. A
        /// disk-only project is reloaded directly; anything else repeats the whole Load, including
        /// a new connection.
        /// </summary>
        private void repeat_Click(object sender, RoutedEventArgs e)
        {
            _authenticateRetryCounter = 0;
            StartLoading();
            if (_projectModel.Status == ProjectModel.EStatus.loadFromDiscAlone)
            {
                HandleLoad();
            }
            else
            {
                Load();
            }
        }

        /// <summary>
        /// The gate is closed first so pending loader callbacks do nothing. The view then returns
        /// to where the load started; Undefined falls back to search.
        /// </summary>
        private void Cancel()
        {
            StopLoading();
            switch (_loadingFrom)
            {
                case LoadingFrom.Searching:
                    SwitchView(DialogMode.Searching);
                    break;
                case LoadingFrom.Manage:
                    SwitchView(DialogMode.Manage);
                    break;
                case LoadingFrom.Undefined:
                    SwitchView(DialogMode.Searching);
                    break;
                default:
                    Close();
                    break;
            }
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
        }

        private void exit_Click(object sender, RoutedEventArgs e)
        {
            Exit();
        }

        /// <summary>
        /// Copies ReconnectedSameServer into UserSettingsOverwrite and detaches the UPnP handler; a
        /// NotImplementedException from either is ignored. Only when _shutdownApp is still set does
        /// it stop the search and shut down the whole application.
        /// </summary>
        void RibbonWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                ProjectLoader.Instance.UserSettingsOverwrite = ProjectLoader.Instance.ReconnectedSameServer;
                UregisterEvents();
            }
            catch (NotImplementedException)
            {
                // not need any measures
            }
            if (!_shutdownApp)
            {
                return;
            }
            try
            {
                ProjectLoader.Instance.StopUpnPSearch();
            }
            catch (NotImplementedException)
            {
                // not need any measures
            }
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Gives ConToPcb this window's dispatcher and starts step 1. On the cloud route, the
        /// connection data is replaced with the cloud address, the entered e-mail and the chosen
        /// resource's id and name, so _myServer must not be null here. When no encrypted password
        /// is present, the Password dialog comes first. Declining it closes the connection and
        /// loads from disk if the project file exists, and otherwise ends with a cancellation
        /// error.
        /// </summary>
        public void ConnectAndLoad()
        {
            if (!_loadingProcess)
            {
                return;
            }
            ConToPcb.Singleton.AttachGUIDispatcher(Dispatcher);
            if (UseWebSocket)
            {
                //set required data from temporarily established connecttion
                _projectModel.PcbModel.ConnectionData = new PcbConnectionData
                {
                    IP = $"wss://cloud.example/webapp-interface/",
                    Email = cloudEmailTextBox.Text,
                    ServerUID = _myServer.UniqueId,
                    ServerNameWS = _myServer.FriendlyName
                };

                if (_projectModel.PcbModel.ConnectionData.PasswordEncrypted == null)
                {
                    var p = new Password(_projectModel) { Owner = this };
                    var dlgResult = p.ShowDialog();
                    if (dlgResult == true)
                    {
                        Step0Status();
                        _pcbProjectLoader.Connect(_projectModel.PcbModel);
                    }
                    else
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                        ConToPcb.Singleton.Close();
                        if (ProjectLoader.Instance.FileExist(_projectModel.Path))
                        {
                            _projectModel.Status = ProjectModel.EStatus.loadFromDiscAlone;
                            SwitchView(DialogMode.LoadingDisc);
                            HandleLoad();
                        }
                        else
                        {
                            Step2Status(new StepExecutionStatus { Success = false, Message = ResourceReader.GetLocalizedString("cancelOnUserRequest", ResourceReader.Type.LoadProject) });
                        }
                    }
                }
                else
                {
                    Step0Status();
                    _pcbProjectLoader.Connect(_projectModel.PcbModel);
                }
            }
            else
            {
                Step0Status();
                _pcbProjectLoader.Connect(_projectModel.PcbModel);
            }
        }

        /// <summary>
        /// RunProjectFromWs sets this to true once a cloud resource list has been read; from then
        /// on ConnectAndLoad and ConnectionStatus follow the cloud route.
        /// </summary>
        public bool UseWebSocket { get; set; }

        /// <summary>
        /// On success, marks step 1 done, tells ConToPcb the connection is open and starts
        /// authentication, whose answer comes to AuthenticateStatus. On failure, the cloud route
        /// offers the resource list again, and a direct connection asks for an IP address.
        /// </summary>
        private void ConnectionStatus(StepExecutionStatus status)
        {
            if (!_loadingProcess)
            {
                return;
            }

            if (status.Success)
            {
                Step1Status(status);
                ConToPcb.Singleton.FireConnectionOpened();
                _pcbProjectLoader.Authenticate(_projectModel.PcbModel);
            }
            else
            {
                // If the cloud connect fails, the resource is marked offline and the user picks
                // again. Choosing nothing ends step 1 with the cancellation message.
                if (UseWebSocket)
                {
                    _myServer.Online = false;
                    SelectResource(_clientResources);

                    if (_myServer != null)
                    {
                        Load();
                    }
                    else
                    {
                        Step1Status(new StepExecutionStatus { Success = false, Message = ResourceReader.GetLocalizedString("cancelOnUserRequest", ResourceReader.Type.LoadProject) });
                    }
                }
                else
                {
                    RunIpAddress();
                }
            }
        }

        /// <summary>
        /// Lets the user edit the address in _projectModel. Accepting either returns to search,
        /// when the dialog set the search status, or connects again, with the result back in
        /// ConnectionStatus. Declining falls back to the disk copy when the project file exists,
        /// and otherwise fails step 1 with the cancellation message.
        /// </summary>
        private void RunIpAddress()
        {
            if (!_loadingProcess)
            {
                return;
            }
            Mouse.OverrideCursor = null;
            var ipa = new IPAddress(_projectModel) { Owner = this };
            var dlgResult = ipa.ShowDialog();
            if (dlgResult == true)
            {
                Mouse.OverrideCursor = Cursors.Wait;
                if (_projectModel.Status == ProjectModel.EStatus.search)
                {
                    SwitchView(DialogMode.Searching);
                }
                else
                {
                    _pcbProjectLoader.Connect(_projectModel.PcbModel);
                }
            }
            else
            {
                Mouse.OverrideCursor = Cursors.Wait;
                if (ProjectLoader.Instance.FileExist(_projectModel.Path))
                {
                    _projectModel.Status = ProjectModel.EStatus.loadFromDiscAlone;
                    SwitchView(DialogMode.LoadingDisc);
                    HandleLoad();
                }
                else
                {
                    Step1Status(new StepExecutionStatus { Success = false, Message = ResourceReader.GetLocalizedString("cancelOnUserRequest", ResourceReader.Type.LoadProject) });
                }
            }
        }

        /// <summary>
        /// Each call adds one to the counter, and normal handling continues while the counter is
        /// below AuthenticationRetryCount + 2. If that count were 3, calls one to four are handled
        /// and the fifth closes the connection and fails step 2. A failure with the connection
        /// still open asks for the password again; with it closed, step 1 is restarted after 300
        /// ms.
        /// </summary>
        private void AuthenticateStatus(StepExecutionStatus status)
        {
            if (!_loadingProcess)
            {
                return;
            }

            _authenticateRetryCounter++;

            if (_authenticateRetryCounter < PcbProjectLoader.AuthenticationRetryCount + 2)
            {
                if (status.Success)
                {
                    _authenticateRetryCounter = 0;
                    Step2Status(status);

                    // This wait and the one before a reconnect block the thread the callback
                    // arrives on.
                    Thread.Sleep(200);

                    CheckFirmvareVersion();
                }
                else
                {
                    if (ConToPcb.Singleton.IsOpened)
                    {
                        RunPassword();
                    }
                    else
                    {
                        Step0Status();
                        Thread.Sleep(300);
                        _pcbProjectLoader.Connect(_projectModel.PcbModel);
                    }
                }
            }
            else
            {
                if (ConToPcb.Singleton.IsOpened)
                    ConToPcb.Singleton.Close();
                _authenticateRetryCounter = 0;
                Step2Status(new StepExecutionStatus { Success = false, Message = string.Format(LoadProject_Res.After3retries, status.Message) });
            }
        }

        /// <summary>
        /// Compares the entry assembly version with the controller firmware to choose memory flags
        /// and a library version. The same firmware on a 2.4 or later application enables DMA and
        /// dynamic memory, and otherwise disables both. A 2.4 or later application facing different
        /// firmware switches by the controller's main version: 2.3.15 and 2.3.12 turn on
        /// compatibility mode with the 2.3.15 library, and 2.5.0 and 2.5.1 load their own library.
        /// Any other main version keeps the current settings. Every case except the last reads
        /// server information next.
        /// </summary>
        private void CheckFirmvareVersion()
        {
            var assembly = Assembly.GetEntryAssembly()?.GetName().Version;

            //Case when the version of the configurator and used driver is the same
            if (_pcbProjectLoader.IsFirmwareTheSame())
            {
                if (assembly != null && assembly.Major == 2 && assembly.Minor >= 4)
                {
                    VelviBex.Utils.Consts.UseDMAforAll = true;
                    VelviBex.Utils.Consts.UseDynamicMemory = true;
                }
                else
                {
                    VelviBex.Utils.Consts.UseDynamicMemory = false;
                    VelviBex.Utils.Consts.UseDMAforAll = false;
                }
                if (!VelviBex.Utils.Consts.CompatibilityMode && _applicationMainViewModel.LibVersion == "2.3.15.0")
                {
                    _applicationMainViewModel.LoadLibrary(new Version("2.4.0"), this);
                }
                CheckServerInfo();
            }
            else if (assembly != null && assembly.Major == 2 && assembly.Minor >= 4)
            {
                if (_pcbProjectLoader.GetMainVersion() == "2.3.15")
                {
                    Consts.UseDMAforAll = false;
                    Consts.UseDynamicMemory = false;
                    Consts.CompatibilityMode = true;
                    ProjectLoader.Instance.CompatibilityMode = true;
                    _applicationMainViewModel.LoadLibrary(new Version("2.3.15"), this);
                    // Consts.VersionMinor and VersionBuild are set to the controller's own
                    // version: 3 and 15 here, 3 and 12 in the next branch.
                    Consts.VersionMinor = 3;
                    Consts.VersionBuild = 15;
                }
                else if (_pcbProjectLoader.GetMainVersion() == "2.3.12")
                {
                    Consts.UseDMAforAll = false;
                    Consts.UseDynamicMemory = false;
                    Consts.CompatibilityMode = true;
                    _applicationMainViewModel.LoadLibrary(new Version("2.3.15"), this);
                    ProjectLoader.Instance.CompatibilityMode = true;
                    Consts.VersionMinor = 3;
                    Consts.VersionBuild = 12;
                }
                else if (_pcbProjectLoader.GetMainVersion() == "2.5.0")
                {
                    Consts.UseDMAforAll = true;
                    Consts.UseDynamicMemory = true;
                    _applicationMainViewModel.LoadLibrary(new Version("2.5.0"), this);
                }
                else if (_pcbProjectLoader.GetMainVersion() == "2.5.1")
                {
                    Consts.UseDMAforAll = true;
                    Consts.UseDynamicMemory = true;
                    _applicationMainViewModel.LoadLibrary(new Version("2.5.1"), this);
                }

                CheckServerInfo();

            }
            else
            {
                // driver and application are using different versions
                RunFirmvareVersionNotMatched();
            }
        }

        /// <summary>
        /// Closes the gate first, so callbacks from the abandoned chain are ignored, and closes the
        /// controller connection before the dialog opens. Accepting the dialog opens the manage
        /// view; declining it returns to search.
        /// </summary>
        private void RunFirmvareVersionNotMatched()
        {
            _loadingProcess = false;
            Mouse.OverrideCursor = null;
            var f = new FirmwareVersion(_pcbProjectLoader.GetMainVersion(), _pcbProjectLoader.GetHCVersion()) { Owner = this, Mode = FirmwareVersion.DialogMode.load };
            ConToPcb.Singleton.Close();

            var dlgResult = f.ShowDialog();
            SwitchView(dlgResult == true ? DialogMode.Manage : DialogMode.Searching);
        }

        /// <summary>
        /// Accepting sends a new authentication request, whose answer returns to AuthenticateStatus
        /// with the counter not reset. Declining closes the connection and loads from disk when the
        /// project file exists, and otherwise fails step 2 with the cancellation message.
        /// </summary>
        private void RunPassword()
        {
            if (!_loadingProcess)
            {
                return;
            }

            Mouse.OverrideCursor = null;
            var p = new Password(_projectModel) { Owner = this };
            var dlgResult = p.ShowDialog();
            if (dlgResult == true)
            {
                Mouse.OverrideCursor = Cursors.Wait;
                _pcbProjectLoader.Authenticate(_projectModel.PcbModel);
            }
            else
            {
                Mouse.OverrideCursor = Cursors.Wait;
                ConToPcb.Singleton.Close();
                if (ProjectLoader.Instance.FileExist(_projectModel.Path))
                {
                    _projectModel.Status = ProjectModel.EStatus.loadFromDiscAlone;
                    SwitchView(DialogMode.LoadingDisc);
                    HandleLoad();
                }
                else
                {
                    Step2Status(new StepExecutionStatus { Success = false, Message = ResourceReader.GetLocalizedString("cancelOnUserRequest", ResourceReader.Type.LoadProject) });
                }
            }
        }

        /// <summary>
        /// Sets SaveOrginalFile on the current model, creates the project through ProjectLoader and
        /// refreshes protocols and gateways. The project always comes from _projectModel, not from
        /// the argument.
        /// </summary>
        void CreateNewProject(ProjectModel pm)
        {
            _projectModel.SaveOrginalFile = true;
            ProjectLoader.Instance.CreateProject(_projectModel);
            UpdateProtocolsAndGateways();
        }

        /// <summary>
        /// Asks the controller to fill _projectModel. If that fails, whatever the model now points
        /// at is loaded from disk, a new project is created when that load reports an error, and
        /// the window closes as a success. If it succeeds, the project XML is read: on success the
        /// versions are checked, an empty controller project leads to a new project, and any other
        /// failure marks step 3.
        /// </summary>
        private void LoadFromPcb()
        {
            if (!_loadingProcess)
            {
                return;
            }

            _pcbProjectLoader.GetPcbProjectModel(ref _projectModel, p =>
            {
                if (!p.Success)
                {
                    var cur = Cursor;
                    Cursor = Cursors.Arrow;
                    ProjectLoader.Instance.LoadProject(_projectModel);
                    Cursor = cur;
                    if (_projectModel.Status == ProjectModel.EStatus.error)
                    {
                        CreateNewProject(_projectModel);
                    }
                    UpdateProtocolsAndGateways();
                    SetSuccessStatusAndCloseWindow();
                    return;
                }

                if (p.Success)
                {
                    _pcbProjectLoader.LoadXml(q =>
                    {
                        if (q.Success)
                        {
                            Thread.Sleep(100);
                            // A false result from CheckHcVersion, as for a project from a newer
                            // version, stops the chain with step 3 marked failed.
                            if (!CheckHcVersion().Success)
                            {
                                SetErrorStatus(imageStep3, q.Message);
                                return;
                            }
                            Thread.Sleep(100);
                            CheckProjectVersion();
                            return;
                        }
                        if (q.Status == StepExecutionStatus.ErrorStatus.projectEmpty)
                        {
                            CreateNewProject(_projectModel);
                            SetSuccessStatusAndCloseWindow();
                            return;
                        }
                        SetErrorStatus(imageStep3, q.Message);
                    });

                    return;
                }
            });
        }

        /// <summary>
        /// A server that already has a name counts as configured and returns true after a 300 ms
        /// pause. Otherwise the new-server dialog opens for the controller's address, and the
        /// result is true only when programming reported success.
        /// </summary>
        private bool ConfigureServer()
        {
            Thread.Sleep(300);
            if (!string.IsNullOrEmpty(_projectModel.PcbModel.ConnectionData.Name))
            {
                return true;
            }
            var sw = new ManageServer(ManageServer.ServerSetupMode.newServer, _projectModel.PcbModel.ConnectionData.IP) { Owner = this };
            sw.ShowDialog();
            return sw.ProgramingStatus == ManageServer.ServerProgramingStatus.success;
        }

        /// <summary>
        /// Reads server information and records whether this is the server already connected. After
        /// configuration it reads the information again, so a name set during configuration is
        /// included. It then prepares the project folder, saves the status file and reads the
        /// project. Failed configuration cancels the load.
        /// </summary>
        private void CheckServerInfo()
        {
            if (!_loadingProcess)
            {
                return;
            }
            _pcbProjectLoader.GetServerInfo(p =>
            {
                _projectModel.PcbModel = _pcbProjectLoader.GetPcbModel();
                ProjectLoader.Instance.ReconnectedSameServer = ProjectLoader.Instance.IsCurrentConnection(_projectModel.PcbModel.ConnectionData);
                if (ConfigureServer())
                {
                    _pcbProjectLoader.GetServerInfo(q => {
                        _projectModel.PcbModel = _pcbProjectLoader.GetPcbModel();
                        RunServerFolder();
                        ProjectLoader.Instance.SaveStatusBin(_projectModel);
                        Thread.Sleep(200);
                        LoadFromPcb();
                    });
                }
                else
                {
                    Cancel();
                }
            });
        }

        /// <summary>
        /// Builds a folder name from a server name. The name is trimmed, and every character that
        /// is not an ASCII letter, digit, underscore or hyphen becomes an underscore, so " Dom
        /// Ładny! " becomes "Dom__adny_". Empty or whitespace-only input throws.
        /// </summary>
        public static string GenerateFolderForServer(string baseName)
        {
            if (string.IsNullOrWhiteSpace(baseName))
            {
                throw new Exception("Invalid server name provided to folder creation method!");
            }

            baseName = baseName.Trim();
            var generatedFolder = baseName.Aggregate("", (current, t) => current + (new[] { '_', '-' }.Contains(t)
                || ('a' <= t && t <= 'z')
                || ('A' <= t && t <= 'Z')
                || ('0' <= t && t <= '9')
          ? t
          : '_'));

            var generatedFolderOutput = generatedFolder;
            var i = 0;

            // A numeric suffix is added until the name is free. If "Home.pcbsolution" exists, the
            // result is "Home-1", then "Home-2", and so on. The suffix is always added to the sanitised
            // base, never to an earlier attempt.
            while (ProjectLoader.Instance.DirectoryExist(generatedFolderOutput + ProjectModel.SolutionExtenstion))
            {
                i++;
                generatedFolderOutput = $"{generatedFolder}-{i}";
            }

            return generatedFolderOutput;
        }

        /// <summary>
        /// Derives the project folder from the server name and creates the directory if it is
        /// missing. The name must be non-empty, or GenerateFolderForServer throws.
        /// </summary>
        private void RunServerFolder()
        {
            if (!_loadingProcess)
            {
                return;
            }
            _projectModel.PcbModel.FolderName = GenerateFolderForServer(_projectModel.PcbModel.ConnectionData.Name);
            if (!ProjectLoader.Instance.DirectoryExist(_projectModel))
            {
                ProjectLoader.Instance.CreateDirectory(_projectModel);
            }
        }

        /// <summary>
        /// Returns failure with no message when the gate is closed. A project from a newer version
        /// shows an error and fails. An older one only warns and still succeeds. A controller with
        /// no program warns and leaves Success true but sets Status to projectEmpty. Any other
        /// result passes silently.
        /// </summary>
        private StepExecutionStatus CheckHcVersion()
        {
            if (!_loadingProcess)
            {
                return new StepExecutionStatus { Success = false };
            }
            var s = new StepExecutionStatus { Success = true };
            var result = _pcbProjectLoader.VerifyVersions();

            if (result == VelviBex.ViewModel.Dialogs.FlashLoadingViewModel.FlashAndVersionCheckResult.NewerInPcb)
            {
                var msg = VelviBex.View.Dialogs.FlashLoadingDialog_Res.ProjectFromNewerVersionVelviBexCannotBeLoaded;
                var title = VelviBex.View.Dialogs.FlashLoadingDialog_Res.LoadingErrorMessage;

                VelviBex.View.Dialogs.MessageBox.Show(msg, title, MessageBoxButton.OK, MessageBoxImage.Hand, false);

                s.Message = VelviBex.View.Dialogs.FlashLoadingDialog_Res.InvalidProjectVersionCaption;
                s.Success = false;
            }

            if (result == VelviBex.ViewModel.Dialogs.FlashLoadingViewModel.FlashAndVersionCheckResult.OlderInPcb)
            {
                var msg = VelviBex.View.Dialogs.FlashLoadingDialog_Res.ProjectFromDifferentVersionVelviBexProjectWillBeConvertedToCurrentVersionRemoteControlWillBeDisabled;
                var title = VelviBex.View.Dialogs.FlashLoadingDialog_Res.DifferentVersionMessage;
                
                VelviBex.View.Dialogs.MessageBox.Show(msg, title, MessageBoxButton.OK, MessageBoxImage.Exclamation, false);
            }

            if (result == VelviBex.ViewModel.Dialogs.FlashLoadingViewModel.FlashAndVersionCheckResult.PcbHasNoProgram)
            {
                var msg = VelviBex.View.Dialogs.FlashLoadingDialog_Res.PcbHasNoProgram_ErrorMessage;
                var title = VelviBex.View.Dialogs.FlashLoadingDialog_Res.PcbHasNoProgram_ErrorCaption;

                VelviBex.View.Dialogs.MessageBox.Show(msg, title, MessageBoxButton.OK, MessageBoxImage.Exclamation, false);

                s.Status = StepExecutionStatus.ErrorStatus.projectEmpty;
            }

            return s;
        }

        /// <summary>
        /// Seeds a fresh default model with a copy of _projectModel and lets the controller fill
        /// it, then compares the two versions. An otherZero result offers a new project. A thisZero
        /// result loads from the installation, using the read-only variant when the disk project is
        /// read-only. Equal versions load from disk. Different versions ask the user which copy to
        /// use, and closing that dialog keeps the disk copy.
        /// </summary>
        private void CheckProjectVersion()
        {
            if (!_loadingProcess)
            {
                return;
            }
            _pcbProjectModel = ProjectModel.DefaultPcbSolution;
            _pcbProjectModel.Copy(_projectModel);

            _pcbProjectLoader.GetPcbProjectModel(ref _pcbProjectModel, p =>
            {
                if (p.Success)
                {
                    switch (_projectModel.CompareVersion(_pcbProjectModel))
                    {
                        case ProjectModel.EVersion.otherZero:
                            RunNewProject();
                            break;
                        case ProjectModel.EVersion.thisZero:
                            _projectModel.Status = ProjectLoader.Instance.IsReadOnly(_projectModel) ? ProjectModel.EStatus.loadFromInstallationAlone
                                                                                                    : ProjectModel.EStatus.loadFromInstallation;
                            HandleLoad();
                            break;
                        case ProjectModel.EVersion.same:
                            _projectModel.Status = ProjectModel.EStatus.loadFromDisc;
                            HandleLoad();
                            break;
                        case ProjectModel.EVersion.different:
                            // Directory.GetFiles throws when the project folder does not exist. If
                            // several work files match, only the first one listed is offered.
                            var list = Directory.GetFiles(Path.Combine(ProjectLoader.Instance.WorkingFolder, _projectModel.FolderName), "*" + ProjectModel.WorkProjectFileNamePart);
                            if (list.Length != 0)
                            {
                                var workProject = ProjectLoader.CreateProjectModelFromPath(list[0], false);
                                var vCprovider = new ChoiceProjectVersion { DiscVersionDateText = workProject.DateTime, DiscVersionText = workProject.No, IsWorkFile = true, InstalationVersionDateText = _pcbProjectModel.DateTime, InstalationVersionText = _pcbProjectModel.No };
                                if (vCprovider.ShowDialog().GetValueOrDefault())
                                {
                                    if (vCprovider.SelectedVersion == ChoiceProjectVersion.Selected.fromInstalation)
                                    {
                                        _projectModel.Status = ProjectModel.EStatus.loadFromInstallation;
                                    }
                                    else
                                    {
                                        _projectModel.Copy(workProject);
                                        _projectModel.Status = ProjectModel.EStatus.loadFromDisc;
                                    }
                                    HandleLoad();
                                }
                                else
                                {
                                    _projectModel.Status = ProjectModel.EStatus.loadFromDisc;
                                    HandleLoad();
                                }
                            }
                            else
                            {
                                var vCprovider = new ChoiceProjectVersion { DiscVersionDateText = _projectModel.DateTime, DiscVersionText = _projectModel.No, IsWorkFile = true, InstalationVersionDateText = _pcbProjectModel.DateTime, InstalationVersionText = _pcbProjectModel.No };
                                if (vCprovider.ShowDialog().GetValueOrDefault())
                                {
                                    _projectModel.Status = vCprovider.SelectedVersion == ChoiceProjectVersion.Selected.fromInstalation ? ProjectModel.EStatus.loadFromInstallation : ProjectModel.EStatus.loadFromDisc;
                                    HandleLoad();
                                }
                                else
                                {
                                    _projectModel.Status = ProjectModel.EStatus.loadFromDisc;
                                    HandleLoad();
                                }
                            }
                            break;
                    }
                }
                else
                {
                    // A failed read ends step 4 with failure and no message.
                    Step4Status(new StepExecutionStatus { Success = (p.Success) });
                }
            });
        }

        /// <summary>
        /// Accepting the dialog creates the new project. Declining still closes the window as a
        /// success, and when no project was loaded before, the application is shut down at once,
        /// without waiting for the one-second close timer.
        /// </summary>
        private void RunNewProject()
        {
            if (!_loadingProcess)
            {
                return;
            }
            Mouse.OverrideCursor = null;
            var np = new NewProject(_projectModel) { Owner = this };
            var dlgResult = np.ShowDialog();
            if (dlgResult == true)
            {
                CreateNewProject(_projectModel);
                SetSuccessStatusAndCloseWindow();
            }
            else
            {
                if (ProjectLoader.Instance.ProjectLoaded == true)
                {
                    SetSuccessStatusAndCloseWindow();
                }
                else
                {
                    SetSuccessStatusAndCloseWindow();
                    Application.Current.Shutdown();
                }
            }
        }

        /// <summary>
        /// The last step. The step 4 bar is reset to the range 0 to 1 so the fractions from
        /// LoadingProgress fill it. The project Status picks where the data comes from, each branch
        /// leaves its result in s, and Step4Status shows it. Only on success are the compatibility
        /// settings applied and the window closed.
        /// </summary>
        private void HandleLoad()
        {
            if (!_loadingProcess)
            {
                return;
            }
            progressBarStep4.Maximum = 1;
            progressBarStep4.Value = 0;

            var s = new StepExecutionStatus { Success = true };
            switch (_projectModel.Status)
            {
                case ProjectModel.EStatus.loadFromDiscAlone:
                    ProjectLoader.Instance.LoadProject(_projectModel);
                    if (_projectModel.Status == ProjectModel.EStatus.error)
                    {
                        s.Success = false;
                        s.Message = _projectModel.ErrorMessage;
                    }
                    break;
                case ProjectModel.EStatus.loadFromDisc:
                    // A disk load first writes the controller's XML as the project file when none
                    // exists under the working directory, then records the connection and loads
                    // through the controller loader before loading the disk project.
                    if (!File.Exists(Path.Combine(Properties.Settings.Default.WorkingDirectory, _projectModel.Path)))
                        ProjectLoader.Instance.SaveProjectFromXml(_pcbProjectModel, _pcbProjectLoader.XML());
                    ProjectLoader.Instance.AddToLastConnections(_projectModel);
                    s = _pcbProjectLoader.LoadProject(false);
                    if (s.Success)
                    {
                        ProjectLoader.Instance.LoadProject(_projectModel);
                        if (_projectModel.Status == ProjectModel.EStatus.error)
                        {
                            s.Success = false;
                            s.Message = _projectModel.ErrorMessage;
                        }
                        else
                        {
                            if (!(_pcbProjectLoader.flashLoadingViewModel.Security == null))
                            {
                                // Security and cloud blocks read from flash are decoded as UTF-8
                                // with NUL characters removed, so a block padded with zero bytes
                                // counts as empty and is skipped. Security settings are applied
                                // only after the user agrees; cloud settings are applied without
                                // asking.
                                var security = Encoding.UTF8.GetString(_pcbProjectLoader.flashLoadingViewModel.Security);
                                security = security.Replace("\0", "");
                                if (!string.IsNullOrEmpty(security))
                                {
                                    var r = MessageBox.Show(LoadProject_Res.Security_File_Exists, @LoadProject_Res.LoadProject_HandleLoad_Uprawnienia, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                                    if (r == System.Windows.Forms.DialogResult.Yes)
                                        ProjectLoader.Instance.InjectSecurity(Newtonsoft.Json.JsonConvert.DeserializeObject<Security>(security));
                                }
                            }
                            if (!(_pcbProjectLoader.flashLoadingViewModel.Cloud == null))
                            {
                                var cloud = Encoding.UTF8.GetString(_pcbProjectLoader.flashLoadingViewModel.Cloud);
                                cloud = cloud.Replace("\0", "");
                                if(!string.IsNullOrEmpty(cloud))
                                    ProjectLoader.Instance.InjectCloud(Newtonsoft.Json.JsonConvert.DeserializeObject<Cloud>(cloud));
                            }
                            UpdateProtocolsAndGateways();
                        }
                    }
                    break;
                // A read-only installation is loaded by the controller loader alone, with no disk
                // project load afterwards.
                case ProjectModel.EStatus.loadFromInstallationAlone:
                    ProjectLoader.Instance.AddToLastConnections(_pcbProjectModel);
                    Mouse.OverrideCursor = Cursors.Wait;
                    s = _pcbProjectLoader.LoadProject(true);
                    if (s.Success)
                        UpdateProtocolsAndGateways();
                    break;
                case ProjectModel.EStatus.loadFromInstallation:
                case ProjectModel.EStatus.loadFromLastConnections:
                case ProjectModel.EStatus.loadFromIp:
                    // These statuses always write the controller XML as the project file before
                    // loading it, and then check _pcbProjectModel, not _projectModel, for errors.
                    ProjectLoader.Instance.SaveProjectFromXml(_pcbProjectModel, _pcbProjectLoader.XML());
                    ProjectLoader.Instance.AddToLastConnections(_pcbProjectModel);
                    Mouse.OverrideCursor = Cursors.Wait;
                    s = _pcbProjectLoader.LoadProject(false);
                    if (s.Success)
                    {
                        ProjectLoader.Instance.LoadProject(_pcbProjectModel);
                        if (_pcbProjectModel.Status == ProjectModel.EStatus.error)
                        {
                            s.Success = false;
                            s.Message = _pcbProjectModel.ErrorMessage;
                        }
                        else
                        {
                            UpdateProtocolsAndGateways();
                        }
                    }
                    break;
                // Exceptions from the load are turned into the step message, and an error status
                // set by the loader overrides that message.
                case ProjectModel.EStatus.loadFromPath:
                    Mouse.OverrideCursor = Cursors.Wait;
                    try
                    {
                        ProjectLoader.Instance.LoadProject(_projectModel);
                    }
                    catch (Exception e)
                    {
                        Mouse.OverrideCursor = null;
                        s.Success = false;
                        s.Message = e.Message;
                    }
                    if (_projectModel.Status == ProjectModel.EStatus.error)
                    {
                        s.Success = false;
                        s.Message = _projectModel.ErrorMessage;
                    }
                    break;
                // Any other status, such as save or create, cannot be loaded here and ends with
                // the undefined load type message.
                default:
                    s.Success = false;
                    s.Message = LoadProject_Res.undefinedLoadType;
                    break;
            }
            Step4Status(s);

            if (!s.Success)
            {
                return;
            }
            SetVersions(_projectModel);
            SetSuccessStatusAndCloseWindow();
        }

        /// <summary>
        /// Hands the loaded project to ProjectLoader to set the compatibility mode that matches it.
        /// </summary>
        private static void SetVersions(ProjectModel projectModel)
        {
            ProjectLoader.Instance.SetCompatibilityMode(projectModel);
        }

        /// <summary>
        /// Starts step 1: a wait cursor, a running bar in row 1, and icons in rows 2 to 4 until
        /// their turn comes.
        /// </summary>
        private void Step0Status()
        {
            if (!_loadingProcess)
            {
                return;
            }
            Mouse.OverrideCursor = Cursors.Wait;
            imageStep1.Visibility = Visibility.Collapsed;
            progressBarStep1.Visibility = Visibility.Visible;

            imageStep2.Visibility = Visibility.Visible;
            progressBarStep2.Visibility = Visibility.Collapsed;
            imageStep3.Visibility = Visibility.Visible;
            progressBarStep3.Visibility = Visibility.Collapsed;
            imageStep4.Visibility = Visibility.Visible;
            progressBarStep4.Visibility = Visibility.Collapsed;
            RefreshLoading();
        }

        /// <summary>
        /// Each StepNStatus swaps its own bar for an icon. On success it marks the row done and
        /// starts the next row's bar; on failure it shows the error, which also stops loading.
        /// </summary>
        private void Step1Status(StepExecutionStatus status)
        {
            if (!_loadingProcess)
            {
                return;
            }
            progressBarStep1.Visibility = Visibility.Collapsed;
            imageStep1.Visibility = Visibility.Visible;
            if (status.Success)
            {
                SetStepSuccessStatus(imageStep1);
                imageStep2.Visibility = Visibility.Collapsed;
                progressBarStep2.Visibility = Visibility.Visible;
            }
            else
            {
                SetErrorStatus(imageStep1, status.Message);
            }
            RefreshLoading();
        }

        /// <summary>
        /// Sets the step 3 bar's maximum from the reported total and resets it to 0. The refresh is
        /// posted at Send priority, the highest dispatcher priority.
        /// </summary>
        private void ReadProjectInfoStatus(StepExecutionStatus status)
        {
            if (!_loadingProcess)
            {
                return;
            }
            progressBarStep3.Maximum = status.ProgressMax;
            progressBarStep3.Value = 0;
            Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(RefreshLoading));
        }

        /// <summary>
        /// Same pattern as Step1Status for row 2; success hands over to the step 3 bar.
        /// </summary>
        private void Step2Status(StepExecutionStatus status)
        {
            if (!_loadingProcess)
            {
                return;
            }
            progressBarStep2.Visibility = Visibility.Collapsed;
            imageStep2.Visibility = Visibility.Visible;
            if (status.Success)
            {
                SetStepSuccessStatus(imageStep2);
                imageStep3.Visibility = Visibility.Collapsed;
                progressBarStep3.Visibility = Visibility.Visible;
            }
            else
            {
                SetErrorStatus(imageStep2, status.Message);
            }
            RefreshLoading();
        }

        /// <summary>
        /// Same pattern for row 3; success hands over to the step 4 bar.
        /// </summary>
        private void Step3Status(StepExecutionStatus status)
        {
            if (!_loadingProcess)
            {
                return;
            }
            progressBarStep3.Visibility = Visibility.Collapsed;
            imageStep3.Visibility = Visibility.Visible;
            if (status.Success)
            {
                SetStepSuccessStatus(imageStep3);
                imageStep4.Visibility = Visibility.Collapsed;
                progressBarStep4.Visibility = Visibility.Visible;
            }
            else
            {
                SetErrorStatus(imageStep3, status.Message);
            }
            RefreshLoading();
        }

        /// <summary>
        /// The last row has no next bar. On failure it also hides the repeat button.
        /// </summary>
        private void Step4Status(StepExecutionStatus status)
        {
            if (!_loadingProcess)
            {
                return;
            }
            progressBarStep4.Visibility = Visibility.Collapsed;
            imageStep4.Visibility = Visibility.Visible;
            if (status.Success)
            {
                SetStepSuccessStatus(imageStep4);
            }
            else
            {
                SetErrorStatus(imageStep4, status.Message);
                repeat.Visibility = System.Windows.Visibility.Hidden;
            }
            RefreshLoading();
        }

        /// <summary>
        /// Ignores progressValue and advances the step 3 bar by one per call.
        /// </summary>
        private void ReadingProgress(int progressValue)
        {
            if (!_loadingProcess)
            {
                return;
            }
            progressBarStep3.Value = ++_progress;
            RefreshLoading();
        }

        /// <summary>
        /// Moves the bar by a fraction of the remaining distance. With a maximum of 1, a value of 0
        /// and two calls of 0.5, the bar goes to 0.5 and then 0.75. For fractions between 0 and 1
        /// it never passes the maximum.
        /// </summary>
        private void LoadingProgress(double progressValue)
        {
            if (!_loadingProcess)
            {
                return;
            }
            progressBarStep4.Value += (progressBarStep4.Maximum - progressBarStep4.Value) * progressValue;
            RefreshLoading();
        }

        /// <summary>
        /// Saves the project, shows the success text and icon, and starts a one-second timer that
        /// closes the window. The gate stays open until the timer fires, so this status screen
        /// stays active in the meantime.
        /// </summary>
        private void SetSuccessStatusAndCloseWindow()
        {
            if (!_loadingProcess)
            {
                return;
            }
            ProjectLoader.Instance.SaveProject();
            SwitchView(DialogMode.LoadStatus);
            RefreshLoading();
            statusText.Text = ResourceReader.GetLocalizedString("Success_Text", ResourceReader.Type.LoadProject);
            Refresh(statusText);

            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = _iSuccessBitmapUri32;
            bitmap.EndInit();
            imageStatus.Source = bitmap;
            Refresh(imageStatus);

            // Clears the local width values so the success text sizes to its content.
            statusText.ClearValue(FrameworkElement.WidthProperty);
            statusText.ClearValue(FrameworkElement.MaxWidthProperty);
            statusText.ClearValue(FrameworkElement.MinWidthProperty);

            stackPanelStatus.Visibility = Visibility.Visible;
            Refresh(stackPanelStatus);


            // A new timer is created on each call, and its tick handler closes the window.
            _iCloseWindowTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _iCloseWindowTimer.Tick += iCloseWindowTimer_Tick;
            _iCloseWindowTimer.Start();
            Media.PlaySuccessSound();
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Closes the gate before closing, so a second tick does nothing. CloseOnly keeps the
        /// application running.
        /// </summary>
        void iCloseWindowTimer_Tick(object sender, EventArgs e)
        {
            if (!_loadingProcess)
            {
                return;
            }
            _loadingProcess = false;
            _iCloseWindowTimer.Stop();
            _iCloseWindowTimer.IsEnabled = false;
            CloseOnly();
        }

        /// <summary>
        /// Sets the success icon on a step row; each call builds a new BitmapImage.
        /// </summary>
        private void SetStepSuccessStatus(Image image)
        {
            if (!_loadingProcess)
            {
                return;
            }
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = _iSuccessBitmapUri32;
            bitmap.EndInit();
            image.Source = bitmap;
        }

        /// <summary>
        /// Only while the gate is open does it show the error on the step row and the status panel,
        /// close the controller connection and play the error sound. StopLoading runs in every
        /// case, so cancel and repeat become usable again.
        /// </summary>
        private void SetErrorStatus(Image image, string errorMessage)
        {
            if (_loadingProcess)
            {
                SwitchView(DialogMode.LoadStatus);
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = _iErrorBitmapUri32;
                bitmap.EndInit();
                image.Source = bitmap;

                statusText.Text = errorMessage;
                bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = _iErrorBitmapUri32;
                bitmap.EndInit();
                imageStatus.Source = bitmap;

                ConToPcb.Singleton.Close();
                Mouse.OverrideCursor = null;
                Media.PlayErrorSound();
            }
            StopLoading();
        }

        /// <summary>
        /// Flushes the loading panel and every step row, bar and icon, so their new state is drawn
        /// even while the UI thread is busy.
        /// </summary>
        private void RefreshLoading()
        {
            if (!_loadingProcess)
            {
                return;
            }
            Refresh(stackPanelLoading);
            Refresh(stackPanelStep1);
            Refresh(stackPanelStep2);
            Refresh(stackPanelStep3);
            Refresh(stackPanelStep4);

            Refresh(progressBarStep1);
            Refresh(progressBarStep2);
            Refresh(progressBarStep3);
            Refresh(progressBarStep4);
            Refresh(imageStep1);
            Refresh(imageStep2);
            Refresh(imageStep3);
            Refresh(imageStep4);
        }

        /// <summary>
        /// Runs an empty delegate synchronously at Loaded priority. The call returns only after the
        /// dispatcher has handled all queued work of higher priority, layout and rendering
        /// included, so changes made just before become visible.
        /// </summary>
        public static void Refresh(DependencyObject obj)
        {
            obj.Dispatcher.Invoke(DispatcherPriority.Loaded, (NoArgDelegate)delegate { });
        }

        /// <summary>
        /// A concrete delegate type is needed because Dispatcher.Invoke takes a Delegate, and an
        /// anonymous method cannot be passed without one.
        /// </summary>
        delegate void NoArgDelegate();

        /// <summary>
        /// Pressing Enter starts the cloud connection, but only while the connect button is
        /// enabled, meaning the text contains an @ sign.
        /// </summary>
        private void CloudEmailTextBox_OnKeyUp(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Return)
            {
                if (CloudConnectButton.IsEnabled)
                {
                    StartCloudConnection();
                }
            }
        }
    }
}
