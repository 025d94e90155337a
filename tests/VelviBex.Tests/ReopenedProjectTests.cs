using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Utils.Localisation;
using VelviBex.IL;
using WELLERO.Model;
using Xunit;

public class ReopenedProjectTests
{
    private const BindingFlags Own = BindingFlags.NonPublic | BindingFlags.Instance;

    // The ROM bytes flashing writes for an element's standard properties. The serializer's
    // constructor takes the correlations, whose class reaches WPF colours; this part uses neither.
    private static byte[] RomImage(StandardRomObjectPropertiesDTO properties)
    {
        var serializer = FormatterServices.GetUninitializedObject(typeof(BrinotiaProjectBinarySerializer));
        var rom = new MemoryVectorCellDescriptor[64];
        typeof(BrinotiaProjectBinarySerializer).GetProperty("RomVector", Own).SetValue(serializer, rom);
        typeof(BrinotiaProjectBinarySerializer).GetMethod("SerializeStandardRomObjectProperties", Own).Invoke(serializer, new object[] { properties, 0 });
        return rom.TakeWhile(cell => cell != null).Select(cell => cell.Value).ToArray();
    }

    // A vector element's file entry holds its connections, whose line colours are WPF's, so the
    // shipped Brinotia module's standard properties (protocol, class, ids, node id) are saved and reopened
    // through the project file's own writer and reader of that part.
    [Fact]
    public void SavedAndReopenedLibraryElementGivesTheSameRomImage()
    {
        XmlStringProvider.InitializeForDefaultPhrases();
        VEProperties module = StartupTests.ShippedLibrary().Select(VEProperties.XmlDeserialize).Single(ve => ve.Protocol == VEProtocol.Brinotia && ve.Class > 0);
        var placed = new StandardRomObjectPropertiesDTO { Protocol = module.Protocol, Class = module.Class, ObjectId = 5 };
        var saved = new XElement("VectorElement");
        typeof(BrinotiaProjectXmlSerializer).GetMethod("SerializeStandardRomHeader", Own).Invoke(new BrinotiaProjectXmlSerializer(), new object[] { placed, saved });
        var reopened = new StandardRomObjectPropertiesDTO();
        typeof(BrinotiaProjectXmlDeserializer).GetMethod("DeserializeStandardRomHeader", Own).Invoke(new BrinotiaProjectXmlDeserializer(), new object[] { XElement.Parse(saved.ToString()), reopened });

        Assert.Equal(RomImage(placed), RomImage(reopened));
    }
}
