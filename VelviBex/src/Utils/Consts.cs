/*
 * Gathers the application's fixed numbers: device class ranges, special type numbers, reserved
 * visual ids, draw-order priorities, memory vector sizes, file names, gateway class ids and
 * minimum firmware versions. Most members are const. The static non-const fields can be changed at
 * run time by other code, and CompatibilityMode also pushes its value into WELLERO.Model.Values.
 */
using System.Windows.Media;

namespace VelviBex.Utils
{
    public static class Consts
    {
        public const string VisualTagSpecialDoNotUpdateScale = "VisualTagSpecialDoNotUpdateScale";
        public const string VisualTagSpecialEditableOnScreen = "EditableOnScreenVisual";
        public const string VisualTagSpecialSchematicImage   = "VisualTagSpecialSchematicImage";
        public const int    MaxFloorCount        = 16;

        public const double ConstBaseScale = 0.125;

        /// <summary>
        /// RFM classes span 4 to 255, with 4 to 127 treated as battery-powered; standard classes
        /// start at 512, leaving 256 to 511 for the special type numbers below.
        /// </summary>
        public const int RFMVEMaxTypeNumber            = 255;
        public const int RFMVEMinTypeNumber            = 4;
        public const int StandardVEMinTypeNumber       = 512;
        public const int RFMVEWithBatteryMaxTypeNumber = 127;

        public const int MinTouchPanelClass = 708;
        public const int MaxTouchPanelClass = 760;

        // for monitoring connection state
        public const int RFMConnectionStatusRamCellIndex      = 0;
        public const int RFMConnectionStatus_NoConnection     = 0;
        // for monitoring battery charge state (mobile devices only)
        public const int RFMBatteryLevelRamCellIndex          = 1;
        public const int RFMBatteryLevel_LowThreshold         = 26;
        public const int RFMVEMaxObjectIdNumber               = 255;
        public static int RFMStartObjectId                    = 6;

        public const int MaxObjectsCount              = 2048;

        public static readonly Brush RoomWallsColor   = Brushes.Gray;

        public const int FloorRAMSize                 = 8;
        public const int RoomRAMSize                  = 8;

        public const int MaxCommandLength             = 2048;
        /// <summary>
        /// Type numbers 256 to 261 sit between the RFM range and StandardVEMinTypeNumber, so
        /// RomHelper.VEIsFromStandardRange returns false for them.
        /// </summary>
        public const int FloorTypeNumber              = 256;
        public const int RoomTypeNumber               = 257;
        public const int MemCellInVEPropertiesTypeNumber        = 258;
        public const int UserSettingsDisplayVEPropertiesTypeNumber = 259;
        public const int VEDescriptionDisplayVEPropertiesTypeNumber = 260;
        public const int MobileDisplayPropertiesTypeNumber      = 261;

        /// <summary>
        /// Fixed ids 0xFF01 to 0xFF03 for single special visuals lie well below the 0xAA0000 and
        /// higher bases used for generated ids.
        /// </summary>
        public const int EditableRoomVisualId = 0xFF01;

        // connection creation line
        public const int ConnectionCreationLineVisualId = 0xFF02;

        // schematic selection rect
        public const int SchematicSelectorRoundingBoxVisualId = 0xFF03;

        // used for id-generation of the visual associated with an mem. cell connection. 
        // 11141120 == 0xAA0000. connectionCreationLineId is then added to that
        public const int MemCellsConnectionVisualIdBase        =  0xAA0000;
        /// <summary>
        /// With this limit, connection ids run from 0xAA0000 up to 0xAA0000 + 0x3F400 = 0xADF400,
        /// staying below SelectedVEVisualId 0xCC0000 and SchematicImageVisualIdBase 0xEE0000.
        /// </summary>
        public const int MemCellsConnectionMaximumObjects      =    0x3F400;

        public const int SelectedVEVisualId                    =  0xCC0000;

        /// <summary>
        /// Priorities rise from rooms (6) through editable room, mobile display properties,
        /// selected VE and VE (10) to connections (20), the creation line (25) and schematic images
        /// (100).
        /// </summary>
        public const int RoomDisplayZOrderPriority         = 6;
        public const int EditableRoomDisplayZOrderPriority = 7;
        public const int MobileDisplayPropertiesDisplayZOrderPriority = 8;
        public const int SelectedVEDisplayZOrderPriority   = 9;
        public const int VEDisplayZOrderPriority           = 10;
        public const int MemCellsConnectionDisplayZOrderPriority
                                                           = 20;
        public const int ConnectionCreationLineDisplayZOrderPriority
                                                           = 25;
        public const int SchematicImageDisplayZOrderPriority
                                                           = 100;

        /// <summary>
        /// Each 64 KiB ROM or RAM vector begins with a 1 KiB header.
        /// </summary>
        public const int ROMVectorHeaderSize             = 1 * 1024;
        public const int RAMVectorHeaderSize             = 1 * 1024;

        public const int ROMVectorSize                   = 64 * 1024;
        public const int RAMVectorSize                   = 64 * 1024;

        public const double RoomWallsThickness = 15;


        public const int SchematicImageVisualIdBase = 0xEE0000;


        public const int TagRFMNotRegistered = 0;


        public const int StandardPcbPackSize = 512;

        public const int DisplayDefaultFontSize = 12;
        public const int DisplayMinFontSize = 8;
        public const int DisplayMaxFontSize = 24;


        public const int FirstNonStandardHeaderRomCellIndex = 9;

        #region BrinotiaFileSystem
        /// <summary>
        /// Static rather than const, so this name can be replaced at run time, unlike the other
        /// file names in this group.
        /// </summary>
        public static string BrinotiaFileSystem_CloudFileName           = "uram";
        /// <summary>
        /// Byte markers 0, 1 and 2 distinguish the start, continuation and end of a file transfer.
        /// </summary>
        public const  byte   BrinotiaFileSystem_FileStart               = 0;
        public const  byte   BrinotiaFileSystem_FileAppend              = 1;
        public const  byte   BrinotiaFileSystem_FileEnd                 = 2;
        public const  string BrinotiaFileSystem_ProjectILFileName       = "prjx";
        public const  string BrinotiaFileSystem_RomIndexTableFileName   = "roib";
        public const  string BrinotiaFileSystem_RamIndexTableFileName   = "raib";
        public const  string BrinotiaFileSystem_RomVectorFileName       = "romb";
        public const  string BrinotiaFileSystem_RamVectorMaskTableFileName = "mskb";
        public const  string BrinotiaFileSystem_SecurityFileName        = "urom";
        public const  int    BrinotiaFileSystem_HeaderSize              = 12;
        #endregion

        /// <summary>
        /// These flags and VersionMinor/VersionBuild below are mutable statics shared by the whole
        /// process.
        /// </summary>
        public static bool UseDynamicMemory = false;
        public static bool ForceVersionMatch = true;

        #region Gateway
        public const string FLOOR_SYSTEM_ID = "34a7c5GHL2wA65CC";
        public const int SYSTEM_ELEMENT_CLASS_ID = 512;
        public const int ZWIR_USB_GATEWAY_CLASS_ID = 11;
        public const int ZWIR_ETH_GATEWAY_CLASS_ID = 12;
        public const string ZWIR_ZMD_INTERFACE_PREFIX = "zmd";
        public const int BRINOTIA_USB_GATEWAY_CLASS_ID = 752;
        public const int ENOCEAN_USB_GATEWAY_CLASS_ID = 600;

        #endregion

        #region Compatibility
        public static bool UseDMAforAll = false;
        private static bool _compatibilityMode = false;
        /// <summary>
        /// The getter reads only the local field, so a value written straight into
        /// WELLERO.Model.Values is not reflected here; set it through this property to keep both in
        /// step.
        /// </summary>
        public static bool CompatibilityMode 
        { 
            get
            {
                return _compatibilityMode;
            }
            set
            {
                _compatibilityMode = value;
                WELLERO.Model.Values.CompatibilityMode = value;
            }
        }
        #endregion

        public const int UndoRedoMaxLength = 10;

        public static int VersionMinor = 4;
        public static int VersionBuild = 0;
        /// <summary>
        /// The minimum versions compare as major.minor.build, giving 2.5.2 for Modbus and 2.5 for
        /// uram.
        /// </summary>
        public const int MinVersionMajorModbus = 2;
        public const int MinVersionMinorModbus = 5;
        public const int MinVersionBuildModbus = 2;

        public const int MinVersionMajorUram = 2;
        public const int MinVersionMinorUram = 5;
    }
}
