/*
 * Tests server password hashing against fixed SHA-512 crypt strings and the project loader against
 * files in a temp working folder. The loader tests point Settings.Default.WorkingDirectory at that
 * folder, list it with ProjectsOnDiskList, then save through the loader and check what comes back
 * on disk or in a new listing.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using VelviBex.Controls.Trustee;
using VelviBex.ProjectManagement.Model;
using VelviBex.ProjectManagement.ViewModel;
using VelviBex.Properties;
using Xunit;

public class ProjectManagementTests
{
    [Theory]
    [InlineData("password", "$6$saltsalt", "$6$saltsalt$qFmFH.bQmmtXzyBY0s9v7Oicd2z4XSIecDzlB5KiA2/jctKu9YterLp8wwnSq.qc.eoxqOmSuNp2xS0ktL3nh/")]
    [InlineData("Hello world!", "$6$rounds=10000$saltstringsaltstring", "$6$rounds=10000$saltstringsaltst$OW1/O6BYHV6BcXZu8QVeXbDWra3Oeqh0sbHbbMCVNSnCM/UrjmM0Dp8vOuZeHBy/YTBmSK6H9qs/y3RnOaw5v.")]
    public void ServerPasswordIsEncryptedAsGlibcSha512Crypt(string password, string salt, string expected)
    {
        Assert.Equal(expected, Trustee.Instance.Encrypt(password, salt));
    }

    [Fact]
    public void StoredPasswordVerifiesWithItsOwnSalt()
    {
        // Without a salt argument Encrypt picks its own; the pattern requires the $6$ prefix, a
        // 16-character salt and an 86-character hash in the crypt alphabet.
        string stored = Trustee.Instance.Encrypt("secret");
        Assert.Matches(@"^\$6\$[./0-9A-Za-z]{16}\$[./0-9A-Za-z]{86}$", stored);
        // Passing the whole stored string as the salt reproduces it exactly, while a change of one
        // letter's case gives a different result.
        Assert.Equal(stored, CryptUtils.Crypt("secret", stored));
        Assert.NotEqual(stored, CryptUtils.Crypt("Secret", stored));
    }

    // The working folder holds one server folder with one project file; the loader finds it as
    // the project window lists it and a save writes that same file.
    [Theory]
    [InlineData("Home.pcbsolution", "00042_Flat.hcp", "Flat", "00042")]
    [InlineData("Drafts.pcbsolution", "12_Draft.hcp", "12_Draft", "")]
    public void ProjectFoundOnDiskIsSavedBackToTheSameFile(string folder, string file, string name, string no)
    {
        string working = Path.Combine(Path.GetTempPath(), "velvibex-" + name);
        string path = Path.Combine(working, folder, file);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, "<Project />");
        // Settings.Default is shared state, so each test points it at its own folder before
        // creating the loader.
        Settings.Default.WorkingDirectory = working;
        ProjectLoader loader = ProjectLoader.CreateInstance(null);

        // Single on both levels fails unless exactly one server folder holding exactly one project
        // is found.
        ProjectModel pm = loader.ProjectsOnDiskList().Single().ProjectsList.Single();
        loader.SaveProjectFromXml(pm, new XDocument(new XElement("Saved")));

        // In these cases "00042_Flat" splits into number and name, while "12_Draft" stays whole
        // with an empty number.
        Assert.Equal(name, pm.Name);
        Assert.Equal(no, pm.No);
        // Only the original file may exist afterwards, so the save must overwrite it rather than
        // add a file.
        Assert.Equal(new[] { path }, Directory.GetFiles(working, "*", SearchOption.AllDirectories));
        Assert.Equal("Saved", XDocument.Load(path).Root.Name);
    }

    // The board a server project was saved with comes back when the projects on disk are listed.
    [Fact]
    public void ServerProjectIsListedAgainWithItsBoard()
    {
        string working = Path.Combine(Path.GetTempPath(), "velvibex-board");
        string path = Path.Combine(working, "Home.pcbsolution", "00042_Flat.hcp");
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, "<Project />");
        Settings.Default.WorkingDirectory = working;
        ProjectLoader loader = ProjectLoader.CreateInstance(null);
        try
        {
            ProjectModel pm = loader.ProjectsOnDiskList().Single().ProjectsList.Single();
            pm.PcbModel.ConnectionData = new PcbConnectionData("board.local") { Name = "Home" };
            loader.SaveStatusBin(pm);

            // A fresh listing must read the address back from what SaveStatusBin wrote.
            Assert.Equal("board.local", loader.ProjectsOnDiskList().Single().ProjectsList.Single().PcbModel.ConnectionData.IP);
        }
        finally
        {
            ProjectLoader.FinishInstance();
        }
    }

    [Theory]
    [InlineData("00003", "00003", ProjectModel.EVersion.same)]
    [InlineData("00003", "00004", ProjectModel.EVersion.different)]
    [InlineData("", "00004", ProjectModel.EVersion.thisZero)]
    [InlineData("00000", "00000", ProjectModel.EVersion.otherZero)]
    public void LocalAndServerProjectNumbersAreCompared(string local, string server, ProjectModel.EVersion expected)
    {
        // Both "00000" gives otherZero, not same.
        Assert.Equal(expected, new ProjectModel { No = local }.CompareVersion(new ProjectModel { No = server }));
    }
}
