using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using VelviBex.Extensions;
using VelviBex.IL;
using VelviBex.Model;
using VelviBex.Model.ILMappers;
using VelviBex.Utils;
using VelviBex.ViewModel.Tools;
using WELLERO.Helpers;
using WELLERO.Model;

namespace VelviBex.ViewModel.MainWorkArea
{
    /// <summary>
    /// The remote-control tab: the project running on the controller, whose RAM is polled through
    /// <see cref="ConToPcb.RamQuery"/> and shown in the drawing.
    /// </summary>
    public class RemoteControlViewModel : ViewModelBase
    {
        private bool fIsRemoteControlEnabled;
        private bool fIsRemoteControlGrayed;
        private byte[] fLastRam;
        private bool fStoreUserSettingsOnNextRam;
        private UserSettingsDTO fCachedUserSettings;

        public RemoteControlViewModel(Dispatcher guiDispatcher) : base(guiDispatcher)
        {
            HomeDrawingViewModel = new HomeDrawingViewModel(new RemoteControlContextMenuViewModel(), EditToolTypes.PointerForRemoteControl, true, null)
                                       {
                                           ParentViewModel = this
                                       };
            MainBatteryViewModel = new MainBatteryViewModel(HomeDrawingViewModel.HomeDrawing.HomeDrawingRamHeader);
            LocalTimeViewModel = new LocalTimeViewModel(HomeDrawingViewModel.HomeDrawing.HomeDrawingRamHeader);
            RfmsWithoutConnectionViewModel = new RfmsWithoutConnectionViewModel();
            RfmsWithLowBatteryLevelViewModel = new RfmsWithLowBatteryLevelViewModel();
            ConToPcb.Singleton.RamQuery.RamReceived += RamQuery_RamReceived;
        }

        #region Properties

        public HomeDrawingViewModel HomeDrawingViewModel { get; private set; }

        /// <summary>
        /// Mains power and battery of the controller, from the RAM header.
        /// </summary>
        public MainBatteryViewModel MainBatteryViewModel { get; private set; }

        /// <summary>
        /// The controller's clock, from the RAM header.
        /// </summary>
        public LocalTimeViewModel LocalTimeViewModel { get; private set; }

        public RfmsWithoutConnectionViewModel RfmsWithoutConnectionViewModel { get; private set; }

        public RfmsWithLowBatteryLevelViewModel RfmsWithLowBatteryLevelViewModel { get; private set; }

        /// <summary>
        /// Value of <see cref="ApplicationMainViewModel.Counter"/> when this view model was made.
        /// </summary>
        public int ParentCounter { get; set; }

        /// <summary>
        /// True once a project has been written to the controller in this session.
        /// </summary>
        public bool AfterRunProject { get; set; }

        public bool IsRemoteControlEnabled
        {
            get { return fIsRemoteControlEnabled; }
            set
            {
                if (fIsRemoteControlEnabled == value) return;
                fIsRemoteControlEnabled = value;
                OnPropertyChanged("IsRemoteControlEnabled");
            }
        }

        public bool IsRemoteControlGrayed
        {
            get { return fIsRemoteControlGrayed; }
            set
            {
                if (fIsRemoteControlGrayed == value) return;
                fIsRemoteControlGrayed = value;
                OnPropertyChanged("IsRemoteControlGrayed");
            }
        }

        public bool HasCachedUserSettings
        {
            get { return fCachedUserSettings != null; }
        }

        private CorrelationsManager Correlations
        {
            get { return HomeDrawingViewModel.Correlations; }
        }

        #endregion

        #region RAM querying

        /// <summary>
        /// Starts polling the controller's RAM for the loaded project.
        /// </summary>
        public void StartRamQuerying()
        {
            ConToPcb.Singleton.RamQuery.IsRamQueryInSuspendedMode = false;
            ConToPcb.Singleton.RamQuery.StartRamQuerying(Correlations);
        }

        /// <summary>
        /// Starts polling and keeps the user settings read with the first RAM received, for
        /// <see cref="RestoreCachedUserSettings"/>.
        /// </summary>
        public void StartRamQueryingWithStoringUserSettings()
        {
            fStoreUserSettingsOnNextRam = true;
            StartRamQuerying();
        }

        public void StopRamQuerying()
        {
            ConToPcb.Singleton.RamQuery.StopRamQuerying();
        }

        private void RamQuery_RamReceived(byte[] ram)
        {
            GUIDispatcher.BeginInvoke(new Action(() =>
            {
                fLastRam = ram;
                var ves = Correlations.IdsToReferences.Values.OfType<VEInVDProperties>().ToList();
                ApplyRam(ram, ves);
                UpdateRfStatus(ves);
                HomeDrawingViewModel.HomeDrawing.HomeDrawingRamHeader.ReadFromRam(ram);
                if (fStoreUserSettingsOnNextRam)
                {
                    fStoreUserSettingsOnNextRam = false;
                    fCachedUserSettings = GenerateUserSettings();
                }
            }));
        }

        /// <summary>
        /// Copies each RAM cell of the elements from its place in the RAM vector; elements whose
        /// values changed are redrawn.
        /// </summary>
        private void ApplyRam(byte[] ram, IEnumerable<VEInVDProperties> ves)
        {
            int[] ramIndexTable = Correlations.GenerateRAMIndexTable();
            foreach (var ve in ves)
            {
                bool changed = false;
                foreach (var cell in ve.VE.RAMCells)
                {
                    int size = MemCellHelper.IsMemCellRichInputSerializable(cell.CellSize)
                                   ? MemCellHelper.GetInOutSizeInBytes(cell, false)
                                   : MemCellHelper.CalcMemCellSizeInBytesForSimpleCells(cell.CellSize);
                    int index = Correlations.CalcRamVectorIndex(ve, cell, ramIndexTable);
                    if (index < 0 || index + size > ram.Length)
                        continue;
                    var value = new byte[size];
                    Array.Copy(ram, index, value, 0, size);
                    if (cell.Value != null && cell.Value.SequenceEqual(value))
                        continue;
                    ve.VE.UpdateRAMCell(cell.Id, value);
                    changed = true;
                }
                if (changed)
                    RefreshOnItsFloor(ve);
            }
        }

        /// <summary>
        /// Redraws the element on the floor it stands on, shown or not.
        /// </summary>
        private void RefreshOnItsFloor(VEInVDProperties ve)
        {
            var refresh = new HomeDrawingViewModel.EventBroker.RefreshIVisualElementEventArgs();
            refresh.AddVisualElement(new HomeDrawingViewModel.EventBroker.RefreshIVisualElementData { VisualRepresentation = ve, ParentFloorId = ve.GetParentFloor(Correlations).StandardROMObjectProperties.ObjectId });
            HomeDrawingViewModel.Events.SuggestRefreshIVisualElements(refresh);
        }

        /// <summary>
        /// Marks each RF module by its RAM cells: the connection cell reading 0 means no
        /// connection, and a battery module's battery cell below the threshold a low battery. A
        /// module whose marks change is redrawn with its warning icons; the two lists take the
        /// marked modules and select the one picked.
        /// </summary>
        private void UpdateRfStatus(IEnumerable<VEInVDProperties> ves)
        {
            var withoutConnection = new List<VEInVDProperties>();
            var withLowBattery = new List<VEInVDProperties>();
            foreach (var ve in ves.Where(v => RomHelper.VEIsRFM(v) && v.StandardROMObjectProperties.Protocol == VEProtocol.RF.ToString()))
            {
                int? connection = RamCellValue(ve, Consts.RFMConnectionStatusRamCellIndex);
                int? battery = RomHelper.VEIsUsingBattery(ve) ? RamCellValue(ve, Consts.RFMBatteryLevelRamCellIndex) : null;
                bool noConnection = connection == Consts.RFMConnectionStatus_NoConnection;
                bool lowBattery = battery < Consts.RFMBatteryLevel_LowThreshold;
                bool changed = noConnection != ve.HasProblemWithConnection || lowBattery != ve.HasProblemWithBattery;
                Rect bounds = ve.FixedBoundingRect;
                if (noConnection)
                {
                    ve.SetElementHasProblemWithConnection(new Rect(bounds.Left, bounds.Top, ProblemIconSize, ProblemIconSize));
                    withoutConnection.Add(ve);
                }
                else
                    ve.ResetElementHasProblemWithConnection();
                if (lowBattery)
                {
                    ve.SetElementHasProblemWithBattery(new Rect(bounds.Left + ProblemIconSize, bounds.Top, ProblemIconSize, ProblemIconSize));
                    withLowBattery.Add(ve);
                }
                else
                    ve.ResetElementHasProblemWithBattery();
                if (changed)
                    RefreshOnItsFloor(ve);
            }
            RfmsWithoutConnectionViewModel.UpdateListOfRfmsWithoutConnection(withoutConnection, SelectModule);
            RfmsWithLowBatteryLevelViewModel.UpdateListOfRfmsWithLowBatteryLevel(withLowBattery, SelectModule);
        }

        /// <summary>
        /// Width and height of a warning icon in drawing units, as OverlayIcons draws it.
        /// </summary>
        private const double ProblemIconSize = 0x80;

        /// <summary>
        /// First byte of the module's RAM cell at the index, or null before the cell was read.
        /// </summary>
        private static int? RamCellValue(VEInVDProperties ve, int index)
        {
            var cell = ve.VE.RAMCells.ElementAtOrDefault(index);
            return cell?.Value == null || cell.Value.Length == 0 ? (int?)null : cell.Value[0];
        }

        /// <summary>
        /// Shows the floor of the RF module with the picked id and selects the module there.
        /// </summary>
        private void SelectModule(int objectId)
        {
            var ve = Correlations.TryToGetObjectWithId(objectId) as VEInVDProperties;
            var floor = HomeDrawingViewModel.Floors.FirstOrDefault(f => f.FloorModel.VectorDrawing.VectorElements.Contains(ve));
            if (ve == null || floor == null)
                return;
            HomeDrawingViewModel.SelectedFloorViewModel = floor;
            floor.SelectVe(ve);
        }

        #endregion

        #region User settings

        public UserSettingsDTO GenerateUserSettings()
        {
            return UserSettingsMapper.VectorElementsToUserSettingsDTO(Correlations);
        }

        /// <summary>
        /// Brings the elements named in the settings up to the last RAM received.
        /// </summary>
        public void RefreshCorelations(UserSettingsDTO userSettings)
        {
            if (fLastRam == null) return;
            ApplyRam(fLastRam, userSettings.UserSettings.Select(s => Correlations.TryToGetObjectWithId(s.ObjectId)).OfType<VEInVDProperties>());
        }

        /// <summary>
        /// Shows the user settings stored with the project read from the controller.
        /// </summary>
        public void LoadRemoteRam(BrinotiaProjectDTO project)
        {
            if (project.UserSettingsDto != null)
                UserSettingsMapper.UserSettingsDTOToVectorElements(project.UserSettingsDto, Correlations);
        }

        /// <summary>
        /// Writes the settings into the elements and into the controller's RAM, then has the
        /// controller save its RAM backup.
        /// </summary>
        public void RestoreUserSettings(UserSettingsDTO userSettings)
        {
            UserSettingsMapper.UserSettingsDTOToVectorElements(userSettings, Correlations);
            using (ConToPcb.Singleton.RamQuery.ProtectAgainstConcurrentRamUpdate("RemoteControlViewModel.RestoreUserSettings"))
            {
                int[] ramIndexTable = Correlations.GenerateRAMIndexTable();
                foreach (var setting in userSettings.UserSettings)
                {
                    var ve = (VEInVDProperties)Correlations.IdsToReferences[setting.ObjectId];
                    var cells = setting.Settings.Select(c => ve.VE.GetRAMCell(c.CellName)).ToList();
                    var blocks = RamOperationsHelper.CreateRamWriteBlocksForVE(cells, ve, Correlations, ramIndexTable);
                    ConToPcb.Singleton.SendWriteRamMultiAddress(RamOperationsHelper.RamWriteBlocksToRamWriteBytes(blocks));
                    RamOperationsHelper.UpdateCurrentlyHoldRamVectorWithVECells(ve, Correlations, ramIndexTable, ConToPcb.Singleton.RamQuery);
                }
                ConToPcb.Singleton.SendSaveRAMbackup(new CommandHandler());
            }
        }

        public void RestoreCachedUserSettings()
        {
            RestoreUserSettings(fCachedUserSettings);
            fCachedUserSettings = null;
        }

        public void ClearUserSettingsCache()
        {
            fCachedUserSettings = null;
            fStoreUserSettingsOnNextRam = false;
        }

        #endregion

        /// <summary>
        /// Stops polling and empties the drawing.
        /// </summary>
        public void Clear()
        {
            StopRamQuerying();
            fLastRam = null;
            HomeDrawingViewModel.Clear();
        }
    }
}
