/*
 * Covers three utilities. ResourceDescriptor chooses between a disk file and an assembly resource.
 * XmlLocalString looks up phrases by id and falls back to a default. LockableDefaultImplementation
 * times out when another thread holds its lock.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Utils.IO;
using Utils.Localisation;
using Utils.Threading;
using Xunit;

public class UtilsTests
{
    // "same.xml" lies on disk (text "disk") and in this assembly's .g resources under Res/ (text "res");
    // "diskonly.xml" lies on disk only. The disk folder is the current one, so AbsoluteFileOnly finds it too.
    [Theory]
    [InlineData("same.xml", ResourceLookupType.AbsoluteFileOnly, false, "disk")]
    [InlineData("same.xml", ResourceLookupType.RelativeFileOnly, false, "disk")]
    [InlineData("same.xml", ResourceLookupType.RelativeResourceOnly, true, "res")]
    [InlineData("same.xml", ResourceLookupType.RelativeResourceOrFile, true, "disk")]
    [InlineData("same.xml", ResourceLookupType.RelativeResourceOrFile, false, "res")]
    [InlineData("diskonly.xml", ResourceLookupType.RelativeResourceOrFile, false, "disk")]
    public void ResourceDescriptorOpensByLookupKind(string path, ResourceLookupType kind, bool filesFirst, string expected)
    {
        // The files go into the current directory, which the descriptor below takes as its file
        // root.
        File.WriteAllText("same.xml", "disk");
        File.WriteAllText("diskonly.xml", "disk");
        // filesFirst decides only for RelativeResourceOrFile: true gives the disk text and false
        // the resource text when both exist. For diskonly.xml the resource is absent, so the file
        // wins even with false. RelativeResourceOnly ignores the flag.
        var des = new ResourceDescriptor(path, kind, Directory.GetCurrentDirectory(), "Res", typeof(UtilsTests).Assembly, filesFirst);
        using (var reader = new StreamReader(des.GetStream()))
            Assert.Equal(expected, reader.ReadToEnd());
        // Assert.Throws accepts only the exact type Exception, so opening a cloned descriptor for
        // a path found in no source must throw exactly that type.
        Assert.Throws<Exception>(() => des.RootClone("missing.xml").GetStream());
    }

    [Fact]
    public void XmlLocalStringTakesPhraseByIdElseDefaultPhrase()
    {
        XmlStringProvider.Initialize(typeof(UtilsTests).Assembly, "Utils.Tests.Phrases", CultureInfo.InvariantCulture);
        Assert.Equal("Name of the element", new XmlLocalString { Id = "elementName", DefaultPhrase = "Name:" }.Phrase);
        // With no Id set, the string gets a generated six-character one. No phrase is stored under
        // that id, so Phrase falls back to DefaultPhrase.
        var fresh = new XmlLocalString { DefaultPhrase = "Description" };
        Assert.Equal(6, fresh.Id.Length);
        Assert.Equal("Description", fresh.Phrase);
    }

    [Fact]
    public void LockHeldElsewhereTimesOut()
    {
        var lockable = new LockableDefaultImplementation("RamQueryManager");
        var held = new ManualResetEventSlim();
        var release = new ManualResetEventSlim();
        // The holder keeps the lock until release is set, so the timed attempts below are sure to
        // find it held.
        var holder = new Thread(() => { lockable.Lock(); held.Set(); release.Wait(); lockable.Unlock(); });
        holder.Start();
        held.Wait();
        // Both failures carry LockTimeoutException. Lock's message names the context passed to it,
        // and AutoLock's names the lock given to the constructor.
        Assert.Contains("ctx-1", Assert.Throws<LockTimeoutException>(() => lockable.Lock(1, "ctx-1")).Message);
        Assert.Contains("RamQueryManager", Assert.Throws<LockTimeoutException>(() => lockable.AutoLock(1, "ctx-2")).Message);
        release.Set();
        holder.Join();
        // With the holder unlocked and joined, the same timeout of 1 is enough to gain the lock.
        using (lockable.AutoLock(1, "ctx-3")) { }
    }
}
