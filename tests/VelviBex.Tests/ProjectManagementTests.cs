using System.IO;
using VelviBex.Controls.Trustee;
using VelviBex.ProjectManagement.Model;
using VelviBex.ProjectManagement.ViewModel;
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
        string stored = Trustee.Instance.Encrypt("secret");
        Assert.Matches(@"^\$6\$[./0-9A-Za-z]{16}\$[./0-9A-Za-z]{86}$", stored);
        Assert.Equal(stored, CryptUtils.Crypt("secret", stored));
        Assert.NotEqual(stored, CryptUtils.Crypt("Secret", stored));
    }

    [Theory]
    [InlineData("Home.pcbsolution", "00042_Flat.hcp", "Flat", "00042", false)]
    [InlineData("Drafts.pcbsolution", "12_Draft.hcp", "12_Draft", "", true)]
    public void ProjectFoundOnDiskIsSavedBackToTheSameFile(string folder, string file, string name, string no, bool draft)
    {
        string path = Path.Combine(Path.GetTempPath(), folder, file);
        ProjectModel pm = ProjectLoader.CreateProjectModelFromPath(path, false);
        Assert.Equal(name, pm.Name);
        Assert.Equal(no, pm.No);
        Assert.Equal(draft, pm.IsTemplate());
        Assert.Equal(Path.Combine(folder, file), pm.Path);
    }

    [Theory]
    [InlineData("00003", "00003", ProjectModel.EVersion.same)]
    [InlineData("00003", "00004", ProjectModel.EVersion.different)]
    [InlineData("", "00004", ProjectModel.EVersion.thisZero)]
    [InlineData("00003", "00000", ProjectModel.EVersion.otherZero)]
    [InlineData("00000", "00000", ProjectModel.EVersion.otherZero)]
    public void LocalAndServerProjectNumbersAreCompared(string local, string server, ProjectModel.EVersion expected)
    {
        Assert.Equal(expected, new ProjectModel { No = local }.CompareVersion(new ProjectModel { No = server }));
    }
}
