/*
 * Runs a modal dialog that connects to a PCB controller, authenticates, checks firmware and server
 * setup, reads the project stored on the device and writes the local project to it, showing each
 * stage as an icon or a progress bar. Control moves through asynchronous continuations.
 * ConnectAndRun starts a connect or authenticate call on the loader, and the status events wired
 * in RunProject_Loaded (ConnectionStatus, then AuthenticateStatus) move on to the next call.
 * AuthenticateStatus then nests callbacks through CheckIfServerConfigured, saveStatusBin and
 * Write. projectModel is shared state: each GetServerInfo continuation replaces its PcbModel with
 * the model read back from the device. A failing step shows an error through SetErrorStatus, which
 * switches to the loadStatus view so the user can repeat or cancel; full success shows a banner
 * and closes the window after one second.
 */
namespace VelviBex.ProjectManagement.View
{
    using ALDADEX.Visuals;
    using VelviBex.Model;
    using VelviBex.ProjectManagement.ViewModel;
    using VelviBex.IL;
    using VelviBex.ServerManagement.View;
    using VelviBex.Utils;
    using VelviBex.ViewModel;
    using PCBConnection;
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.ComponentModel;
    using System.Windows.Controls;
    using VelviBex.ProjectManagement.Model;
    using System.Windows.Media.Imaging;
    using WebSocket4Net;
    using System.Threading;

    /// <summary>
    /// Interaction logic for RunProject.xaml
    /// </summary>
    public partial class RunProject : Window
    {
        /// <summary>
        /// Current view mode. run disables repeat and cancel and hides the status panel; loadStatus
        /// enables them. It is changed through SwitchView.
        /// </summary>
        private DialogMode mode;
        private bool isTemplate;

        /// <summary>
        /// Project being run. Several continuations replace its PcbModel with the model read from
        /// the device, so later steps see server data rather than what the caller passed in.
        /// </summary>
        public ProjectModel projectModel;
        /// <summary>
        /// Performs connecting, authenticating, reading server info and reading the stored project
        /// XML. Its status events drive steps 1 to 3.
        /// </summary>
        private PcbProjectLoader pcbProjectLoader;
        /// <summary>
        /// Performs the RAM/ROM size check, flashing, and the save and restore of user settings. It
        /// receives this window so it can report back to it.
        /// </summary>
        private PcbProjectRunner pcbProjectRunner;
        private ApplicationMainViewModel _applicationMainViewModel;
        /// <summary>
        /// Only touched when UseWebSocket is true, in which case a failed connection marks it
        /// offline.
        /// </summary>
        private WebSocketResource _myServer;

        public DialogMode Mode
        {
            set { mode = value; }
            get { return mode; }
        }

        /// <summary>
        /// Only stores dependencies and builds the loader and runner. The sequence starts from
        /// Loaded, because the status handlers work with named controls that exist only after
        /// InitializeComponent.
        /// </summary>
        public RunProject(ApplicationMainViewModel a, ProjectModel pm, DialogMode newMode, bool isTemplate = false)
        {
            _applicationMainViewModel = a;
            projectModel = pm;
            this.isTemplate = isTemplate;
            this.Mode = newMode;
            pcbProjectLoader = new PcbProjectLoader(a);
            pcbProjectRunner = new PcbProjectRunner(a, this);
            InitializeComponent();
            Loaded += new RoutedEventHandler(RunProject_Loaded);
        }

        /// <summary>
        /// Runs once when the window is loaded. It sets the icon URIs, subscribes every status
        /// handler, and only then queues the first run, so no callback can arrive before a handler
        /// or icon is ready.
        /// </summary>
        private void RunProject_Loaded(object sender, RoutedEventArgs e)
        {
            SwitchView(mode);
            // Both URIs must be set before any step reports, because SetStepSuccessStatus and
            // SetErrorStatus build their images from these fields.
            iSuccessBitmapURI32 = new Uri("pack://application:,,,/Resources/Icons/32/OKIcon.png");
            iErrorBitmapURI32 = new Uri("pack://application:,,,/Resources/Icons/32/ErrorExclamationIcon.png");


            pcbProjectLoader.ConnectStatus += new PcbProjectLoader.UpdateStatus(ConnectionStatus);
            pcbProjectLoader.AuthenticateStatus += new PcbProjectLoader.UpdateStatus(AuthenticateStatus);
            pcbProjectLoader.ReadProjectInfoStatus += new PcbProjectLoader.UpdateStatus(ReadProjectInfoStatus);
            pcbProjectLoader.ReadProjectStatus += new PcbProjectLoader.UpdateStatus(Step3Status);
            // The progress callbacks are assigned with =, so they replace any earlier delegate,
            // while the status events are added with +=.
            pcbProjectLoader.ReadingProgressCallback = LoadingProgress;

            pcbProjectRunner.StartFlashProgrammingStatus += new PcbProjectRunner.UpdateStatus(StartFlashProgrammingStatus);
            pcbProjectRunner.WriteRamRomStatus += new PcbProjectRunner.UpdateStatus(Step4Status);
            pcbProjectRunner.PrepareProcessProgress += PrepareProgress;
            pcbProjectRunner.WriteProcessProgress = WrittingProgress;
            pcbProjectRunner.EndFlashProgrammingStatus += new PcbProjectRunner.UpdateStatus(Step5Status);

            // BeginInvoke queues the run, so Loaded returns and the window can paint before the
            // modal and blocking steps begin.
            this.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(ConnectAndRun), null);
        }

        /// <summary>
        /// Restarts the whole sequence from step 0. The handlers subscribed in Loaded stay
        /// attached, so they are not added again.
        /// </summary>
        private void repeat_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(ConnectAndRun), null);
        }

        /// <summary>
        /// run is used while working and loadStatus after an error. The enum has only these two
        /// values, so every call leaves the buttons in one of two known states.
        /// </summary>
        private void SwitchView(DialogMode newMode)
        {
            Mode = newMode;

            if (mode == DialogMode.run)
            {
                repeat.IsEnabled = false;
                cancel.IsEnabled = false;
                stackPanelStatus.Visibility = Visibility.Hidden;
            }
            else if (mode == DialogMode.loadStatus)
            {
                repeat.IsEnabled = true;
                cancel.IsEnabled = true;
                stackPanelStatus.Visibility = Visibility.Visible;
            }
        }

        private void RibbonWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Write clears ReconnectedSameServer before flashing, so after any run that reached
            // Write this copies false into UserSettingsOverwrite.
            ProjectLoader.Instance.UserSettingsOverwrite = ProjectLoader.Instance.ReconnectedSameServer;
        }

        private void RibbonWindow_StateChanged(object sender, EventArgs e)
        {
            // Minimizing the dialog also minimizes its owner. This needs Owner to be set before
            // the window is minimized.
            if (WindowState == System.Windows.WindowState.Minimized)
            {
                this.Owner.WindowState = WindowState;
            }
        }


        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult makes a window shown with ShowDialog return false to its
            // caller.
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Switch to RUN dialog mode and start all steps sequentially.
        /// </summary>
        public void ConnectAndRun()
        {
            // Resets every step visual and sets the wait cursor before either path starts, so a
            // repeat begins from a clean display.
            Step0Status();

            // If the connection is already open, step 1 is marked done at once and authentication
            // starts, and its result arrives in AuthenticateStatus. Otherwise the window's
            // Dispatcher is passed to the connection, and Connect reports back through
            // ConnectionStatus.
            if (ConToPcb.Singleton.IsOpened)
            {
                StepExecutionStatus connectStatus = new StepExecutionStatus()
                {
                    Success = true,
                };

                Step1Status(connectStatus);
                pcbProjectLoader.Authenticate(projectModel.PcbModel);
            }
            else
            {
                ConToPcb.Singleton.AttachGUIDispatcher(Dispatcher);
                pcbProjectLoader.Connect(projectModel.PcbModel);
            }
        }

        /// <summary>
        /// On success it marks step 1, fires the connection-opened notification and starts
        /// authentication. On failure the WebSocket path only marks the server offline and leaves
        /// step 1 spinning, while the other path asks the user for an address.
        /// </summary>
        private void ConnectionStatus(StepExecutionStatus status)
        {
            if (status.Success)
            {
                Step1Status(status);
                ConToPcb.Singleton.FireConnectionOpened();
                pcbProjectLoader.Authenticate(projectModel.PcbModel);
            }
            else
            {
                if (UseWebSocket)
                {
                    _myServer.Online = false;
                }
                else
                {
                    RunIPAddress();
                }
            }
        }

        /// <summary>
        /// Chosen by the caller. It decides only how ConnectionStatus handles a failed connection.
        /// </summary>
        public bool UseWebSocket { get; set; }

        /// <summary>
        /// If the user accepts the IPAddress dialog, Connect is retried and its result returns to
        /// ConnectionStatus. This can repeat until the user connects or cancels. On cancel, a
        /// project whose file exists closes the window with false; otherwise the window stays open
        /// with a cancel error on step 1, so the user can repeat.
        /// </summary>
        private void RunIPAddress()
        {
            // The wait cursor is cleared so the modal dialog is usable, and it is set back only
            // when a retry starts.
            Mouse.OverrideCursor = null;
            IPAddress IPAddressDialog = new IPAddress(projectModel);
            IPAddressDialog.Owner = this;
            bool? result = IPAddressDialog.ShowDialog();

            if (result ?? false)
            {
                Mouse.OverrideCursor = Cursors.Wait;
                pcbProjectLoader.Connect(projectModel.PcbModel);
            }
            else
            {
                if (ProjectLoader.Instance.FileExist(projectModel.Path))
                {
                    this.DialogResult = false;
                    Close();
                }
                else
                {
                    Step1Status(new StepExecutionStatus()
                    {
                        Success = false,
                        Message = ResourceReader.GetLocalizedString("cancelOnUserRequest", ResourceReader.Type.LoadProject)
                    });
                }
            }
        }

        /// <summary>
        /// A successful login runs this chain: firmware check, server configuration, status file
        /// save, then write. Each continuation runs only when the step before it reports. A failed
        /// login with the connection still open is handled as a password problem. With the
        /// connection closed, the device is reported as not responding.
        /// </summary>
        private void AuthenticateStatus(StepExecutionStatus status)
        {
            if (status.Success)
            {
                Step2Status(status);

                // On a mismatch CheckFirmvareVersion has already shown its dialog and closed the
                // window, so nothing else runs here.
                if (CheckFirmvareVersion())
                {
                    CheckIfServerConfigured(new Action<bool>(q =>
                    {
                        if (q)
                        {
                            saveStatusBin(new Action<bool>(p =>
                            {
                                // Cleared before writing. RibbonWindow_Closing later copies this
                                // flag into UserSettingsOverwrite.
                                ProjectLoader.Instance.ReconnectedSameServer = false;
                                Write(new Action<bool>(k =>
                                {
                                    // Only full success closes the window automatically. Failures
                                    // inside Write have already shown their errors and left the
                                    // window open in loadStatus.
                                    if (k)
                                    {
                                        SetSuccessStatusAndCloseWindow();
                                    }
                                }));
                            }));
                        }
                        else
                        {
                            // The user declined to set up the server, or setup failed, so the
                            // dialog closes with false.
                            this.DialogResult = false;
                            Close();
                        }
                    }));
                }
            }
            else
            {
                if (ConToPcb.Singleton.IsOpened)
                {
                    RunPassword();
                }
                else
                {
                    // Repeat and cancel are collapsed, then the display is reset and step 1 shows
                    // the error, so closing the window is the only way left.
                    status.Message = RunProject_Res.NotResponding;
                    cancel.Visibility = Visibility.Collapsed;
                    repeat.Visibility = Visibility.Collapsed;
                    Step0Status();
                    Step1Status(status);
                }
            }
        }

        /// <summary>
        /// An empty ConnectionData.Name in the model read from the device means the server is not
        /// configured. The user is asked whether to set it up. On yes, ManageServer runs in
        /// newServer mode for the device IP, and after a successful setup the server info is read
        /// again so PcbModel carries the new name before nextStep(true). Declining or a failed
        /// setup gives nextStep(false), and a named server gives nextStep(true) at once.
        /// </summary>
        private void CheckIfServerConfigured(Action<bool> nextStep)
        {
            pcbProjectLoader.GetServerInfo(new Action<bool>(p =>
            {
                projectModel.PcbModel = pcbProjectLoader.GetPcbModel();
                if (string.IsNullOrEmpty(projectModel.PcbModel.ConnectionData.Name))
                {
                    Mouse.OverrideCursor = null;
                    YesNo dialog = new YesNo(YesNo.DialogMode.newServer);
                    dialog.Owner = this;
                    
                    if(dialog.ShowDialog() == true)
                    {
                        ManageServer manageServer = new ManageServer(ManageServer.ServerSetupMode.newServer,projectModel.PcbModel.ConnectionData.IP);
                        manageServer.Owner = this;
                        manageServer.ShowDialog();
                        if(manageServer.ProgramingStatus == ManageServer.ServerProgramingStatus.success)
                        {
                            pcbProjectLoader.GetServerInfo(new Action<bool>(q =>
                            {
                                projectModel.PcbModel = pcbProjectLoader.GetPcbModel();
                                nextStep(true);
                            }));
                        }
                        else
                        {
                            nextStep(false);
                        }
                    }
                    else
                    {
                        nextStep(false);
                    }
                }
                else
                {
                    nextStep(true);
                }
            }));
        }

        /// <summary>
        /// Rejects the run in two cases: a schema that uses Modbus on a device whose ServerType is
        /// not the ModBusAsix firmware, or a mismatch with the project's main version. The Modbus
        /// check comes first, so it takes priority.
        /// </summary>
        private bool CheckFirmvareVersion()
        {
            //Odczyt wersji firmware z projektu
            //Odczyt obecnej wersji firmware ze sterownika
            string projectVersion = pcbProjectLoader.GetMainVersion();
            var pcbVersion = new Version(_applicationMainViewModel.LibVersion);
            var pcbSoftVersion = string.Format("{0}.{1}.{2}", pcbVersion.Major, pcbVersion.Minor, pcbVersion.Build);
            if (_applicationMainViewModel.ProjectViewModel.HomeDrawingViewModel.ModbusOnSchema && _applicationMainViewModel.FlashInfo.ServerType != (byte)VelviBex.ViewModel.Dialogs.FirmwareType.ModBusAsix)
            {
                RunModbusVersionNotMatched();
                return false;
            }

            if (pcbSoftVersion == projectVersion)
            {
                //Porównanie wersji
                return true;
            }
            else
            {
                RunFirmvareVersionNotMatched();
                return false;
            }
        }

        /// <summary>
        /// Shows the Modbus dialog modally, then closes the PCB connection and this window without
        /// setting DialogResult.
        /// </summary>
        private void RunModbusVersionNotMatched()
        {
            Mouse.OverrideCursor = null;
            ModbusVersion dialog = new ModbusVersion();
            dialog.Owner = this;
            dialog.ShowDialog();
            ConToPcb.Singleton.Close();
            Close();
        }

        /// <summary>
        /// Passes both the main and the HC version to the dialog in save mode, then closes the
        /// connection and the window just as the Modbus case does.
        /// </summary>
        private void RunFirmvareVersionNotMatched()
        {
            // dialog uruchamiany tu musi byc synchroniczne jako modal
            Mouse.OverrideCursor = null;
            FirmwareVersion dialog = new FirmwareVersion(pcbProjectLoader.GetMainVersion(), pcbProjectLoader.GetHCVersion());
            dialog.Owner = this;
            dialog.Mode = FirmwareVersion.DialogMode.save;
            dialog.ShowDialog();
            ConToPcb.Singleton.Close();
            Close();
        }

        /// <summary>
        /// Works like RunIPAddress but for the login. On accept, Authenticate is retried and its
        /// result goes back to AuthenticateStatus. On cancel, a project whose file exists closes
        /// the window; otherwise step 2 shows the cancel error.
        /// </summary>
        private void RunPassword()
        {
            Mouse.OverrideCursor = null;
            Password dialog = new Password(projectModel);
            dialog.Owner = this;
            bool? result = dialog.ShowDialog();

            if (result ?? false)
            {
                Mouse.OverrideCursor = Cursors.Wait;
                pcbProjectLoader.Authenticate(projectModel.PcbModel);
            }
            else
            {
                if (ProjectLoader.Instance.FileExist(projectModel.Path))
                {
                    this.DialogResult = false;
                    Close();
                }
                else
                {
                    Step2Status(new StepExecutionStatus()
                    {
                        Success = false,
                        Message = ResourceReader.GetLocalizedString("cancelOnUserRequest", ResourceReader.Type.LoadProject)
                    });
                }
            }
        }

        /// <summary>
        /// Refreshes the server info, derives and creates the server folder, and then saves the
        /// status file. The folder step comes first so the directory named in PcbModel.FolderName
        /// exists when SaveStatusBin is called. nextStep gets the flag from GetServerInfo.
        /// </summary>
        private void saveStatusBin(Action<bool> nextStep)
        {
            // Pobranie danych o urzadzeniu
            pcbProjectLoader.GetServerInfo(new Action<bool>(p =>
            {
                projectModel.PcbModel = pcbProjectLoader.GetPcbModel();
                RunServerFolder();
                ProjectLoader.Instance.SaveStatusBin(projectModel);
                nextStep(p);
            }));
        }

        //Obregniecie bialych znakow serverName, wydzielenie folderu dla serwera
        private void RunServerFolder()
        {
            // The folder name is built again from the current server name on every call. The
            // directory is created only if it is missing.
            projectModel.PcbModel.FolderName = LoadProject.GenerateFolderForServer(projectModel.PcbModel.ConnectionData.Name);

            if (!ProjectLoader.Instance.DirectoryExist(projectModel))
            {
                ProjectLoader.Instance.CreateDirectory(projectModel);
            }
        }

        /// <summary>
        /// Reading file from XML and ram/rom from pcb
        /// Making comparison and write if something is changed
        /// </summary>
        private void Write(Action<bool> callback)
        {
            // Step 3 reads the device project through SaveServerVersion; the same Step3Status
            // handler is also attached to the loader's ReadProjectStatus event. Then comes the
            // size check, and only if both pass does the runner flash.
            SaveServerVersion(new Action<StepExecutionStatus>(ret =>
            {
                Step3Status(ret);

                if (ret.Success)
                {
                    // A size failure reports on step 4 through ProjectSizeError, which leaves the
                    // PCB connection open.
                    ret = pcbProjectRunner.CheckRamRomSize();
                    if (ret.Success)
                    {
                        //Store UserSettings from remote so it can be restored after server reboot
                        UserSettingsDTO userSettings = pcbProjectRunner.GetUserSettingsDTO();//Step4
                        // The settings captured just before RunProject are what get restored after
                        // it.
                        pcbProjectRunner.RunProject(projectModel, new Action<StepExecutionStatus>(p =>
                        {
                            if (p.Success)
                            {
                                //Something is overwriting some of the settings. Try and restore them from local memory
                                Thread.Sleep(1500);
                                // The settings are restored on the device first and then copied
                                // into projectModel, so SaveLoadedProject stores the restored
                                // values.
                                pcbProjectRunner.RestoreUserSettingsOnRemote(userSettings);
                                pcbProjectRunner.PopulateUserSettingsOnProject(userSettings);

                                SaveLoadedProject();
                            }

                            callback(p.Success);
                        }));
                    }
                    else
                    {
                        CheckProjectSizeStatus(ret);
                        callback(ret.Success);
                    }
                }
                else
                {
                    callback(ret.Success);
                }
            }));
        }

        /// <summary>
        /// Fills a separate model from the device and compares its version with the local project.
        /// If the versions differ or the local file does not exist, the project XML is downloaded
        /// and saved, and the XML status is passed on. If they match and the file exists, it
        /// reports success without downloading.
        /// </summary>
        private void SaveServerVersion(Action<StepExecutionStatus> callback)
        {
            var ret = new StepExecutionStatus() { Success = false };
            try
            {
                ProjectModel pcbProjectModel = ProjectModel.DefaultPcbSolution;
                pcbProjectModel.Copy(projectModel);
                pcbProjectLoader.GetPcbProjectModel(ref pcbProjectModel, new Action <StepExecutionStatus>(p =>
                {
                    if (p.Success)
                    {
                        // Example: the device reports a different version than the local file, so
                        // the XML is read and saved from the device. With the same version and an
                        // existing file this branch is skipped.
                        if (pcbProjectModel.CompareVersion(projectModel)
                            != ProjectModel.EVersion.same || !ProjectLoader.Instance.FileExist(projectModel.Path))
                        {
                            pcbProjectLoader.LoadXml(new Action<StepExecutionStatus>(q =>
                            {
                                if (q.Success)
                                {
                                    //Zapisuje pobrany plik natychmiast
                                    ProjectLoader.Instance.SaveProjectFromXml(pcbProjectModel, pcbProjectLoader.XML());
                                }

                                callback(q);
                            }));
                        }
                        else
                        {
                            callback(new StepExecutionStatus() { Success = p.Success });
                        }
                    }
                    else if (p.Status == StepExecutionStatus.ErrorStatus.projectEmpty)
                    {
                        ret.Success = true;
                        callback(ret);
                    }
                }));
            }
            catch (System.Exception ex)
            {
                ret.Success = false;
                ret.Message = ex.Message;
            }
        }

        /// <summary>
        /// Saving Project after Run for effect
        /// </summary>
        private void SaveLoadedProject()
        {
            // Saves the run project to PathTmp and records it in the last connections list. Errors
            // are only logged, so the run result passed to Write's callback does not change.
            string tempProjectPath = projectModel.PathTmp;

            try
            {
                ProjectLoader.Instance.SaveProjectAfterRun(projectModel, tempProjectPath);
                ProjectLoader.Instance.AddToLastConnections(projectModel);
            }
            catch (Exception e)
            {
                App.AppFlowLog.Error(e);
            }
        }

        #region Status functions

        private void Step0Status()
        {
            // Shows step 1 as in progress and steps 2 to 4 as idle icons. Step 5 is left as it is.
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
        /// Steps 1 to 3 follow one pattern. The step's bar is hidden and its icon shown; success
        /// marks it and starts the next step's bar, and failure shows the error and closes the
        /// connection.
        /// </summary>
        private void Step1Status(StepExecutionStatus status)
        {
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
                SetErrorStatus(imageStep1, status.Message, true);
            }
            RefreshLoading();
        }

        private void CheckProjectSizeStatus(StepExecutionStatus status)
        {
            ProjectSizeError(status.Message);
            // Send priority makes the refresh run ahead of other queued dispatcher work.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new NoArgDelegate(RefreshLoading));
        }

        private void ProjectSizeError(string message)
        {
            // The step 4 bar is reset and the error is shown without closing the connection, so
            // the device stays connected after a size or flash-start error.
            progressBarStep4.Value = 0;
            progressBarStep4.Visibility = Visibility.Collapsed;
            imageStep4.Visibility = Visibility.Visible;
            SetErrorStatus(imageStep4, message, false);
        }

        private void StartFlashProgrammingStatus(StepExecutionStatus status)
        {
            progressBarStep4.Value = 0;
            if (status.Success)
            {
                // ProgressMax becomes the step 4 maximum, which PrepareProgress and
                // WrittingProgress then fill.
                progressBarStep4.Maximum = status.ProgressMax;
            }
            else
            {
                ProjectSizeError(status.Message);
            }
            
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new NoArgDelegate(RefreshLoading));
        }

        private void ReadProjectInfoStatus(StepExecutionStatus status)
        {
            // Each LoadingProgress call adds one unit, so ProgressMax acts as the number of
            // callbacks expected for step 3.
            progressBarStep3.Maximum = status.ProgressMax;
            progressBarStep3.Value = 0;
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new NoArgDelegate(RefreshLoading));
        }

        private void Step2Status(StepExecutionStatus status)
        {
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
                SetErrorStatus(imageStep2, status.Message, true);
            }
            RefreshLoading();
        }

        private void Step3Status(StepExecutionStatus status)
        {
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
                SetErrorStatus(imageStep3, status.Message, true);
            }
            RefreshLoading();
        }

        private void Step4Status(StepExecutionStatus status)
        {
            // Hidden keeps the bar's layout space, unlike the Collapsed used in steps 1 to 3.
            progressBarStep4.Visibility = Visibility.Hidden;
            imageStep4.Visibility = Visibility.Visible;

            if (status.Success)
            {
                SetStepSuccessStatus(imageStep4);
            }
            else
            {
                SetErrorStatus(imageStep4, status.Message, true);
            }
            RefreshLoading();
        }

        private void Step5Status(StepExecutionStatus status)
        {
            // Step 5 is set only by the runner's end-of-flashing event.
            progressBarStep5.Visibility = Visibility.Hidden;
            imageStep5.Visibility = Visibility.Visible;
            if (status.Success)
            {
                SetStepSuccessStatus(imageStep5);
            }
            else
            {
                SetErrorStatus(imageStep5, status.Message, true);
            }
            RefreshLoading();
        }

        private void LoadingProgress(int progressValue)
        {
            // progressValue is not used: each call adds one to ProgressL. For example, with a
            // maximum of 40 the bar is full after 40 calls.
            progressBarStep3.Value = ++ProgressL;
            RefreshLoading();
        }

        private void WrittingProgress(int progressValue)
        {
            // Shares ProgressW with PrepareProgress. For example, 2.5 from preparation followed by
            // two write calls gives 4.5.
            progressBarStep4.Value = ++ProgressW;
            RefreshLoading();
        }

        private void PrepareProgress(double progressValue)
        {
            // Adds fractional amounts, which is why ProgressW is a double.
            ProgressW += progressValue;
            progressBarStep4.Value = ProgressW;
            RefreshLoading();
        }

        private void SetSuccessStatusAndCloseWindow()
        {
            // Each Refresh call forces a repaint so the banner appears before the timer starts.
            statusText.Text = RunProject_Res.Succes_Text;
            Refresh(statusText);

            //Update the properties of the new build image.
            BitmapImage imageSourceSuccess = new BitmapImage();
            imageSourceSuccess.BeginInit();
            imageSourceSuccess.UriSource = iSuccessBitmapURI32;
            imageSourceSuccess.EndInit();
            imageStatus.Source = imageSourceSuccess;
            Refresh(imageStatus);

            // Clearing the width limits lets the success text size to its content instead of the
            // error text's layout.
            statusText.ClearValue(FrameworkElement.WidthProperty);
            statusText.ClearValue(FrameworkElement.MaxWidthProperty);
            statusText.ClearValue(FrameworkElement.MinWidthProperty);


            stackPanelStatus.Visibility = Visibility.Visible;
            Refresh(stackPanelStatus);

            // A DispatcherTimer raises Tick on the UI thread, so Close can be called from it
            // directly.
            iCloseWindowTimer = new System.Windows.Threading.DispatcherTimer();
            iCloseWindowTimer.Interval = TimeSpan.FromSeconds(1);
            iCloseWindowTimer.Tick += new EventHandler(iCloseWindowTimer_Tick);
            iCloseWindowTimer.Start();

            Media.PlaySuccessSound();
            Mouse.OverrideCursor = null;
        }

        private System.Windows.Threading.DispatcherTimer iCloseWindowTimer;
        void iCloseWindowTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped first so Close runs only once.
            iCloseWindowTimer.Stop();
            iCloseWindowTimer.IsEnabled = false;
            Close();
        }

        private void SetStepSuccessStatus(Image image)
        {
            // A new BitmapImage is built on each call from the URI set in Loaded.
            BitmapImage imageSourceSuccess = new BitmapImage();
            imageSourceSuccess.BeginInit();
            imageSourceSuccess.UriSource = iSuccessBitmapURI32;
            imageSourceSuccess.EndInit();
            image.Source = imageSourceSuccess;
        }

        private Uri iSuccessBitmapURI32;
        private Uri iErrorBitmapURI32;

        private void SetErrorStatus(Image image, string errorMessage, bool closeConnection = true)
        {
            // Every error switches to loadStatus, which enables repeat and cancel and shows the
            // status panel.
            SwitchView(DialogMode.loadStatus);

            BitmapImage imageSourceError = new BitmapImage();
            imageSourceError.BeginInit();
            imageSourceError.UriSource = iErrorBitmapURI32;
            imageSourceError.EndInit();
            image.Source = imageSourceError;
            statusText.Text = errorMessage;

            // A second BitmapImage is built for the banner icon, apart from the one given to the
            // step image.
            imageSourceError = new BitmapImage();
            imageSourceError.BeginInit();
            imageSourceError.UriSource = iErrorBitmapURI32;
            imageSourceError.EndInit();
            imageStatus.Source = imageSourceError;

            // Closing the connection makes the next ConnectAndRun go through Connect, because
            // IsOpened is then false.
            if (closeConnection)
            {
                ConToPcb.Singleton.Close();
            }

            Mouse.OverrideCursor = null;
            Media.PlayErrorSound();
        }

        #endregion Status functions

        #region Commons

        /// <summary>
        /// Counters for the step 3 and step 4 bars. ProgressW is a double because PrepareProgress
        /// adds fractional amounts.
        /// </summary>
        private int ProgressL;
        private double ProgressW;

        /// <summary>
        /// Repaints every step panel, bar and icon, so changes made during long work on the UI
        /// thread show up at once.
        /// </summary>
        private void RefreshLoading()
        {
            Refresh(stackPanelRunning);
            Refresh(stackPanelStep1);
            Refresh(stackPanelStep2);
            Refresh(stackPanelStep3);
            Refresh(stackPanelStep4);
            Refresh(stackPanelStep5);
            Refresh(progressBarStep1);
            Refresh(progressBarStep2);
            Refresh(progressBarStep3);
            Refresh(progressBarStep4);
            Refresh(progressBarStep5);
            Refresh(imageStep1);
            Refresh(imageStep2);
            Refresh(imageStep3);
            Refresh(imageStep4);
            Refresh(imageStep5);
        }

        private delegate void NoArgDelegate();
        /// <summary>
        /// Invoke blocks until this empty delegate runs at Loaded priority. Render has a higher
        /// priority, so any pending render happens first, and this is how the display refreshes
        /// during synchronous steps.
        /// </summary>
        public static void Refresh(DependencyObject obj)
        {
            obj.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Loaded, new NoArgDelegate(delegate { }));
        }
        #endregion Commons

        /// <summary>
        /// Selects the button and panel state that SwitchView applies.
        /// </summary>
        public enum DialogMode
        {
            run,
            loadStatus
        };
    }//end RunProject
}//end namespace VelviBex.ProjectManagement.View
