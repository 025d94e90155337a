using System.IO;
using System.Linq;
using Utils.IO;
using Utils.Localisation;
using WELLERO.Model;
using Xunit;

namespace WELLERO.Tests
{
    public class RamLayoutTests
    {
        /// <summary>
        /// The RAM image holds each RAM cell's value bytes one after the other (VEInVDProperties.FillRam);
        /// the remote control reads a cell at the element's RAM address plus its offset.
        /// </summary>
        [Fact]
        public void RamCellOffsetsFollowTheBytesEachCellWrites()
        {
            XmlStringProvider.InitializeForDefaultPhrases();
            File.WriteAllText(Path.Combine(Path.GetTempPath(), "wellero-ram.xml"), @"<VectorElement><Class>12</Class><Protocol>Brinotia</Protocol><ROMCells /><RAMCells>
<MEMCellData><Name><DefaultPhrase>On</DefaultPhrase></Name><CellSize>Byte</CellSize></MEMCellData>
<MEMCellData><Name><DefaultPhrase>Level</DefaultPhrase></Name><CellSize>Word</CellSize></MEMCellData>
<MEMCellData><Name><DefaultPhrase>Text</DefaultPhrase></Name><CellSize>Array4</CellSize></MEMCellData>
<MEMCellData><Name><DefaultPhrase>Count</DefaultPhrase></Name><CellSize>DWord</CellSize></MEMCellData>
</RAMCells><VectorSubElements /></VectorElement>");
            var ve = VEProperties.XmlDeserialize(new ResourceDescriptor("wellero-ram.xml", ResourceLookupType.RelativeFileOnly, Path.GetTempPath(), null, null, true));

            Assert.Equal(new[] { 1, 2, 6, 4 }, ve.RAMCells.Select(c => c.MemCellValueAsByteArray().Length));
            Assert.Equal(new[] { 0, 1, 3, 9 }, ve.RAMCells.Select(c => ve.CalcRAMCellOffsetInBytes(c.Id)));
        }
    }
}
