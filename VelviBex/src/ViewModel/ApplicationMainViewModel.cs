/*
 * Acts as the main window's view model. It owns lazily created project, remote control and
 * notification sink view models, and routes zoom, keyboard, file and dialog commands to them.
 * Connection events from the ConToPcb singleton drive IsConnectionOpened, the flash icon
 * visibility and the remote control's grayed and enabled state. The FlashInfo setter turns PCB
 * flash data into firmware, com and router version strings and recomputes the icons. Creating a
 * home drawing reads those versions to load a library and set compatibility mode, and user
 * settings come from the project, merged with the remote side's when remote control is enabled.
 */
using VelviBex.Command;
using VelviBex.Model;
using VelviBex.ProjectManagement.Model;
using VelviBex.View;
using VelviBex.View.Dialogs;
using VelviBex.ViewModel.Dialogs;
using VelviBex.ViewModel.Converters;
using VelviBex.ViewModel.MainWorkArea;
using System;
using System.IO;
using System.Linq;
using System.Text;
using VelviBex.IL;
using System.Windows;
using System.Windows.Input;
using VelviBex.ProjectManagement.View;
using System.Windows.Threading;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Media.Imaging;
using System.Reflection;
using log4net;
using VelviBex.ServerManagement;
using VelviBex.ServerManagement.View;
using System.Diagnostics;
using VelviBex.ProjectManagement.ViewModel;
using VelviBex.UsersManagement.Model;

namespace VelviBex.ViewModel
{
    public partial class ApplicationMainViewModel : ViewModelBase
    {
        /// <summary>
        /// Both flash icons start hidden; SetFlashIconsVisibility recomputes them from the
        /// connection state and FlashInfo whenever either changes.
        /// </summary>
        private Visibility fPcbFlashProgrammingIconVisible = Visibility.Collapsed;
        private Visibility fPcbFlashLoadingIconVisible = Visibility.Collapsed;


        public delegate void ProjectLoadedEventHandler(object sender, ProjectLoadedEventArgs e);
        
        /// <summary>
        /// Immutable payload for ProjectLoaded: both flags are set once in the constructor and only
        /// exposed through getters.
        /// </summary>
        public class ProjectLoadedEventArgs : EventArgs
        {
            readonly private bool compatibilityMode;
            readonly private bool template = false;

            public ProjectLoadedEventArgs(bool template, bool compatibilityMode)
            {
                this.template = template;
                this.compatibilityMode = compatibilityMode;
            }

            public bool CompatibilityMode
            {
                get
                {
                    return compatibilityMode;
                }
            }

            public bool IsTemplate
            {
                get { return template; }
            }
        }

        /// <summary>
        /// Backing field for SavingProject, whose setter raises PropertyChanged only on an actual
        /// change.
        /// </summary>
        private bool _SavingProject ;
        /// <summary>
        /// Static and shared by all instances: each constructor call increments it, and a remote
        /// control view model copies its value as ParentCounter when that view model is first
        /// created.
        /// </summary>
        public static int Counter = 0;

        /// <summary>
        /// Logger named after this class, used here for connection-loss and firmware-version
        /// messages.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Separate named logger that records user-level flow steps such as new, load and save of
        /// projects.
        /// </summary>
        private static readonly ILog AppFlowLog = LogManager.GetLogger("CurrentAppFlowLog");

        private string fApplicationTitle;
        private ViewModelBase fSelectedMainWorkAreaViewModel;
        private ProjectViewModel fProjectViewModel;
        private RemoteControlViewModel fRemoteControlViewModel;
        private NotificationSinkViewModel fNotificationSinkViewModel;
        private RelayCommand fLoadSchematicImageCommand;
        /// <summary>
        /// Starts at 1, the same value the constructor assigns, so that assignment stops at the
        /// setter's equality check and pushes no scale to any drawing.
        /// </summary>
        private double fZoom = 1;
        private ICommand fIncreaseZoomCommand;
        private ICommand fDecreaseZoomCommand;
        private ICommand fZoomTo1_2Command;
        private ICommand fZoomTo1_1Command;
        private ICommand fZoomTo2_1Command;
        private RelayCommand showLicenceCommand;
        /// <summary>
        /// Static flag read by EditUserSettingsCommand_Executed to choose between the header dialog
        /// (false) and the server management dialog (true); the local variable of the same name in
        /// NewHomeDrawingCommand_Executed shadows it and does not change it.
        /// </summary>
        private static bool newDialog = true;

        /// <summary>
        /// Flash data last reported for the PCB, or null when none is known; assign it through
        /// FlashInfo so the version strings and icons follow.
        /// </summary>
        private FlashOperationsBaseViewModel.GetFlashInfoData fFlashInfo = null;
        private ICommand fSaveAsHomeDrawingCommand;
        private ICommand fSaveHomeDrawingCommand;
        private RelayCommand fLoadHomeDrawingCommand;
        private RelayCommand fNewHomeDrawingCommand;
        private RelayCommand fEditUserSettingsCommand;
        private RelayCommand fChangeConnectionAuthorizationKeyCommand;
        /// <summary>
        /// Placeholder shown until FlashInfo supplies numbers; the FlashInfo setter restores it for
        /// all three versions when set to null.
        /// </summary>
        private string fFWVersion = "?.?.?";
        private string comVersion = "?.?.?";
        private string routerVersion = "?.?.?";
        private RelayCommand fShowMemoryVectorsCommand;

        private RelayCommand showInformationCommand;
        private RelayCommand showHelpCommand;
        private string _libVersion;


        /// <summary>
        /// A public delegate field rather than an event, so outside code can invoke it or replace
        /// all subscribers with a plain assignment; raise it through OnProjectLoaded.
        /// </summary>
        public ProjectLoadedEventHandler ProjectLoaded;


        /// <summary>
        /// Needs the GUI dispatcher, which the base exposes as GUIDispatcher and which is handed on
        /// to the remote control view model and to callers of GetDispatcher.
        /// </summary>
        public ApplicationMainViewModel(Dispatcher guiDispatcher) : base(guiDispatcher)
        {

            // Counts the construction first, then subscribes to the ConToPcb singleton; a lost and
            // a closed connection both end in ConnectionClosedOperations, so the UI reaches the
            // same disconnected state either way.
            Counter++;
            // Subscribe to Connection events
            ConToPcb.Singleton.ConnectionOpened += new EventHandler(ConToPcb_ConnectionOpened);
            ConToPcb.Singleton.ConnectionClosed += new EventHandler(ConToPcb_ConnectionClosed);
            ConToPcb.Singleton.ConnectionLost += new EventHandler(ConToPcb_ConnectionLost);

            // Starts with the bare prefix; ApplyProjectDataToAppTitle later appends project data
            // to it.
            ApplicationTitle = ApplicationNameTitlePrefix;
            // Reading ProjectViewModel here creates it on first use, so the project work area is
            // the one selected when the window starts.
            SelectedMainWorkAreaViewModel = ProjectViewModel;
            Zoom = 1;
           
        }
        
        #region ApplicationMainViewModel properties

        /// <summary>
        /// Localized prefix from the resource class; every title built by the
        /// ApplyProjectDataToAppTitle overloads starts with it.
        /// </summary>
        private string ApplicationNameTitlePrefix
        {
            get
            {
                return ApplicationMainViewModel_Res.VelviBexApplicationTitlePrefix;
            }
        }

        public string ApplicationTitle
        {
            get { return fApplicationTitle; }
            set
            {
                // Equal titles return early so bindings are not notified for a no-op.
                if(value == fApplicationTitle)
                    return;
                    // Fire the PropertyChanged event
                fApplicationTitle = value;
                OnPropertyChanged("ApplicationTitle");
            }
        }

        public Dispatcher GetDispatcher()
        {
            return GUIDispatcher;
        }


        public ViewModelBase SelectedMainWorkAreaViewModel
        {
            get
            {
                return fSelectedMainWorkAreaViewModel;
            }

            set
            {
                // Reference comparison; Zoom and ProcessKey compare this property against the same
                // lazily created instances to decide where scale and keys go.
                if(fSelectedMainWorkAreaViewModel == value)
                    return;
                
                // Fire the PropertyChanged event
                fSelectedMainWorkAreaViewModel = value;
                OnPropertyChanged("SelectedMainWorkAreaViewModel");
            }
        }

        public ProjectViewModel ProjectViewModel
        {
            get
            {
                // Created on first read and then kept, so every caller shares one instance whose
                // ParentViewModel points back here.
                if(fProjectViewModel == null)
                    CreateProjectViewModel();

                return fProjectViewModel;
            }
        }

        private void CreateProjectViewModel()
        {
            fProjectViewModel = new ProjectViewModel() { ParentViewModel = this };
        }

        public RemoteControlViewModel RemoteControlViewModel
        {
            get
            {
                if (fRemoteControlViewModel == null)
                    CreateRemoteControlViewModel();

                return fRemoteControlViewModel;
            }
        }

        private void CreateRemoteControlViewModel()
        {
            // Passes the GUI dispatcher on and records Counter as read now, at first access, which
            // may differ from its value when this instance was constructed.
            fRemoteControlViewModel = new RemoteControlViewModel(GUIDispatcher);
            fRemoteControlViewModel.ParentViewModel = this;
            fRemoteControlViewModel.ParentCounter = ApplicationMainViewModel.Counter;
        }

        public NotificationSinkViewModel NotificationSinkViewModel
        {
            get
            {
                // Created lazily on first read and kept for later reads.
                if(fNotificationSinkViewModel == null)
                    CreateNotificationSinkViewModel();

                return fNotificationSinkViewModel;
            }
        }
        
        private void CreateNotificationSinkViewModel()
        {
            fNotificationSinkViewModel = new NotificationSinkViewModel();
        }
        #endregion
        #region Pcb icons visibility

        public Visibility PcbFlashProgrammingIconVisible
        {
            get { return fPcbFlashProgrammingIconVisible; }
            set
            {
                // The setters compare first so an unchanged visibility raises no PropertyChanged;
                // SetFlashIconsVisibility relies on this, since it assigns both values on every
                // call.
                if (fPcbFlashProgrammingIconVisible == value)
                    return;

                fPcbFlashProgrammingIconVisible = value;

                OnPropertyChanged("PcbFlashProgrammingIconVisible");
            }
        }
        
        public Visibility PcbFlashLoadingIconVisible
        {
            get { return fPcbFlashLoadingIconVisible; }
            set
            {
                if (fPcbFlashLoadingIconVisible == value)
                    return;

                fPcbFlashLoadingIconVisible = value;

                OnPropertyChanged("PcbFlashLoadingIconVisible");
            }
        }

        /// <summary>
        /// Set only by the connection handlers below, which raise PropertyChanged for it by hand
        /// because the auto-property cannot.
        /// </summary>
        public bool IsConnectionOpened { get; private set; }

        private void ConToPcb_ConnectionOpened(object sender, EventArgs e)
        {
            ConnectionOpenedOperations();
        }

        private void ConToPcb_ConnectionClosed(object sender, EventArgs e)
        {
            ConnectionClosedOperations();
        }

        /// <summary>
        /// Handled exactly like a normal close, with an extra log entry afterwards.
        /// </summary>
        private void ConToPcb_ConnectionLost(object sender, EventArgs e)
        {
            ConnectionClosedOperations();
            Log.Info("Connection Lost!");
        }

        /// <summary>
        /// Make a few necessary operations depending on connection state
        /// </summary>
        private void ConnectionOpenedOperations()
        {
            // Icons are recomputed from ConToPcb.Singleton.IsOpened, not from IsConnectionOpened,
            // so they can be set before that flag changes.
            SetFlashIconsVisibility();

            IsConnectionOpened = true;
            OnPropertyChanged("IsConnectionOpened");

            // Reading RemoteControlViewModel creates it if needed; only a remote control that is
            // already enabled, for example by LoadToRemoteControl, is ungrayed and has RAM
            // querying started.
            if (RemoteControlViewModel.IsRemoteControlEnabled == true)
            {
                RemoteControlViewModel.IsRemoteControlGrayed = false;
                RemoteControlViewModel.StartRamQuerying();
            }
        }

        /// <summary>
        /// Both icons are recomputed together on connect, on disconnect and on every FlashInfo
        /// assignment.
        /// </summary>
        private void SetFlashIconsVisibility()
        {
            PcbFlashProgrammingIconVisible = CalcFlashProgrammingIconVisibility();
            PcbFlashLoadingIconVisible = CalcFlashLoadingIconVisibility();
        }
        
        /// <summary>
        /// Resets PCB flash icons, and resets UI state into disconnected state
        /// </summary>
        private void ConnectionClosedOperations()
        {
            SetFlashIconsVisibility();

            IsConnectionOpened = false;
            OnPropertyChanged("IsConnectionOpened");

            // Only an enabled remote control is torn down: it is grayed, disabled and cleared, and
            // FlashInfo is reset to null, which also hides the icons and restores the placeholder
            // version strings. With remote control disabled, FlashInfo keeps its last value.
            if (RemoteControlViewModel.IsRemoteControlEnabled == true)
            {
                RemoteControlViewModel.IsRemoteControlGrayed = true;
                RemoteControlViewModel.IsRemoteControlEnabled = false;
                RemoteControlViewModel.Clear();
                FlashInfo = null;
            }
        }
        #endregion

        #region Command 'LoadSchematicImage'

        /// <summary>
        /// Created once on first read and reused afterwards.
        /// </summary>
        public RelayCommand LoadSchematicImageCommand
        {
            get
            {
                if (fLoadSchematicImageCommand == null)
                    fLoadSchematicImageCommand = new RelayCommand(LoadSchematicImageCommand_Executed);

                return fLoadSchematicImageCommand;
            }
        }

        private void LoadSchematicImageCommand_Executed()
        {
            // Configure open file dialog box
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                Filter = ApplicationMainViewModel_Res.FilterImageFiles + " (*.jpg)|*.jpg|" + ApplicationMainViewModel_Res.FilterAllFiles + "|*.*",
                DefaultExt = "jpg",
                RestoreDirectory = true
            };

            // Show open file dialog box
            if (dlg.ShowDialog() != true)
                return;

            // BitmapImage requires StreamSource to be set between BeginInit and EndInit.
            var newImg = new BitmapImage();
            newImg.BeginInit();
            // Opened read-only with FileShare.Read, so other readers of the file are not blocked
            // while the image holds the stream.
            newImg.StreamSource = new FileStream(dlg.FileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            newImg.EndInit();
            // Attaches to the selected floor of the project drawing, whichever work area is shown,
            // so a floor must be selected there.
            ProjectViewModel.HomeDrawingViewModel.SelectedFloorViewModel.AttachSchematicImageSource(newImg);
        }
        #endregion
        #region Command 'SetZoom'
        
        public double Zoom
        {
            get { return fZoom; }
            set 
            {
                // Exact double comparison; an equal value changes nothing and notifies no one.
                if(fZoom == value)
                    return;

                // Fire the PropertyChanged event
                fZoom = value;
                OnPropertyChanged("Zoom");

                // Only the selected work area's drawing gets the new scale; the other keeps its
                // old scale until this setter runs while it is selected. Evaluating the else-if
                // creates RemoteControlViewModel if it does not exist yet.
                if (SelectedMainWorkAreaViewModel == ProjectViewModel)
                {
                    ProjectViewModel.HomeDrawingViewModel.DTP.Scale = fZoom;
                }
                else if (SelectedMainWorkAreaViewModel == RemoteControlViewModel)
                {
                    RemoteControlViewModel.HomeDrawingViewModel.DTP.Scale = fZoom;
                }

            }
        }

        public ICommand IncreaseZoomCommand
        {
            get 
            {
                if(fIncreaseZoomCommand == null)
                    CreateIncreaseZoomCommand();

                return fIncreaseZoomCommand; 
            }
        }

        private void CreateIncreaseZoomCommand()
        {
            fIncreaseZoomCommand = new RelayCommand(IncreaseZoomCommandExecuted, CanExecuteIncreaseZoomCommand);
        }

        /// <summary>
        /// Converts the zoom factor to a step, moves one step up and converts back, so zoom moves
        /// along the converter's step scale rather than by a fixed factor.
        /// </summary>
        private void IncreaseZoomCommandExecuted()
        {
            // 0.55555: explained in 'ZoomConverter#Transform1_x()' methods
            double currentZoomStep = (int)((double)new ZoomConverter().Convert(Zoom, typeof(double), null, null) + 0.55555);
            // The int cast truncates after adding 0.55555, so a step whose fraction is at least
            // 0.44445 rounds up: 3.5 becomes 4 and then 5, while 3.4 becomes 3 and then 4.
            currentZoomStep += 1;
            Zoom = (double)new ZoomConverter().ConvertBack(currentZoomStep, typeof(double), null, null);
        }

        private bool CanExecuteIncreaseZoomCommand()
        {
            // Checks the unrounded step: at 19 or more the command is disabled, while a step just
            // below, such as 18.9, still rounds to 19 and moves to 20.
            double currentZoomStep = (double)new ZoomConverter().Convert(Zoom, typeof(double), null, null);
            if (currentZoomStep >= 19) // With delta=20 it is approximately more then 15 inches (screen diagonal)
                return false;
            return true;
        }

        public ICommand DecreaseZoomCommand
        {
            get 
            {
                if (fDecreaseZoomCommand == null)
                    CreateDecreaseZoomCommand();

                return fDecreaseZoomCommand;
            }
        }

        private void CreateDecreaseZoomCommand()
        {
            fDecreaseZoomCommand = new RelayCommand(DecreaseZoomCommandExecuted, CanExecuteDecreaseZoomCommand);
        }

        private void DecreaseZoomCommandExecuted()
        {
            // 0.55555: explained in 'ZoomConverter#Transform1_x()' methods
            double currentZoomStep = (int)((double)new ZoomConverter().Convert(Zoom, typeof(double), null, null) + 0.55555);
            // Same rounding as when increasing, then one step down: a step of 2.5 rounds to 3 and
            // becomes 2.
            currentZoomStep -= 1;
            Zoom = (double)new ZoomConverter().ConvertBack(currentZoomStep, typeof(double), null, null);
        }

        private bool CanExecuteDecreaseZoomCommand()
        {
            // Disabled once the unrounded step is 1 or less; a step of 1.6 rounds to 2 and moves
            // to 1.
            double currentZoomStep = (double)new ZoomConverter().Convert(Zoom, typeof(double), null, null);
            if (currentZoomStep <= 1)
                return false;
            return true;
        }

        public ICommand ZoomTo1_2Command
        {
            get
            {
                if (fZoomTo1_2Command == null)
                    CreateZoomTo1_2Command();

                return fZoomTo1_2Command;
            }
        }

        private void CreateZoomTo1_2Command()
        {
            fZoomTo1_2Command = new RelayCommand(ZoomTo1_2CommandExecuted, CanExecuteZoomTo1_2Command);
        }

        /// <summary>
        /// The three fixed presets set the factor directly to 0.5, 1 and 2, and their CanExecute
        /// always returns true, so they ignore the step limits of the increase and decrease
        /// commands.
        /// </summary>
        private void ZoomTo1_2CommandExecuted()
        {
            Zoom = 0.5;
        }

        private bool CanExecuteZoomTo1_2Command()
        {
            return true;
        }

        public ICommand ZoomTo1_1Command
        {
            get
            {
                if (fZoomTo1_1Command == null)
                    CreateZoomTo1_1Command();

                return fZoomTo1_1Command;
            }
        }

        private void CreateZoomTo1_1Command()
        {
            fZoomTo1_1Command = new RelayCommand(ZoomTo1_1CommandExecuted, CanExecuteZoomTo1_1Command);
        }

        private void ZoomTo1_1CommandExecuted()
        {
            Zoom = 1;
        }

        private bool CanExecuteZoomTo1_1Command()
        {
            return true;
        }

        public ICommand ZoomTo2_1Command
        {
            get
            {
                if (fZoomTo2_1Command == null)
                    CreateZoomTo2_1Command();

                return fZoomTo2_1Command;
            }
        }

        private void CreateZoomTo2_1Command()
        {
            fZoomTo2_1Command = new RelayCommand(ZoomTo2_1CommandExecuted, CanExecuteZoomTo2_1Command);
        }

        private void ZoomTo2_1CommandExecuted()
        {
            Zoom = 2;
        }

        private bool CanExecuteZoomTo2_1Command()
        {
            return true;
        }

        #endregion
        #region Command 'ShowLicence'

        /// <summary>
        /// Shows the information about software license.
        /// </summary>
        public RelayCommand ShowLicenceCommand
        {
            get
            {
                // Lazy initialization through ??: the command is built on first read and reused
                // afterwards.
                return showLicenceCommand ??
                       (showLicenceCommand = new RelayCommand(() =>
                       {
                           // Shown modally with the main window as owner, so the main window stays
                           // blocked until the dialog closes.
                           LicenseView licenceView = new LicenseView(Visibility.Collapsed);
                           licenceView.Owner = Application.Current.MainWindow;
                           licenceView.ShowDialog();
                       }));
            }
        }
        #endregion
        #region Command 'ShowInformation'

        /// <summary>
        /// Shows the information about softaware and hardware.
        /// </summary>
        public RelayCommand ShowInformationCommand
        {
            get
            {
                return showInformationCommand ??
                       (showInformationCommand = new RelayCommand(() =>
                       {
                           AboutDialog aboutDialog = new VelviBex.View.Dialogs.AboutDialog();
                           aboutDialog.Owner = Application.Current.MainWindow;
                           aboutDialog.ShowDialog();
                       }));
            }
        }
        #endregion
        #region Command 'ShowHelp'

        /// <summary>
        /// Shows user guide (help file)
        /// </summary>
        public RelayCommand ShowHelpCommand
        {
            get
            {
                return showHelpCommand ??
                       (showHelpCommand = new RelayCommand(() =>
                       {
                           // The 'as' cast yields null if the main window is of another type, so
                           // this command requires an ApplicationMainView as main window.
                           ApplicationMainView aMainView = (Application.Current.MainWindow as ApplicationMainView);
                           aMainView.ShowContextHelp();
                       }));
            }
        }
        #endregion

        /// <summary>
        /// Plus keys on the numeric pad and the main keyboard run the same code as
        /// IncreaseZoomCommand, minus keys the decrease code, each only when its CanExecute check
        /// passes.
        /// </summary>
        internal void ProcessKey(Key key)
        {
            bool handled = false;
            if ((key == Key.Add || key == Key.OemPlus) && CanExecuteIncreaseZoomCommand())
            {
                IncreaseZoomCommandExecuted();
                handled = true;
            }
            else if ((key == Key.Subtract || key == Key.OemMinus) && CanExecuteDecreaseZoomCommand())
            {
                DecreaseZoomCommandExecuted();
                handled = true;
            }

            // A zoom key whose check fails falls through as well; unhandled keys reach the project
            // drawing only while the project work area is selected and are dropped otherwise.
            if (!handled)
                if(SelectedMainWorkAreaViewModel == ProjectViewModel)
                    ProjectViewModel.HomeDrawingViewModel.ProcessKey(key);
        }

        /// <summary>
        /// Flash data counts as present whenever FlashInfo is non-null; both version checks below
        /// return false without it.
        /// </summary>
        public bool IsFirmwarePresent { get { return FlashInfo != null; } }

        public bool IsFirmwareInPCBOlder
        {
            get
            {
                if (!IsFirmwarePresent)
                    return false;

                var currentAppVersion = Assembly.GetEntryAssembly().GetName().Version;
                return currentAppVersion.CompareTo(new Version(FlashInfo.FirmwareMajorVersion, FlashInfo.FirmwareMinorVersion, FlashInfo.FirmwareBuildVersion)) > 0;
            }
        }

        public bool IsFirmwareVersionMatch
        {
            get
            {
                var currentAppVersion = Assembly.GetEntryAssembly().GetName().Version;
                if (!IsFirmwarePresent)
                    return false;
                // Compares only major and minor of the application version against the firmware
                // version; build and revision are not considered.
                return currentAppVersion.Major == FlashInfo.FirmwareMajorVersion && currentAppVersion.Minor == FlashInfo.FirmwareMinorVersion;
            }
        }

        private Visibility CalcFlashProgrammingIconVisibility()
        {
            // All three conditions must hold, namely an open connection, flash data and matching
            // major and minor versions; otherwise the icon is collapsed.
            if (!ConToPcb.Singleton.IsOpened || !IsFirmwarePresent || !IsFirmwareVersionMatch)
                return Visibility.Collapsed;
            else
                return Visibility.Visible;
        }

        private Visibility CalcFlashLoadingIconVisibility()
        {
            // Uses the same rule as the programming icon, so SetFlashIconsVisibility gives both
            // icons the same value.
            return CalcFlashProgrammingIconVisibility();
        }

        public FlashOperationsBaseViewModel.GetFlashInfoData FlashInfo
        {
            get { return fFlashInfo; }
            set
            {
                // The field is stored before the icons are recomputed, because the visibility rule
                // reads FlashInfo through IsFirmwarePresent and IsFirmwareVersionMatch.
                fFlashInfo = value;
                SetFlashIconsVisibility();
                if (value != null)
                {
                    // Builds dotted strings from the numeric parts, e.g. major 3, minor 1 and
                    // build 7 give "3.1.7"; only the firmware version is logged.
                    FWVersion = value.FirmwareMajorVersion.ToString() + "." + value.FirmwareMinorVersion + "." + value.FirmwareBuildVersion;
                    Log.Info("Get FirmwareVersion: " + FWVersion);
                    ComVersion = value.ComMajorVersion.ToString() + "." + value.ComMinorVersion + "." + value.ComBuildVersion;
                    RouterVersion = value.RouterMajorVersion.ToString() + "." + value.RouterMinorVersion + "." + value.RouterBuildVersion;
                }
                else
                {
                    FWVersion = "?.?.?";
                    ComVersion = "?.?.?";
                    RouterVersion = "?.?.?";
                }
            }
        }
        public void VEManagerReinitialized()
        {
            // Forwards to the project's VE picker; reading ProjectViewModel creates it if it does
            // not exist yet.
            ProjectViewModel.VEPickerViewModel.FireVEManagerReinitialized();
        }

        public ICommand SaveAsHomeDrawingCommand
        {
            get
            {
                return fSaveAsHomeDrawingCommand ??
                       (fSaveAsHomeDrawingCommand = new RelayCommand(SaveAsHomeDrawingCommand_Executed));
            }
        }

        public ICommand SaveHomeDrawingCommand
        {
            get
            {
                return fSaveHomeDrawingCommand ??
                       (fSaveHomeDrawingCommand = new RelayCommand(SaveHomeDrawingCommand_Executed));
            }
        }

        public void SaveProjectWithUserSettings(ProjectModel projectModel)
        {
            // The save mode depends on the connection: without an open PCB connection
            // SaveOrginalFile is set and SaveProject gets false; with one it gets true and
            // SaveOrginalFile is left as it was.
            if (!ConToPcb.Singleton.IsOpened)
            {
                projectModel.SaveOrginalFile = true;
                ProjectLoader.Instance.SaveProject(projectModel, false);
            }
            else
                ProjectLoader.Instance.SaveProject(projectModel, true);
        
        }

        private void SaveHomeDrawingCommand_Executed()
        {
            // Saves whatever ProjectLoader holds as the current project, without asking the user
            // for anything.
            SaveProjectWithUserSettings(ProjectLoader.Instance.CurrentProject);
        }

        private void SaveAsHomeDrawingCommand_Executed()
        {
            @AppFlowLog.Debug("Saving project to disk.");
         
            var dlg = new SaveFileDialog
            {
                Filter = ApplicationMainViewModel_Res.FilterVelviBexProjectFIles + " (*.hcp)|*.hcp|" + ApplicationMainViewModel_Res.FilterAllFiles + "|*.*",
                OverwritePrompt = true,
                DefaultExt = "hcp",
                RestoreDirectory = true
            };

            // Cancelling leaves the project untouched; on OK the chosen path is stored in
            // ExportPath before ExportProject is called with the project.
            if (dlg.ShowDialog() == true)
            {
                ProjectModel projectModel = ProjectLoader.Instance.CurrentProject;
                projectModel.ExportPath = dlg.FileName;
                ProjectLoader.Instance.ExportProject(projectModel);
            }
        }

        public RelayCommand LoadHomeDrawingCommand
        {
            get
            {
                if (fLoadHomeDrawingCommand == null)
                    fLoadHomeDrawingCommand = new RelayCommand(LoadHomeDrawingCommand_Executed);

                return fLoadHomeDrawingCommand;
            }
        }

        private void LoadHomeDrawingCommand_Executed()
        {
            @AppFlowLog.Debug("Loading project from disk.");
        }

        /// <summary>
        /// Loads project data into Remote Control view model
        /// </summary>
        /// <param name="projectDto">Project data to be loaded. Often comes from PCB</param>
        private void LoadToRemoteControl(BrinotiaProjectDTO projectDto)
        {
            // The drawing is cleared and loaded first, then the remote control is ungrayed and
            // enabled, which makes later connection events ungray it or tear it down, and finally
            // ViewUserCommand runs on the loaded drawing.
            RemoteControlViewModel.Clear();
            RemoteControlViewModel.HomeDrawingViewModel.LoadBrinotiaProject(projectDto, true);
            RemoteControlViewModel.IsRemoteControlGrayed = false;
            RemoteControlViewModel.IsRemoteControlEnabled = true;
            RemoteControlViewModel.HomeDrawingViewModel.ViewUserCommand.Execute(null);
        }

        public RelayCommand NewHomeDrawingCommand
        {
            get
            {
                if (fNewHomeDrawingCommand == null)
                    fNewHomeDrawingCommand = new RelayCommand(NewHomeDrawingCommand_Executed);

                return fNewHomeDrawingCommand;
            }
        }

        private void NewHomeDrawingCommand_Executed()
        {
            @AppFlowLog.Debug("New project executed.");
            // Stops if the main window's offer to save the current project returns false; the main
            // window must be an ApplicationMainView or the cast throws.
            if (!((ApplicationMainView)Application.Current.MainWindow).OfferToSaveProject())
                return;
            // The new project is a draft named first, as ManageProjects' New creates it.
            ProjectModel projectModel = ProjectModel.DefaultPcbSolution;
            // Cancelling this project dialog or the header dialog below leaves without creating or
            // saving anything.
            if (new NewProject(projectModel) { Owner = Application.Current.MainWindow }.ShowDialog() != true)
                return;
            var newDialog = new HomeDrawingRomHeaderView(new HomeDrawingRomHeaderViewModel(ProjectViewModel.HomeDrawingViewModel));
            newDialog.Owner = Application.Current.MainWindow;
            var result = newDialog.ShowDialog();
            // ShowDialog returns a nullable bool, and only an explicit true continues.
            if (result != null && (bool)result)
            {
                // Create new HomeDrawing
                CreateNewHomeDrawing(projectModel.PcbModel.ConnectionData?.MyHashedPassword);
                // The drawing is built with the connection data's hashed password, or null when
                // ConnectionData is null, and only then is the project marked as created and
                // saved.
                projectModel.Status = ProjectModel.EStatus.create;
                ProjectLoader.Instance.SaveProject(projectModel);
            }
        }

        /// <summary>
        /// Builds a fresh drawing that keeps the current ROM header and sets versions,
        /// compatibility mode and security, then updates the title. LibVersion must hold a
        /// parseable version once the library is loaded, or Version.Parse throws.
        /// </summary>
        public void CreateNewHomeDrawing(string adminPassword)
        {
            //Load the standard VEs based on the firmware type
            LoadLibrary(Version.Parse(FlashInfo == null ? HcVersion : FWVersion), Application.Current.MainWindow);
            
            // The FlashInfo setter keeps FWVersion at the "?.?.?" placeholder while FlashInfo is
            // null, so the null check above makes Version.Parse use the application version
            // instead. The header is cloned before ProjectViewModel.Clear and reassigned after it,
            // so the values held before the clear are put back.
            var hDrawingRomHeader = ProjectViewModel.HomeDrawingViewModel.HomeDrawing.HomeDrawingRomHeader.CloneAsHomeDrawingRomHeader();
            Version libVer = Version.Parse(LibVersion);
            Version hcVer = Version.Parse(HcVersion);
            String libVersionM_M_B=String.Format("{0}.{1}.{2}", libVer.Major, libVer.Minor, libVer.Build);//Checking only major, minor and build of the version, here don't care about the revision.
            String hcVersionM_M_B = String.Format("{0}.{1}.{2}", hcVer.Major, hcVer.Minor, hcVer.Build);
            //Cleaning the project view model.
            ProjectViewModel.Clear();
            // Floors[0] is selected after the default floor is added and the system floor is
            // checked and refreshed, so at least one floor must exist by then.
            ProjectViewModel.HomeDrawingViewModel.CreateAndAddFloorViewModel(ApplicationMainViewModel_Res.DefaultFlorVieModelName);
            ProjectViewModel.HomeDrawingViewModel.CheckSystemFloor();
            ProjectViewModel.HomeDrawingViewModel.RefreshSystemFloor();
            ProjectViewModel.HomeDrawingViewModel.SelectedFloorViewModel = ProjectViewModel.HomeDrawingViewModel.Floors[0];
            ProjectViewModel.HomeDrawingViewModel.ViewAllCommand.Execute(null);
            ProjectViewModel.HomeDrawingViewModel.HomeDrawing.HomeDrawingRomHeader = hDrawingRomHeader;
            ProjectViewModel.HomeDrawingViewModel.HomeDrawing.HomeDrawingRomHeader.LibraryVersion = Version.Parse(LibVersion);
            ProjectViewModel.HomeDrawingViewModel.Version = Version.Parse(HcVersion);
            ProjectViewModel.HomeDrawingViewModel.LibraryVersion = Version.Parse(LibVersion);
            ProjectViewModel.HomeDrawingViewModel.CompatMode = !libVersionM_M_B.Equals(hcVersionM_M_B);
            // Security is created for the drawing's correlations, its first user gets the admin
            // password, which may be null, and only then is it subscribed to correlation events;
            // Users must have at least one entry.
            ProjectViewModel.HomeDrawingViewModel.Security = Security.CreateNew(ProjectViewModel.HomeDrawingViewModel.Correlations, ProjectViewModel.HomeDrawingViewModel);
            ProjectViewModel.HomeDrawingViewModel.Security.Users[0].Password = adminPassword;
            ProjectViewModel.HomeDrawingViewModel.Security.SubscribeToEvents(ProjectViewModel.HomeDrawingViewModel.Correlations);
            // The title is built from the restored header's name and city fields.
            ApplyProjectDataToAppTitle(hDrawingRomHeader.FirstName, hDrawingRomHeader.LastName, hDrawingRomHeader.City);
        }

        public RelayCommand EditUserSettingsCommand
        {
            get
            {
                return
                    fEditUserSettingsCommand ??
                    (fEditUserSettingsCommand = new RelayCommand(EditUserSettingsCommand_Executed));
            }
        }

        private void EditUserSettingsCommand_Executed()
        {
            // Branches on the static newDialog flag rather than on any project state.
            if (newDialog==false)
            {
                var headerEditing = new HomeDrawingRomHeaderView(new HomeDrawingRomHeaderViewModel(ProjectViewModel.HomeDrawingViewModel));
                headerEditing.Owner = Application.Current.MainWindow;
                headerEditing.ShowDialog();
                var header = ProjectViewModel.HomeDrawingViewModel.HomeDrawing.HomeDrawingRomHeader;
                ApplyProjectDataToAppTitle(header.FirstName, header.LastName, header.City);
            }
            else
            {
                try
                {
                    // CurrentProject, PcbModel and ConnectionData must all be non-null; any
                    // exception there or in the dialog is caught and only written to Trace, so the
                    // user sees nothing.
                    ManageServer manageServer = new ManageServer(ManageServer.ServerSetupMode.managedServer, VelviBex.ProjectManagement.ViewModel.ProjectLoader.Instance.CurrentProject.PcbModel.ConnectionData.IP);
                    manageServer.Owner = Application.Current.MainWindow;
                    manageServer.ShowDialog();
   
                }
                catch (Exception ex)
                {
                    Trace.Write("RequestReturnIdToAvailablePool threw an exception " + ex.ToString()); 
                
                }
            }
            
        }

        internal void ApplyProjectDataToAppTitle(string firstName, string lastName, string city)
        {
            // Example: both names and a city give "Prefix : first last, city", and a city alone
            // gives "Prefix, city"; a single empty name leaves an extra space, as in "Prefix :
            // first ".
            var title = ApplicationNameTitlePrefix;
            //if the FirstName or LastName aren't filled in, application title is left as is
            if (!string.IsNullOrEmpty(firstName) || !string.IsNullOrEmpty(lastName))
                title += " : " + firstName + " " + lastName;
            //if city isn't filled in, all the previously processed user data is kept in the title and city part is omitted
            if (!string.IsNullOrEmpty(city))
                title += ", " + city;
            ApplicationTitle = title;
        }

        /// <summary>
        /// Builds the window title from the project's display text, e.g. "Prefix : Home: Flat (00042)".
        /// </summary>
        internal void ApplyProjectDataToAppTitle(string projectDisplay)
        {
            // A null or empty display text leaves just the prefix.
            ApplicationTitle = string.IsNullOrEmpty(projectDisplay) ? ApplicationNameTitlePrefix : ApplicationNameTitlePrefix + " : " + projectDisplay;
        }

        /// <summary>
        /// Restores authorization key data used to authorize Server against PCB.
        /// Resets connection, should close PCB and reopen PCB connection. 
        /// </summary>
        public RelayCommand ChangeConnectionAuthorizationKeyCommand
        {
            get
            {
                return fChangeConnectionAuthorizationKeyCommand ??
                       (fChangeConnectionAuthorizationKeyCommand = new RelayCommand(ChangeConnectionAuthorizationKeyCommand_Executed, ChangeConnectionAuthorizationKeyCommand_CanExecute));
            }
        }

        private void ChangeConnectionAuthorizationKeyCommand_Executed()
        {
            // Only raises ChangeConnectionAuthorizationKeyRequested; subscribers do the actual
            // work, and with none attached nothing happens.
            OnChangeConnectionAuthorizationKeyRequested();
        }

        public event EventHandler ChangeConnectionAuthorizationKeyRequested;

        protected void OnChangeConnectionAuthorizationKeyRequested()
        {
            if (ChangeConnectionAuthorizationKeyRequested != null)
                ChangeConnectionAuthorizationKeyRequested(this, EventArgs.Empty);
        }

        private bool ChangeConnectionAuthorizationKeyCommand_CanExecute()
        {
            // Enabled only while the PCB connection is open.
            return ConToPcb.Singleton.IsOpened;
        }

        public string HcVersion 
        {
            get { return System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString(); }
        }


        public String LibVersion
        {
            get { return _libVersion; }
            set
            {
                // Raises PropertyChanged even when the value is unchanged, unlike Zoom or
                // SavingProject; the firmware, com and router version setters behave the same way.
                _libVersion = value;
                OnPropertyChanged("LibVersion");
            }
        }

        public String FWVersion
        {
            get { return fFWVersion; }
            set
            {
                fFWVersion = value;
                OnPropertyChanged("FWVersion");
            }
        }

        public String HC_FWVersion
        {
            // Builds the firmware version known to the configurator from BrinotiaFirmware as
            // major.minor.build.
            get { return VelviBex.Model.BrinotiaFirmware.majnor + "." + VelviBex.Model.BrinotiaFirmware.minor + "." + VelviBex.Model.BrinotiaFirmware.build; }
        }

        public String ComVersion
        {
            get { return comVersion; }
            set
            {
                comVersion = value;
                OnPropertyChanged("ComVersion");
            }
        }
        public String RouterVersion
        {
            get { return routerVersion; }
            set
            {
                routerVersion = value;
                OnPropertyChanged("RouterVersion");
            }
        }
        public RelayCommand ShowMemoryVectorsCommand
        {
            get
            {
                if (fShowMemoryVectorsCommand == null)
                    fShowMemoryVectorsCommand = new RelayCommand(ShowMemoryVectorsCommand_Executed);

                return fShowMemoryVectorsCommand;
            }
        }

        public bool SavingProject 
        {
            get { return _SavingProject; }
            set {
                if (_SavingProject != value)
                {
                    _SavingProject = value;
                    OnPropertyChanged("SavingProject");
                }
            }
        }
        private void ShowMemoryVectorsCommand_Executed()
        {
            // Modal dialog bound directly to the project drawing view model; no Owner is set here.
            MemoryVectorsView ms = new MemoryVectorsView();
            ms.DataContext = ProjectViewModel.HomeDrawingViewModel;
            ms.ShowDialog();
        }


        public void OnProjectLoaded(bool template, bool compatibilityMode)
        {
            // Raises ProjectLoaded with new args only when a delegate is attached.
            if (ProjectLoaded != null)
            {
                ProjectLoaded(this, new ProjectLoadedEventArgs(template, compatibilityMode));
            }
        }

        public UserSettingsDTO GenerateRemoteUserSettingsDTO(UserSettingsDTO userSettings)
        {

            // Returns null when remote control is disabled; otherwise the remote correlations are
            // refreshed from the given settings before the remote settings are generated.
            if (RemoteControlViewModel.IsRemoteControlEnabled == true)
            {
                RemoteControlViewModel.RefreshCorelations(userSettings);
                return RemoteControlViewModel.GenerateUserSettings();
            }
            else
            {
                return null;
            }

        }

        public void RestoreUserSettingsOnRemote(UserSettingsDTO userSettings)
        {
            // Forwards to the remote control, creating its view model on first use.
            RemoteControlViewModel.RestoreUserSettings(userSettings);
 
        }

        public void PopulateUserSettingsOnProject(UserSettingsDTO userSettings)
        {
            ProjectViewModel.PopulateUserSettings(userSettings);

        }

        /// <summary>
        /// Builds the settings to store from the project's settings, merged with the remote
        /// control's when it is enabled.
        /// </summary>
        public UserSettingsDTO GetUserSettingsDTO()
        {
            // Empty project settings are returned as they are, without asking the remote side.
            UserSettingsDTO userSettings = ProjectViewModel.GenerateUserSettings();
            if (userSettings.UserSettings.Count > 0)
            {
                UserSettingsDTO projectServerUserSettings = GenerateRemoteUserSettingsDTO(userSettings);
                if (projectServerUserSettings != null)
                {
                    // Merged only when remote control is enabled and produced a result; the remote
                    // settings are passed first and the project settings second.
                    userSettings = UserSettingsDTO.MergeUserSettings(projectServerUserSettings, userSettings);
                }
            }


            return userSettings;
        }
        
    }
}
