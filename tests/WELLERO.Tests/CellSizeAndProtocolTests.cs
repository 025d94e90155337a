using System;
using Utils.Localisation;
using WELLERO.Helpers;
using WELLERO.Model;
using Xunit;

namespace WELLERO.Tests
{
    public class CellSizeAndProtocolTests
    {
        [Fact]
        public void EveryProtocolNameHasAWireIdThatLeadsBackToIt()
        {
            foreach (VEProtocol protocol in Enum.GetValues(typeof(VEProtocol)))
            {
                int id = MemCellHelper.GetProtocolValue(protocol);
                Assert.Equal(protocol, MemCellHelper.GetProtocol(id));
                Assert.Equal(protocol, MemCellHelper.ParseProtocol(id.ToString()));
            }
            Assert.Equal(VEProtocol.LAN, MemCellHelper.GetProtocol(0x15));
            Assert.Equal(25, MemCellHelper.GetProtocolValue("AHLcoP"));
            Assert.Throws<NotImplementedException>(() => MemCellHelper.GetProtocol(25 + VEProtocol.ZigBee - VEProtocol.AHLcoP + 1));
        }

        [Fact]
        public void EverySizeNameHasItsBytesTextAndMask()
        {
            foreach (MEMCellSize size in Enum.GetValues(typeof(MEMCellSize)))
            {
                var cell = new MEMCellData(size);
                Assert.Equal(MemCellHelper.CalcMemCellSizeInBytes(cell), MemCellHelper.MemCellValueAsByteArray(cell).Length);
                Assert.NotEmpty(MemCellHelper.MemCellValueToString(cell));
                Assert.InRange(MemCellHelper.CalcMemCellMaskSize(cell), 0, 4);
            }
        }

        [Fact]
        public void WordInputCellHoldsTheConnectedRamAddress()
        {
            var ve = new VEProperties();
            ve.ROMCells.Add(new MEMCellData(MEMCellSize.Byte) { Id = 0, Name = new XmlLocalString { DefaultPhrase = "Mode" } });
            ve.ROMCells.Add(new MEMCellData(MEMCellSize.Word) { Id = 1, Name = new XmlLocalString { DefaultPhrase = "Input" } });
            var input = ve.GetROMCell("Input");

            // The connector takes an input only on a ByteSize cell; the ROM image writes the
            // output's RAM address there, low byte first.
            Assert.Equal(MEMCellSize.ByteSize, input.CellSize);
            MemCellHelper.ParseMemCellValueFromInt32(0x0412, input);
            Assert.Equal(new byte[] { 0x12, 0x04 }, MemCellHelper.MemCellValueAsByteArray(input));
            Assert.Equal(1, ve.CalcROMCellOffsetInBytes(input.Id, true));
        }
    }
}
