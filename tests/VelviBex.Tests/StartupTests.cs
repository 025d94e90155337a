using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using HEL;
using Utils.IO;
using Utils.Localisation;
using VelviBex.AddModule;
using VelviBex.Model;
using VelviBex.ProjectManagement.Model;
using VelviBex.ProjectManagement.ViewModel;
using VelviBex.Properties;
using VelviBex.ViewModel;
using WELLERO.Model;
using Xunit;

public class StartupTests
{
    // The shipped library as LibraryDirectories lists it for the main window's load, each element
    // without its shapes: a shape needs PresentationCore, which Mono does not load.
    internal static ResourceDescriptor[] ShippedLibrary()
    {
        string dir = Path.Combine(Path.GetTempPath(), "shipped-library");
        Directory.CreateDirectory(dir);
        return LibraryDirectories.VectorElementsFlatList.Select(d =>
        {
            string name = d.Path.Split('\\').Last();
            XDocument ve = XDocument.Load(Path.Combine(LibraryDirectories.LibraryVectorElementsDir, name));
            ve.Root.Element("VectorSubElements").RemoveNodes();
            ve.Save(Path.Combine(dir, name));
            return new ResourceDescriptor(name, ResourceLookupType.FileSystem, dir);
        }).ToArray();
    }

    // App.OnStartup starts the phrase provider this way before anything reads a phrase.
    [Fact]
    public void StartedPhrasesFindANamedElementsCellsByName()
    {
        XmlStringProvider.InitializeForDefaultPhrases();
        VectorElementsManager.Initialize(ShippedLibrary());
        VEProperties lamp = VectorElementsManager.GetDirectVEPropertiesReferenceForFileName("Lamp");

        Assert.Same(lamp.ROMCells[16], lamp.GetROMCell("Output"));
        Assert.Same(lamp.RAMCells[0], lamp.GetRAMCell("State"));
    }

    // The palette lists the lamp; the Protocols group takes one element of category All for each
    // protocol the board reports, and for LAN, which the add-module model appends.
    [Fact]
    public void ShippedLibraryFillsThePaletteAndTheProtocols()
    {
        XmlStringProvider.InitializeForDefaultPhrases();
        VectorElementsManager.Initialize(ShippedLibrary());
        var palette = new VEPickerViewModel();

        OneVEInPickerViewModel lamp = palette.VEs.Values.SelectMany(group => group).Single();
        Assert.Equal("Lamp", lamp.VEProperties.VectorElementName.Phrase);
        Assert.True(lamp.VEProperties.GetDefaultPreset().GetChangeFor("Bulb").IsVisible);
        var reported = new[] { 17, 22, 23, 0x15 }.Select(id => new ProtocolData { id = id }).ToList();
        Assert.Equal(new[] { VEProtocol.Brinotia, VEProtocol.ZWIR, VEProtocol.EnOcean, VEProtocol.LAN },
            OneVEInPickerViewModelFactory.GetProtocolsVEs(palette.AllProtocolsVEs, reported).Select(ve => ve.VEProperties.Protocol).ToArray());
    }

    // ManageProjects' "..." makes the model from the path; a second import of the same name gets its own draft.
    [Fact]
    public void ImportedProjectIsSavedToItsOwnDraft()
    {
        string work = Path.Combine(Path.GetTempPath(), "import-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(work, ProjectModel.DefaultPCBSolutionNameWithExtension));
        string file = Path.Combine(work, "00042_Flat.hcp");
        File.WriteAllText(file, "<project />");
        Settings.Default.WorkingDirectory = work;
        ProjectLoader loader = ProjectLoader.CreateInstance(null);
        try
        {
            ProjectModel[] imported = new ProjectModel[2];
            for (int i = 0; i < imported.Length; i++)
            {
                imported[i] = ProjectLoader.CreateProjectModelFromPath(file, true);
                imported[i].ImportPath = file;
                loader.ImportAsDraft(imported[i]);
            }

            Assert.Equal(Path.Combine(ProjectModel.DefaultPCBSolutionNameWithExtension, "Flat.hcp"), imported[0].Path);
            Assert.Equal(Path.Combine(ProjectModel.DefaultPCBSolutionNameWithExtension, "Flat-1.hcp"), imported[1].Path);
            Assert.True(imported[1].IsTemplate() && !imported[1].IsImported);
            Assert.Equal("<project />", File.ReadAllText(Path.Combine(work, imported[1].Path)));
        }
        finally
        {
            ProjectLoader.FinishInstance();
        }
    }
}
