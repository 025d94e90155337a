using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Utils.Localisation;
using VelviBex.IL;
using VelviBex.Model;
using VelviBex.ProjectManagement.Model;
using VelviBex.ProjectManagement.ViewModel;
using VelviBex.Properties;
using WELLERO.Helpers;
using WELLERO.Model;
using Xunit;

public class ProjectLifecycleTests
{
    // Every save puts the loaded project back through its own Copy; a board project keeps the
    // link that Run, Settings and Mobile preview read.
    [Fact]
    public void ProjectCopiedOntoItselfKeepsItsConnectionData()
    {
        var pm = new ProjectModel(new PcbConnectionData("192.0.2.7") { Name = "Home", MyHashedPassword = "hash" });

        pm.Copy(pm);

        Assert.Equal(new[] { "192.0.2.7", "Home", "hash" },
            new[] { pm.PcbModel.ConnectionData.IP, pm.PcbModel.ConnectionData.Name, pm.PcbModel.ConnectionData.MyHashedPassword });
    }

    // The working-folder window's "copy samples" puts the shipped sample among the drafts; the
    // project load finds its elements in the shipped library by class and protocol and sets their
    // cells by name.
    [Fact]
    public void ShippedSampleIsCopiedToTheDraftsAndFitsTheShippedLibrary()
    {
        string work = Path.Combine(Path.GetTempPath(), "samples-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(work);
        Settings.Default.WorkingDirectory = work;
        ProjectLoader loader = ProjectLoader.CreateInstance(null);
        try
        {
            loader.CreateDefaultPcbSolution(true);

            ProjectModel sample = loader.ProjectsOnDiskList().Single().ProjectsList.Single();
            XDocument file = XDocument.Load(Path.Combine(work, sample.Path));
            Assert.Equal("Sample", sample.Name);
            Assert.Equal(typeof(ProjectLoader).Assembly.GetName().Version, BrinotiaProjectXmlDeserializer.GetLibraryVersion(file));
            XmlStringProvider.InitializeForDefaultPhrases();
            VectorElementsManager.Initialize(StartupTests.ShippedLibrary());
            XElement element = file.Descendants("VectorElement").Single();
            XElement header = element.Element("StandardRomObjectProperties");
            VEProperties lamp = VectorElementsManager.GetVEPropertiesCloneForTypeNumber(new VectorElementsManager.Key(
                int.Parse(header.Element("Class").Value), MemCellHelper.ParseProtocol(header.Element("Protocol").Value)));
            foreach (XElement cell in element.Descendants("MemCell").Where(c => !c.Element("CellName").Value.StartsWith("element")))
                MemCellHelper.ParseMemCellValueFromString(cell.Element("CellValue").Value, lamp.GetROMCell(cell.Element("CellName").Value));
            Assert.Equal("Lamp", lamp.VectorElementName.Phrase);
        }
        finally
        {
            ProjectLoader.FinishInstance();
        }
    }
}
