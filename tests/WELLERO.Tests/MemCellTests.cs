/*
 * Checks MEMCellData copying and the helpers that turn a cell's bytes to and from strings, text
 * encodings and formatted or Modbus-typed values. Most cases are pinned by exact expected bytes or
 * text.
 */
using System;
using System.Text;
using WELLERO.Helpers;
using WELLERO.Model;
using Xunit;

namespace WELLERO.Tests
{
    public class MemCellTests
    {
        [Fact]
        public void CloneAndCopyKeepTheirOwnValueBytes()
        {
            var cell = new MEMCellData(MEMCellSize.Word) { Id = 7, JoinWithIndex = 3, SubType = MemCellSubType.S16 };
            cell.Value[0] = 5;

            // Setting the source's first byte to 9 afterwards must leave both the clone and the
            // DoubleMEMCellData copy at 5, so neither shares the value array.
            var clone = (MEMCellData)cell.Clone();
            var copy = new DoubleMEMCellData(cell);
            cell.Value[0] = 9;

            Assert.Equal(new byte[] { 5, 0 }, clone.Value);
            Assert.Equal(new byte[] { 5, 0 }, copy.Value);
            Assert.Equal(3, copy.JoinWithIndex);
            Assert.Equal(MemCellSubType.S16, clone.SubType);
        }

        [Fact]
        public void ByteArrayIsPaddedAndJoinedInOutCellGetsThreeBytes()
        {
            var cell = new MEMCellData(MEMCellSize.Array4);
            // "1,2" in an Array4 cell comes out as six bytes, the unset ones zero.
            MemCellHelper.ParseMemCellValueFromString("1,2", cell);
            Assert.Equal("1,2,0,0,0,0", MemCellHelper.MemCellValueToString(cell));

            var inOut = new MEMCellData(MEMCellSize.InputOutput) { SubType = MemCellSubType.S32 };
            Assert.Equal(new byte[] { 3, 0 }, inOut.MemCellValueAsByteArray());
            inOut.JoinWithIndex = 0;
            // A joined InputOutput cell counts three bytes, one more than its two-byte default
            // value.
            Assert.Equal(3, MemCellHelper.CalcMemCellSizeInBytes(inOut));
        }

        [Fact]
        public void TextEncodingsStopAtZeroAndDropPolishLetters()
        {
            // Reading stops at the first zero byte, so the 99 after it is dropped. The ASCII
            // encoder replaces ż, ó and ł with z, o and l.
            Assert.Equal("ab", MemCellHelper.GetAsciiCharacters(new byte[] { 97, 98, 0, 99 }));
            Assert.Equal(Encoding.ASCII.GetBytes("zolw"), MemCellHelper.GetValueFromAsciiCharacters("żółw"));
            Assert.Equal("Ż", MemCellHelper.GetUnicodeCharacters(MemCellHelper.GetValueFromUnicodeCharacters("Ż\0")));
        }

        [Theory]
        [InlineData(new byte[] { 0x32, 0x85 }, "50% - 5s")]
        [InlineData(new byte[] { 0x02, 0x20 }, "1")]
        [InlineData(new byte[] { 0x2C, 0xC1 }, "300lux")]
        [InlineData(new byte[] { 0x10, 0x00 }, "16")]
        public void TypedValuesAreFormatted(byte[] value, string text)
        {
            // Each case fixes the exact text for a two-byte value; 10 00 shows plainly as 16.
            Assert.Equal(text, MemValueFormatter.MemCellValueToString(value));
        }

        [Theory]
        [InlineData(MemCellSubType.U16, new byte[] { 0xFF, 0xFF }, "65535")]
        [InlineData(MemCellSubType.S16, new byte[] { 0xFE, 0xFF }, "-2")]
        [InlineData(MemCellSubType.S32, new byte[] { 0xFE }, "-")]
        public void ModbusValuesFollowTheSubType(MemCellSubType subType, byte[] value, string text)
        {
            // U16 FF FF reads as 65535 and S16 FE FF as -2, both little-endian; one byte is too
            // short for S32, which shows "-".
            var cell = new MEMCellData { SubType = subType, Value = value };
            Assert.Equal(text, MemValueFormatter.ModbusMemCellValueToString(cell));
        }
    }
}
