/*
 * Checks how VEProperties reads an element definition from XML and answers layout and lookup
 * questions about it. Each test loads a fresh object through Load, so no test sees another's
 * changes. The definition has three ROM cells and two RAM cells that share the name State.
 */
using System.IO;
using Utils.IO;
using Utils.Localisation;
using WELLERO.Model;
using Xunit;

namespace WELLERO.Tests
{
    public class VEPropertiesTests
    {
        private const string Definition = @"<VectorElement><Class>12</Class><Protocol>Brinotia</Protocol><ROMCells>
<MEMCellData><Id>0</Id><Name><DefaultPhrase>Mode</DefaultPhrase></Name><CellSize>Byte</CellSize></MEMCellData>
<MEMCellData><Id>1</Id><Name><DefaultPhrase>Label</DefaultPhrase></Name><CellSize>STRING8</CellSize></MEMCellData>
<MEMCellData><Id>2</Id><Name><DefaultPhrase>Level</DefaultPhrase></Name><CellSize>Word</CellSize><Value>AAA=</Value>
<MemCellValueEditor>Slider</MemCellValueEditor><MemCellValueEditorParameter><DefaultPhrase>0;100;1[40]</DefaultPhrase></MemCellValueEditorParameter></MEMCellData>
</ROMCells><RAMCells>
<MEMCellData><Name><DefaultPhrase>State</DefaultPhrase></Name><CellSize>Word</CellSize></MEMCellData>
<MEMCellData><Name><DefaultPhrase>State</DefaultPhrase></Name><CellSize>Byte</CellSize></MEMCellData>
</RAMCells><VectorSubElements /></VectorElement>";

        /// <summary>
        /// Writes the definition to a temp file and reads it back after
        /// InitializeForDefaultPhrases, so every test starts from the same definition.
        /// </summary>
        private static VEProperties Load()
        {
            XmlStringProvider.InitializeForDefaultPhrases();
            File.WriteAllText(Path.Combine(Path.GetTempPath(), "wellero-ve.xml"), Definition);
            return VEProperties.XmlDeserialize(new ResourceDescriptor("wellero-ve.xml", ResourceLookupType.RelativeFileOnly, Path.GetTempPath(), null, null, true));
        }

        [Fact]
        public void DefinitionGivesCellLayoutAndEditorDefaults()
        {
            var ve = Load();

            Assert.Equal(VEProtocol.Brinotia, ve.Protocol);
            // RAM size is the Word cell plus the Byte cell: 2 + 1 = 3.
            Assert.Equal(3, ve.RAMSize);
            // Level starts after Mode (1 byte) and Label, so an offset of 11 means Label takes 10
            // bytes.
            Assert.Equal(11, ve.CalcROMCellOffsetInBytes(2));
            Assert.Equal(5, ve.CalcROMCellOffsetInBytes(2, true));
            Assert.Same(ve.ROMCells[2], ve.GetROMCellFromOffsetInBytes(11));
            // The RAM cells have no Id in the XML, yet a lookup by 1 finds a cell whose Id is 1.
            Assert.Equal(1, ve.GetRAMCell(1).Id);
            // The expected bytes are 40, low byte first, which is the bracketed number in the
            // slider parameter.
            Assert.Equal(new byte[] { 40, 0 }, ve.GetROMCell("Level").Value);
        }

        [Fact]
        public void BadLookupsThrow()
        {
            var ve = Load();

            Assert.Equal("State", Assert.Throws<MemCellNameDuplicatedException>(() => ve.GetRAMCell("State")).SearchedCellName);
            Assert.Throws<MemCellNotExistException>(() => ve.GetROMCell("Missing"));
            Assert.Null(ve.GetROMCell("elementName"));
            // Cells start at 0, 1 and 11, so offset 5 falls inside Label; the exception reports
            // the offset it was given.
            Assert.Equal(5, Assert.Throws<InvalidOffsetException>(() => ve.GetROMCellFromOffsetInBytes(5)).Offset);
        }

        [Fact]
        public void CloneKeepsItsOwnCells()
        {
            var ve = Load();
            var clone = ve.CloneAsVEProperties();
            // The original must keep 0 after this write, so the clone owns its own value arrays.
            clone.ROMCells[0].Value[0] = 9;

            Assert.Equal(0, ve.ROMCells[0].Value[0]);
            Assert.Equal(ve.CalcROMCellOffsetInBytes(2), clone.CalcROMCellOffsetInBytes(2));
        }
    }
}
