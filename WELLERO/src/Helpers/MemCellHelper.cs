/*
 * Converts memory cells between raw byte values, comma-separated decimal strings, text encodings
 * and descriptor arrays. It also maps protocol names and wire ids to VEProtocol values. Byte
 * counts come from a size table keyed by MEMCellSize: each ArrayN size takes N + 2 bytes, and
 * InputOutput cells take 2 or 3 bytes from GetInOutSizeInBytes. CreateTable pads or cuts a cell's
 * value to that count before the value becomes bytes, strings or descriptors. The parse methods
 * write into the MEMCellData passed in, either into its current array or by replacing Value, while
 * GetProtocol and GetProtocolValue invert each other over one id table.
 */
using System;
using System.Linq;
using System.Text;
using log4net;
using Utils;
using WELLERO.Model;

namespace WELLERO.Helpers
{
    public static class MemCellHelper
    {
        /// <summary>
        /// Strict ASCII: the encoder exception fallback makes GetBytes throw on any character above
        /// 127 instead of substituting '?', which is how GetValueFromAsciiCharacters detects text
        /// that needs stripping.
        /// </summary>
        private static readonly Encoding AsciiEncoding =
            Encoding.GetEncoding("us-ascii",
                                 new EncoderExceptionFallback(),
                                 new DecoderExceptionFallback());
        
        /// <summary>
        /// Returns the mask width in bytes: 1, 2 or 4 for the scalar sizes and 1 for every ArrayN
        /// size. For InputOutput it returns GetInOutSizeInBytes with rom false, which is 0. A value
        /// with no case throws.
        /// </summary>
        public static byte CalcMemCellMaskSize(MEMCellData cell)
        {
            var cellSize = cell.CellSize;
            switch (cellSize)
            {
                case MEMCellSize.Byte:
                    return 1; 
                case MEMCellSize.Word:
                    return 2;
                case MEMCellSize.DWord:
                    return 4;
                case MEMCellSize.Array4:
                    return 1;
                case MEMCellSize.Array8:
                    return 1;
                case MEMCellSize.Array16:
                    return 1;
                case MEMCellSize.Array24:
                    return 1;
                case MEMCellSize.Array32:
                    return 1;
                case MEMCellSize.Array64:
                    return 1;
                case MEMCellSize.Array128:
                    return 1;
                case MEMCellSize.Array256:
                    return 1;
                case MEMCellSize.Array512:
                    return 1;
                case MEMCellSize.Array1024:
                    return 1;
                case MEMCellSize.Array2000:
                    return 1;
                case MEMCellSize.InputOutput:
                    return (byte) GetInOutSizeInBytes(cell, false);
                default:
                    throw new Exception("CalcMemCellMask is not supported for: " + cellSize);
            }
        }

        /// <summary>
        /// This size table needs no cell, and ArrayN takes N + 2 bytes (Array4 6, Array2000 2002).
        /// Any size not listed, InputOutput included, falls back to 4 bytes instead of throwing;
        /// the MEMCellData constructor and IsValidHelper rely on this.
        /// </summary>
        public static int CalcMemCellSizeInBytesForSimpleCells(MEMCellSize cellSize)
        {
            switch (cellSize)
            {
                case MEMCellSize.Byte:
                    return 1;
                case MEMCellSize.Word:
                    return 2;
                case MEMCellSize.DWord:
                    return 4;
                case MEMCellSize.Array4:
                    return 6;
                case MEMCellSize.Array8:
                    return 10;
                case MEMCellSize.Array16:
                    return 18;
                case MEMCellSize.Array24:
                    return 26;
                case MEMCellSize.Array32:
                    return 34;
                case MEMCellSize.Array64:
                    return 66;
                case MEMCellSize.Array128:
                    return 130;
                case MEMCellSize.Array256:
                    return 258;
                case MEMCellSize.Array512:
                    return 514;
                case MEMCellSize.Array1024:
                    return 1026;
                case MEMCellSize.Array2000:
                    return 2002;
                default:
                    // default set to DWORD
                    return 4;
            }
        }

        /// <summary>
        /// Uses the same table as CalcMemCellSizeInBytesForSimpleCells, with two differences.
        /// InputOutput asks GetInOutSizeInBytes with rom true and gets 2 or 3 bytes, depending on
        /// the cell's editor and join index. An unlisted size throws instead of defaulting to 4.
        /// </summary>
        public static int CalcMemCellSizeInBytes(MEMCellData cell)
        {
            var cellSize = cell.CellSize;
            switch (cellSize)
            {
                case MEMCellSize.Byte:
                    return 1; 
                case MEMCellSize.Word:
                    return 2;
                case MEMCellSize.DWord:
                    return 4;
                case MEMCellSize.Array4:
                    return 6;
                case MEMCellSize.Array8:
                    return 10;
                case MEMCellSize.Array16:
                    return 18;
                case MEMCellSize.Array24:
                    return 26;
                case MEMCellSize.Array32:
                    return 34;
                case MEMCellSize.Array64:
                    return 66;
                case MEMCellSize.Array128:
                    return 130;
                case MEMCellSize.Array256:
                    return 258;
                case MEMCellSize.Array512:
                    return 514;
                case MEMCellSize.Array1024:
                    return 1026;
                case MEMCellSize.Array2000:
                    return 2002;
                case MEMCellSize.InputOutput:
                    return GetInOutSizeInBytes(cell, true);
                default:
                    throw new Exception("CalcMemCellSizeInBytes is not supported for: " + cellSize);
            }
        }

        /// <summary>
        /// Every size but InputOutput returns CreateTable's copy, so the result has the table
        /// length however long cell.Value is. InputOutput instead builds a fresh header array that
        /// ignores cell.Value.
        /// </summary>
        public static byte[] MemCellValueAsByteArray(MEMCellData cell)
        {
            
            switch (cell.CellSize)
            {
                case MEMCellSize.Byte:
                    return CreateTable(cell);
                case MEMCellSize.Word:
                    return CreateTable(cell);
                case MEMCellSize.DWord:
                    return CreateTable(cell);
                case MEMCellSize.Array4:
                    return CreateTable(cell); 
                case MEMCellSize.Array8:
                    return CreateTable(cell);
                case MEMCellSize.Array16:
                    return CreateTable(cell);
                case MEMCellSize.Array24:
                    return CreateTable(cell);
                case MEMCellSize.Array32:
                    return CreateTable(cell);
                case MEMCellSize.Array64:
                    return CreateTable(cell);
                case MEMCellSize.Array128:
                    return CreateTable(cell);
                case MEMCellSize.Array256:
                    return CreateTable(cell);
                case MEMCellSize.Array512:
                    return CreateTable(cell);
                case MEMCellSize.Array1024:
                    return CreateTable(cell);
                case MEMCellSize.Array2000:
                    return CreateTable(cell);
                case MEMCellSize.InputOutput:
                    return MemCellInOutToBytes(cell);
                default:
                    throw new Exception("MemCellValueAsByteArray is not supported for: " + cell);
            }
        }

        /// <summary>
        /// Allocates 2 or 3 zeroed bytes and writes the subtype code into the first: U16 0, U32 1,
        /// S16 2, S32 3, FLOAT 4. The rest stay 0, so an unbound S32 cell gives {3, 0}, and
        /// Undefined throws ArgumentOutOfRangeException.
        /// </summary>
        private static byte[] MemCellInOutToBytes(MEMCellData cell)
        {
            var memCellData = new byte[GetInOutSizeInBytes(cell, true)];
            switch (cell.SubType)
            {
                case MemCellSubType.U16:
                    memCellData[0] = 0;
                    break;
                case MemCellSubType.U32:
                    memCellData[0] = 1;
                    break;
                case MemCellSubType.S16:
                    memCellData[0] = 2;
                    break;
                case MemCellSubType.S32:
                    memCellData[0] = 3;
                    break;
                case MemCellSubType.FLOAT:
                    memCellData[0] = 4;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return memCellData;
        }

        /// <summary>
        /// Renders the padded value as comma-separated decimals; a Word cell whose value is {5}
        /// gives "5,0", which ParseStringizedBytes reads back.
        /// </summary>
        public static string MemCellValueToString(MEMCellData cell)
        {
            var cellSize = cell.CellSize;
            switch (cellSize)
            {
                case MEMCellSize.Byte:
                    return BuildStringFromBytes(CreateTable(cell));
                case MEMCellSize.Word:
                    return BuildStringFromBytes(CreateTable(cell));
                case MEMCellSize.DWord:
                    return BuildStringFromBytes(CreateTable(cell));
                case MEMCellSize.Array4:
                    return BuildStringFromBytes(CreateTable(cell));  
                case MEMCellSize.Array8:
                    return BuildStringFromBytes(CreateTable(cell));
                case MEMCellSize.Array16:
                    return BuildStringFromBytes(CreateTable(cell));
                case MEMCellSize.Array24:
                    return BuildStringFromBytes(CreateTable(cell));
                case MEMCellSize.Array32:
                    return BuildStringFromBytes(CreateTable(cell));
                case MEMCellSize.Array64:
                    return BuildStringFromBytes(CreateTable(cell));
                case MEMCellSize.Array128:
                    return BuildStringFromBytes(CreateTable(cell));
                case MEMCellSize.Array256:
                    return BuildStringFromBytes(CreateTable(cell));
                case MEMCellSize.Array512:
                    return BuildStringFromBytes(CreateTable(cell));
                case MEMCellSize.Array1024:
                    return BuildStringFromBytes(CreateTable(cell));
                case MEMCellSize.Array2000:
                    return BuildStringFromBytes(CreateTable(cell));
                case MEMCellSize.InputOutput:
                    return MemCellValueAsInputOutput(cell.Value, cell.CellSize);
                default:
                    throw new Exception("MemCellValueToString is not supported for: " + cell);
            }
        }

        private static string MemCellValueAsInputOutput(byte[] cellValue, MEMCellSize cellCellSize)
        {
            return "0,0";
        }

        /// <summary>
        /// Null text throws ArgumentException, not ArgumentNullException. Empty text resets the
        /// value to a zeroed array of CalcMemCellSizeInBytes length, so an InputOutput cell gets 2
        /// or 3 bytes here, while new MEMCellData(InputOutput) starts with 4. Any other text goes
        /// to ParseStringizedBytes.
        /// </summary>
        public static void ParseMemCellValueFromString(string cellStringRepresentation, MEMCellData cell)
        {
            //check param's
            if (cellStringRepresentation == null)
            {
                throw new ArgumentException("cellStringRepresentation is invalid");
            }
            if (cell == null)
            {
                throw new ArgumentNullException("cell");
            }

            // resize cell value to inital values
            if ("".Equals(cellStringRepresentation))
            {
                int size = CalcMemCellSizeInBytes(cell);
                cell.Value = new byte[size];
                return;
            }

            ParseStringizedBytes(cellStringRepresentation, cell);
        }

        /// <summary>
        /// Null or empty bytes throw ArgumentException. The cell's current array is zeroed in place
        /// first, so any other holder of that array sees zeros. The clone carries its own copy,
        /// which takes up to cell.Value.Length input bytes and then replaces Value, raising
        /// PropertyChanged. Extra input bytes are dropped and missing ones stay 0.
        /// </summary>
        public static void ParseMemCellValueFromByteArray(byte[] bytes,
                                                          MEMCellData cell)
        {
            //check param's
            if (bytes == null || bytes.Length == 0)
            {
                throw new ArgumentException("bytes is invalid");
            }
            if (cell == null)
            {
                throw new ArgumentNullException("cell");
            }

            // reset cell value to 0
            Array.Clear(cell.Value, 0, cell.Value.Length);
            var cellCopy = (MEMCellData) cell.Clone();

            // copy values form bytes array
            for (var i = 0; i < bytes.Length && i < cell.Value.Length; i++)
            {
                cellCopy.Value[i] = bytes[i];
            }
            cell.Value = cellCopy.Value;
        }

        /// <summary>
        /// BitConverter uses the machine byte order. On a little-endian machine 258 gives {2, 1, 0,
        /// 0}, so a Word cell ends up {2, 1} and a Byte cell {2}.
        /// </summary>
        public static void ParseMemCellValueFromInt32(int val,
                                                      MEMCellData cell)
        {
            ParseMemCellValueFromByteArray(BitConverter.GetBytes(val), cell);
        }

        /// <summary>
        /// True for the eleven ArrayN sizes and the aliases that share their values (STRINGn,
        /// Qword, d2x4 to d250x8, CS_8, CS_11). False for the scalar sizes and InputOutput.
        /// </summary>
        public static bool IsExtended(MEMCellSize cellSize)
        {
            return
                cellSize == MEMCellSize.Array4 ||
                cellSize == MEMCellSize.Array8 ||
                cellSize == MEMCellSize.Array16 ||
                cellSize == MEMCellSize.Array24 ||
                cellSize == MEMCellSize.Array32 ||
                cellSize == MEMCellSize.Array64 ||
                cellSize == MEMCellSize.Array128 ||
                cellSize == MEMCellSize.Array256 ||
                cellSize == MEMCellSize.Array512 ||
                cellSize == MEMCellSize.Array1024 ||
                cellSize == MEMCellSize.Array2000;
        }

        /// <summary>
        /// Builds one descriptor per byte of MemCellValueAsByteArray, with only Value set; an
        /// Array4 cell gives 6 descriptors.
        /// </summary>
        public static MemoryVectorCellDescriptor[]
            MemCellValueAsCellDescriptorArray(MEMCellData cell)
        {
            byte[] bytes = MemCellValueAsByteArray(cell);

            var result = new MemoryVectorCellDescriptor[bytes.Length];
            for (var i = 0; i < bytes.Length; i++)
            {
                var descriptor = new MemoryVectorCellDescriptor
                    {
                        Value = bytes[i]
                    };
                result[i] = descriptor;
            }
            return result;
        }

        /// <summary>
        /// Null or empty text throws instead of returning false.
        /// </summary>
        public static bool IsValid(string cellStringRepresentation,
                                   MEMCellSize cellSize)
        {
            //check param's
            if (cellStringRepresentation == null ||
                "".Equals(cellStringRepresentation))
            {
                throw new ArgumentException("cellStringRepresentation is invalid");
            }

            return IsValidHelper(cellStringRepresentation, cellSize);
        }

        /// <summary>
        /// Zeroes the existing array in place and keeps its length; since the Value setter is not
        /// called, no PropertyChanged is raised.
        /// </summary>
        public static void ClearMemCellValue(MEMCellData cell)
        {
            Array.Clear(cell.Value, 0, cell.Value.Length);
        }

        /// <summary>
        /// Decodes with code page 437 from the first byte up to, but not including, the first zero
        /// byte. An empty array, or one that starts with 0, gives "".
        /// </summary>
        public static string GetAsciiCharacters(byte[] value)
        {
            var valueCopy = value;
            var result = new byte[value.Length];
            Array.Copy(valueCopy, 0, result, 0, result.Length);
            int i;
            for (i = 0; i < result.Length; i++)
            {
                if (result[i] == byte.MinValue)
                {
                    break;
                }
            }
            var res = "";
            if (i > 0)
            {
                Encoding enc = Encoding.GetEncoding("437");
                res = enc.GetString(result, 0, i);
            }
            return res;
        }

        
        /// <summary>
        /// Null or empty text gives null, not an empty array. If any character is outside ASCII,
        /// the strict encoder throws and the fallback runs. It replaces the lowercase letters
        /// handled by StripText and encodes with Encoding.ASCII, which turns each remaining
        /// non-ASCII character into '?': "Łódź" gives "?odz".
        /// </summary>
        public static byte[] GetValueFromAsciiCharacters(string asciiCharacters)
        {
            if (string.IsNullOrEmpty(asciiCharacters)) return null;
            try
            {
                var chars = AsciiEncoding.GetBytes(asciiCharacters);
                var byteValue = new byte[chars.Length];
                for (var i = 0; i < chars.Length; i ++)
                {
                    byteValue[i] = chars[i];
                }
                return byteValue;
            }
            catch (Exception)
            {
                var noPolishChars = StripText(asciiCharacters);
                return Encoding.ASCII.GetBytes(noPolishChars);
            }
        }

        /// <summary>
        /// Encodes as UTF-16 little-endian, two bytes per char, with no terminator or padding;
        /// GetUnicodeCharacters reverses it.
        /// </summary>
        public static byte[] GetValueFromUnicodeCharacters(string unicodeCharacters)
        {
            return Encoding.Unicode.GetBytes(unicodeCharacters);
        }

        /// <summary>
        /// Trailing U+0000 characters are trimmed, so a zero-padded fixed-size value decodes to
        /// just its text.
        /// </summary>
        public static string GetUnicodeCharacters(byte[] value)
        {
            return Encoding.Unicode.GetString(value).TrimEnd((char)0);
        }

        /// <summary>
        /// Maps only the nine lowercase letters below to ASCII; their capitals are left unchanged.
        /// </summary>
        private static string StripText(string input)
        {
            var result = input.Replace("ą", "a");
            result = result.Replace("ć", "c");
            result = result.Replace("ę", "e");
            result = result.Replace("ł", "l");
            result = result.Replace("ń", "n");
            result = result.Replace("ó", "o");
            result = result.Replace("ś", "s");
            result = result.Replace("ź", "z");
            result = result.Replace("ż", "z");
            return result;
        }

        /// <summary>
        /// Pads cell.Value with zeros or cuts it to CalcMemCellSizeInBytes; an Array4 cell holding
        /// {1, 2, 3} yields {1, 2, 3, 0, 0, 0}. The result is a new array, so changing it leaves
        /// the cell as it is.
        /// </summary>
        private static byte[] CreateTable(MEMCellData cell)
        {
            var size = CalcMemCellSizeInBytes(cell);
            var data = new byte[size];
            int minSize = cell.Value.Length < size ? cell.Value.Length : size;
            Array.Copy(cell.Value, data, minSize);

            return data;
        }

        /// <summary>
        /// A byte[] binds to the generic IEnumerable overload of string.Join, so each byte is
        /// written in decimal: {1, 20, 0} gives "1,20,0" and an empty array gives "".
        /// </summary>
        public static string BuildStringFromBytes(byte[] bytes)
        {
            return string.Join(",", bytes);
        }

        /// <summary>
        /// Writes parsed bytes into the cell's existing array, except in the two cases below that
        /// replace Value instead.
        /// </summary>
        public static void ParseStringizedBytes(string cellStringRepresentation, MEMCellData cell)
        {
            try
            {
                // A cell whose default name phrase is "elementName" and whose editor is
                // TextUnicode takes the text as UTF-16 bytes, without the size limit below.
                if (cell.Name.DefaultPhrase == "elementName" && cell.MemCellValueEditor == MemCellValueEditorTypes.TextUnicode)
                {
                    cell.Value = Encoding.Unicode.GetBytes(cellStringRepresentation);
                    return; 
                }
                // calc how many bytes must be assigned
                var size = CalcMemCellSizeInBytes(cell);

                // retrieve and assign values
                var bytes = cellStringRepresentation.Split(',');
                // Stops at the smallest of table size, part count and current array length, and
                // positions past that keep their old bytes. So "1,2,x" on a Word cell writes 1 and
                // 2 and never reads "x". byte.Parse accepts surrounding white space, so "1, 2"
                // also parses.
                for (var i = 0;
                     i < size && i < bytes.Length && i < cell.Value.Length;
                     i++)
                {
                    cell.Value[i] = byte.Parse(bytes[i]);
                }
            }
            catch (Exception)
            {
                // Any failure replaces the whole value with the UTF-8 bytes of the text, even
                // after some bytes were written. For example, "1,300" on a Word cell overflows
                // byte.Parse and leaves 5 bytes.
                cell.Value = Encoding.UTF8.GetBytes(cellStringRepresentation);
            }
        }

        /// <summary>
        /// Needs exactly as many parts as the simple size: a Word accepts "1,2" but rejects "1" and
        /// "1,2,3". Each part must parse as 0 to 255, so "1,256" fails, and InputOutput is checked
        /// against the 4-byte fallback.
        /// </summary>
        private static bool IsValidHelper(string representation, MEMCellSize size)
        {
            int expectedLength = CalcMemCellSizeInBytesForSimpleCells(size);
            var bytes = representation.Split(',');
            if (expectedLength != bytes.Length)
            {
                return false;
            }
            for (var i = 0; i < expectedLength; i++)
            {
                byte temp;
                bool result = byte.TryParse(bytes[i], out temp);
                if (!result) return false;
            }
            return true;
        }

        /// <summary>
        /// Parses into realCell itself, so its Value changes before the descriptors are built.
        /// </summary>
        public static MemoryVectorCellDescriptor[]
            MemCellStringRepresentationAsCellDescriptorArray(string cellStringRepresentation,
                                                             MEMCellData realCell)
        {

            ParseMemCellValueFromString(cellStringRepresentation, realCell);
            return MemCellValueAsCellDescriptorArray(realCell);
        }

        /// <summary>
        /// Goes through a temporary cell, so the result has the table length for cellSize. For
        /// InputOutput that cell has no editor, no join and subtype U16, so the result is {0, 0}
        /// whatever the text.
        /// </summary>
        public static byte[]
            MemCellStringRepresentationAsByteArray(string cellStringRepresentation,
                                                   MEMCellSize cellSize)
        {
            var dummyCell = new MEMCellData(cellSize);
            dummyCell.CellSize = cellSize;
            ParseMemCellValueFromString(cellStringRepresentation, dummyCell);
            return MemCellValueAsByteArray(dummyCell);
        }

        /// <summary>
        /// Compares the padded form, so a Word cell holding {7} equals {7, 0}; the lengths must
        /// match exactly.
        /// </summary>
        public static bool ValueEquals(MEMCellData mcd, byte[] bytes)
        {
            var value = MemCellValueAsByteArray(mcd);
            if (value.Length != bytes.Length) return false;
            for (var i = 0; i < value.Length; i++)
            {
                if (value[i] != bytes[i]) return false;
            }
            return true;
        }

        /// <summary>
        /// An empty name means Main, id 1. Otherwise Enum.Parse reads the name case-sensitively and
        /// throws ArgumentException on an unknown name. It takes a numeric string as the enum's
        /// underlying value, not a wire id; ParseProtocol is the method that reads digits as wire
        /// ids.
        /// </summary>
        public static int GetProtocolValue(string protocolName)
        {
            if (protocolName == null || protocolName.Length == 0)
            {
                return GetProtocolValue(VEProtocol.Main);
            }
            return GetProtocolValue((VEProtocol) Enum.Parse(typeof (VEProtocol), protocolName));
            
        }

        /// <summary>
        /// Empty text gives Main. Text starting with a digit is read as a wire id through
        /// GetProtocol, and any failure there (bad format, overflow of short, unknown id) becomes
        /// NotImplementedException. Other text must be a case-sensitive member name. IsDefined
        /// rejects numbers that TryParse accepts but that match no member, such as "-5".
        /// </summary>
        public static VEProtocol ParseProtocol(string protocolName)
        {
            if (protocolName == null || protocolName.Length == 0)
            {
                return VEProtocol.Main;
            }

            VEProtocol protocol ;
            if (char.IsDigit(protocolName[0]))
            {
                try
                {
                    short nb = short.Parse(protocolName);
                    protocol = GetProtocol(nb);
                }
                catch (Exception ex)
                {
                    throw new NotImplementedException("Not supported Protocol type " + protocolName + " " + ex);
                }
            }
            else if (Enum.TryParse(protocolName, out protocol))
            {
                if (!Enum.IsDefined(typeof(VEProtocol), protocol))
                {
                    throw new NotImplementedException("Not supported Protocol type " + protocolName);
                }
            }
            else
            {
                throw new NotImplementedException("Not supported Protocol type " + protocolName);
            }
            return protocol;
        }

    /// <summary>
    /// Wire id of AHLcoP; the protocols declared after it take the next ids in order.
    /// </summary>
    private const int FirstFamilyProtocolId = 25;

    /// <summary>
    /// Maps the fixed ids 1, 13 and 16 to 24, then a contiguous family from 25 whose offset is
    /// added to AHLcoP, so 27 gives AHLcoP + 2. Ids 2 to 12, 14, 15, 0 or below, and past the
    /// family's end throw NotImplementedException.
    /// </summary>
    public static VEProtocol GetProtocol(int protocolNb)
    {
        VEProtocol protocol;
            switch (protocolNb)
            {
                case 1:
                    protocol = VEProtocol.Main;
                    break;
                case 13:
                    protocol = VEProtocol.SYSTEM;
                    break;
                case 17:
                    protocol = VEProtocol.Brinotia;
                    break;
                case 18:
                    protocol = VEProtocol.ZWave;
                    break;
                case 16:
                    protocol = VEProtocol.Rest;
                    break;
                case 19:
                    protocol = VEProtocol.SMS;
                    break;
                case 20:
                    protocol = VEProtocol.TCP;
                    break;
                case 21:
                    protocol = VEProtocol.HTTP;
                    break;
                case 22:
                    protocol = VEProtocol.ZWIR;
                    break;
                case 23:
                    protocol = VEProtocol.EnOcean;
                    break;
                case 24:
                    protocol = VEProtocol.Modbus;
                    break;
                default:
                    // The upper bound keeps the offset within AHLcoP to Klf200, so the addition
                    // never yields a value past Klf200.
                    if (protocolNb >= FirstFamilyProtocolId && protocolNb <= FirstFamilyProtocolId + (VEProtocol.Klf200 - VEProtocol.AHLcoP))
                    {
                        protocol = VEProtocol.AHLcoP + (protocolNb - FirstFamilyProtocolId);
                        break;
                    }
                    throw new NotImplementedException("Not supported Protocol type " + protocolNb);
            }
            return protocol;
        }
        
    /// <summary>
    /// Inverts GetProtocol, since each case here matches one there;
    /// GetProtocol(GetProtocolValue(p)) gives p back for every supported p, and AHLcoP + 2 gives
    /// 27.
    /// </summary>
    public static int GetProtocolValue(VEProtocol veProtocol)
        {
            int id=0;
            switch (veProtocol)
            {
              case VEProtocol.Main:
                    id = 1;
                    break;
              case VEProtocol.SYSTEM:
                    id = 13;
                    break;
              case VEProtocol.Brinotia:
                    id = 17;
                    break;
              case VEProtocol.ZWave:
                    id = 18;
                    break;
              case VEProtocol.Rest:
                    id = 16;
                    break;
              case VEProtocol.SMS:
                    id = 19;
                    break;
              case VEProtocol.TCP:
                    id = 20;
                    break;
                case VEProtocol.HTTP:
                    id = 21;
                    break;
                case VEProtocol.ZWIR:
                    id = 22;
                    break;
                case VEProtocol.EnOcean:
                    id = 23;
                    break;
                case VEProtocol.Modbus:
                    id = 24;
                    break;
                default:
                    if (veProtocol >= VEProtocol.AHLcoP && veProtocol <= VEProtocol.Klf200)
                    {
                        id = FirstFamilyProtocolId + (veProtocol - VEProtocol.AHLcoP);
                        break;
                    }
                    throw new NotImplementedException("Not supported Protocol type " + Enum.GetName(typeof(VEProtocol), veProtocol));
            }
            return id;
        }

        /// <summary>
        /// True only for InputOutput, whose value RichInput, RichInputtedString and CS_Variable
        /// share.
        /// </summary>
        public static bool IsMemCellRichInputSerializable(MEMCellSize cellSize)
    {
        return cellSize == MEMCellSize.InputOutput;
    }

    /// <summary>
    /// With rom false the answer is 0, which is what CalcMemCellMaskSize gets. With rom true, a
    /// cell with no editor and JoinWithIndex -1 needs 2 bytes, and any editor or join adds a third.
    /// </summary>
    public static int GetInOutSizeInBytes(MEMCellData cell, bool rom)
    {
        if (!rom)
            return 0;
        if (cell.MemCellValueEditor == MemCellValueEditorTypes.None && cell.JoinWithIndex == -1)
        {
            // we know it's not bound so 1 byte type + 1 byte start value 
            return 2;
        }
        return 3;
    }
    }
}
