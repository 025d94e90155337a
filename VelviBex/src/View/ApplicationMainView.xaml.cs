/*
 * Main ribbon window. It builds the view model, wires its events and the mediator messages, and
 * turns ribbon clicks into dialogs and view model calls. Start-up runs in Loaded, in this order:
 * working folder, default board solution, library, then the project search dialog. Every path that
 * replaces or leaves the loaded project first calls OfferToSaveProject. Closing releases the
 * mediator registration, the board link and the loader only when the user did not cancel.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using HWMU;
using log4net;
using VelviBex.IL;
using VelviBex.Mediator;
using VelviBex.Model;
using VelviBex.ProjectManagement.Model;
using VelviBex.ProjectManagement.View;
using VelviBex.ProjectManagement.ViewModel;
using VelviBex.UsersManagement.View;
using VelviBex.UsersManagement.ViewModel;
using VelviBex.View.Dialogs;
using VelviBex.ViewModel;
using MessageBox = VelviBex.View.Dialogs.MessageBox;
using MessageBoxButton = VelviBex.View.Dialogs.MessageBoxButton;
using MessageBoxResult = VelviBex.View.Dialogs.MessageBoxResult;

namespace VelviBex.View
{
    /// <summary>
    /// Interaction logic for ApplicationMainView.xaml
    /// </summary>
    public partial class ApplicationMainView : RibbonWindow, IColleague
    {
        /// <summary>
        /// Class logger, used to record project loads.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(ApplicationMainView));

        /// <summary>
        /// Created once in the constructor and set as DataContext, so bindings and handlers share
        /// one instance.
        /// </summary>
        private readonly ApplicationMainViewModel vm;

        /// <summary>
        /// Help page of the last context (root folder and path below it); F1 and Help open it.
        /// </summary>
        private string helpRoot = HEL.LibraryDirectories.LibraryResourcesRootDir;
        /// <summary>
        /// Start page until a ContextHelpContentSend message replaces root and path together.
        /// </summary>
        private string helpRelativePath = "index.html";

        public ApplicationMainView()
        {
            InitializeComponent();

            // The view model receives this window's dispatcher so it can post work from other
            // threads.
            vm = new ApplicationMainViewModel(Dispatcher);
            DataContext = vm;
            // The loader singleton needs the view model before any project dialog opens in Loaded.
            ProjectLoader.CreateInstance(vm);
            // The board link posts its GUI work through this dispatcher.
            ConToPcb.Singleton.AttachGUIDispatcher(Dispatcher);

            // Preview event, so the window sees keys before the focused control handles them.
            PreviewKeyDown += ApplicationMainView_PreviewKeyDown;
            vm.ProjectLoaded += vm_ProjectLoaded;
            vm.ChangeConnectionAuthorizationKeyRequested += vm_ChangeConnectionAuthorizationKeyRequested;
            vm.PropertyChanged += vm_PropertyChanged;
            // Paired with UnRegister in Closing, because the static mediator keeps a reference to
            // every registered colleague.
            Mediator.Mediator.Register(this, new[] { MediatorMessages.ContextHelpContentSend, MediatorMessages.UIMessageSend });
        }

        #region Start and end

        private void ApplicationMainView_Loaded(object sender, RoutedEventArgs e)
        {
            // The first start asks for the working folder; it also creates the drafts folder.
            if (string.IsNullOrWhiteSpace(ProjectLoader.Instance.WorkingFolder))
                new WorkingFolder() { Owner = this }.ShowDialog();
            // Checked again, because the folder dialog may be cancelled and leave the folder
            // empty; then no default solution is created.
            if (!string.IsNullOrWhiteSpace(ProjectLoader.Instance.WorkingFolder))
                ProjectLoader.Instance.CreateDefaultPcbSolution(false);

            // Version.Parse throws for a malformed HcVersion string.
            vm.LoadLibrary(Version.Parse(vm.HcVersion), this);

            // Opens in Searching mode, looking for projects to load.
            new LoadProject(vm) { Owner = this, Mode = LoadProject.DialogMode.Searching }.ShowDialog();
        }

        private void ApplicationMainView_Closing(object sender, CancelEventArgs e)
        {
            // Cancel in the save offer keeps the window open.
            if (!OfferToSaveProject())
            {
                e.Cancel = true;
                return;
            }

            // Teardown runs only once the close is certain.
            Mediator.Mediator.UnRegister(this);
            ConToPcb.Singleton.Close();
            ProjectLoader.FinishInstance();
        }

        /// <summary>
        /// Offers to save the loaded project (Save / No / Cancel) and saves it on Save; false when
        /// the user cancels.
        /// </summary>
        internal bool OfferToSaveProject()
        {
            // The dialog is offered only when ProjectLoaded is true; otherwise there is nothing to
            // save.
            if (ProjectLoader.Instance.ProjectLoaded != true)
                return true;
            ProjectModel pm = ProjectLoader.Instance.CurrentProject;
            // Any dialog result other than true counts as cancel.
            if (new SaveProject(SaveProject.DialogMode.change, pm) { Owner = this }.ShowDialog() != true)
                return false;
            // The dialog records the user's choice in pm.Status. Only save writes the project; No
            // still lets the caller proceed.
            if (pm.Status == ProjectModel.EStatus.save)
                vm.SaveProjectWithUserSettings(pm);
            return true;
        }

        private void vm_ProjectLoaded(object sender, ApplicationMainViewModel.ProjectLoadedEventArgs e)
        {
            // Autosave raises this on the timer's thread.
            Dispatcher.BeginInvoke(new Action(() => tabControlWorkArea.SelectedIndex = 0));
            // Logged on the raising thread; only the tab change needs the UI thread.
            Log.Info("Project loaded" + (e.IsTemplate ? " (draft)" : "") + (e.CompatibilityMode ? " in compatibility mode" : ""));
        }

        private void vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Connection events arrive on the link's thread.
            if (e.PropertyName == "IsConnectionOpened")
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Green while the link is open and gray otherwise, with a tooltip that follows
                    // the same state.
                    connectionLed.Fill = vm.IsConnectionOpened ? Brushes.LimeGreen : Brushes.Gray;
                    connectionLed.ToolTip = vm.IsConnectionOpened
                        ? ApplicationMainView_Res.connectionLed_ConnectionIsOpened_ToolTip
                        : ApplicationMainView_Res.connectionLed_ConnectionIsClosed_ToolTip;
                }));
        }

        #endregion

        #region Keys, tabs and help

        private void ApplicationMainView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keys typed into a text box stay there.
            if (e.OriginalSource is TextBox)
                return;
            // F1 opens help and is marked handled, so controls do not also react to it.
            if (e.Key == Key.F1)
            {
                ShowContextHelp();
                e.Handled = true;
                return;
            }
            // Every other key goes to the view model and stays unhandled, so the focused control
            // still receives it.
            vm.ProcessKey(e.Key);
        }

        private void tabControlWorkArea_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from nested selectors such as lists or inner tab
            // controls; only this control's own changes count.
            if (e.OriginalSource != tabControlWorkArea)
                return;
            // Tab 1 is remote control. Any other index, including -1 when nothing is selected,
            // selects the project view model.
            vm.SelectedMainWorkAreaViewModel = tabControlWorkArea.SelectedIndex == 1
                ? (ViewModelBase)vm.RemoteControlViewModel
                : vm.ProjectViewModel;
        }

        /// <summary>
        /// Opens the help window on the page of the last context, or a message when it is missing.
        /// </summary>
        public void ShowContextHelp()
        {
            // A relative helpRoot resolves against the application folder. An absolute one makes
            // Path.Combine drop AppRootDir, and GetFullPath folds any ".." segments.
            string fullPath = Path.GetFullPath(Path.Combine(HEL.LibraryDirectories.AppRootDir, helpRoot, helpRelativePath));
            // The directory is checked first, so a missing folder reports MissingDir even though
            // the file is also absent.
            HelpPathValidationResult result = !Directory.Exists(Path.GetDirectoryName(fullPath))
                ? HelpPathValidationResult.MissingDir
                : File.Exists(fullPath) ? HelpPathValidationResult.Ok : HelpPathValidationResult.MissigFile;
            // Show rather than ShowDialog, so help stays open beside the main window. The result
            // lets the dialog show a message instead of the page.
            new ContextHelpFrameDialog(new Uri(fullPath), result) { Owner = this }.Show();
        }

        public void MessageNotification(string message, object args)
        {
            switch (message)
            {
                case MediatorMessages.ContextHelpContentSend:
                    // The casts must match the tuples built by the mediator's send helpers; any
                    // other type throws InvalidCastException.
                    var path = (Tuple<string, string>)args;
                    helpRoot = path.Item1;
                    helpRelativePath = path.Item2;
                    break;
                case MediatorMessages.UIMessageSend:
                    var ui = (Tuple<string, string, UIMessageTypes>)args;
                    // The Error type gets the error caption and icon; every other type is shown as
                    // a warning.
                    System.Windows.MessageBox.Show(this, ui.Item1 + Environment.NewLine + ui.Item2,
                        ui.Item3 == UIMessageTypes.Error ? ApplicationMainView_Res.Error : ApplicationMainView_Res.WarningCaption,
                        System.Windows.MessageBoxButton.OK,
                        ui.Item3 == UIMessageTypes.Error ? MessageBoxImage.Error : MessageBoxImage.Warning);
                    break;
            }
        }

        #endregion

        #region Ribbon

        private void mainRibbon_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ribbonTabProject_ChangeProject_Click(object sender, RoutedEventArgs e)
        {
            // Cancel keeps the current project and skips the project manager.
            if (!OfferToSaveProject())
                return;
            new LoadProject(vm) { Owner = this, Mode = LoadProject.DialogMode.Manage }.ShowDialog();
        }

        private void ribbonTabProject_SaveDraft_Click(object sender, RoutedEventArgs e)
        {
            // Saves the current project as a draft template.
            ProjectLoader.Instance.SaveProjectAsTemplate(ProjectLoader.Instance.CurrentProject);
        }

        private void ribbonTabProject_RunProject_Click(object sender, RoutedEventArgs e)
        {
            ProjectModel pm = ProjectLoader.Instance.CurrentProject;
            // A draft has no board yet: the board is chosen first, as for running on another board.
            if (pm.PcbModel.ConnectionData == null && new ConnectWindow(pm) { Owner = this }.ShowDialog() != true)
                return;
            // Reached when the project already had connection data or a board was chosen. The
            // template flag tells the dialog it is running a draft.
            new RunProject(vm, pm, RunProject.DialogMode.run, pm.IsTemplate()) { Owner = this }.ShowDialog();
        }

        private void ribbonTabProject_RunOverwriteProject_Click(object sender, RoutedEventArgs e)
        {
            ProjectModel pm = ProjectLoader.Instance.CurrentProject;
            // Always asks for a board, even when the project already has one.
            if (new ConnectWindow(pm) { Owner = this }.ShowDialog() == true)
                new RunProject(vm, pm, RunProject.DialogMode.run, pm.IsTemplate()) { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// Connects to the board chosen in ConnectWindow and loads its project, as the project
        /// dialog does for a found installation; nothing is written to the board.
        /// </summary>
        private void ribbonTabProject_Connect_Click(object sender, RoutedEventArgs e)
        {
            // ConnectWindow works on the default solution model, which LoadProject then loads.
            ProjectModel pm = ProjectModel.DefaultPcbSolution;
            // The board is chosen before the save offer; && skips the offer when the connect
            // dialog is cancelled.
            if (new ConnectWindow(pm) { Owner = this }.ShowDialog() == true && OfferToSaveProject())
                new LoadProject(vm, pm) { Owner = this, Mode = LoadProject.DialogMode.Loading }.ShowDialog();
        }

        private void btnNewFloor_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new SetTextDialog(ApplicationMainView_Res.FloorNameCaption, ApplicationMainView_Res.FloorNameMessage, "", false) { Owner = this };
            dlg.ShowDialog();
            // Only OK adds a floor, and the name is passed on as typed.
            if (dlg.Result == MessageBoxResult.OK)
                vm.ProjectViewModel.HomeDrawingViewModel.CreateAndAddFloorViewModel(dlg.Text);
        }

        private void btnDeleteFloor_Click(object sender, RoutedEventArgs e)
        {
            var hdvm = vm.ProjectViewModel.HomeDrawingViewModel;
            // Nothing happens without a selection, for a system floor, or when two or fewer floors
            // remain.
            if (hdvm.SelectedFloorViewModel == null || hdvm.SelectedFloorViewModel.IsSystem || hdvm.Floors.Count <= 2)
                return;
            if (MessageBox.Show(ApplicationMainView_Res.CurrentlyFloorDeletedMessage, ApplicationMainView_Res.ConfirmFloorDeleteCaption,
                    MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
                hdvm.RemoveCurrentlySelectedFloor();
        }

        private void btnFloorsManagement_Click(object sender, RoutedEventArgs e)
        {
            new FloorsManagementView(new FloorsManagementViewModel(vm.ProjectViewModel.HomeDrawingViewModel)) { Owner = this }.ShowDialog();
        }

        private void btnGroupSettings_Click(object sender, RoutedEventArgs e)
        {
            var hdvm = vm.ProjectViewModel.HomeDrawingViewModel;
            // The first security group is preselected, or null when there are none.
            new GroupSettingsView { Owner = this, DataContext = new GroupSettingsViewModel(hdvm.Correlations, hdvm.Security, hdvm.Security.Groups.FirstOrDefault()) }.ShowDialog();
        }

        /// <summary>
        /// Writes the user settings (project merged with the board's) to an XML file.
        /// </summary>
        private void ribbonTabRemoteControl_Backup_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.SaveFileDialog { Filter = "XML (*.xml)|*.xml", DefaultExt = "xml" };
            // Settings are gathered and serialized only after a file is chosen.
            if (dlg.ShowDialog(this) == true)
                new UserSettingsXmlSerializer().SerializeUserSettings(vm.GetUserSettingsDTO()).Save(dlg.FileName);
        }

        /// <summary>
        /// Reads user settings from an XML file and writes them to the connected board.
        /// </summary>
        private void ribbonTabRemoteControl_Restore_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog { Filter = "XML (*.xml)|*.xml" };
            // The file is parsed before anything is sent, so a file that fails to load writes
            // nothing to the board.
            if (dlg.ShowDialog(this) == true)
                vm.RestoreUserSettingsOnRemote(new UserSettingsXmlDeserializer().DeserializeUserSettings(XDocument.Load(dlg.FileName)));
        }

        private void ribbonTabRemoteControl_LocalTime_Click(object sender, RoutedEventArgs e)
        {
            new SetLocalTimeDialog { Owner = this }.ShowDialog();
        }

        private void mainRibbon_LoadFromPCB_Click(object sender, RoutedEventArgs e)
        {
            new FlashLoadingDialog(vm) { Owner = this }.ShowDialog();
        }

        private void mainRibbon_SaveToPCB_Click(object sender, RoutedEventArgs e)
        {
            new FlashProgrammingDialog(vm) { Owner = this }.ShowDialog();
        }

        private void mainRibbon_FirmwareDialog_Click(object sender, RoutedEventArgs e)
        {
            new FirmwareProgrammingDialog(new VelviBex.ViewModel.Dialogs.FirmwareProgrammingViewModel()) { Owner = this }.ShowDialog();
        }

        private void buttonLanguage_Click(object sender, RoutedEventArgs e)
        {
            // The language code comes from the clicked button's Tag. It is saved before the
            // drawing is told to change language.
            VelviBex.Properties.Settings.Default.SelectedLanguage = (string)((FrameworkElement)sender).Tag;
            VelviBex.Properties.Settings.Default.Save();
            vm.ProjectViewModel.HomeDrawingViewModel.ChangeLanguageCommand.Execute(null);
        }

        /// <summary>
        /// Opens the board's mobile panel in the viewer beside this program, over the LAN link, in
        /// the program's culture and with the project's admin password; other links are named instead.
        /// </summary>
        private void ribbonTabProject_MobilePreview_Click(object sender, RoutedEventArgs e)
        {
            // Takes the UI thread's culture name and the project's hashed password, which is null
            // when any part of that chain is missing.
            string arguments = ConToPcb.Singleton.MobilePanelViewerArguments(
                Thread.CurrentThread.CurrentUICulture.Name,
                ProjectLoader.Instance.CurrentProject?.PcbModel?.ConnectionData?.MyHashedPassword);
            // Null arguments mean the current link cannot show the panel, so its description is
            // shown instead.
            if (arguments == null)
            {
                MessageBox.Show(ConToPcb.Singleton.ConnectionDescription, ApplicationMainView_Res.ribbonTabProject_MobilePreview_Text, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // The viewer is started from the program's own folder, independent of the current
            // working directory.
            Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WiHomeViewer.exe"), arguments);
        }

        private void vm_ChangeConnectionAuthorizationKeyRequested(object sender, EventArgs e)
        {
            // Raised by the view model when the connection authorization key is to be changed.
            new ChangeConnAuthKeyDialog { Owner = this }.ShowDialog();
        }

        #endregion
    }
}
