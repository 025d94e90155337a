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

    [Fact]
    public void ProjectFileNameCarriesNumberAndNameBackAndForth()
    {
        var pm = new ProjectModel { Name = "Flat", No = "00042", FolderName = "Home" };
        Assert.Equal(Path.Combine("Home" + ProjectModel.SolutionExtenstion, "00042_Flat.hcp"), pm.Path);
        string fileName = Path.GetFileNameWithoutExtension(pm.Path);
        Assert.Equal("00042", ProjectModel.GetProjectNo(fileName));
        Assert.Equal("Flat", ProjectModel.GetFriendlyName(fileName));

        var draft = ProjectModel.DefaultPcbSolution;
        draft.Name = "12_Draft";
        Assert.True(draft.IsTemplate());
        Assert.Equal(Path.Combine(ProjectModel.DefaultPCBSolutionNameWithExtension, "12_Draft.hcp"), draft.Path);
        Assert.Equal("", ProjectModel.GetProjectNo("12_Draft"));
        Assert.Equal("12_Draft", ProjectModel.GetFriendlyName("12_Draft"));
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
