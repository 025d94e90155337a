/*
 * Unit checks of core model rules with no board link. They cover RAM-cell mapping, the object id
 * generator's errors, StringCipher round trips, ROM header cloning and validation, and RAM header
 * write and read.
 */
using System.Linq;
using System.Security.Cryptography;
using VelviBex.IL;
using VelviBex.Model;
using VelviBex.Model.ObjectIdGenerators;
using WELLERO.Model;
using Xunit;

public class CoreTests
{
    /// <summary>
    /// Object 5 starts at 1024 and object 7 at 1032. So 1035 maps to object 7 at offset 3, while
    /// 1024 and 1028 map to object 5 at offsets 0 and 4, each measured from the start of the object
    /// that holds it.
    /// </summary>
    [Theory]
    [InlineData(1035, 7, 3)]
    [InlineData(1024, 5, 0)]
    [InlineData(1028, 5, 4)]
    public void RamAddressMapsToOwningObjectAndOffset(int ramIndex, int objectId, int offset)
    {
        // All other objects' start entries stay zero.
        var ramIndexTable = new int[2048];
        ramIndexTable[5] = 1024;
        ramIndexTable[7] = 1032;
        var mapping = BrinotiaProjectUtils.CalcRamCellMapping(ramIndex, ramIndexTable);
        Assert.Equal(new[] { objectId, offset }, new[] { mapping.TargetObjectId, mapping.RamCellOffset });
    }

    [Fact]
    public void GeneratorRefusesTakenUnusedAndExhaustedIds()
    {
        var generator = new NoRomObjectIdGenerator();
        // A second reservation of 2049 throws, and returning 2050, which was never given out,
        // throws too. Draining the pool then makes the next request throw with the generator's
        // name.
        generator.RequestReservationForId(2049);
        Assert.Throws<IdNotAvailableException>(() => generator.RequestReservationForId(2049));
        Assert.Throws<IdNotUsedException>(() => generator.RequestReturnIdToAvailablePool(2050));
        while (generator.AvailableFreeIdsCount > 0) generator.GiveNextAvailableId();
        Assert.Equal("NoRomObjectIdGenerator", Assert.Throws<NoFreeIdException>(() => generator.GiveNextAvailableId()).GeneratorName);
    }

    [Fact]
    public void SecurityTextDecryptsOnlyWithItsKey()
    {
        // The key is 256 random bits in Base64. Decrypting with a changed key must throw
        // CryptographicException or a subclass, not return garbled text.
        string key = System.Convert.ToBase64String(StringCipher.Generate256BitsOfRandomEntropy());
        string cipher = StringCipher.Encrypt("{\"Users\":[\"admin\"]}", key);
        Assert.Equal("{\"Users\":[\"admin\"]}", StringCipher.Decrypt(cipher, key));
        Assert.ThrowsAny<CryptographicException>(() => StringCipher.Decrypt(cipher, key + "x"));
    }

    [Fact]
    public void HeaderCloneIsEditedApartAndChecksCoordinates()
    {
        var header = new HomeDrawingRomHeader(null);
        header.SecurityPhone.Number = "123";
        header.InstallerPhone.Number = "789";
        Assert.Equal("789", header.CloneAsBrinotiaRomHeaderDTO().InstallerPhone.Number);
        // Editing the clone's phone must leave the original's number alone; latitude 91 lies
        // outside -90 to 90, so only the clone is invalid.
        var clone = header.CloneAsHomeDrawingRomHeader();
        clone.SecurityPhone.Number = "456";
        clone.Latitude = 91;
        Assert.Equal("123", header.SecurityPhone.Number);
        Assert.True(header.IsValid);
        Assert.False(clone.IsValid);
    }

    [Fact]
    public void RamHeaderReadsBackWhatItWrites()
    {
        var header = new HomeDrawingRamHeader { Year = 2025, Month = 6, Day = 30, Hour = 23, Minute = 59, Second = 1, BatteryStatus = 2, BatteryLevel = 80 };
        // Unwritten cells stay null and are read back as zero bytes.
        var ram = new MemoryVectorCellDescriptor[1024];
        header.FillRam(ram, 0);
        var read = new HomeDrawingRamHeader();
        read.ReadFromRam(ram.Select(c => c == null ? (byte)0 : c.Value).ToArray());
        Assert.Equal(new[] { 2025, 6, 30, 23, 59, 1, 2, 80 },
            new[] { read.Year, read.Month, read.Day, read.Hour, read.Minute, read.Second, read.BatteryStatus, read.BatteryLevel });
    }
}
