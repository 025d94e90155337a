 /*
  * Decodes packed two-byte RAM values into display text. The top three bits of the second byte
  * pick a kind, and the first byte plus the second byte's low five bits form a 13-bit number. Kind
  * 0 marks an extended value whose subtype is the first byte. GetMemCellValueType classifies for
  * both string methods, which differ only in how extended kinds fall through, while
  * ModbusMemCellValueToString reads a cell's bytes by its Modbus subtype.
  */
 using System;
using WELLERO.Model;

namespace WELLERO.Helpers
{
    /// <summary>
    /// Kinds returned by GetMemCellValueType; Unknown also stands for extended codes above 6.
    /// </summary>
    public enum MemCellValueType
    {
        Unknown,
        Bit,
        Byte,
        Proc,
        Light,
        Temp,
        Lux,
        Time,
        ExtendedDateTime,
        ExtendedDate,
        ExtendedText8,
        ExtendedText16,
        ExtendedText24,
        ExtendedText32,
        ExtendedTempArray24
    }

    public static class MemValueFormatter
    {
        /// <summary>
        /// Values of cellValue[1] &gt;&gt; 5; with EXTENDED they cover all eight values 0 to 7.
        /// </summary>
        private const int BIT = 1;
        private const int BYTE = 2;
        private const int PROC = 3;
        private const int LIGHT = 4;
        private const int TEMP = 5;
        private const int LUX = 6;
        private const int TIME = 7;

        private const int EXTENDED = 0;

        /// <summary>
        /// Codes read from cellValue[0] when the kind is EXTENDED.
        /// </summary>
        private const int HT_DATE_TIME = 0;
        private const int HT_DATE = 1;
        private const int TEXT_8 = 2;
        private const int TEXT_16 = 3;
        private const int TEXT_24 = 4;
        private const int TEXT_32 = 5;
        private const int TEMP_ARRAY_24 = 6;

        /// <summary>
        /// Needs at least two bytes. Every three-bit kind has a case, so Unknown comes only from
        /// WhichExtended, when byte 0 of an extended value is above 6.
        /// </summary>
        public static MemCellValueType GetMemCellValueType(byte[] cellValue)
        {
            byte memCellType = cellValue[1];
            switch (memCellType >> 5)
            {
                case BIT:
                    return MemCellValueType.Bit;
                case BYTE:
                    return MemCellValueType.Byte;
                case PROC:
                    return MemCellValueType.Proc;
                case LIGHT:
                    return MemCellValueType.Light;
                case TEMP:
                    return MemCellValueType.Temp;
                case LUX:
                    return MemCellValueType.Lux;
                case TIME:
                    return MemCellValueType.Time;
                case EXTENDED:
                    return WhichExtended(cellValue[0]);

                default:
                    return MemCellValueType.Unknown;
            }
        }

        private static MemCellValueType WhichExtended(byte extendedByte)
        {
            switch (extendedByte)
            {
                case HT_DATE_TIME:
                    return MemCellValueType.ExtendedDateTime;
                case HT_DATE:
                    return MemCellValueType.ExtendedDate;
                case TEXT_8:
                    return MemCellValueType.ExtendedText8;
                case TEXT_16:
                    return MemCellValueType.ExtendedText16;
                case TEXT_24:
                    return MemCellValueType.ExtendedText24;
                case TEXT_32:
                    return MemCellValueType.ExtendedText32;
                case TEMP_ARRAY_24:
                    return MemCellValueType.ExtendedTempArray24;
                default:
                    return MemCellValueType.Unknown;
            }
        }

        /// <summary>
        /// For {0x2C, 0xA1}, 0xA1 &gt;&gt; 5 is 5 (Temp) and the low bits give 1. The value is then
        /// 0x12C = 300, shown as "30.0".
        /// </summary>
        public static string MemCellValueToString(byte[] cellValue)
        {
            MemCellValueType memCellType = GetMemCellValueType(cellValue);

            // Byte 0 is the low byte and the five low bits of byte 1 are the high bits, so value
            // runs from 0 to 8191.
            var value1 = (int)cellValue[0];
            var value2 = cellValue[1] & 0x1F;
            var value = value1 | (value2 << 8);

            switch (memCellType)
            {
                case MemCellValueType.Unknown:
                    return String.Format("{0}", value);
                case MemCellValueType.Bit:
                    return value1 == 0 ? "0" : "1";
                case MemCellValueType.Byte:
                    return value.ToString();
                case MemCellValueType.Proc:
                    return value1.ToString();
                case MemCellValueType.Light:
                    // {50, 0x83} gives "50% - 3s".
                    return value1 + "% - " + value2 + "s";
                case MemCellValueType.Temp:
                    // Bit 12 of the 13-bit value is the sign and the low 12 bits count tenths, so
                    // {0x64, 0xB0} gives 100 tenths with the sign set, "-10.0". F1 uses the
                    // current culture's decimal separator.
                    var temperature = (float)(value & 0x0FFF) / 10.0f;
                    var signBit = value >> 12;
                    if (signBit > 0)
                        return "-" + temperature.ToString("F1");
                    return temperature.ToString("F1");
                case MemCellValueType.Lux:
                    return value + "lux";
                case MemCellValueType.Time:
                    return value.ToString();
                // Text kinds decode the whole array from its first byte up to the first zero byte;
                // date, date-time and temperature-array kinds fall to "----".
                case MemCellValueType.ExtendedText8:
                case MemCellValueType.ExtendedText16:
                case MemCellValueType.ExtendedText24:
                case MemCellValueType.ExtendedText32:
                    return GetAsciiCharacters(cellValue);
                default:
                    return "----";
            }
        }

        private static string GetAsciiCharacters(byte[] charactersArray)
        {
            return MemCellHelper.GetAsciiCharacters(charactersArray);
        }

        /// <summary>
        /// Reads from the start of Value, in the machine's byte order, according to the subtype. A
        /// short array, a null Value or the Undefined subtype throws inside the try; the error is
        /// logged to the AppFlowLog logger and "-" is returned.
        /// </summary>
        public static string ModbusMemCellValueToString(MEMCellData memCell)
        {
            MemCellSubType type = memCell.SubType;
            try
            {
                switch (type)
                {
                    case MemCellSubType.U16:
                        var value = BitConverter.ToUInt16(memCell.Value, 0);

                        return value.ToString();
                    case MemCellSubType.U32:
                        return BitConverter.ToUInt32(memCell.Value, 0).ToString();
                    case MemCellSubType.S16:
                        return BitConverter.ToInt16(memCell.Value, 0).ToString();
                    case MemCellSubType.S32:
                        return BitConverter.ToInt32(memCell.Value, 0).ToString();
                    case MemCellSubType.FLOAT:
                        return BitConverter.ToSingle(memCell.Value, 0).ToString();
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch (Exception ex)
            {
                log4net.LogManager.GetLogger("AppFlowLog").Error("Sth wrong when parsing ram", ex);
            }
            return "-";

        }

        /// <summary>
        /// Decodes like MemCellValueToString but never gives "----" for extended kinds. Text kinds
        /// are decoded only when the array is longer than two bytes, and every other case, a
        /// two-byte text value included, falls back to the 13-bit number.
        /// </summary>
        internal static string MemCellValueToStringIgnoreType(byte[] cellValue)
        {
            MemCellValueType memCellType = GetMemCellValueType(cellValue);

            var value1 = (int) cellValue[0];
            var value2 = cellValue[1] & 0x1F;
            var value = value1 | (value2 << 8);

            switch (memCellType)
            {
                case MemCellValueType.Unknown:
                    return String.Format("{0}", value);
                case MemCellValueType.Bit:
                    return value1 == 0 ? "0" : "1";
                case MemCellValueType.Byte:
                    return value.ToString();
                case MemCellValueType.Proc:
                    return value1.ToString();
                case MemCellValueType.Light:
                    return value1 + "% - " + value2 + "s";
                case MemCellValueType.Temp:
                    var temperature = (float) (value & 0x0FFF)/10.0f;
                    var signBit = value >> 12;
                    if (signBit > 0)
                        return "-" + temperature.ToString("F1");
                    return temperature.ToString("F1");
                case MemCellValueType.Lux:
                    return value + "lux";
                case MemCellValueType.Time:
                    return value.ToString();
                default:
                    if (cellValue.Length > 2 &&
                        (memCellType == MemCellValueType.ExtendedText8 ||
                         memCellType == MemCellValueType.ExtendedText16 ||
                         memCellType == MemCellValueType.ExtendedText24 ||
                         memCellType == MemCellValueType.ExtendedText32))
                        return GetAsciiCharacters(cellValue);
                    return String.Format("{0}", value);
            }
        }
    }
}
