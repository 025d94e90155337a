using System;
using Utils;
using WELLERO.Manager;
using WELLERO.Helpers;

namespace WELLERO.Model
{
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
        InputOutput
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
        FLOAT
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
        TextBlockUnicode
    }

    public enum MemCellType
    {
        ROM,
        RAM,
        ProjectOnly
    }
}
