using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Utils;
using Utils.Localisation;
using WELLERO.Helpers;

namespace WELLERO.Model
{
    /// <summary>
    /// A ROM or RAM cell of a vector element: its identity, size and subtype, raw bytes, value
    /// editor with its parameter, grouping and the configuration of the cells that depend on it.
    /// </summary>
    [Serializable]
    public class MEMCellData : ICloneable, INotifyPropertyChanged
    {
        private byte[] fValue;
        private MEMCellSize fCellSize;
        private MemCellSubType fSubType;
        private bool fCheckboxState;

        [NonSerialized]
        private DepedendentCellConfig fDependendencyConfig;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public MEMCellData() : this(MEMCellSize.Byte)
        {
        }

        /// <summary>
        /// The value is a zeroed array of the simple size of cellSize, e.g. 6 bytes for Array4.
        /// </summary>
        public MEMCellData(MEMCellSize cellSize)
        {
            fCellSize = cellSize;
            fValue = new byte[MemCellHelper.CalcMemCellSizeInBytesForSimpleCells(cellSize)];
            Name = new XmlLocalString();
            Description = new XmlLocalString();
            MemCellValueEditorParameter = new XmlLocalString();
            IsDisplayable = true;
            JoinWithIndex = -1;
        }

        #region Properties
        public int Id { get; set; }

        public XmlLocalString Name { get; set; }

        public XmlLocalString Description { get; set; }

        public MEMCellSize CellSize
        {
            get { return fCellSize; }
            set { fCellSize = value; OnPropertyChanged("CellSize"); }
        }

        public MemCellSubType SubType
        {
            get { return fSubType; }
            set { fSubType = value; OnPropertyChanged("SubType"); }
        }

        public byte[] Value
        {
            get { return fValue; }
            set { fValue = value; OnPropertyChanged("Value"); }
        }

        public bool IsDisplayable { get; set; }

        public bool IsQuickUpdateable { get; set; }

        /// <summary>
        /// Index of the cell in the same ROM or RAM list that shares this cell's editor; -1 when
        /// the cell is not joined.
        /// </summary>
        public int JoinWithIndex { get; set; }

        public int MemCellOrder { get; set; }

        /// <summary>
        /// Cells with the same non-zero group id are edited together.
        /// </summary>
        public int CellGroupId { get; set; }

        public MemCellValueEditorTypes MemCellValueEditor { get; set; }

        public XmlLocalString MemCellValueEditorParameter { get; set; }

        /// <summary>
        /// "all", or the names of the presets in which the cell is offered for editing.
        /// </summary>
        public string VisibleInPreset { get; set; }

        /// <summary>
        /// The text parsed by ParseDependentCellsConfig.
        /// </summary>
        public string DependentCellsConfig { get; set; }

        [XmlIgnore]
        public DepedendentCellConfig DependendencyConfig
        {
            get { return fDependendencyConfig; }
            set { fDependendencyConfig = value; }
        }

        [XmlIgnore]
        public bool CheckboxState
        {
            get { return fCheckboxState; }
            set { fCheckboxState = value; OnPropertyChanged("CheckboxState"); }
        }
        #endregion

        public void ParseDependentCellsConfig()
        {
            DependendencyConfig = new DepedendentCellConfig(DependentCellsConfig);
        }

        public byte[] MemCellValueAsByteArray()
        {
            return MemCellHelper.MemCellValueAsByteArray(this);
        }

        public byte CalcMemCellMaskSize()
        {
            return MemCellHelper.CalcMemCellMaskSize(this);
        }

        /// <summary>
        /// Copies every field of source into this cell. The value bytes are copied into a new
        /// array; the localised strings and the dependency configuration are shared.
        /// </summary>
        public void CopyFrom(MEMCellData source)
        {
            Id = source.Id;
            Name = source.Name;
            Description = source.Description;
            fCellSize = source.CellSize;
            fSubType = source.SubType;
            fValue = (byte[])source.Value?.Clone();
            IsDisplayable = source.IsDisplayable;
            IsQuickUpdateable = source.IsQuickUpdateable;
            JoinWithIndex = source.JoinWithIndex;
            MemCellOrder = source.MemCellOrder;
            CellGroupId = source.CellGroupId;
            MemCellValueEditor = source.MemCellValueEditor;
            MemCellValueEditorParameter = source.MemCellValueEditorParameter;
            VisibleInPreset = source.VisibleInPreset;
            DependentCellsConfig = source.DependentCellsConfig;
            fDependendencyConfig = source.DependendencyConfig;
            fCheckboxState = source.CheckboxState;
        }

        /// <summary>
        /// A copy with its own value bytes, so changing one cell's value leaves the other as it is.
        /// Handlers attached to this cell are not carried over.
        /// </summary>
        public object Clone()
        {
            var clone = new MEMCellData();
            clone.CopyFrom(this);
            return clone;
        }
    }

    /// <summary>
    /// Order matters: the size helpers switch on these names, and serialized data may hold the
    /// underlying values.
    /// </summary>
    [Serializable]
    public enum MEMCellSize
    {
        Byte,
        Word,
        DWord,
        Array4,
        Array8,
        Array16,
        Array24,
        Array32,
        Array64,
        Array128,
        Array256,
        Array512,
        Array1024,
        Array2000,
        InputOutput,
        /// <summary>
        /// Other names of the members above, with the same values.
        /// </summary>
        STRING4 = Array4,
        STRING8 = Array8,
        STRING16 = Array16,
        STRING24 = Array24,
        STRING32 = Array32,
        STRING64 = Array64,
        STRING128 = Array128,
        STRING256 = Array256,
        STRING512 = Array512,
        STRING1024 = Array1024,
        STRING2000 = Array2000,
        U8 = Byte,
        BrinotiaByteSize = Byte,
        /// <summary>
        /// Header cells of the element editor that hold one byte each (tag, preset, levels).
        /// </summary>
        None = Byte,
        /// <summary>
        /// A 4-bit node id, kept in one byte.
        /// </summary>
        HalfByte = Byte,
        /// <summary>
        /// The 1-byte column and row counts of a mobile grid.
        /// </summary>
        Short = Byte,
        /// <summary>
        /// An input's cell: it holds the 2-byte RAM address of the output it is connected to.
        /// </summary>
        ByteSize = Word,
        BrinotiaWordSize = Word,
        /// <summary>
        /// A 13-bit value (at most 0x1FFF) in two bytes.
        /// </summary>
        U13 = Word,
        Dword = DWord,
        U32 = DWord,
        /// <summary>
        /// The 4-byte address of a string held apart, as a mobile grid's name.
        /// </summary>
        String = DWord,
        Dynamic = DWord,
        /// <summary>
        /// Text sizes by character count: Qword 8, d2x4 16 up to d250x8 2000, the same
        /// ladder as Array8 to Array2000.
        /// </summary>
        Qword = Array8,
        d2x4 = Array16,
        d3x4 = Array24,
        d4x4 = Array32,
        d8x4 = Array64,
        d16x4 = Array128,
        d32x4 = Array256,
        d64x4 = Array512,
        d128x4 = Array1024,
        d250x8 = Array2000,
        /// <summary>
        /// CS_n is the size of value n: the element's name cell (CS_8, Array64) and description
        /// cell (CS_11, Array512), both extended cells.
        /// </summary>
        CS_8 = Array64,
        CS_11 = Array512,
        RichInput = InputOutput,
        RichInputtedString = InputOutput,
        CS_Variable = InputOutput,
        /// <summary>
        /// The 4-byte reference that stands for a string held apart; the string sizes Array4 to
        /// Array2000 lie between it and RichInputtedString.
        /// </summary>
        NullTerminatedString = DWord
    }

    /// <summary>
    /// The position of each entry matches the type code written by MemCellInOutToBytes, so
    /// reordering changes the stored bytes.
    /// </summary>
    public enum MemCellSubType
    {
        U16,
        U32,
        S16,
        S32,
        FLOAT,
        Undefined,
        /// <summary>
        /// Other names of the members above, with the same values.
        /// </summary>
        UINT16 = U16,
        Short = U16,
        UINT32 = U32,
        Int = U32,
        INT16 = S16,
        SShort = S16,
        INT32 = S32,
        SInt = S32,
        Float = FLOAT
    }

    public enum MemCellValueEditorTypes
    {
        None,
        IntegerValue,
        FloatValue,
        SliderValue,
        FloatSliderValue,
        OptionListCombo,
        OptionListRadio,
        DatePicker,
        TimePicker,
        DateTimePicker,
        Text,
        ConstText,
        ConstIntegerValue,
        TextBlock,
        TextUnicode,
        SliderAndCheckBox,
        JoinedWithOther,
        SliderAndDoubleCheckBox,
        HexMaskInteger,
        DefaultValue,
        ModbusSubTypeSelector,
        ModbusConstValue,
        ModbusAddressValue,
        TextBlockUnicode,
        Any_Modbus,
        BitEditorIsOnWord,
        CellHexLabel,
        ConstIndexByValue,
        ConstValue,
        Custom,
        DateInBrinotiaFormat,
        DayOfWeekMask,
        HandledByCustomControl,
        HannoverProCurve,
        NoGroups,
        PA,
        PhoneList,
        PhoneListSmall,
        ToReadMemCell,
        TransparentSoftwareConstant,
        Unknown,
        WordEditorIsOnWord,
        /// <summary>
        /// Other names of the members above, with the same values.
        /// </summary>
        Combobox = TextUnicode,
        ConstInteger = ConstIntegerValue,
        FloatSlider = FloatSliderValue,
        HexInteger = HexMaskInteger,
        InBoardIntegerOptionList = OptionListCombo,
        InBoardIntegerReadOnly = IntegerValue,
        ModBusAddress = ModbusAddressValue,
        ModBusConst = ModbusConstValue,
        ModBusSubType = ModbusSubTypeSelector,
        Slider = SliderValue,
        SliderWithCheckBoxValueEditor = SliderAndCheckBox,
        SliderWithDoubleCheckBoxValueEditor = SliderAndDoubleCheckBox,
        TimeSelector = TimePicker
    }

    public enum MemCellType
    {
        ROM,
        RAM,
        ProjectOnly,
        EEPCell,
        /// <summary>
        /// Other names of the members above, with the same values.
        /// </summary>
        Rom = ROM,
        ROMCell = ROM,
        EditableByInstaller = ROM,
        Ram = RAM,
        RAMCell = RAM,
        EditableByUser = RAM,
        RamValue = RAM
    }
}
