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

        string file = new BrinotiaProjectXmlSerializer().SerializeBrinotiaProject(project).ToString();
        var loaded = new BrinotiaProjectXmlDeserializer().DeserializeBrinotiaProject(XDocument.Parse(file));

        var grid = (BrinotiaMobileDisplayDTO)loaded.RomElementDTOs[2];
        Assert.Equal(new object[] { "Hall", 2, 3, "Door", VEProtocol.BidirectionalUart },
            new object[] { grid.DescriptionText, grid.RowCount, grid.ColumnCount, grid.CellDescriptions[4], grid.StandardRomObjectPropertiesDTO.Protocol });
        Assert.Equal("Ground", ((BrinotiaFloorDTO)loaded.RomElementDTOs[1]).Name);
        Assert.Equal(VEProtocol.ZigBee, loaded.RomElementDTOs[1].StandardRomObjectPropertiesDTO.Protocol);
        Assert.Equal(typeof(BrinotiaProjectXmlSerializer).Assembly.GetName().Version.Minor, loaded.HeaderDTO.VersionMinor);
        Assert.Equal(new Version(1, 2, 3, 4), loaded.HeaderDTO.LibraryVersion);
    }

    [Fact]
    public void ProjectIsPackedForTheBoardAndUnpackedFromIt()
    {
        // The dialogs' constructors reach WPF colours, which Mono lacks; packing and unpacking
        // use none of what they set.
        const BindingFlags own = BindingFlags.NonPublic | BindingFlags.Instance;
        var project = new BrinotiaProjectDTO { HeaderDTO = new HomeDrawingRomHeader(null).CloneAsBrinotiaRomHeaderDTO() };
        project.HeaderDTO.LibraryVersion = new Version(1, 2, 3, 4);
        var packer = FormatterServices.GetUninitializedObject(typeof(FlashProgrammingViewModel));
        var packed = (byte[])typeof(FlashProgrammingViewModel).GetMethod("CompressIL", own).Invoke(packer, new object[] { null, project });

        var loader = (FlashLoadingViewModel)FormatterServices.GetUninitializedObject(typeof(FlashLoadingViewModel));
        typeof(FlashLoadingViewModel).GetField("File", own).SetValue(loader, packed);
        loader.DecompressILAndLoadToXml();

        Assert.Equal(new Version(1, 2, 3, 4), new BrinotiaProjectXmlDeserializer().DeserializeBrinotiaProject(loader.XML).HeaderDTO.LibraryVersion);
        Assert.True(packed.Length < Encoding.UTF8.GetByteCount(loader.XML.ToString()));
    }

    [Fact]
    public void MobileGridCellsFillItsSlot()
    {
        // After the standard properties and the 4 bytes of PosX and PosY, the grid writes its
        // column and row counts and its caption's address as cells of these sizes.
        int count = MemCellHelper.MemCellValueAsByteArray(new MEMCellData { CellSize = MEMCellSize.Short, Value = BitConverter.GetBytes((short)3) }).Length;
        int caption = MemCellHelper.MemCellValueAsByteArray(new MEMCellData { CellSize = MEMCellSize.Dynamic, Value = Encoding.Unicode.GetBytes("Hall") }).Length;
        int unnamed = BrinotiaProjectUtils.GetStandardRomObjectPropertiesByteCount(2) + 4 + 2 * count;

        Assert.Equal(unnamed, BrinotiaProjectUtils.GetMobileGridRealByteCount(Grid(3, null)));
        Assert.Equal(unnamed + caption, BrinotiaProjectUtils.GetMobileGridRealByteCount(Grid(2, "Hall")));
    }

    [Fact]
    public void ElementNameAndDescriptionAreExtendedCellsKeepingTheirText()
    {
        var name = VectorElementMapper.GetNewNameRom();
        name.Value = Encoding.Unicode.GetBytes("Kitchen light");
        var description = VectorElementMapper.GetNewDescriptionRom();

        Assert.True(MemCellHelper.IsExtended(name.CellSize) && MemCellHelper.IsExtended(description.CellSize));
        Assert.Equal("Kitchen light", MemCellHelper.GetUnicodeCharacters(MemCellHelper.MemCellValueAsByteArray(name)));
        Assert.Equal(new[] { 66, 514 }, new[] { MemCellHelper.CalcMemCellSizeInBytes(name), MemCellHelper.CalcMemCellSizeInBytes(description) });
    }
}
