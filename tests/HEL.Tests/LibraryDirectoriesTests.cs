/*
 * Checks that LibraryDirectories builds its paths from the configured root and catalogues vector
 * element files. The files appear in two ways: as bags, one per folder, each holding the
 * descriptors of its files, and as one flat list of them all.
 */
using System.IO;
using System.Linq;
using HEL;
using Xunit;

public class LibraryDirectoriesTests
{
    // App.config sets LibraryRootDirectory to "HelRoot"; the library lives in its "Library" folder.
    [Fact]
    public void CatalogueListsLibraryFilesUnderConfiguredRoot()
    {
        Assert.Equal(Path.Combine("HelRoot", "Library", "VectorElements"), LibraryDirectories.LibraryVectorElementsDir);
        // The directories must exist before the files below are written. Lamps is a second folder
        // one level under VectorElements.
        LibraryDirectories.EnsureDirectoriesExist();
        Directory.CreateDirectory(Path.Combine(LibraryDirectories.LibraryVectorElementsDir, "Lamps"));
        File.WriteAllText(Path.Combine(LibraryDirectories.LibraryVectorElementsDir, "Switch.xml"), "<x/>");
        File.WriteAllText(Path.Combine(LibraryDirectories.LibraryVectorElementsDir, "Lamps", "Lamp.xml"), "<x/>");
        // notes.txt appears in neither list, so only the .xml files are catalogued.
        File.WriteAllText(Path.Combine(LibraryDirectories.LibraryVectorElementsDir, "Lamps", "notes.txt"), "");

        var bags = LibraryDirectories.VectorElementsSubDirs;
        // The files lying directly in VectorElements form a bag whose name is the empty string,
        // beside the bag for Lamps.
        Assert.Equal(new[] { "", "Lamps" }, bags.Select(b => b.Name).OrderBy(n => n));
        var lamps = bags.Single(b => b.Name == "Lamps").ResourceDescriptors.Single();
        // Descriptor paths run from the Library folder, not from the root, and use backslashes.
        Assert.Equal(@"VectorElements\Lamps\Lamp.xml", lamps.Path);
        Assert.Same(bags.Single(b => b.Name == "Lamps"), lamps.Bag);
        var flat = LibraryDirectories.VectorElementsFlatList;
        Assert.Equal(new[] { @"VectorElements\Lamps\Lamp.xml", @"VectorElements\Switch.xml" }, flat.Select(d => d.Path).OrderBy(p => p));
        // Descriptors taken from the flat list belong to no bag, unlike those reached through a
        // bag.
        Assert.All(flat, d => Assert.Null(d.Bag));
    }
}
