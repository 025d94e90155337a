/*
 * Reads the project stored in the board's flash and loads it into the project editor and the
 * remote-control views. The caller is expected to use this order: Prepare, then
 * ProcessAndVerifyFlashInfo on the FlashInfo that GetFlashInfo filled, then ReadProject,
 * DecompressILAndLoadToXml, VerifyVersions, and finally LoadProject or LoadProjectToRemote. The
 * raw bytes in File become the parsed IlXml, which the version check and both load methods read.
 * VerifyVersions also sets EnableRC and VersionInPcbIsOlder, and the load methods decide from
 * these whether to run the importer and whether to fill the remote-control view.
 */
using VelviBex.IL;
using VelviBex.Model;
using VelviBex.Model.BrinotiaFileSystem;
using VelviBex.Utils;
using VelviBex.View.Dialogs;
using Newtonsoft.Json;
using SevenZip.Compression.LZMA;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Xml.Linq;
using System.Xml.XPath;


namespace VelviBex.ViewModel.Dialogs
{
    public class FlashLoadingViewModel : FlashOperationsBaseViewModel
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private readonly static log4net.ILog AppFlowLog = log4net.LogManager.GetLogger("CurrentAppFlowLog");

        /// <summary>
        /// Outcome of comparing this program's entry-assembly version with the project version
        /// stored on the board; VerifyVersions never returns PcbHasNoProgram.
        /// </summary>
        public enum FlashAndVersionCheckResult
        {
            Match, NewerInPcb, OlderInPcb, PcbHasNoProgram
        }

        /// <summary>
        /// Compressed project bytes read by ReadProject, sized exactly FlashInfo.FileSize;
        /// DecompressILAndLoadToXml consumes them.
        /// </summary>
        private byte[] File;
        /// <summary>
        /// Null until DecompressILAndLoadToXml runs; VerifyVersions and both load methods need it
        /// set.
        /// </summary>
        private XDocument IlXml;
        public XDocument XML
        {
            get { return IlXml; }
        }

        public int PcbVersionMajor { get; private set; }
        public int PcbVersionMinor { get; private set; }
        public int PcbVersionBuild { get; private set; }

        public int PcbVersionRevision { get; private set; }

        /// <summary>
        /// Set by VerifyVersions to whether the board reports any ROM bytes used; LoadProject fills
        /// the remote-control view only when it is true.
        /// </summary>
        public bool EnableRC { get; private set; }

        /// <summary>
        /// True only after VerifyVersions found the board's project older than this program; it
        /// makes the load methods run the importer and, below major version 2, sets Before2Version.
        /// </summary>
        private bool VersionInPcbIsOlder { get; set; }

        private bool StartImporter { get; set; }

        /// <summary>
        /// When non-null, LoadProject asks the user whether this UTF-8 JSON should replace the
        /// deserialized project's security settings.
        /// </summary>
        public byte[] Security { get; private set; }

        public FlashLoadingViewModel(ApplicationMainViewModel amvm)
            : base(amvm)
        {

        }

        /// <summary>
        /// Resets the two flags VerifyVersions sets, so that a second load through the same
        /// instance starts from false.
        /// </summary>
        public void Prepare()
        {
            EnableRC = false;
            VersionInPcbIsOlder = false;

        }

        /// <summary>
        /// When FlashInfo is null, both lifted comparisons are false and nothing throws. A program
        /// that uses exactly ROMVectorSize bytes is already rejected.
        /// </summary>
        public void ProcessAndVerifyFlashInfo()
        {
            if (FlashInfo?.FileSize == 0) { throw new Exception(FlashLoadingViewModel_Res.ErrorMessage_PCBDoesNotContainProjectData); }
            if (FlashInfo?.ROMBytesUsed >= Consts.ROMVectorSize) { throw new Exception(FlashLoadingViewModel_Res.ErrorMessage_PCBProgramIsTooLargeForCurrentConfiguration); }


        }

        public override int CalcPartitionsCount()
        {
            return ArrayPartitioner.CalcPartitionCount(FlashInfo.FileSize);
        }

        /// <summary>
        /// Reads the project file into a buffer of FileSize bytes and then the cloud file, with
        /// both reads reporting through the same progressCallback; Cloud is null when the firmware
        /// is too old for it.
        /// </summary>
        public void ReadProject(Action<int> progressCallback)
        {
            File = new byte[FlashInfo.FileSize];

            BrinotiaFileSystemForILFile.Read(File, ArrayPartitioner, progressCallback, false);
            Cloud = ReadCloud(progressCallback);
        }
        public byte[] Cloud { get; set; }
        /// <summary>
        /// The decompressed bytes are read through a StreamReader, which takes UTF-8 unless a
        /// byte-order mark says otherwise, and are then parsed with XDocument.Load.
        /// </summary>
        public void DecompressILAndLoadToXml()
        {
            byte[] projectContent = SevenZipHelper.Decompress(File);

            using (var stream = new MemoryStream(projectContent))
            using (var reader = new StreamReader(stream))
            {
                IlXml = XDocument.Load(reader);
            }
        }

        public FlashAndVersionCheckResult VerifyVersions()
        {
            PcbVersionMajor = BrinotiaProjectXmlDeserializer.GetVersionMajor(IlXml);
            PcbVersionMinor = BrinotiaProjectXmlDeserializer.GetVersionMinor(IlXml);
            PcbVersionBuild = BrinotiaProjectXmlDeserializer.GetVersionBuild(IlXml);
            PcbVersionRevision = BrinotiaProjectXmlDeserializer.GetVersionRevision(IlXml);

            // A stored revision of 549 is logged and compared as 28.
            if (PcbVersionRevision == 549)
                PcbVersionRevision = 28;

            Log.Info("Loaded version: " + PcbVersionMajor + "." + PcbVersionMinor + "." + PcbVersionBuild + "." + PcbVersionRevision);
            AppFlowLog.Debug("Loaded version: " + PcbVersionMajor + "." + PcbVersionMinor + "." + PcbVersionBuild + "." + PcbVersionRevision);


            var configuratorVersion = Assembly.GetEntryAssembly().GetName().Version;

            // EnableRC is worked out here, so it is only valid after VerifyVersions has run.
            EnableRC = FlashInfo.ROMBytesUsed != 0;

            var compareResult = configuratorVersion.CompareTo(new Version(PcbVersionMajor, PcbVersionMinor, PcbVersionBuild, PcbVersionRevision));

            if (compareResult == 0)
                return FlashAndVersionCheckResult.Match;

            if (compareResult > 0)
            {
                VersionInPcbIsOlder = true;
                return FlashAndVersionCheckResult.OlderInPcb;
            }

            return FlashAndVersionCheckResult.NewerInPcb;
        }

        /// <summary>
        /// Each step in the load methods passes the fixed 0.1 here, and a null callback is skipped.
        /// </summary>
        private void ProcessProgress(double v, Action<double> progressCallback)
        {
            if (progressCallback != null) progressCallback(v);
        }

        public void LoadProject(bool loadAndCacheUserSettings)
        {
            LoadProject(loadAndCacheUserSettings, null);
        }


        /// <summary>
        /// Fills only the remote-control view, whatever EnableRC holds, and always clears the
        /// cached user settings before RAM querying starts.
        /// </summary>
        public void LoadProjectToRemote(Action<double> LoadingProgressCallback)
        {
            var partial = 0.1;

            // Before2Version is true only for an older board project whose major version is below
            // 2.
            var deserializer = new BrinotiaProjectXmlDeserializer
            {
                Before2Version = VersionInPcbIsOlder && PcbVersionMajor < 2
            };

            ProcessProgress(partial, LoadingProgressCallback);
            var brinotiaProject = deserializer.DeserializeBrinotiaProject(IlXml);

            ProcessProgress(partial, LoadingProgressCallback);
            // The importer is created even when it does not run, so the RemovedVectorElements
            // check at the end always has an instance to read.
            var importer = new BrinotiaProjectImporter();
            if (VersionInPcbIsOlder || StartImporter)
                importer.ImportProject(brinotiaProject, null, null, false);

            //remote control
            ApplicationMainViewModel.RemoteControlViewModel.Clear();
            ApplicationMainViewModel.RemoteControlViewModel.HomeDrawingViewModel.LoadBrinotiaProject(brinotiaProject, true, LoadingProgressCallback);

            ProcessProgress(partial, LoadingProgressCallback);

            ApplicationMainViewModel.RemoteControlViewModel.IsRemoteControlGrayed = false;
            ApplicationMainViewModel.RemoteControlViewModel.IsRemoteControlEnabled = true;
            ApplicationMainViewModel.RemoteControlViewModel.HomeDrawingViewModel.ViewUserCommand.Execute(null);

            ApplicationMainViewModel.FlashInfo = FlashInfo;

            ApplicationMainViewModel.RemoteControlViewModel.ClearUserSettingsCache();
            ApplicationMainViewModel.RemoteControlViewModel.StartRamQuerying();
            ProcessProgress(partial, LoadingProgressCallback);
            if (importer.RemovedVectorElements != null && importer.RemovedVectorElements.Count > 0)
            {
                var view = new RemovedDuringImportView(importer.RemovedVectorElements);
                // The dialog is owned by the second-to-last open window when more than one is
                // open, and by the main window otherwise.
                if (Application.Current.Windows.Count > 1)
                {
                    view.Owner = Application.Current.Windows[Application.Current.Windows.Count - 2];
                }
                else
                {
                    view.Owner = Application.Current.MainWindow;
                }
                view.ShowDialog();
            }

        }

        /// <summary>
        /// Full load: deserialize, optionally replace security, import, fill the project view, and
        /// then fill the remote-control view only when EnableRC is true.
        /// </summary>
        public void LoadProject(bool loadAndCacheUserSettings, Action<double> LoadingProgressCallback)
        {


            var partial = 0.1;

            var deserializer = new BrinotiaProjectXmlDeserializer
            {
                Before2Version = VersionInPcbIsOlder && PcbVersionMajor < 2
            };

            ProcessProgress(partial, LoadingProgressCallback);
            var brinotiaProject = deserializer.DeserializeBrinotiaProject(IlXml);

            if (Security != null)
            {
                // Yes keeps the project's own security. No replaces it with the Security bytes,
                // deserialized as JSON.
                var result = System.Windows.Forms.MessageBox.Show("Na serwerze istnieje plik uprawnień. Zachować dane z projektu (Tak), czy zastąpić je ustawieniami serwera (NIE)?", "Uprawnienia", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
                if (result == System.Windows.Forms.DialogResult.No)
                    brinotiaProject.Security = JsonConvert.DeserializeObject<VelviBex.UsersManagement.Model.Security>(Encoding.UTF8.GetString(Security));


            }


            ProcessProgress(partial, LoadingProgressCallback);
            var importer = new BrinotiaProjectImporter();
            // The import runs on brinotiaProject before either view loads it, so both views see
            // the imported project.
            if (VersionInPcbIsOlder || StartImporter)
                importer.ImportProject(brinotiaProject, null, null, false);

            //project
            ApplicationMainViewModel.ProjectViewModel.Clear();
            ProcessProgress(partial, LoadingProgressCallback);
            // The false argument loads the editing view; the remote-control calls below pass true.
            ApplicationMainViewModel.ProjectViewModel.HomeDrawingViewModel.LoadBrinotiaProject(brinotiaProject, false, LoadingProgressCallback);

            ProcessProgress(partial, LoadingProgressCallback);
            if (EnableRC)
            {
                //remote control
                ApplicationMainViewModel.RemoteControlViewModel.Clear();
                ApplicationMainViewModel.RemoteControlViewModel.HomeDrawingViewModel.LoadBrinotiaProject(brinotiaProject, true, LoadingProgressCallback);
                ProcessProgress(partial, LoadingProgressCallback);
                ApplicationMainViewModel.RemoteControlViewModel.IsRemoteControlGrayed = false;
                ApplicationMainViewModel.RemoteControlViewModel.IsRemoteControlEnabled = true;
                ApplicationMainViewModel.RemoteControlViewModel.HomeDrawingViewModel.ViewUserCommand.Execute(null);


                // LoadRemoteRam runs before FlashInfo is handed to the main view model and before
                // querying starts.
                ApplicationMainViewModel.RemoteControlViewModel.LoadRemoteRam(brinotiaProject);


                ApplicationMainViewModel.FlashInfo = FlashInfo;
                // With loadAndCacheUserSettings, querying keeps the user settings. Otherwise the
                // cache is cleared first, as LoadProjectToRemote always does.
                if (loadAndCacheUserSettings)
                    ApplicationMainViewModel.RemoteControlViewModel.StartRamQueryingWithStoringUserSettings();
                else
                {
                    ApplicationMainViewModel.RemoteControlViewModel.ClearUserSettingsCache();
                    ApplicationMainViewModel.RemoteControlViewModel.StartRamQuerying();
                }
            }

            ProcessProgress(partial, LoadingProgressCallback);
            // The removed-elements dialog is modal and blocks this method until the user closes
            // it.
            if (importer.RemovedVectorElements != null && importer.RemovedVectorElements.Count > 0)
            {
                var view = new RemovedDuringImportView(importer.RemovedVectorElements);
                if (Application.Current.Windows.Count > 1)
                {
                    view.Owner = Application.Current.Windows[Application.Current.Windows.Count - 2];
                }
                else
                {
                    view.Owner = Application.Current.MainWindow;
                }
                view.ShowDialog();
            }



        }
    }
}
