/*
 * Checks MemCellHelper's mapping between VEProtocol values, their numeric ids and their text, and
 * its byte length, text and mask width for each MEMCellSize.
 */
using System;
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
                // Each protocol must come back both from its id and from the id's decimal text.
                int id = MemCellHelper.GetProtocolValue(protocol);
                Assert.Equal(protocol, MemCellHelper.GetProtocol(id));
                Assert.Equal(protocol, MemCellHelper.ParseProtocol(id.ToString()));
            }
            Assert.Equal(VEProtocol.LAN, MemCellHelper.GetProtocol(0x15));
            Assert.Equal(25, MemCellHelper.GetProtocolValue("AHLcoP"));
            Assert.Equal(1, MemCellHelper.GetProtocolValue(""));
            // The id is AHLcoP's 25 plus the enum distance to Klf200, plus one, so it lies past
            // that run and GetProtocol must throw.
            Assert.Throws<NotImplementedException>(() => MemCellHelper.GetProtocol(25 + VEProtocol.Klf200 - VEProtocol.AHLcoP + 1));
            Assert.Throws<NotImplementedException>(() => MemCellHelper.ParseProtocol("Bluetooth"));
        }

        [Fact]
        public void EverySizeNameHasItsBytesTextAndMask()
        {
            foreach (MEMCellSize size in Enum.GetValues(typeof(MEMCellSize)))
            {
                var cell = new MEMCellData(size);
                // A new cell of each size must give as many bytes as the size calculation says.
                Assert.Equal(MemCellHelper.CalcMemCellSizeInBytes(cell), MemCellHelper.MemCellValueAsByteArray(cell).Length);
                Assert.NotEmpty(MemCellHelper.MemCellValueToString(cell));
                Assert.InRange(MemCellHelper.CalcMemCellMaskSize(cell), 0, 4);
            }
        }
    }
}
