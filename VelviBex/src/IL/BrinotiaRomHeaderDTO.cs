/*
 * Holds a project header: version bytes taken from the executing assembly, owner and installer
 * contact details, location and time settings, six phone entries, notes and five two-byte setting
 * arrays. The constructor calls Clear to put the properties into a known default state.
 * CloneAsBrinotiaRomHeaderDTO builds a new instance through that constructor. It then copies
 * values over, so the copy gets its own byte arrays but shares the other reference-typed values.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using VelviBex.CommonData;

namespace VelviBex.IL
{
  public class BrinotiaRomHeaderDTO : ICloneable
  {
    public object Clone()
    {
      return CloneAsBrinotiaRomHeaderDTO();
    }

    /// <summary>
    ///   Clone
    /// </summary>
    public BrinotiaRomHeaderDTO CloneAsBrinotiaRomHeaderDTO()
    {
      // The object initializer runs the constructor, and so Clear, before these assignments. The
      // phone entries, Notes list, UTCZone and LibraryVersion are then assigned by reference, so
      // both headers share those objects.
      var header = new BrinotiaRomHeaderDTO
      {
        VersionMajor = VersionMajor,
        VersionMinor = VersionMinor,
        VersionBuild = VersionBuild,
        ProjectVersion = ProjectVersion,
        ProjectName = ProjectName,
        FirstName = FirstName,
        LastName = LastName,
        Email = Email,
        City = City,
        Country = Country,
        DayEndTime = DayEndTime,
        DayStartTime = DayStartTime,
        BrinotiaServerAddress = BrinotiaServerAddress,
        InstallerCompany = InstallerCompany,
        InstallerEmail = InstallerEmail,
        InstallerFirstName = InstallerFirstName,
        InstallerPhone = InstallerPhone,
        InstallerLastName = InstallerLastName,
        VersionRevision = VersionRevision,
        IsSummerTimeUsed = IsSummerTimeUsed,
        Latitude = Latitude,
        Longitude = Longitude,
        LengthUnit = LengthUnit,
        TemperatureUnit = TemperatureUnit,
        PostCode = PostCode,
        Street = Street,
        UpdateDate = UpdateDate,
        UTCZone = UTCZone,
        SecurityPhone = SecurityPhone,
        User1Phone = User1Phone,
        User2Phone = User2Phone,
        User3Phone = User3Phone,
        User4Phone = User4Phone,
        Notes = Notes,
                SystemId = SystemId != null ? new byte[SystemId.Length] : null,
                LibraryVersion = LibraryVersion
      };
                // SystemId was given a new array of the source length above, so only its contents
                // need copying; a null source stays null.
                if (SystemId != null)
                  Array.Copy(SystemId, header.SystemId, SystemId.Length);
                // These copy into the two-byte arrays Clear allocated for the new instance, so the
                // copy does not share these arrays with the source.
                Array.Copy(BaudRate, header.BaudRate, header.BaudRate.Length);
                Array.Copy(Parity, header.Parity, Parity.Length);
                Array.Copy(StopBits, header.StopBits, StopBits.Length);
                Array.Copy(Timeout, header.Timeout, Timeout.Length);
                Array.Copy(IntervalModbus, header.IntervalModbus, IntervalModbus.Length);
      return header;
    }

    public BrinotiaRomHeaderDTO()
    {
      Clear();
    }

    public void Clear()
    {
      // Convert.ToByte throws OverflowException for any version part outside 0 to 255.
      VersionMajor = Convert.ToByte(Assembly.GetExecutingAssembly().GetName().Version.Major);
      VersionMinor = Convert.ToByte(Assembly.GetExecutingAssembly().GetName().Version.Minor);
      VersionBuild = Convert.ToByte(Assembly.GetExecutingAssembly().GetName().Version.Build);
      ProjectVersion = 0;
      ProjectName = null;
      FirstName = null;
      LastName = null;
      Email = null;
      City = null;
      Street = null;
      Country = 0;
      PostCode = null;
      // Defaults to the machine's local time zone, so a cleared header depends on where it runs.
      UTCZone = TimeZoneInfo.Local;
      DayEndTime = new TimeSpan();
      DayStartTime = new TimeSpan();
      Longitude = 0.0f;
      Latitude = 0.0f;
      IsSummerTimeUsed = false;
      TemperatureUnit = TemperatureUnits.Celsius;
      LengthUnit = LengthUnits.Meters;
      BrinotiaServerAddress = null;
      InstallerFirstName = null;
      InstallerLastName = null;
      InstallerCompany = null;
      InstallerEmail = null;
      SystemId = null;
      // Each phone entry gets a fresh object rather than null, so these properties are non-null
      // after Clear.
      InstallerPhone = new BrinotiaUserDTO();
      SecurityPhone = new BrinotiaUserDTO();
      User1Phone = new BrinotiaUserDTO();
      User2Phone = new BrinotiaUserDTO();
      User3Phone = new BrinotiaUserDTO();
      User4Phone = new BrinotiaUserDTO();
      Notes = new List<BrinotiaNoteDTO>();
      UpdateDate = null;
      // Two bytes each; Clone copies into these arrays rather than replacing them.
      BaudRate = new byte[2];
      Parity = new byte[2];
      StopBits = new byte[2];
      Timeout = new byte[2];
      IntervalModbus = new byte[2];
    }

    public byte VersionMajor { get; set; }

    public byte VersionMinor { get; set; }

    public byte VersionBuild { get; set; }

    public int ProjectVersion { get; set; }

    public string ProjectName { get; set; }


    public string FirstName { get; set; }

    public string LastName { get; set; }

    public string Email { get; set; }

    public string Street { get; set; }

    public string PostCode { get; set; }

    public string City { get; set; }

    public int Country { get; set; }
    public BrinotiaUserDTO SecurityPhone { get; set; }
    public BrinotiaUserDTO User1Phone { get; set; }
    public BrinotiaUserDTO User2Phone { get; set; }
    public BrinotiaUserDTO User3Phone { get; set; }
    public BrinotiaUserDTO User4Phone { get; set; }
    public List<BrinotiaNoteDTO> Notes { get; set; }

    public float Longitude { get; set; }

    public float Latitude { get; set; }

    public TimeZoneInfo UTCZone { get; set; }

    public bool IsSummerTimeUsed { get; set; }

    public TemperatureUnits TemperatureUnit { get; set; }

    public LengthUnits LengthUnit { get; set; }

    public TimeSpan DayEndTime { get; set; }

    public TimeSpan DayStartTime { get; set; }

    public string BrinotiaServerAddress { get; set; }

    public string InstallerFirstName { get; set; }

    public string InstallerLastName { get; set; }

    public string InstallerCompany { get; set; }

        public BrinotiaUserDTO InstallerPhone { get; set; }


    public string InstallerEmail { get; set; }

    public byte[] SystemId { get; set; }

    public DateTime? UpdateDate { get; set; }
    
    /// <summary>
    /// Clear does not reset this, so calling Clear on a used instance keeps its previous value; a
    /// new instance starts at 0.
    /// </summary>
    public int VersionRevision { get; set; }

    /// <summary>
    /// Not reset by Clear, so it is null in a new instance until set.
    /// </summary>
    public Version LibraryVersion { get; set; }

    public byte[] BaudRate { get; set; }

    public byte[] Parity { get; set; }

    public byte[] StopBits { get; set; }

    public byte[] Timeout { get; set; }

    public byte[] IntervalModbus { get; set; }
  }
}
