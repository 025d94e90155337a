using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using HEL;
using Utils.IO;
using Utils.Localisation;
using VelviBex.Model;
using VelviBex.ProjectManagement.Model;
using VelviBex.ProjectManagement.ViewModel;
using VelviBex.Properties;
using VelviBex.ViewModel;
using WELLERO.Model;
using Xunit;

public class StartupTests
{
    // The shipped lamp from the library folder beside the program, without its shape: a shape
    // needs PresentationCore, which Mono does not load.
    internal static ResourceDescriptor ShippedLamp()
    {
        XDocument lamp = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, LibraryDirectories.LibraryDirName, LibraryDirectories.VEDirName, "Lamp.xml"));
        lamp.Root.Element("VectorSubElements").RemoveNodes();
        lamp.Save(Path.Combine(Path.GetTempPath(), "startup-lamp.xml"));
        return new ResourceDescriptor("startup-lamp.xml", ResourceLookupType.FileSystem, Path.GetTempPath());
    }

    // App.OnStartup starts the phrase provider this way before anything reads a phrase.
    [Fact]
    public void StartedPhrasesFindANamedElementsCellsByName()
    {
        XmlStringProvider.InitializeForDefaultPhrases();
        VEProperties lamp = VEProperties.XmlDeserialize(ShippedLamp());

        Assert.Same(lamp.ROMCells[0], lamp.GetROMCell("Output"));
        Assert.Same(lamp.RAMCells[0], lamp.GetRAMCell("State"));
    }

    [Fact]
    public void ShippedLibraryElementIsListedInThePalette()
    {
        XmlStringProvider.InitializeForDefaultPhrases();
        VectorElementsManager.Initialize(new[] { ShippedLamp() });

        OneVEInPickerViewModel entry = new VEPickerViewModel().VEs.Values.SelectMany(group => group).Single();
        Assert.Equal(12, entry.VEProperties.Class);
        Assert.Equal(VEProtocol.Brinotia, entry.VEProperties.Protocol);
        Assert.Equal("Lamp", entry.VEProperties.VectorElementName.Phrase);
        Assert.True(entry.VEProperties.GetDefaultPreset().GetChangeFor("Bulb").IsVisible);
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
