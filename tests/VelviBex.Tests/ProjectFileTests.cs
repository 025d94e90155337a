/*
 * Tests that projects keep their data through XML save and load and through packing for the board
 * and unpacking. They also test that the binary ROM serializer fills exactly the cells it reports.
 * Constructors and public entry points here touch WPF colours that Mono lacks. So the tests create
 * uninitialized instances with FormatterServices, set the state they need by hand, and call
 * private members through reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Linq;
using VelviBex.IL;
using VelviBex.Model;
using VelviBex.Model.ILMappers;
using VelviBex.ViewModel.Dialogs;
using WELLERO.Helpers;
using WELLERO.Model;
using Xunit;

public class ProjectFileTests
{
    /// <summary>
    /// Builds a 2 by 3 mobile grid with a description for cell 4, no attached objects and a caption
    /// that may be null. The grid's standard ROM properties get class 261, the bidirectional UART
    /// protocol and the given object id.
    /// </summary>
    private static BrinotiaMobileDisplayDTO Grid(int objectId, string caption)
    {
        var grid = new BrinotiaMobileDisplayDTO
        {
            DescriptionText = caption,
            RowCount = 2,
            ColumnCount = 3,
            CellDescriptions = new Dictionary<int, string> { { 4, "Door" } },
            AttachedVeObjectIds = new Dictionary<int, int>()
        };
        grid.StandardRomObjectPropertiesDTO.Class = 261;
        grid.StandardRomObjectPropertiesDTO.Protocol = VEProtocol.BidirectionalUart;
        grid.StandardRomObjectPropertiesDTO.ObjectId = objectId;
        grid.StandardRomObjectPropertiesDTO.NodeID = 0;
        return grid;
    }

    [Fact]
    public void ProjectWithFloorAndMobileGridIsSavedAndLoadedBack()
    {
        var project = new BrinotiaProjectDTO { HeaderDTO = new HomeDrawingRomHeader(null).CloneAsBrinotiaRomHeaderDTO() };
        project.HeaderDTO.LibraryVersion = new Version(1, 2, 3, 4);
        var floor = new BrinotiaFloorDTO { Name = "Ground" };
        floor.StandardRomObjectPropertiesDTO.Class = 256;
        floor.StandardRomObjectPropertiesDTO.Protocol = VEProtocol.ZigBee;
        floor.StandardRomObjectPropertiesDTO.ObjectId = 1;
        project.RomElementDTOs.Add(1, floor);
        project.RomElementDTOs.Add(2, Grid(2, "Hall"));

        // Round trip through text: the project is serialized to an XDocument, turned into a string
        // and parsed back.
        string file = new BrinotiaProjectXmlSerializer().SerializeBrinotiaProject(project).ToString();
        var loaded = new BrinotiaProjectXmlDeserializer().DeserializeBrinotiaProject(XDocument.Parse(file));

        var grid = (BrinotiaMobileDisplayDTO)loaded.RomElementDTOs[2];
        Assert.Equal(new object[] { "Hall", 2, 3, "Door", VEProtocol.BidirectionalUart },
            new object[] { grid.DescriptionText, grid.RowCount, grid.ColumnCount, grid.CellDescriptions[4], grid.StandardRomObjectPropertiesDTO.Protocol });
        Assert.Equal("Ground", ((BrinotiaFloorDTO)loaded.RomElementDTOs[1]).Name);
        Assert.Equal(VEProtocol.ZigBee, loaded.RomElementDTOs[1].StandardRomObjectPropertiesDTO.Protocol);
        // The loaded header's minor version equals the serializer assembly's minor version, while
        // LibraryVersion keeps the value set on the DTO.
        Assert.Equal(typeof(BrinotiaProjectXmlSerializer).Assembly.GetName().Version.Minor, loaded.HeaderDTO.VersionMinor);
        Assert.Equal(new Version(1, 2, 3, 4), loaded.HeaderDTO.LibraryVersion);

        // Changing the saved text changes the loaded name, so the name comes from the element's
        // text in the file.
        var renamed = new BrinotiaProjectXmlDeserializer().DeserializeBrinotiaProject(XDocument.Parse(file.Replace(">Ground<", ">GROUND<")));
        Assert.Equal("GROUND", ((BrinotiaFloorDTO)renamed.RomElementDTOs[1]).Name);
    }

    [Fact]
    public void ProjectIsPackedForTheBoardAndUnpackedFromIt()
    {
        // The dialogs' constructors reach WPF colours, which Mono lacks; packing and unpacking
        // use none of what they set.
        const BindingFlags own = BindingFlags.NonPublic | BindingFlags.Instance;
        var project = new BrinotiaProjectDTO { HeaderDTO = new HomeDrawingRomHeader(null).CloneAsBrinotiaRomHeaderDTO() };
        project.HeaderDTO.LibraryVersion = new Version(1, 2, 3, 4);
        // GetUninitializedObject skips the constructor; CompressIL is called with null and the
        // project.
        var packer = FormatterServices.GetUninitializedObject(typeof(FlashProgrammingViewModel));
        var packed = (byte[])typeof(FlashProgrammingViewModel).GetMethod("CompressIL", own).Invoke(packer, new object[] { null, project });

        var loader = (FlashLoadingViewModel)FormatterServices.GetUninitializedObject(typeof(FlashLoadingViewModel));
        // The packed bytes go into the private File field, which DecompressILAndLoadToXml reads to
        // fill XML.
        typeof(FlashLoadingViewModel).GetField("File", own).SetValue(loader, packed);
        loader.DecompressILAndLoadToXml();

        Assert.Equal(new Version(1, 2, 3, 4), new BrinotiaProjectXmlDeserializer().DeserializeBrinotiaProject(loader.XML).HeaderDTO.LibraryVersion);
        // The packed bytes must be fewer than the UTF-8 bytes of the XML, so packing also
        // compresses.
        Assert.True(packed.Length < Encoding.UTF8.GetByteCount(loader.XML.ToString()));
    }

    [Theory]
    [InlineData(null)]
    [InlineData("Hall")]
    public void MobileGridCellsFillItsSlot(string caption)
    {
        // The ROM image of the grid alone: the serializer's public entry reads the program's
        // constants, whose WPF colours Mono lacks.
        const BindingFlags own = BindingFlags.NonPublic | BindingFlags.Instance;
        var serializer = FormatterServices.GetUninitializedObject(typeof(BrinotiaProjectBinarySerializer));
        // 65536 cells leave room for the whole grid image, written from slot 0.
        var rom = new MemoryVectorCellDescriptor[65536];
        typeof(BrinotiaProjectBinarySerializer).GetProperty("RomVector", own).SetValue(serializer, rom);
        var slot = (int)typeof(BrinotiaProjectBinarySerializer).GetMethod("SerializeMobileGrid", own).Invoke(serializer, new object[] { Grid(2, caption), 0 });

        // SerializeMobileGrid's int result must equal the number of cells it wrote from slot 0,
        // both with a null caption and with one set.
        Assert.Equal(slot, rom.Count(c => c != null));
    }

    [Fact]
    public void ElementNameAndDescriptionKeepTheirTextInTheRomImage()
    {
        // The serializer writes an element's name and description cells as it writes the grid's.
        const BindingFlags own = BindingFlags.NonPublic | BindingFlags.Instance;
        var serializer = FormatterServices.GetUninitializedObject(typeof(BrinotiaProjectBinarySerializer));
        MethodInfo serializeCell = typeof(BrinotiaProjectBinarySerializer).GetMethod("SerializeCell", own);
        foreach (var cell in new[] { VectorElementMapper.GetNewNameRom(), VectorElementMapper.GetNewDescriptionRom() })
        {
            var rom = new MemoryVectorCellDescriptor[4096];
            typeof(BrinotiaProjectBinarySerializer).GetProperty("RomVector", own).SetValue(serializer, rom);
            // Arguments in SerializeCell's order: the name's default phrase, an empty string, the
            // cell size, the text as UTF-16 bytes, start slot 0, "Lamp" and "1".
            serializeCell.Invoke(serializer, new object[] { cell.Name.DefaultPhrase, "", cell.CellSize, Encoding.Unicode.GetBytes("Kitchen light"), 0, "Lamp", "1" });
            // Written cells run on from slot 0 without gaps, so taking up to the first null
            // collects all of them.
            byte[] written = rom.TakeWhile(c => c != null).Select(c => c.Value).ToArray();

            // The text is padded with zero bytes to the cell's full size, which TrimEnd strips;
            // the byte count must match MemCellHelper's size for the cell.
            Assert.Equal("Kitchen light", Encoding.Unicode.GetString(written).TrimEnd('\0'));
            Assert.Equal(MemCellHelper.CalcMemCellSizeInBytes(cell), written.Length);
        }
    }
}
