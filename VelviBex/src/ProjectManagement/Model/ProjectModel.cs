using System;
using System.Collections.Generic;
using System.Linq;

namespace VelviBex.ProjectManagement.Model
{
    /// <summary>
    /// A project file on disk together with the server it belongs to. Server projects are kept
    /// as "No_Name.hcp" in the server's solution folder; drafts as "Name.hcp" in the drafts folder.
    /// </summary>
    public class ProjectModel
    {
        #region Enums

        /// <summary>
        /// What the management dialogs ask the loader to do with the project.
        /// </summary>
        public enum EStatus
        {
            undefined,
            close,
            create,
            error,
            exit,
            loadFromDisc,
            loadFromDiscAlone,
            loadFromInstallation,
            loadFromInstallationAlone,
            loadFromIp,
            loadFromLastConnections,
            loadFromPath,
            save,
            search
        }

        /// <summary>
        /// Result of comparing the project numbers of two models.
        /// </summary>
        public enum EVersion
        {
            same,
            different,
            thisZero,
            otherZero
        }

        #endregion

        #region Constants

        public const string DefaultPCBSolutionName = "Drafts";
        public const string SolutionExtenstion = ".pcbsolution";
        public const string DefaultPCBSolutionNameWithExtension = DefaultPCBSolutionName + SolutionExtenstion;
        public const string PreviouslyUsedDefaultPCBSolutionName = "BrinotiaDefaultSolution" + SolutionExtenstion;
        public const string ProjectFileExtension = ".hcp";
        public const string WorkProjectFileNamePart = ".work";
        private const string TmpFileNamePart = ".tmp";
        private const char NumberSeparator = '_';
        private const int NumberLength = 5;

        #endregion

        #region Constructors

        public ProjectModel()
        {
            PcbModel = new PcbModel();
            Users = new ProjectUsers();
            NotesCollection = new List<NoteModel>();
        }

        public ProjectModel(PcbConnectionData connectionData) : this()
        {
            PcbModel.ConnectionData = connectionData;
        }

        public ProjectModel(ProjectModel source) : this()
        {
            Copy(source);
        }

        /// <summary>
        /// A server given by the four parts of its IP address.
        /// </summary>
        public ProjectModel(string a, string b, string c, string d)
            : this(new PcbConnectionData(string.Join(".", a, b, c, d)))
        {
            Status = EStatus.loadFromIp;
        }

        /// <summary>
        /// A new, empty project in the drafts folder.
        /// </summary>
        public static ProjectModel DefaultPcbSolution
        {
            get
            {
                var pm = new ProjectModel();
                pm.FolderName = DefaultPCBSolutionName;
                return pm;
            }
        }

        #endregion

        #region Properties

        public string Name { get; set; }

        /// <summary>
        /// Project number as five digits ("00042"); empty for drafts.
        /// </summary>
        public string No { get; set; }

        public DateTime DateTime { get; set; }

        public EStatus Status { get; set; }

        public string ErrorMessage { get; set; }

        public string ImportPath { get; set; }

        public string ExportPath { get; set; }

        public bool IsImported
        {
            get { return !string.IsNullOrEmpty(ImportPath); }
        }

        public bool IsConnected { get; set; }

        public bool IsRoot { get; set; }

        public bool RestoreTemp { get; set; }

        public bool SaveOrginalFile { get; set; }

        public List<ProjectModel> ProjectsList { get; set; }

        public PcbModel PcbModel { get; set; }

        public ProjectUsers Users { get; set; }

        public List<NoteModel> NotesCollection { get; set; }

        public string FolderName
        {
            get { return PcbModel.FolderName; }
            set { PcbModel.FolderName = value; }
        }

        public string FolderNameWithExtension
        {
            get { return FolderName + SolutionExtenstion; }
        }

        /// <summary>
        /// Project file path relative to the working folder.
        /// </summary>
        public string Path
        {
            get { return FolderNameWithExtension + System.IO.Path.DirectorySeparatorChar + CreateDiskProjectName(No, Name, this); }
        }

        /// <summary>
        /// Autosave file path relative to the working folder.
        /// </summary>
        public string PathTmp
        {
            get { return Path + TmpFileNamePart; }
        }

        public string DisplayDir
        {
            get { return FolderName; }
        }

        public string Display
        {
            get { return IsTemplate() ? Name : $"{DisplayDir}: {Name} ({No})"; }
        }

        public string ListDisplay
        {
            get { return $"{PcbModel.ConnectionData?.Name} ({PcbModel.ConnectionData?.IP})"; }
        }

        public string Description
        {
            get
            {
                return string.Join(Environment.NewLine,
                    new[] { DisplayDir, PcbModel.ConnectionData?.IP, Name, No, DateTime.ToString() }
                    .Where(s => !string.IsNullOrEmpty(s)));
            }
        }

        #endregion

        #region Methods

        public bool IsTemplate()
        {
            return FolderName == DefaultPCBSolutionName;
        }

        /// <summary>
        /// File name of a project: "No_Name.hcp" on a server, "Name.hcp" among the drafts.
        /// </summary>
        public static string CreateDiskProjectName(string no, string name, ProjectModel pm)
        {
            return (pm.IsTemplate() ? name : no + NumberSeparator + name) + ProjectFileExtension;
        }

        /// <summary>
        /// The number part of a file name without extension, or an empty string.
        /// </summary>
        public static string GetProjectNo(string fileName)
        {
            return HasNumber(fileName) ? fileName.Substring(0, NumberLength) : string.Empty;
        }

        /// <summary>
        /// The name part of a file name without extension.
        /// </summary>
        public static string GetFriendlyName(string fileName)
        {
            return HasNumber(fileName) ? fileName.Substring(NumberLength + 1) : fileName;
        }

        private static bool HasNumber(string fileName)
        {
            return fileName.Length > NumberLength && fileName[NumberLength] == NumberSeparator
                && fileName.Take(NumberLength).All(char.IsDigit);
        }

        /// <summary>
        /// Compares the project numbers; a number that is missing or 0 counts as zero, the other
        /// side first.
        /// </summary>
        public EVersion CompareVersion(ProjectModel other)
        {
            if (IsZero(other.No))
            {
                return EVersion.otherZero;
            }
            if (IsZero(No))
            {
                return EVersion.thisZero;
            }
            return int.Parse(No) == int.Parse(other.No) ? EVersion.same : EVersion.different;
        }

        private static bool IsZero(string no)
        {
            return !int.TryParse(no, out int value) || value == 0;
        }

        public void Copy(ProjectModel source)
        {
            Name = source.Name;
            No = source.No;
            DateTime = source.DateTime;
            Status = source.Status;
            ErrorMessage = source.ErrorMessage;
            ImportPath = source.ImportPath;
            ExportPath = source.ExportPath;
            IsConnected = source.IsConnected;
            IsRoot = source.IsRoot;
            RestoreTemp = source.RestoreTemp;
            SaveOrginalFile = source.SaveOrginalFile;
            ProjectsList = source.ProjectsList;
            Users = source.Users.Copy();
            NotesCollection = new List<NoteModel>(source.NotesCollection);
            var connectionData = source.PcbModel.ConnectionData;
            PcbModel = new PcbModel { FolderName = source.FolderName };
            if (connectionData != null)
            {
                PcbModel.ConnectionData = new PcbConnectionData();
                PcbModel.ConnectionData.Copy(connectionData);
            }
        }

        /// <summary>
        /// A copy of this project placed among the drafts.
        /// </summary>
        public ProjectModel CopyAsTemplate()
        {
            var pm = new ProjectModel(this);
            pm.FolderName = DefaultPCBSolutionName;
            pm.PcbModel.ConnectionData = null;
            pm.SaveOrginalFile = true;
            return pm;
        }

        #endregion
    }
}
