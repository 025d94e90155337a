/*
 * Manages VelviBex projects on disk through a single ProjectLoader, which is created once by
 * CreateInstance. It finds project folders under the working folder stored in settings. It loads a
 * project XML file into the application view model after choosing a library version, and it writes
 * the drawing back as XML along with a binary status.bin that holds the connection data. Loading
 * runs LoadProjectFromDisk, which resolves the path (imported file, template, or recovered tmp
 * copy), calls LoadProjectFromPath, and then copies phone and note data between the drawing's ROM
 * header and the models. Each save that passes the read-only check writes the tmp file, and writes
 * the main file only when the model asks for it. A UPnP search collects found installations, and a
 * five-minute timer, started after a successful load, saves the shared current project on the UI
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;
using System.Xml.Serialization;
using log4net;
using VelviBex.IL;
using VelviBex.Model;
using VelviBex.Model.ILMappers;
using VelviBex.ProjectManagement.Model;
using VelviBex.ProjectManagement.Model.UPnP;
using VelviBex.ProjectManagement.View;
using VelviBex.Properties;
using VelviBex.UsersManagement.Model;
using VelviBex.View;
using VelviBex.View.Dialogs;
using VelviBex.ViewModel;
using Trustee = VelviBex.ProjectManagement.ViewModel.Trustee;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxResult = System.Windows.MessageBoxResult;

namespace VelviBex.ProjectManagement.ViewModel
{
    /// <summary>
    /// Singleton: the private constructor is reached only through CreateInstance, and Instance
    /// throws until that has run. Most paths built here are relative to WorkingFolder, so members
    /// join WorkingFolderWithDirectorySeparatorEnd with a project's relative Path, PathTmp or
    /// FolderNameWithExtension.
    /// </summary>
    internal class ProjectLoader
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger("CurrentAppFlowLog");
        /// <summary>
        /// Static, so it outlives FinishInstance. It stays null until a completed
        /// LoadProjectFromDisk or a CreateProject call sets it to true.
        /// </summary>
        private static bool? _loaded;
        public bool? ProjectLoaded { get =>_loaded; }
        /// <summary>
        /// Name of the per-folder file that holds a project's connection data. WriteConnectionData,
        /// ReadConnectionData and IsGuidTheSame all build its path as folder, separator, then this
        /// name.
        /// </summary>
        private static readonly string StatusFileName = "status.bin";
        public bool UserSettingsOverwrite;
        /// <summary>
        /// When true, HandleNotImportedProject skips the recovery prompt even if a tmp copy exists,
        /// and loads the main file.
        /// </summary>
        public bool ReconnectedSameServer;
        private readonly System.Timers.Timer _autosaveTimer;

        /// <summary>
        /// The one model that other views of the current project are copied from or into. The
        /// CurrentProject setter copies into it in place, the getter hands out a new instance, and
        /// autosave saves this object itself.
        /// </summary>
        private readonly ProjectModel _currentProject;
        private readonly ApplicationMainViewModel _applicationMainViewModel;
        private UPnPDiscovery _discovery;
        /// <summary>
        /// Reset at the start of each search, filled by discovery_DeviceAdded, and replaced by
        /// FoundInstallationsList with a list holding one entry per IP.
        /// </summary>
        private Projects _foundInstallations;
        private static ProjectLoader _instance;
        /// <summary>
        /// Receives the number of devices collected before FoundInstallationsList removes entries
        /// with duplicate IPs.
        /// </summary>
        public delegate void UpnPCompleted(int count);

        public string WorkingFolderWithDirectorySeparatorBegin { get => WorkingFolderWithDirectorySeparator(true, false); }
        public string WorkingFolderWithDirectorySeparatorEnd { get => WorkingFolderWithDirectorySeparator(false, true); }
        public string WorkingFolderWithDirectorySeparatorBoth { get => WorkingFolderWithDirectorySeparator(true, true); }

        /// <summary>
        /// Builds the working folder with an optional leading and trailing separator. With
        /// WorkingFolder C:\Work, (false, true) gives C:\Work\ and (true, true) gives \C:\Work\.
        /// </summary>
        public string WorkingFolderWithDirectorySeparator(bool begin, bool end)
        {
            string result = String.Empty;

            if (begin)
                result += Path.DirectorySeparatorChar;

            result += WorkingFolder;

            if (end)
                result += Path.DirectorySeparatorChar;

            return result;
        }

        /// <summary>
        /// Gets working folder. Scenario where this applies is this:
        /// User chooses different working folder, we have settings object, 
        /// method CreateDefaultPcbSolution is used on a singleton,
        /// which uses WorkingFolderWithDirectorySeparator.
        /// Those two objects return different value if deadline for folder writing is not reached and
        /// both objects are built by same assembly.
        /// To minimize prgram unreliability, we decided to enable public 
        /// method to get working folder instead of making everything singleton.
        /// If someday design is changed and settings are refreshed in this entire program,
        /// this property may become unneccessary.
        /// </summary>
        public string WorkingFolder
        {
            get
            {
                return Settings.Default.WorkingDirectory;
            }
        }

        /// <summary>
        /// The new folder is saved to settings before CreateDefaultPcbSolution runs, because that
        /// method reads WorkingFolder from settings to place the drafts folder.
        /// </summary>
        public void ChangeWorkingFolder(string newFolder, bool copySamples)
        {
            Settings.Default.WorkingDirectory = newFolder;
            Settings.Default.Save();
            
            CreateDefaultPcbSolution(copySamples);
        }

        /// <summary>
        /// Takes the current project model from ProjectModel.DefaultPcbSolution and prepares an
        /// autosave every 5 minutes (300000 ms). The timer is created stopped, and only LoadProject
        /// starts it.
        /// </summary>
        private ProjectLoader(ApplicationMainViewModel applicationMainViewModel)
        {
            _applicationMainViewModel = applicationMainViewModel;
            _currentProject = ProjectModel.DefaultPcbSolution;
            _autosaveTimer = new System.Timers.Timer(TimeSpan.FromMinutes(5).TotalMilliseconds);
            _autosaveTimer.Elapsed += timer_tick;
        }

        public event UpnPCompleted UPnPcompleted;

        /// <summary>
        /// The discovery object and its two handlers are set up only on the first call, so repeated
        /// searches do not subscribe twice. Every call starts a fresh result list before activating
        /// the search.
        /// </summary>
        public void StartUpnPSearch()
        {
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType).Debug("Begin");
            if (_discovery == null)
            {
                LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType).Debug("Creating Discovery");
                _discovery = new UPnPDiscovery();
                _discovery.DeviceAdded += discovery_DeviceAdded;
                _discovery.SearchComplete += discovery_SearchComplete;
            }
            _foundInstallations = new Projects();
            _discovery.Active = true;

            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType).Debug("end");
        }

        /// <summary>
        /// Does nothing when no search was ever started; otherwise it deactivates the discovery
        /// object. discovery_SearchComplete also calls this.
        /// </summary>
        public void StopUpnPSearch()
        {
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType).Debug("Begin");
            if (_discovery != null)
            {
                App.Log.Debug("discovery != null");
                _discovery.Active = false;
            }
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType).Debug("end");
        }

        /// <summary>
        /// Returns the text between the first '[' and the next ']' after it. For
        /// "VelviBex[Kitchen]", '[' is at 8 and ']' at 16, so Substring(9, 7) gives "Kitchen".
        /// Without a '[', or without a later ']', the whole string is returned.
        /// </summary>
        static string GetBrinotiaName(string s)
        {
            int index = s.IndexOf("[", System.StringComparison.Ordinal);
            if (index < 0) return s;
            int index2 = s.IndexOf("]", index, System.StringComparison.Ordinal);
            return index2 > index ? s.Substring(index + 1, index2 - index - 1) : s;
        }

        /// <summary>
        /// Turns one discovered device into a project model. Its serial number becomes the name and
        /// GUID, the bracketed part of its friendly name becomes the folder name, and the host of
        /// its document URL becomes the IP.
        /// </summary>
        private void discovery_DeviceAdded(object sender, DeviceAddedEventArgs a)
        {
            Thread.Sleep(300);

            ProjectModel pm = ProjectModel.DefaultPcbSolution;
            pm.Name = a.Device.SerialNumber;
            pm.FolderName = GetBrinotiaName(a.Device.FriendlyName);
            // Devices whose bracketed name contains characters not allowed in file names are
            // ignored, because ReadConnectionData joins that name into the status.bin path.
            if (!IsPlainFolderName(pm.FolderName))
                return;
            // Devices whose document URL is not an absolute URI are ignored.
            if (!Uri.TryCreate(a.Device.DocumentURL, UriKind.Absolute, out Uri result))
                return;

            pm.PcbModel.ConnectionData = new PcbConnectionData();
            // Loads any status.bin saved for this folder name, replacing the empty data set just
            // above. The discovered IP, GUID and name then overwrite the stored ones, while other
            // stored fields such as StorePassword are kept.
            ReadConnectionData(pm);

            pm.PcbModel.ConnectionData.IP = result.DnsSafeHost;
            pm.PcbModel.ConnectionData.GUIDString = pm.Name;
            pm.PcbModel.ConnectionData.Name = pm.FolderName;

            _foundInstallations.Add(pm);
        }
        private static bool IsPlainFolderName(string name)
        {
            return name != null && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>
        /// Ends the search and reports how many devices were collected, counting repeated IPs.
        /// </summary>
        private void discovery_SearchComplete(object sender, SearchCompleteEventArgs a)
        {
            StopUpnPSearch();
            UPnPcompleted?.Invoke(_foundInstallations.Count);
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the save is marshalled to
        /// the UI dispatcher with Invoke, which blocks until the save finishes. SavingProject is
        /// set around the save so the view model can reflect it. When Application.Current is null,
        /// nothing is saved.
        /// </summary>
        private void timer_tick(object state, object e)
        {
            Application.Current?.Dispatcher.Invoke(() =>
            {
                _applicationMainViewModel.SavingProject = true;
                SaveProject();
                _applicationMainViewModel.SavingProject = false;
            });
        }

        /// <summary>
        /// Later calls return the first instance and ignore their argument.
        /// </summary>
        public static ProjectLoader CreateInstance(ApplicationMainViewModel applicationMainViewModel)
        {
            return _instance ?? (_instance = new ProjectLoader(applicationMainViewModel));
        }

        /// <summary>
        /// This is for testing. Because singleton
        /// </summary>
        public static void FinishInstance()
        {
            // Disposes the autosave timer before dropping the instance, so the next CreateInstance
            // builds a fresh loader. The static _loaded value is not reset.
            _instance?._autosaveTimer.Dispose();
            _instance = null;
        }

        /// <summary>
        /// Throws instead of creating an instance, because the constructor needs the main view
        /// model, which only CreateInstance receives.
        /// </summary>
        public static ProjectLoader Instance
        {
            get
            {
                if (_instance == null)
                {
                    throw new NotImplementedException("Instance not created. Forgot call CreateInstance first ?");
                }
                return _instance;
            }
        }

        /// <summary>
        /// Shows the arrow cursor while loading and restores the previous override afterwards.
        /// Autosave starts only when loading left pm without error status, so a failed load does
        /// not start it.
        /// </summary>
        internal void LoadProject(ProjectModel pm)
        {
            var oldCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Arrow;

            LoadProjectFromDisk(pm);

            Mouse.OverrideCursor = oldCursor;

            if (pm.Status != ProjectModel.EStatus.error)
            {
                _autosaveTimer.Start();
            }
        }

        /// <summary>
        /// Optional. It receives the values passed to ProcessProgress and is also handed to
        /// LoadBrinotiaProject for its own progress reports.
        /// </summary>
        public Action<double> LoadingProgressCallback;

        private void ProcessProgress(double v)
        {
            LoadingProgressCallback?.Invoke(v);
        }

        /// <summary>
        /// Reports errors through pm.Status and pm.ErrorMessage instead of exceptions. Both path
        /// handlers return true after setting error status, and any exception while parsing,
        /// checking versions or loading the drawing is caught below.
        /// </summary>
        internal void LoadProjectFromDisk(ProjectModel pm)
        {
            string pathToProject;
            // Imported projects are read straight from ImportPath. Others are read from the
            // working folder, possibly from a tmp copy the user picked.
            if (pm.IsImported)
            {
                if (HandleImportedProject(pm, out pathToProject))
                    return;
            }
            else if (HandleNotImportedProject(pm, out pathToProject))
                return;

            HomeDrawingRomHeader romHeader;
            try
            {
            
            // Loads the drawing first, then copies the five phone entries and the notes from its
            // ROM header into the shared current project.
            LoadProjectFromPath(pathToProject, pm.IsTemplate());
            romHeader = _applicationMainViewModel.ProjectViewModel.HomeDrawingViewModel.HomeDrawing.HomeDrawingRomHeader;
            _currentProject.Users.user0Name = romHeader.SecurityPhone.Name;
            _currentProject.Users.user0Number = romHeader.SecurityPhone.Number;
            _currentProject.Users.user1Name = romHeader.User1Phone.Name;
            _currentProject.Users.user1Number = romHeader.User1Phone.Number;
            _currentProject.Users.user2Name = romHeader.User2Phone.Name;
            _currentProject.Users.user2Number = romHeader.User2Phone.Number;
            _currentProject.Users.user3Name = romHeader.User3Phone.Name;
            _currentProject.Users.user3Number = romHeader.User3Phone.Number;
            _currentProject.Users.user4Name = romHeader.User4Phone.Name;
            _currentProject.Users.user4Number = romHeader.User4Phone.Number;

            // Notes are rebuilt from scratch so a previous project's notes do not remain.
            _currentProject.NotesCollection.Clear();
            foreach (var note in romHeader.Notes)
            {
                _currentProject.NotesCollection.Add(new NoteModel { Date = note.Date, Text = note.Text });
            }
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.Write("LoadProjectFromPath exception " + exc.ToString());
                // Returning here leaves _loaded unchanged, and LoadProject then does not start
                // autosave.
                pm.ErrorMessage = ProjectManagement_Res.ProjectFileIsWrong + " (exception: " + exc.Message + ")";
                pm.Status = ProjectModel.EStatus.error;
                return;
            }

            if (pm.IsImported)
            {
                // An imported file is first copied into the drafts folder under a free name, and
                // pm is turned into that draft, so the name written below is the draft's name.
                ImportAsDraft(pm);
            }

            // Read again because the drawing now holds the loaded project. The header takes the
            // model's name, which for an imported project is the draft name.
            romHeader = _applicationMainViewModel.ProjectViewModel.HomeDrawingViewModel.HomeDrawing.HomeDrawingRomHeader;
            romHeader.ProjectName = pm.Name;

            if (!pm.IsImported)
            {
                if (!pm.IsTemplate() && !string.IsNullOrWhiteSpace(pm.No))
                {
                    // A non-template project's number becomes the header's project version. pm.No
                    // must hold an integer here, because int.Parse throws and this part is outside
                    // the try.
                    romHeader.ProjectVersion = int.Parse(pm.No);
                }
                // Same copy as above but into pm, so the model the caller holds reflects the
                // phones and notes from the file.
                pm.Users.user0Name = romHeader.SecurityPhone.Name;
                pm.Users.user0Number = romHeader.SecurityPhone.Number;
                pm.Users.user1Name = romHeader.User1Phone.Name;
                pm.Users.user1Number = romHeader.User1Phone.Number;
                pm.Users.user2Name = romHeader.User2Phone.Name;
                pm.Users.user2Number = romHeader.User2Phone.Number;
                pm.Users.user3Name = romHeader.User3Phone.Name;
                pm.Users.user3Number = romHeader.User3Phone.Number;
                pm.Users.user4Name = romHeader.User4Phone.Name;
                pm.Users.user4Number = romHeader.User4Phone.Number;

                pm.NotesCollection.Clear();
                foreach (var note in romHeader.Notes)
                {
                    pm.NotesCollection.Add(new NoteModel { Date = note.Date, Text = note.Text });
                }

                // Only non-imported projects are made current and stored as last project here.
                CurrentProject = pm;
                LastProject = pm;
                _applicationMainViewModel.ApplyProjectDataToAppTitle(pm.Display);
            }
            // Reached only after a load that did not fail. OnProjectLoaded receives the template
            // flag and the compatibility mode currently set on the loader.
            _loaded = true;
            _applicationMainViewModel.ApplyProjectDataToAppTitle(pm.Display);
            _applicationMainViewModel.OnProjectLoaded(pm.IsTemplate(), _compatibilityMode);
        }

        /// <summary>
        /// Parses the XML, chooses which library version the application should load, then
        /// deserializes, converts and loads the drawing and user settings. Exceptions from any step
        /// reach LoadProjectFromDisk, which turns them into an error status.
        /// </summary>
        private void LoadProjectFromPath(string path, bool template)
        {
            // Every ProcessProgress call passes the same 0.15. What that value means to the
            // progress display is decided by LoadingProgressCallback.
            double section = 0.15;
            ProcessProgress(section);
            XDocument xDoc = XDocument.Load(path);
            var deserializer = new BrinotiaProjectXmlDeserializer();

            // Four versions take part: the entry assembly's version, the library the application
            // has loaded now, and the project's file version and library version read from the
            // XML.
            Version expectedKonfiguratorVersion = GetKonfiguratorVersion();
            Version currentLibraryVersion = Version.Parse(_applicationMainViewModel.LibVersion); 
            Version projectLibraryVersion = GetProjectLibraryVersion(xDoc);
            Version projectVersion = GetProjectVersion(xDoc);

            // Files with a project version below 2 get the older deserialization rules, unless
            // their version exactly equals the application's.
            if (!expectedKonfiguratorVersion.Equals(projectVersion) && projectVersion.Major < 2)
            {
                deserializer.Before2Version = true;
            }

            // With an open connection, the device firmware decides. Its major.minor.build is
            // compared with the project's library version.
            if (_applicationMainViewModel.IsConnectionOpened)
            {
                var serverVersion = new Version(
                    _applicationMainViewModel.FlashInfo.FirmwareMajorVersion,
                    _applicationMainViewModel.FlashInfo.FirmwareMinorVersion,
                    _applicationMainViewModel.FlashInfo.FirmwareBuildVersion);

                var projectVersionWithoutRevision = new Version(projectLibraryVersion.Major,
                    projectLibraryVersion.Minor,
                    projectLibraryVersion.Build);

                // When the versions are equal, the project's own library is loaded, revision
                // included.
                if (projectVersionWithoutRevision == serverVersion)
                {
                    SwitchLibrary(projectLibraryVersion);
                }
                else if (serverVersion > projectVersionWithoutRevision)
                {
                    // When the firmware is newer than the project, the user is warned, no library
                    // is switched, and loading continues with the library already loaded.
                    ShowConversionDialogServerMismatch(projectVersionWithoutRevision, serverVersion);
                }
                else if ((serverVersion == Version.Parse("2.3.12")) || (serverVersion == Version.Parse("2.3.15")))
                {
                    // When the firmware is older than the project but is one of these two
                    // versions, the library matching the firmware is loaded.
                    SwitchLibrary(serverVersion);
                }
                else
                {
                    // For any other older firmware, the user is told, and the exception aborts the
                    // load.
                    ShowConversionDialogServerOlderMismatch(projectVersionWithoutRevision, serverVersion);
                    throw new Exception(string.Format(ProjectManagement_Res.ProjectLibraryVersionServerOlderMismatch, projectVersionWithoutRevision, serverVersion));
                }
            }
            else
            {
                // Without a connection, the project version is compared with the application
                // version.
                if (projectVersion == expectedKonfiguratorVersion)
                {
                    SwitchLibrary(projectLibraryVersion);
                }
                else if (projectVersion < expectedKonfiguratorVersion)
                {
                    // For an older project, Yes keeps the project's library and No moves to the
                    // application's own version.
                    MessageBoxResult dialogResult = ShowConversionDialogSoftwareMismatch(projectLibraryVersion, expectedKonfiguratorVersion);
                    SwitchLibrary(dialogResult == MessageBoxResult.Yes ? projectLibraryVersion : expectedKonfiguratorVersion);
                }
                else
                {
                    // A newer project is refused if its library is newer than the loaded one. The
                    // library is switched only when it exactly equals the loaded library;
                    // otherwise the loaded library stays.
                    if (projectLibraryVersion > currentLibraryVersion) 
                    {
                        throw new Exception(string.Format(ProjectManagement_Res.ProjectNewerThanKonfigurator, projectVersion, expectedKonfiguratorVersion));
                    }
                    if (Version.Parse(_applicationMainViewModel.LibVersion).Equals(projectLibraryVersion))
                    {
                        SwitchLibrary(projectLibraryVersion);
                    }
                }
            }
            
            // Read again because SwitchLibrary may have changed LibVersion. From here on,
            // LibVersion is the library actually in use.
            Version LibVersion = Version.Parse(_applicationMainViewModel.LibVersion);
            _applicationMainViewModel.ProjectViewModel.HomeDrawingViewModel.Version = projectVersion;
            _applicationMainViewModel.ProjectViewModel.HomeDrawingViewModel.LibraryVersion = LibVersion;
            ProcessProgress(section);

            var brinotiaProjectDTO = deserializer.DeserializeBrinotiaProject(xDoc);
            // The DTO is stamped with the library version the file declared, not the one loaded,
            // before the import pass runs.
            brinotiaProjectDTO.HeaderDTO.LibraryVersion = projectLibraryVersion;
            ProcessProgress(section);

            var projectImporter = new BrinotiaProjectImporter();
            // The conversion pass runs unless the file's library version equals the application
            // version. Its last argument says whether the loaded library matches the file.
            if (!expectedKonfiguratorVersion.Equals(projectLibraryVersion))
            {
                projectImporter.ImportProject(brinotiaProjectDTO, LibVersion, projectVersion, LibVersion.Equals(projectLibraryVersion));
            }

            ProcessProgress(section);
            // The previous project's content is cleared only after the new file has been parsed
            // and converted.
            _applicationMainViewModel.ProjectViewModel.Clear();
            ProcessProgress(section);

            if (template)
            {
                // For templates, the Tag of every vector element is reset to 0 before loading.
                brinotiaProjectDTO.RomElementDTOs.Values.Where(e => e is BrinotiaVectorElementDTO).ToList().ForEach(e => e.StandardRomObjectPropertiesDTO.Tag = 0);
            }
            
            string projectLibraryVersionToString = $"{LibVersion.Major}.{LibVersion.Minor}.{LibVersion.Build}";
            string konfiguratorLibraryVersionToString = $"{expectedKonfiguratorVersion.Major}.{expectedKonfiguratorVersion.Minor}.{expectedKonfiguratorVersion.Build}";
            ProcessProgress(section);
            _applicationMainViewModel.ProjectViewModel.HomeDrawingViewModel.CompatMode = !projectLibraryVersionToString.Equals(konfiguratorLibraryVersionToString);
            _applicationMainViewModel.ProjectViewModel.HomeDrawingViewModel.LoadBrinotiaProject(brinotiaProjectDTO, false, LoadingProgressCallback);
            ProcessProgress(section);
            _applicationMainViewModel.ProjectViewModel.PopulateUserSettings(brinotiaProjectDTO.UserSettingsDto);
            _applicationMainViewModel.RemoteControlViewModel.ClearUserSettingsCache();
            ProcessProgress(section);

            // Elements the importer dropped are listed in a modal dialog. Its owner is the
            // second-newest window when several are open, otherwise the main window.
            if (projectImporter.RemovedVectorElements != null && projectImporter.RemovedVectorElements.Count > 0)
            {
                var removedDuringImportView = new RemovedDuringImportView(projectImporter.RemovedVectorElements)
                {
                    Owner = System.Windows.Application.Current.Windows.Count > 1
                    ? System.Windows.Application.Current.Windows[System.Windows.Application.Current.Windows.Count - 2]
                    : System.Windows.Application.Current.MainWindow
                };
                removedDuringImportView.ShowDialog();
            }
        }

        private void SwitchLibrary(Version libraryVersion)
        {
            log.Debug($"Loading library! call to applicationMainViewModel.LoadLibrary({libraryVersion}, Application.Current.MainWindow);");
            // Loading the library is delegated to the main view model, with the main window passed
            // as parent.
            _applicationMainViewModel.LoadLibrary(libraryVersion, Application.Current.MainWindow);
        }

        private MessageBoxResult ShowConversionDialogServerOlderMismatch(Version projectLibraryVersion, Version serverVersion)
        {
            return MessageBox.Show(string.Format(ProjectManagement_Res.ProjectLibraryVersionServerOlderMismatch,
                projectLibraryVersion, serverVersion), ProjectManagement_Res.ProjectLibraryVersionMismatchCaption,
            MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
        }

        private MessageBoxResult ShowConversionDialogServerMismatch(Version projectLibraryVersion, Version serverVersion)
        {
            return MessageBox.Show(string.Format(ProjectManagement_Res.ProjectLibraryVersionServerNewerMismatch,
                projectLibraryVersion, serverVersion), ProjectManagement_Res.ProjectLibraryVersionMismatchCaption,
            MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
        }

        /// <summary>
        /// Yes is the default button, and LoadProjectFromPath maps Yes to keeping the project's
        /// library.
        /// </summary>
        private MessageBoxResult ShowConversionDialogSoftwareMismatch(Version projectLibraryVersion, Version konfiguratorVersion)
        {
            return MessageBox.Show(string.Format(ProjectManagement_Res.ProjectLibraryVersionMismatch,
                    projectLibraryVersion, konfiguratorVersion), ProjectManagement_Res.ProjectLibraryVersionMismatchCaption,
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
        }

        public static Version GetKonfiguratorVersion()
        {
            // The entry assembly's version is treated as the application version in every
            // comparison above.
            Version konfiguratorVersion = Assembly.GetEntryAssembly().GetName().Version;
            log.Debug($"Loaded konfigurator version is {konfiguratorVersion}");
            return konfiguratorVersion;
        }

        private static Version GetProjectLibraryVersion(XDocument xDoc)
        {
            Version projectLibraryVersion = BrinotiaProjectXmlDeserializer.GetLibraryVersion(xDoc);
            log.Debug($"Loaded project library version is {projectLibraryVersion}");
            if (projectLibraryVersion.Equals(new Version("0.0.0.0")))
            {
                projectLibraryVersion = GetProjectVersion(xDoc);
                log.Debug($"Loaded project library version is {projectLibraryVersion}");
            }
            return projectLibraryVersion;
        }

        private static Version GetProjectVersion(XDocument xDoc)
        {
            int major = BrinotiaProjectXmlDeserializer.GetVersionMajor(xDoc);
            int minor = BrinotiaProjectXmlDeserializer.GetVersionMinor(xDoc);
            int build = BrinotiaProjectXmlDeserializer.GetVersionBuild(xDoc);
            int revision = BrinotiaProjectXmlDeserializer.GetVersionRevision(xDoc);
            Version projectVersion = new Version(major, minor, build, revision);
            log.Debug($"Loaded project version is {projectVersion}");
            if (projectVersion.Major == 2 && projectVersion.Minor == 3 && (projectVersion.Build == 12 || projectVersion.Build == 15)) projectVersion = new Version("2.3.15.0");
            return projectVersion;
        }

        /// <summary>
        /// Copies srcFile into the drafts folder as destFileName plus the project extension.
        /// File.Copy does not overwrite, so an existing target makes it fail, and the failure is
        /// only traced.
        /// </summary>
        public void ImportProjectToTemplate(string srcFile, string destFileName)
        {
            try
            {
                File.Copy(srcFile, WorkingFolderWithDirectorySeparatorEnd + ProjectModel.DefaultPCBSolutionNameWithExtension + Path.DirectorySeparatorChar + destFileName + ProjectModel.ProjectFileExtension);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.Write("File.Copy " + ex.ToString());
            }
        }

        /// <summary>
        /// Copies an imported project file among the drafts, under its name or, when a draft has
        /// that name, under the name with "-1", "-2"... appended, and turns the model into that
        /// draft, so it is saved to its own file.
        /// </summary>
        internal void ImportAsDraft(ProjectModel pm)
        {
            // With pm.Name "House" and drafts House and House-1 present, the loop tries House,
            // then House-1, then House-2, which is used. Each try appends one counter to the
            // original name.
            string name = pm.Name;
            for (int i = 1; FileExist(Path.Combine(ProjectModel.DefaultPCBSolutionNameWithExtension, name + ProjectModel.ProjectFileExtension)); i++)
            {
                name = $"{pm.Name}-{i}";
            }
            ImportProjectToTemplate(pm.ImportPath, name);
            pm.Name = name;
            pm.FolderName = ProjectModel.DefaultPCBSolutionName;
            pm.ImportPath = null;
        }

        /// <summary>
        /// Rebuilt from the stored file path on every read, including its status.bin, so each read
        /// gives a new model. Returns null when no path is stored.
        /// </summary>
        public ProjectModel LastProject
        {
            get
            {
                ProjectModel pm = null;
                string pmString = Settings.Default.LastProject;

                if (!string.IsNullOrEmpty(pmString))
                {
                    pm = CreateProjectModel(pmString);
                }

                return pm;
            }
            // Persists only the path, and value must not be null.
            private set
            {
                Settings.Default.LastProject = value.Path;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Returns null for malformed text, and LastConnectionsList skips such entries.
        /// </summary>
        private PcbConnectionData DeserializeConnectionDataFromString(string data)
        {
            XmlSerializer ser = new XmlSerializer(typeof(PcbConnectionData));
            using (StringReader reader = new StringReader(data))
            {
                try
                {
                    return (PcbConnectionData)ser.Deserialize(reader);
                }
                catch (Exception e)
                {
                    Console.Write($"DeserializeConnectionDataFromString exception {e}");
                }

                return null;
            }
        }

        private string SerializeConnectionDataToString(PcbConnectionData data)
        {
            XmlSerializer ser = new XmlSerializer(data.GetType());
            using (StringWriter textWriter = new StringWriter())
            {
                ser.Serialize(textWriter, data);
                // Carriage returns are removed so the stored entry uses only line feeds.
                return textWriter.ToString().Replace("\r", "");
            }
        }

        /// <summary>
        /// Keeps a most-recent-first list. Entries whose text contains this GUID are dropped, and
        /// the current connection data is inserted at index 0. For example, [A, B with GUID g, C]
        /// plus a new g entry becomes [g, A, C].
        /// </summary>
        public void AddToLastConnections(ProjectModel pm)
        {
            StringCollection sc = Settings.Default.LastConnectedProjects;
            StringCollection newSc = new StringCollection();
            if (sc != null)
            {
                foreach (string data in sc)
                {
                    // remove current GUID from last cons
                    if (data.Contains(pm.PcbModel.ConnectionData.GUIDString))
                    {
                        continue;
                    }
                    newSc.Add(data);
                }
            }
            string scData = SerializeConnectionDataToString(pm.PcbModel.ConnectionData);
            newSc.Insert(0, scData);

            Settings.Default.LastConnectedProjects = newSc;
            Settings.Default.Save();
        }

        private List<ProjectModel> QueryFiles(string path, int limit)
        {
            List<ProjectModel> lpm = new List<ProjectModel>();

            try
            {
                // Only files whose extension exactly equals ProjectFileExtension are kept. They
                // are ordered by last access time, newest first, which HandleNotImportedProject
                // and RestoreTmpFile influence by touching files.
                IEnumerable<string> files = Directory.EnumerateFiles(path, "*" + ProjectModel.ProjectFileExtension)
                    .Where(file => Path.GetExtension(file) == ProjectModel.ProjectFileExtension)
                    .OrderByDescending((file) => new FileInfo(file).LastAccessTime);
                // A negative limit means no limit, and 0 returns no files.
                if (limit >= 0)
                {
                    files = files.Take(limit);

                }

                // Enumeration is lazy, so filesystem errors surface here inside the try. On any
                // caught error, the models built so far are returned.
                var projectFiles = files as string[] ?? files.ToArray();
                foreach (string file in projectFiles)
                {
                    lpm.Add(CreateProjectModel(file));
                    Console.WriteLine($@"{file}");
                    Trace.WriteLine($@"Found file : {file}");
                }
                Console.WriteLine($@"{projectFiles.Length} files found.");
                Trace.WriteLine($@"ProjectHistoryList files found {projectFiles.Length}");
            }
            catch (UnauthorizedAccessException UAEx)
            {
                Console.WriteLine(UAEx.Message);
            }
            catch (PathTooLongException PathEx)
            {
                Console.WriteLine(PathEx.Message);
            }
            catch (DirectoryNotFoundException DirEx)
            {
                Console.WriteLine(DirEx.Message);
            }
            catch (Exception Ex)
            {
                Console.WriteLine(Ex.Message);
            }

            return lpm;
        }

        /// <summary>
        /// Found installations are devices that answered to UPnP search message and 
        /// yielded XInclude files with VelviBex[...] 
        /// We consider "[...]"to be unique and set "..." to be PCBSolution name under ~/.pcbsolutions.
        /// </summary>
        public Projects FoundInstallationsList()
        {
            // Keeps the first model seen for each IP, so devices at IPs a, b, a give two entries.
            // The reduced list is stored back, so later calls start from it.
            List<string> ipList = new List<string>();
            Projects l = new Projects();

            // remove repeating values
            foreach (ProjectModel pm in _foundInstallations)
            {
                if (ipList.Contains(pm.PcbModel.ConnectionData.IP))
                {
                    continue;
                }
                ipList.Add(pm.PcbModel.ConnectionData.IP);
                l.Add(pm);
            }

            _foundInstallations = l;
            return _foundInstallations;
        }

        /// <summary>
        /// Builds models from the saved connection strings in stored order, most recent first.
        /// </summary>
        public Projects LastConnectionsList()
        {
            Projects l = new Projects();

            var sc = Settings.Default.LastConnectedProjects;
            if (sc != null)
            {
                foreach (string x in sc)
                {
                    ProjectModel pm = new ProjectModel(DeserializeConnectionDataFromString(x));
                    if (pm.PcbModel.ConnectionData == null)
                    {
                        continue;
                    }
                    // Called for its side effect: it sets the model's folder name from the
                    // solution folder whose status.bin has the same GUID. The result is ignored.
                    DirectoryExist(pm);

                    // A model is marked connected only while a connection is open and its data
                    // matches the current project's connection.
                    if (ConToPcb.Singleton.IsOpened)
                    {
                        if (IsCurrentConnection(pm.PcbModel.ConnectionData)) 
                        {
                            pm.IsConnected = true;
                        }
                    }
                    l.Add(pm);
                }
            }
            return l;
        }

        /// <summary>
        /// Each folder under the working folder that matches the solution extension becomes one
        /// entry holding all its project files. Only access and path-length errors are caught here.
        /// </summary>
        public Projects ProjectsOnDiskList()
        {
            Projects l = new Projects();
            try
            {
                var pcbSolutions = Directory.EnumerateDirectories(WorkingFolder,
                            "*" + ProjectModel.SolutionExtenstion).Select(dir => dir);

                foreach (var dir in pcbSolutions)
                {
                    List<ProjectModel> lpm = QueryFiles(dir, -1);
                    CreateProjectModelRoot(lpm, l, dir);
                }

            }
            catch (UnauthorizedAccessException UAEx)
            {
                Console.WriteLine(UAEx.Message);
            }
            catch (PathTooLongException PathEx)
            {
                Console.WriteLine(PathEx.Message);
            }

            return l;
        }

        public Projects TemplatesList()
        {
            // BrinotiaDefaultSolution folder is under ~/.pcbsolutions
            var lp = QueryFiles(WorkingFolderWithDirectorySeparatorEnd + ProjectModel.DefaultPCBSolutionNameWithExtension, -1);
            Projects l = new Projects();
            lp.ForEach(x => l.Add(x));
            return l;
        }

        /// <summary>
        /// A folder with files is represented by its first, most recently accessed project's path.
        /// An empty folder is represented by the folder path itself with root set, so its
        /// FolderName still comes out from the folder name.
        /// </summary>
        private void CreateProjectModelRoot(List<ProjectModel> projectsList, Projects list, string dirPath)
        {
            if (projectsList.Count > 0)
            {
                dirPath = projectsList[0].Path;
            }
            var x = CreateProjectModel(dirPath, projectsList.Count == 0);
            x.ProjectsList = projectsList;
            list.Add(x);
        }

        /// <summary>
        /// For a file, the folder is its parent; for a root, the path is the folder. Files directly
        /// in the drafts folder show their file name as is, others go through GetFriendlyName, and
        /// the project number is taken from the file name.
        /// </summary>
        public static ProjectModel CreateProjectModelFromPath(string filePath, bool root)
        {
            string dirPath = filePath;

            if (!root)
                dirPath = Path.GetDirectoryName(filePath);
            string name = Path.GetFileNameWithoutExtension(filePath);
            string dispName;

            if (dirPath != null && ProjectModel.DefaultPCBSolutionName == dirPath.Split(Path.DirectorySeparatorChar).Last())
            {
                dispName = name;
            }
            else
            {
                dispName = ProjectModel.GetFriendlyName(name);
            }
            FileInfo fi = new FileInfo(filePath);
            ProjectModel pm = ProjectModel.DefaultPcbSolution;
            pm.Name = dispName;
            pm.No = ProjectModel.GetProjectNo(name);
            pm.DateTime = fi.LastAccessTime;
            // Appending a separator makes GetDirectoryName return the folder itself. For example,
            // .../Home.ext/ gives .../Home.ext, and its last segment without extension, Home,
            // becomes FolderName.
            string directory = Path.GetDirectoryName(dirPath + Path.DirectorySeparatorChar);
            if(directory!=null)
                pm.FolderName = Path.GetFileNameWithoutExtension(directory.Split(Path.DirectorySeparatorChar).Last());
            pm.IsRoot = root;

            return pm;
        }
        
        private ProjectModel CreateProjectModel(string filePath, bool root=false)
        {
            // The path-based model is completed with the connection data from the folder's
            // status.bin.
            ProjectModel pm = CreateProjectModelFromPath(filePath, root);

            ReadConnectionData(pm);

            return pm;
        }

        public void SaveProjectAsTemplate(ProjectModel project)
        {
            // Saves a template copy of the project, leaving the passed model unchanged by this
            // call.
            ProjectModel pm = project.CopyAsTemplate();
            SaveProject(pm);
        }

        public void SaveProject()
        {
            // Used by autosave. A current project whose status is still the enum's default value
            // is not saved, and the shared model itself is passed instead of a copy.
            if (_currentProject.Status == default(ProjectModel.EStatus)) return;

            SaveProject(_currentProject, false);
        }

        public void SaveProject(ProjectModel pm, bool isWorkFile = false)
        {
            // Projects whose folder is missing under the working folder are never written.
            if (IsReadOnly(pm))
            {
                return;
            }

            UserSettingsDTO usDto = _applicationMainViewModel.GetUserSettingsDTO();
            var homeDrawing = _applicationMainViewModel.ProjectViewModel.HomeDrawingViewModel.HomeDrawing;
            // Only non-null phone fields overwrite the header, so a model without user data keeps
            // what the drawing already holds.
            if (pm.Users.user0Number != null) homeDrawing.HomeDrawingRomHeader.SecurityPhone.Number = pm.Users.user0Number;
            if (pm.Users.user1Number != null) homeDrawing.HomeDrawingRomHeader.User1Phone.Number = pm.Users.user1Number;
            if (pm.Users.user2Number != null) homeDrawing.HomeDrawingRomHeader.User2Phone.Number = pm.Users.user2Number;
            if (pm.Users.user3Number != null) homeDrawing.HomeDrawingRomHeader.User3Phone.Number = pm.Users.user3Number;
            if (pm.Users.user4Number != null) homeDrawing.HomeDrawingRomHeader.User4Phone.Number = pm.Users.user4Number;
            if (pm.Users.user0Name != null) homeDrawing.HomeDrawingRomHeader.SecurityPhone.Name = pm.Users.user0Name;
            if (pm.Users.user1Name != null) homeDrawing.HomeDrawingRomHeader.User1Phone.Name = pm.Users.user1Name;
            if (pm.Users.user2Name != null) homeDrawing.HomeDrawingRomHeader.User2Phone.Name = pm.Users.user2Name;
            if (pm.Users.user3Name != null) homeDrawing.HomeDrawingRomHeader.User3Phone.Name = pm.Users.user3Name;
            if (pm.Users.user4Name != null) homeDrawing.HomeDrawingRomHeader.User4Phone.Name = pm.Users.user4Name;
            homeDrawing.HomeDrawingRomHeader.Notes.Clear();

            foreach (var note in pm.NotesCollection)
            {
                homeDrawing.HomeDrawingRomHeader.Notes.Add(new BrinotiaNoteDTO { Date = note.Date, Text = note.Text });
            }

            // Both the header and the DTO are stamped with the library now loaded, so the saved
            // file records that library.
            homeDrawing.HomeDrawingRomHeader.LibraryVersion = Version.Parse(_applicationMainViewModel.LibVersion);
            var correlations = _applicationMainViewModel.ProjectViewModel.HomeDrawingViewModel.HomeDrawing.Correlations;
            var brinotiaProjectDTO = BrinotiaProjectMapper.HomeDrawingToBrinotiaProjectDTO(homeDrawing, correlations);
            brinotiaProjectDTO.HeaderDTO.LibraryVersion = new Version(_applicationMainViewModel.LibVersion);
            brinotiaProjectDTO.UserSettingsDto = usDto;

            var serializer = new BrinotiaProjectXmlSerializer();
            var xmlDoc = serializer.SerializeBrinotiaProject(brinotiaProjectDTO);

            try
            {
                // The tmp copy is written on every save; a failure is logged and the save
                // continues.
                xmlDoc.Save(WorkingFolderWithDirectorySeparatorEnd + pm.PathTmp);
            }
            catch (Exception ex)
            {
                log.Error("Error saving tmp", ex);
            }

            // The main file is written only when SaveOrginalFile is set. The flag is cleared
            // first, so a later save writes only the tmp file again unless the flag is set anew.
            if (WorkingFolderWithDirectorySeparatorEnd != null &&
                pm.Path != null)
            {
                var files = Directory.GetFiles(Path.GetDirectoryName(string.Format("{0}{1}", WorkingFolderWithDirectorySeparatorEnd, pm.Path)), "*" + ProjectModel.WorkProjectFileNamePart);
                if (pm.SaveOrginalFile)
                {
                    pm.SaveOrginalFile = false;
                    if (isWorkFile)
                    {
                        // For a work file, every file ending in WorkProjectFileNamePart in the
                        // project's folder is deleted before the new one is written, leaving one
                        // work file.
                        foreach (var file in files)
                        {
                            File.Delete(file);
                        }
                        xmlDoc.Save(WorkingFolderWithDirectorySeparatorEnd + pm.Path + ProjectModel.WorkProjectFileNamePart);
                    }
                    else
                    {
                        xmlDoc.Save(WorkingFolderWithDirectorySeparatorEnd + pm.Path);
                    }
                }
            }

            // Templates get no status.bin and no tmp-copy handling.
            if (!pm.IsTemplate())
            {
                WriteConnectionData(pm);
                RestoreTmpFile(pm);
            }

            // The saved model becomes the current project, and its path is stored as the last
            // project.
            CurrentProject = pm;
            LastProject = pm;

            _applicationMainViewModel.ApplyProjectDataToAppTitle(pm.Display);
            _applicationMainViewModel.OnProjectLoaded(pm.IsTemplate(), _compatibilityMode);
        }

        /// <summary>
        /// Unlike SaveProject, every phone field is copied even when null, the library version is
        /// not stamped, there is no read-only check, and the file goes to the absolute ExportPath
        /// with exceptions reaching the caller.
        /// </summary>
        public void ExportProject(ProjectModel pm)
        {
            UserSettingsDTO usDto = _applicationMainViewModel.GetUserSettingsDTO();
            var correlations = _applicationMainViewModel.ProjectViewModel.HomeDrawingViewModel.HomeDrawing.Correlations;
            var homeDrawing = _applicationMainViewModel.ProjectViewModel.HomeDrawingViewModel.HomeDrawing;
            homeDrawing.HomeDrawingRomHeader.SecurityPhone.Number = pm.Users.user0Number;
            homeDrawing.HomeDrawingRomHeader.User1Phone.Number = pm.Users.user1Number;
            homeDrawing.HomeDrawingRomHeader.User2Phone.Number = pm.Users.user2Number;
            homeDrawing.HomeDrawingRomHeader.User3Phone.Number = pm.Users.user3Number;
            homeDrawing.HomeDrawingRomHeader.User4Phone.Number = pm.Users.user4Number;
            homeDrawing.HomeDrawingRomHeader.SecurityPhone.Name = pm.Users.user0Name;
            homeDrawing.HomeDrawingRomHeader.User1Phone.Name = pm.Users.user1Name;
            homeDrawing.HomeDrawingRomHeader.User2Phone.Name = pm.Users.user2Name;
            homeDrawing.HomeDrawingRomHeader.User3Phone.Name = pm.Users.user3Name;
            homeDrawing.HomeDrawingRomHeader.User4Phone.Name = pm.Users.user4Name;
            homeDrawing.HomeDrawingRomHeader.Notes.Clear();

            foreach (var note in pm.NotesCollection)
            {
                homeDrawing.HomeDrawingRomHeader.Notes.Add(new BrinotiaNoteDTO { Date = note.Date, Text = note.Text });
            }

            var brinotiaProjectDTO = BrinotiaProjectMapper.HomeDrawingToBrinotiaProjectDTO(homeDrawing, correlations);

            brinotiaProjectDTO.UserSettingsDto = usDto;

            var serializer = new BrinotiaProjectXmlSerializer();
            var xmlDoc = serializer.SerializeBrinotiaProject(brinotiaProjectDTO);
            
            xmlDoc.Save(pm.ExportPath);
        }

        /// <summary>
        /// Overwrites status.bin in the project's folder. When StorePassword is set, the password
        /// is also passed to Trustee, keyed by ServerUID when present and otherwise by the device
        /// GUID. Errors are only traced.
        /// </summary>
        private void WriteConnectionData(ProjectModel pm)
        {
            // connection data is empty?
            if (pm.PcbModel.ConnectionData == null)
            {
                return;
            }

            string statusFilePath = WorkingFolderWithDirectorySeparatorEnd + pm.FolderNameWithExtension + Path.DirectorySeparatorChar + StatusFileName;
            try
            {
                var stream = new FileStream(statusFilePath, FileMode.Create, FileAccess.Write, FileShare.None);
                var formatter = new BinaryFormatter(); // DEPRECATED! Binary serialization is dangerous for untrusted input, specially on server side.
                formatter.Serialize(stream, pm.PcbModel.ConnectionData);
                stream.Close();
                if (pm.PcbModel.ConnectionData.StorePassword)
                {
                    if (pm.PcbModel.ConnectionData.ServerUID != null)
                        Trustee.Instance.WritePassword(
                            pm.PcbModel.ConnectionData.ServerUID,
                            pm.PcbModel.ConnectionData.PasswordEncrypted,
                            pm.PcbModel.ConnectionData.MyHashedPassword);
                    else Trustee.Instance.WritePassword(
                        pm.PcbModel.ConnectionData.GUIDString,
                        pm.PcbModel.ConnectionData.PasswordEncrypted,
                        pm.PcbModel.ConnectionData.MyHashedPassword);
                }
            }
            catch (Exception e)
            {
                Trace.Write("Some serialization problems with " + StatusFileName + " exception " + e.ToString());
            }
        }

        /// <summary>
        /// Non-templates always end up with a connection data object, a fresh empty one when the
        /// file is missing or unreadable. Templates may keep null.
        /// </summary>
        private void ReadConnectionData(ProjectModel pm)
        {
            string statusFilePath = WorkingFolderWithDirectorySeparatorEnd + pm.FolderNameWithExtension + Path.DirectorySeparatorChar + StatusFileName;
            pm.PcbModel.ConnectionData = ReadConnectionData(statusFilePath);
            if (pm.PcbModel.ConnectionData == null && !pm.IsTemplate())
            {
                pm.PcbModel.ConnectionData = new PcbConnectionData();
            }
        }

        /// <summary>
        /// Returns null when the file is missing or cannot be read. A file in the earlier layout is
        /// converted and written back in the current layout.
        /// </summary>
        private PcbConnectionData ReadConnectionData(String path)
        {
            PcbConnectionData pcon = null;
            try
            {
                //Read from the file
                var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                var memoryStream = new MemoryStream();
                // The whole file is buffered so its header can be inspected and then read again
                // from the start.
                fileStream.CopyTo(memoryStream);
                fileStream.Close();
                bool previousVersion = PreviousVersion(memoryStream);
                // The status file may come with a project folder from elsewhere, so the formatter
                // builds connection data and nothing else.
                var formatter = new BinaryFormatter { Binder = new WELLERO.Helpers.KnownTypesBinder(new Assembly[0], typeof(PcbConnectionData)) };
                // The current layout is deserialized from the start. The earlier layout is read
                // field by field from fixed positions and then serialized back over the same file.
                if (!previousVersion)
                {
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    pcon = (PcbConnectionData)formatter.Deserialize(memoryStream);
                }
                else
                {
                    //Write to the file
                    fileStream = new FileStream(path, FileMode.Open);
                    pcon = ReadPcbConnectionData(memoryStream);
                    formatter.Serialize(fileStream, pcon);
                    fileStream.Close();
                }
                memoryStream.Close();
            }
            catch (FileNotFoundException)
            {
                Trace.Write("No configuration file for " + path);
            }
            catch (Exception e)
            {
                Trace.Write("Some deserialization problems with " + StatusFileName + " exception " + e.ToString());
            }

            return pcon;
        }

        /// <summary>
        /// Reads the earlier layout at fixed positions. Starting at byte 273 come three
        /// length-prefixed ASCII strings (name, GUID, IP), separated by 5-byte gaps, then a 2-byte
        /// gap before the StorePassword flag. Other fields keep their defaults, and the one-byte
        /// length limits each string to 255 bytes.
        /// </summary>
        private PcbConnectionData ReadPcbConnectionData(Stream stream)
        {
            stream.Seek(273, SeekOrigin.Begin);
            var pcd = new PcbConnectionData();
            var reader = new BinaryReader(stream);
            var nameSize = reader.ReadByte();
            var deviceName = reader.ReadBytes(nameSize);
            var encoding = System.Text.Encoding.ASCII;
            pcd.Name = encoding.GetString(deviceName);
            stream.Seek(5, SeekOrigin.Current);
            nameSize = reader.ReadByte();
            deviceName = reader.ReadBytes(nameSize);
            pcd.GUIDString = encoding.GetString(deviceName);
            stream.Seek(5, SeekOrigin.Current);
            nameSize = reader.ReadByte();
            deviceName = reader.ReadBytes(nameSize);
            pcd.IP = encoding.GetString(deviceName);
            stream.Seek(2, SeekOrigin.Current);
            pcd.StorePassword = reader.ReadBoolean();
            return pcd;
        }

        private bool PreviousVersion(Stream stream)
        {
            // Reads one length-prefixed ASCII string at byte 22. The comma in the comparison below
            // means a name that only begins with this assembly's name does not count as a match.
            stream.Seek(22, SeekOrigin.Begin);
            string asemblyName;
            var reader = new BinaryReader(stream);
            var nameSize = reader.ReadByte();
            var deviceName = reader.ReadBytes(nameSize);
            var encoding = System.Text.Encoding.ASCII;
            asemblyName = encoding.GetString(deviceName);
            // The earlier layout is one written by another assembly than the one that now holds
            // the connection data.
            return !asemblyName.StartsWith(typeof(PcbConnectionData).Assembly.GetName().Name + ",");
        }

        /// <summary>
        /// Acts only for models flagged RestoreTemp. It ensures a tmp copy exists beside the
        /// project by copying the main file when the copy is absent, or touches an existing copy so
        /// it sorts first by access time. Only access and path-length errors are caught.
        /// </summary>
        private void RestoreTmpFile(ProjectModel pm)
        {
            // Does project need temp file ? 
            if (!pm.RestoreTemp)
                return;

            string orgFile = WorkingFolderWithDirectorySeparatorEnd + pm.Path;
            string tmpFile = WorkingFolderWithDirectorySeparatorEnd + pm.PathTmp;
            // Is tmp file there ?
            if (!FileExist(pm.PathTmp))
            {
                // NO ? Then create one. Copy worksolution file .hap
                try
                {
                    File.Copy(orgFile, tmpFile);

                }
                catch (UnauthorizedAccessException UAEx)
                {
                    Console.WriteLine(UAEx.Message);
                }
                catch (PathTooLongException PathEx)
                {
                    Console.WriteLine(PathEx.Message);
                }
            }
            else
            {
                // YES ? Touch it.
                File.SetLastAccessTime(tmpFile, DateTime.Now);
            }
        }

        public void CreateDefaultPcbSolution(bool copySamples)
        {
            // Acts only when the drafts folder is missing: a folder under the previously used name
            // is renamed to it if found, otherwise it is created. Samples are copied only in that
            // case, so an existing drafts folder is left as it is.
            string dir = WorkingFolderWithDirectorySeparatorEnd + ProjectModel.DefaultPCBSolutionNameWithExtension;
            string renamePossible = WorkingFolderWithDirectorySeparatorEnd + ProjectModel.PreviouslyUsedDefaultPCBSolutionName;
            if (!Directory.Exists(dir))
            {
                if (Directory.Exists(renamePossible))
                {
                    Directory.Move(renamePossible, dir);
                }
                else
                {
                    Directory.CreateDirectory(dir);
                }  

                    if (copySamples)
                        CopySampleToDrafts();
            }
        }

        public void CopySampleToDrafts(string pattern = "*", bool overwrite = false)
        {
            try
            {
                string drafts = WorkingFolderWithDirectorySeparatorEnd + ProjectModel.DefaultPCBSolutionNameWithExtension;
                // Samples come from a folder named DefaultPCBSolutionName beside the executing
                // assembly.
                string src = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), ProjectModel.DefaultPCBSolutionName);

                try
                {
                    if (!Directory.Exists(drafts)) // do this part of "if" just for "try catch"
                        Directory.CreateDirectory(drafts);
                }
                catch { }

                // Nothing is copied when the sample folder is absent or the drafts folder could
                // not be created.
                if (!Directory.Exists(src) || !Directory.Exists(drafts))
                    return;

                // With overwrite false, the first sample that already exists makes File.Copy
                // throw, and the outer catch ends the loop, so the remaining samples are skipped.
                string[] files = Directory.GetFiles(src, pattern + ProjectModel.ProjectFileExtension);
                foreach (string file in files)
                {
                    File.Copy(file, Path.Combine(drafts, Path.GetFileName(file)), overwrite);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns true to stop loading after recording an error in pm, or false together with the
        /// full path to read.
        /// </summary>
        private bool HandleNotImportedProject(ProjectModel pm, out string pathToProject)
        {
            if (!FileExist(pm.Path))
            {
                pm.Status = ProjectModel.EStatus.error;
                pm.ErrorMessage = string.Format(ProjectManagement_Res.FileDoesNotExist, pm.Path);
                pathToProject = string.Empty;
                return true;
            }
            if (pm.IsTemplate())
            {
                // Touching the template moves it to the top of TemplatesList, which orders by last
                // access time.
                File.SetLastAccessTime(WorkingFolderWithDirectorySeparatorEnd + pm.Path, DateTime.Now);
                pathToProject = WorkingFolderWithDirectorySeparatorEnd + pm.Path;
            }
            else
            {
                string path = pm.Path;
                // When a tmp copy exists and ReconnectedSameServer is false, FileRecovery lets the
                // user choose. Accepting loads the tmp copy and keeps it; declining loads the main
                // file and clears RestoreTemp.
                if (File.Exists(Path.Combine(Instance.WorkingFolder, pm.PathTmp)) && !Instance.ReconnectedSameServer)
                {
                    var fr = new FileRecovery(pm);
                    if (fr.ShowDialog() == true)
                    {
                        path = pm.PathTmp;
                        pm.RestoreTemp = true;
                    }
                    else
                    {
                        path = pm.Path;
                        pm.RestoreTemp = false;
                    }
                }
                // Creates or touches the tmp copy when RestoreTemp is set.
                RestoreTmpFile(pm);
                pathToProject = WorkingFolderWithDirectorySeparatorEnd + path;
            }
            return false;
        }

        private static bool HandleImportedProject(ProjectModel pm, out string pathToProject)
        {
            // ImportPath is checked as given, not relative to the working folder.
            if (!File.Exists(pm.ImportPath))
            {
                pm.Status = ProjectModel.EStatus.error;
                pm.ErrorMessage = string.Format(ProjectManagement_Res.FileDoesNotExist, pm.ImportPath);
                pathToProject = string.Empty;
                return true;
            }
            pathToProject = pm.ImportPath;
            return false;
        }

        public void CreateProject(ProjectModel p)
        {
            // The new drawing gets the connection's hashed password when connection data exists,
            // and is saved before the loader counts as loaded.
            _applicationMainViewModel.CreateNewHomeDrawing(p.PcbModel.ConnectionData?.MyHashedPassword);
            SaveProject(p);
            _loaded = true;
        }

        public ProjectModel CurrentProject
        {
            get
            {
                // Each read builds a new model filled from the shared one. The setter copies into
                // the shared object, so its identity never changes.
                ProjectModel pm = new ProjectModel(_currentProject);
                pm.Copy(_currentProject);
                return pm;
            }
            set
            {
                _currentProject.Copy(value);
            }
        }
        
        /// <summary>
        /// Only read when passing compatibility mode to OnProjectLoaded, and set through
        /// CompatibilityMode.
        /// </summary>
        bool _compatibilityMode;

        public bool CompatibilityMode { get => _compatibilityMode; set => _compatibilityMode = value; }

        public void CreateDirectory(ProjectModel pm)
        {
            string path = WorkingFolderWithDirectorySeparatorEnd + pm.FolderNameWithExtension;
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// Writes the given XML over the main file, skipping read-only projects, without touching
        /// the tmp file or status.bin.
        /// </summary>
        internal void SaveProjectFromXml(ProjectModel pm, XDocument xDocument)
        {
            if (IsReadOnly(pm))
            {
                return;
            }

            xDocument.Save(WorkingFolderWithDirectorySeparatorEnd + pm.Path);
        }

        /// <summary>
        /// Rewrites only status.bin, and skips read-only projects.
        /// </summary>
        internal void SaveStatusBin(ProjectModel pm)
        {
            if (IsReadOnly(pm))
            {
                return;
            }

            WriteConnectionData(pm);
        }

        /// <summary>
        /// Compares the file-name part without regard to case, extension included, so Home.ext
        /// matches home.EXT but not Home.
        /// </summary>
        private static bool CompareNames(string nameFromDirectory, string nameToCompare)
        {
            string file = Path.GetFileName(nameFromDirectory);
            return string.Compare(file, nameToCompare, true) == 0;
        }

        /// <summary>
        /// Searches only the current project's folder, so p must include the project extension.
        /// </summary>
        internal bool NameExist(string p)
        {
            try
            {
                IEnumerable<string> found = Directory.EnumerateFiles(WorkingFolderWithDirectorySeparatorEnd + _currentProject.FolderNameWithExtension,
                    "*" + ProjectModel.ProjectFileExtension).Where(file => CompareNames(file, p));

                if (found.Count() > 0)
                {
                    return true;
                }

            }
            catch (UnauthorizedAccessException UAEx)
            {
                Console.WriteLine(UAEx.Message);
            }
            catch (PathTooLongException PathEx)
            {
                Console.WriteLine(PathEx.Message);
            }
            return false;
        }

        internal bool FileExist(string path)
        {
            return File.Exists(WorkingFolderWithDirectorySeparatorEnd + path);
        }

        /// <summary>
        /// Deletes the previous tmp file (File.Delete does nothing when it is missing) and sets
        /// SaveOrginalFile, so the following save writes the main file at pm.Path.
        /// </summary>
        internal void SaveProjectAfterRun(ProjectModel projectModel, string oldTmpPath)
        {
            if (IsReadOnly(projectModel))
            {
                return;
            }

            File.Delete(WorkingFolderWithDirectorySeparatorEnd + oldTmpPath);
            projectModel.SaveOrginalFile = true;
            SaveProject(projectModel);
        }

        public bool IsCurrentConnection(PcbConnectionData pcbCon) 
        {
            // Returns false when either side has no connection data; otherwise the comparison is
            // left to PcbConnectionData.Compare.
            if (pcbCon != null && CurrentProject.PcbModel.ConnectionData != null)
            {
                return CurrentProject.PcbModel.ConnectionData.Compare(pcbCon);
            }
            return false;
        }

        /// <summary>
        /// Templates match by path. Other projects match when they have the same project number and
        /// the same connection, and a template never matches a non-template.
        /// </summary>
        public bool IsCurrentProject(ProjectModel pm)
        {
            if (CurrentProject.IsTemplate() != pm.IsTemplate())
            {
                return false;
            }
            if (CurrentProject.IsTemplate() && pm.IsTemplate())
            {
                // template       
                if (String.Compare(pm.Path, CurrentProject.Path) == 0)
                {
                    return true;
                }
            }
            else
            {
                // cached project
                if (CurrentProject.No.Equals(pm.No))
                {
                    return IsCurrentConnection(pm.PcbModel.ConnectionData);
                }
            }

            return false;
        }

        internal void SetCompatibilityMode(ProjectModel projectModel)
        {
        }

        /// <summary>
        /// A project counts as read-only when its folder does not exist under the working folder,
        /// and every save path here checks this first.
        /// </summary>
        public bool IsReadOnly(ProjectModel pm)
        {
            return !Directory.Exists(WorkingFolderWithDirectorySeparatorEnd + pm.FolderNameWithExtension);
        }

        /// <summary>
        /// Reading the status.bin may also rewrite an earlier-layout file in that folder.
        /// </summary>
        private bool IsGuidTheSame(string guidString, string path)
        {
            PcbConnectionData con = ReadConnectionData(path + Path.DirectorySeparatorChar + StatusFileName);
            if (con != null && con.GUIDString == guidString)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false when no working folder is set and true for templates. Otherwise it scans
        /// solution folders for a status.bin with the model's GUID and sets the model's folder name
        /// from the first match.
        /// </summary>
        internal bool DirectoryExist(ProjectModel p)
        {
            if (string.IsNullOrEmpty(WorkingFolder))
            {
                return false; // we dont know the root dir, so what is it ?
            }

            if (p.IsTemplate()) // template always has valid date time
            {
                return true;
            }

            IEnumerable<string> found = Directory.EnumerateDirectories(WorkingFolder,
                    "*" + ProjectModel.SolutionExtenstion).Where(dir => IsGuidTheSame(p.PcbModel.ConnectionData.GUIDString, dir));
            foreach (var f in found)
            {
                // Strips the working folder prefix and the extension, so with working folder W,
                // W\Home.ext gives Home. Only the first matching folder is used.
                p.PcbModel.FolderName = Path.GetFileNameWithoutExtension(f.Remove(0, WorkingFolderWithDirectorySeparatorEnd.Length));
                return true;
            }

            return false;
        }

        internal bool DirectoryExist(string p)
        {
            return Directory.Exists(WorkingFolderWithDirectorySeparatorEnd + p);
        }

        public void InjectSecurity(Security deserializeObject)
        {
            // Replaces the current drawing's security object with one the caller has already
            // deserialized.
            _applicationMainViewModel.ProjectViewModel.HomeDrawingViewModel.Security = deserializeObject;
        }

        public void InjectCloud(Cloud deserializeObject)
        {
            // Replaces the current drawing's cloud object with one the caller has already
            // deserialized.
            _applicationMainViewModel.ProjectViewModel.HomeDrawingViewModel.Cloud = deserializeObject;
        }
    }
}
