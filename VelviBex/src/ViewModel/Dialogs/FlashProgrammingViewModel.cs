/*
 * Prepares and writes a project's flash image. PrepareData fetches flash info and sets the
 * memory-mode flags from the firmware version. It then maps the home drawing to a project DTO,
 * loads that DTO into the remote control view, and builds four tables plus the LZMA-compressed XML
 * of the project into fields. The Write methods send each array to its flash file in packs from
 * the shared ArrayPartitioner, and CalcPartitionsCount totals those packs, so both need a
 * successful PrepareData first. Security and cloud JSON are built separately and log their own
 * errors instead of throwing.
 */
#define DEBUG
using System;
using System.Linq;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using VelviBex.ProjectManagement.Model;
using Newtonsoft.Json;
using log4net;
using SevenZip.Compression.LZMA;
using VelviBex.Model;
using VelviBex.Model.ILMappers;
using VelviBex.Model.BrinotiaFileSystem;
using VelviBex.ProjectManagement.Model;
using VelviBex.UsersManagement.Model;
using VelviBex.Utils;
using WELLERO.Model;
using VelviBex.IL;

namespace VelviBex.ViewModel.Dialogs
{
  public class FlashProgrammingViewModel : FlashOperationsBaseViewModel
  {        
    /// <summary>
    /// The five arrays below are set by PrepareData and read by the Write methods and
    /// CalcPartitionsCount; until PrepareData succeeds they are null.
    /// </summary>
    private byte[] RomVector;
    private byte[] RomIndexTable;
    private byte[] RamIndexTable;
    private byte[] RamVectorMaskTable;
    private byte[] CompressedIL;
    private readonly BrinotiaFileSystem BrinotiaFileSystemForRomIndexTable;
    private readonly BrinotiaFileSystem BrinotiaFileSystemForRamIndexTable;
    private readonly BrinotiaFileSystem BrinotiaFileSystemForRomVector;
    private readonly BrinotiaFileSystem BrinotiaFileSystemForRamVectorMaskTable;

    /// <summary>
    /// UTF-8 JSON of the security model, built by PrepareSecurity; it keeps its last value when pm
    /// is null or serialization throws, and WriteSecurity writes whatever it holds.
    /// </summary>
    byte[] _securityJson;
    
    BrinotiaProjectDTO brinotiaProjectIL;

    /// <summary>
    /// UTF-8 JSON built by PrepareCloud from the cloud file read back from flash; WriteCloud writes
    /// it only when it is not null.
    /// </summary>
    byte[] _cloudJson;

    private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    public FlashProgrammingViewModel(ApplicationMainViewModel amvm) : base(amvm)
    {
      // Each table goes to its own flash file, named by the string given to its BrinotiaFileSystem.
      BrinotiaFileSystemForRomIndexTable = new BrinotiaFileSystem("roib");
      BrinotiaFileSystemForRamIndexTable = new BrinotiaFileSystem("raib");
      BrinotiaFileSystemForRomVector     = new BrinotiaFileSystem("romb");
      BrinotiaFileSystemForRamVectorMaskTable = new BrinotiaFileSystem("mskb");            
    }

    public bool HasCachedUserSettings
    {
      get { return ApplicationMainViewModel.RemoteControlViewModel.HasCachedUserSettings; }
    }


    /// <summary>
    /// Dumps a byte table as hex text and as raw bytes to the user's documents folder. Separators
    /// alternate comma then semicolon, pairing entries: {0x01, 0x02, 0x03} gives "01,02;03,". An
    /// empty table writes an empty .txt file and an empty .bin file.
    /// </summary>
    public static void StoreToFile(byte[] table, string tableName)
    {		
      string text = null;
      bool first = false;
      foreach (byte entry in table)
      {
        if (!first)
        {
          text += String.Format("{0:X2},", entry);
        }
        else
        {
          text += String.Format("{0:X2};", entry);
        }
        first = !first;
      }
      
      string documentsFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
      StringBuilder sb = new StringBuilder(text);
      using (StreamWriter sw = new StreamWriter(documentsFolder + "\\" + tableName + ".txt"))
        sw.Write(sb.ToString());

      // Opening with OpenOrCreate first makes sure the file exists, since FileMode.Truncate throws
      // when it does not; the second open then empties any older, longer content before the bytes
      // are written.
      System.IO.FileStream file = new System.IO.FileStream(documentsFolder + "\\" + tableName + ".bin", System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite);
      file.Close();
      file = new System.IO.FileStream(documentsFolder + "\\" + tableName + ".bin", System.IO.FileMode.Truncate, System.IO.FileAccess.ReadWrite);
      for (int i = 0; i < table.Length; i++)
        file.WriteByte(table[i]);
  
      file.Flush();
      file.Close();
    }

    /// <summary>
    /// Text-only variant for int tables with the same comma/semicolon pairing; X2 is a minimum
    /// width, so 0x1234 prints as 1234 and 5 as 05.
    /// </summary>
    public static void StoreToFile(int[] table, string tableName)
    {
      StringBuilder sb = new StringBuilder();
      bool first = false;
      foreach (int entry in table)
      {
        if (!first)
          sb.AppendFormat("{0:X2},", entry);
        else
          sb.AppendFormat("{0:X2};", entry);
				first = !first;
      }
      string documentsFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
      using (StreamWriter sw = new StreamWriter(documentsFolder + "\\" + tableName + ".txt"))
        sw.Write(sb.ToString());
    }

    /// <summary>
    /// Runs the full preparation with no progress callback and no project model, so PrepareSecurity
    /// leaves _securityJson unchanged.
    /// </summary>
    public void PrepareData(System.Action<bool> nextAction)
    {
      PrepareData(null, null, nextAction);
    }

    /// <summary>
    /// Maps the project view's drawing to a DTO, then runs ROM and afterwards RAM vector generation
    /// on the project view's correlations, with an empty dynamic ROM list.
    /// </summary>
    public void CheckRamRomSize()
    {
      CorrelationsManager correlationsManager = ApplicationMainViewModel.ProjectViewModel.HomeDrawingViewModel.Correlations;
      BrinotiaProjectDTO brinotiaProjectIL = BrinotiaProjectMapper.HomeDrawingToBrinotiaProjectDTO(
          ApplicationMainViewModel.ProjectViewModel.HomeDrawingViewModel.HomeDrawing,
          ApplicationMainViewModel.ProjectViewModel.HomeDrawingViewModel.Correlations);


      correlationsManager.GenerateROMVector(brinotiaProjectIL);
      MemoryVectorCellDescriptor[] descriptors = correlationsManager.GenerateRAMVector(new List<DynamicRomEntry>());
    }

    /// <summary>
    /// The work happens inside the GetFlashInfo callback. nextAction gets false if flash info could
    /// not be read, and true once every table and the compressed project are in place. Callers must
    /// wait for nextAction(true) before any Write method or CalcPartitionsCount.
    /// </summary>
    public void PrepareData(System.Action<double> PrepareProcessProgress, ProjectModel pm, System.Action<bool> nextAction)
    {
      GetFlashInfo(p =>
      {
        if (!p)
        {
          nextAction(false);
          return;
        }

        // Set flag here, based on the firmware version of the server.
        if (FlashInfo.FirmwareMajorVersion == 2 && FlashInfo.FirmwareMinorVersion >= 4)
        {
          Consts.UseDMAforAll = true;
          Consts.UseDynamicMemory = true;
          Consts.CompatibilityMode = false;
        }
        else
        {
          Consts.UseDynamicMemory = false;
          Consts.UseDMAforAll = false;
          Consts.CompatibilityMode = true;

          // Minor and build numbers are copied into Consts only in compatibility mode.
          Consts.VersionMinor = FlashInfo.FirmwareMinorVersion;
          Consts.VersionBuild = FlashInfo.FirmwareBuildVersion;
        }

        UserSettingsDTO us = ApplicationMainViewModel.GetUserSettingsDTO();		// Get user settings.
        // Cleared before PrepareBrinotiaDTO loads the new project into the remote control view.
        ApplicationMainViewModel.RemoteControlViewModel.Clear();        // Clear other stuff at RemoteControlViewModel!

        PrepareSecurity(pm);
        // PrepareBrinotiaDTO loads the project into the remote control view, which fills the
        // correlations read on the next line. It must run before the RAM tables and the ROM vector
        // are built.
        brinotiaProjectIL = PrepareBrinotiaDTO(PrepareProcessProgress);
        CorrelationsManager correlationsManager = ApplicationMainViewModel.RemoteControlViewModel.HomeDrawingViewModel.Correlations;

        // Index tables become 16-bit little-endian pairs without padding, while the ROM vector and
        // mask table are zero-padded to whole packs.
        RomIndexTable = GetRomIndexTable(brinotiaProjectIL);
        RamIndexTable = GetRamIndexTable(correlationsManager);
        RomVector = GetRomVector(correlationsManager, brinotiaProjectIL);
        RamVectorMaskTable = GetRamVectorMaskTable(correlationsManager);
        // CompressIL also stores the user settings on brinotiaProjectIL, so the DTO field carries
        // them afterwards.
        CompressedIL = CompressIL(us, brinotiaProjectIL);

        // Prepare security data for /test
        PrepareSecurity(pm);

        nextAction(true);
      });
    }

    /// <summary>
    /// Acts only when pm is given. With an open PCB connection, the first security user's password
    /// is replaced by the project's stored hash before the whole security model is serialized.
    /// Users[0] must exist; any exception is logged and _securityJson keeps its previous value.
    /// </summary>
    private void PrepareSecurity(ProjectModel pm)
    {
      try {
        if (pm != null)
        {
          if (ConToPcb.Singleton.IsOpened)
          {
            string md5password = pm.PcbModel.ConnectionData.MyHashedPassword;
            ApplicationMainViewModel.ProjectViewModel.HomeDrawingViewModel.Security.Users[0].Password = md5password;
          }
          _securityJson = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(ApplicationMainViewModel.ProjectViewModel.HomeDrawingViewModel.Security));
        }
      }
      catch (Exception e)
      {
        App.AppFlowLog.Error("Error preparing security", e);
      }
    }

    /// <summary>
    /// Merges the flash copy of the cloud users with the model: each incoming entry takes
    /// unpairedByHc from the first model entry with the same login, and entries without a match
    /// keep their own value. The model is then replaced by only the entries with unpairedByHc == 0,
    /// while _cloudJson gets every incoming entry, paired or not. Model entries whose login is
    /// absent from the incoming list are dropped.
    /// </summary>
    private void PrepareCloud(Cloud cloud)
    {
      try {
        // Go over all cloud entries and update "unpairedByHc" property to the new one
        foreach (CloudEntry cloudEntry in cloud.users)
        {
          // login.Equals is an ordinal, case-sensitive comparison; a model entry with a null login
          // throws here, and the catch below logs it.
          var cloudEntryFromModel = from u in ApplicationMainViewModel.ProjectViewModel.HomeDrawingViewModel.Cloud.users where u.login.Equals(cloudEntry.login) select u;
          if (cloudEntryFromModel.Any())
          {
            CloudEntry cloudEntryFromModelFirst = cloudEntryFromModel.First();
            cloudEntry.unpairedByHc = cloudEntryFromModelFirst.unpairedByHc;
          }
        }

        // Copy all the users with unpairedByHc == 0, so they will be written to the cloud file
        Cloud cloudToModel = new Cloud();
        cloudToModel.users = (from u in cloud.users where u.unpairedByHc == 0 select u).ToList();
        ApplicationMainViewModel.ProjectViewModel.HomeDrawingViewModel.Cloud = cloudToModel;

        string returningJson = JsonConvert.SerializeObject(cloud);
        Debug.WriteLine(String.Format("Returning JSON: {0}", returningJson)); // to check Debug Output
        _cloudJson = Encoding.UTF8.GetBytes(returningJson);
      }
      catch (Exception e)
      {
        App.AppFlowLog.Error("Error preparing security", e);
      }
    }

    /// <summary>
    /// Maps the project view's drawing and correlations to a DTO and loads it into the remote
    /// control view, reporting progress through PrepareProcessProgress; the returned DTO is the one
    /// the tables and the compressed project are built from.
    /// </summary>
    private BrinotiaProjectDTO PrepareBrinotiaDTO(
        System.Action<double> PrepareProcessProgress)
    {
      BrinotiaProjectDTO brinotiaProjectDTO = BrinotiaProjectMapper.HomeDrawingToBrinotiaProjectDTO(
          ApplicationMainViewModel.ProjectViewModel.HomeDrawingViewModel.HomeDrawing,
          ApplicationMainViewModel.ProjectViewModel.HomeDrawingViewModel.Correlations);

      // Here we transfer the project to the remote control view. Do this after the IL has been prepared.
      ApplicationMainViewModel.RemoteControlViewModel.HomeDrawingViewModel.LoadBrinotiaProject(brinotiaProjectDTO, true, PrepareProcessProgress);

      return brinotiaProjectDTO;
    }

    /// <summary>
    /// Each table Write method sends its prepared array through its own file system with
    /// ArrayPartitioner, passing progressCallback through; the array must come from a successful
    /// PrepareData.
    /// </summary>
    public void WriteRomIndexTable(System.Action<int> progressCallback)
    {
      BrinotiaFileSystemForRomIndexTable.Write(RomIndexTable, ArrayPartitioner, progressCallback);
    }

    public void WriteRamIndexTable(System.Action<int> progressCallback)
    {
      BrinotiaFileSystemForRamIndexTable.Write(RamIndexTable, ArrayPartitioner, progressCallback);
    }

    public void WriteRomVector(System.Action<int> progressCallback)
    {
      BrinotiaFileSystemForRomVector.Write(RomVector, ArrayPartitioner, progressCallback);
    }

    public void WriteRamVectorMaskTable(System.Action<int> progressCallback)
    {
      BrinotiaFileSystemForRamVectorMaskTable.Write(RamVectorMaskTable, ArrayPartitioner, progressCallback);
    }

    /// <summary>
    /// Rebuilds the security JSON when pm is given, otherwise writes the JSON from the last
    /// preparation. Exceptions are logged and not rethrown, so the caller sees no failure.
    /// </summary>
    public void WriteSecurity(System.Action<int> progressCallback, ProjectModel pm)
    {
      try {
        if (pm != null)
          PrepareSecurity(pm);
        BrinotiaFileSystemForSecurityFile.Write(_securityJson, ArrayPartitioner, progressCallback);
      }
      catch (Exception e)
      {
        App.AppFlowLog.Error("Error writing security.", e);
      }
    }

    public void WriteCloud(System.Action<int> progressCallback, ProjectModel pm)
    {
      try {
        // Reads the cloud file back from flash, merges it and writes it again; a null or empty
        // read skips both steps, and nothing is written if PrepareCloud failed before any JSON was
        // built.
        var t = new Task<bool>(() =>
        {
          bool anError = false;
          byte[] readCloudFile = ReadCloud(progressCallback);
          if (readCloudFile != null && readCloudFile.Length > 0)
          {
            Cloud cloud = JsonConvert.DeserializeObject<Cloud>(Encoding.UTF8.GetString(readCloudFile));

            PrepareCloud(cloud);
            if (_cloudJson != null)
              BrinotiaFileSystemForCloudFile.Write(_cloudJson, ArrayPartitioner, progressCallback);
          }

          anError = true;
          while (!anError)
          {
            Thread.Sleep(50);
          }
          return true;
        });

        // Start then Wait blocks the caller until the read-merge-write finishes; an exception
        // inside the task surfaces from Wait as an AggregateException and reaches the catch below.
        t.Start();
        t.Wait();
      }
      catch (Exception e)
      {
        App.AppFlowLog.Error("Error writing cloud.", e);
      }
    }

    public void WriteProject(System.Action<int> progressCallback)
    {
      // The check is >=, so a compressed project exactly as large as FileSystemCapacity is
      // rejected too; the message ends with the byte length.
      if (CompressedIL.Length >= FlashInfo.FileSystemCapacity)
        throw new Exception(
          FlashProgrammingViewModel_Res.ExceptionMessage_FileSystemCapacityTooSmallForCurrentProjectSize + CompressedIL.Length);

      BrinotiaFileSystemForILFile.Write(CompressedIL, ArrayPartitioner, progressCallback);
    }

    public void SendFlashProgrammingStart()
    {
      ConToPcb.Singleton.SendFlashProgrammingStart();
    }

    public void SendFlashProgrammingEnd()
    {
      ConToPcb.Singleton.SendFlashProgrammingEnd();
    }

    /// <summary>
    /// Total packs for the four tables and the compressed project, each counted by
    /// ArrayPartitioner; this throws a NullReferenceException if PrepareData has not filled all
    /// five arrays.
    /// </summary>
    public override int CalcPartitionsCount()
    {
      int ramIndexTablePacksCnt = ArrayPartitioner.CalcPartitionCount(RamIndexTable.Length);
      int romIndexTablePacksCnt = ArrayPartitioner.CalcPartitionCount(RomIndexTable.Length);
      int romVectorPacksCnt = ArrayPartitioner.CalcPartitionCount(RomVector.Length);
      int ramVectorMaskTablePacksCnt = ArrayPartitioner.CalcPartitionCount(RamVectorMaskTable.Length);
      int ilCnt = ArrayPartitioner.CalcPartitionCount(CompressedIL.Length);

      return ramIndexTablePacksCnt +
             romIndexTablePacksCnt +
             romVectorPacksCnt +
             ramVectorMaskTablePacksCnt +
             ilCnt;
    }

    //Synchronize infrastructure for RAM Querying
    public void SynchronizeRomVectorToRemoteControl()
    {
      // Ungrays and enables the remote control view and marks it as following a project run, then
      // runs its user-view command with no parameter.
      ApplicationMainViewModel.RemoteControlViewModel.IsRemoteControlGrayed = false;
      ApplicationMainViewModel.RemoteControlViewModel.IsRemoteControlEnabled = true;
      ApplicationMainViewModel.RemoteControlViewModel.AfterRunProject = true;
      ApplicationMainViewModel.RemoteControlViewModel.HomeDrawingViewModel.ViewUserCommand.Execute(null);
    }

    public void RestoreCachedUserSettings()
    {
      ApplicationMainViewModel.RemoteControlViewModel.RestoreCachedUserSettings();
    }

    public void StartRamQuerying()
    {
      ApplicationMainViewModel.RemoteControlViewModel.StartRamQuerying();
    }

    // Private methods
    private byte[] GetRomVector(CorrelationsManager correlations, BrinotiaProjectDTO brinotiaProjectIL)
    {          
      byte[] romVector = correlations.GenerateRomVectorAsBytes(brinotiaProjectIL);
      return GetTableResizedToMultiplyOfPackSize(romVector);
    }

    private byte[] GetRamVectorMaskTable(CorrelationsManager correlations)
    {
      byte[] mask = correlations.GenerateRamVectorQuickQueryMask();
      return GetTableResizedToMultiplyOfPackSize(mask);
    }

    /// <summary>
    /// Pads a table with zeros to a whole number of packs: its length becomes CalcPartitionCount
    /// times the pack size. For example, if 100 bytes give 2 packs of 64, the result has 128 bytes,
    /// the last 28 of them zero. New arrays start zeroed, so only the raw bytes are copied.
    /// </summary>
    private byte[] GetTableResizedToMultiplyOfPackSize(byte[] rawTable)
    {
      int tableLenOld = rawTable.Length;
      int packCount = ArrayPartitioner.CalcPartitionCount(tableLenOld);			
      int newTableLength = packCount * ArrayPartitioner.CalcPartitonSize();
      byte[] newRomTable = new byte[newTableLength];
      for (int i = 0; i < rawTable.Length; i++)
        newRomTable[i] = rawTable[i];
      return newRomTable;
    }

    private byte[] GetRomIndexTable(BrinotiaProjectDTO brinotiaProjectIL)
    {
      var indexTable = BrinotiaProjectUtils.GenerateROMIndexTable(brinotiaProjectIL);

      return IntTableToByteTable(indexTable);
    }

    private byte[] GetRamIndexTable(CorrelationsManager correlations)
    {
      int[] ramIndexTable = correlations.GenerateRAMIndexTable();
      return IntTableToByteTable(ramIndexTable);
    }

    /// <summary>
    /// Packs each int into two bytes, low byte first, keeping only the low 16 bits: 0x1234 gives 34
    /// 12, 0x12345 gives 45 23, and -1 gives FF FF. The result is twice as long as the input.
    /// </summary>
    private byte[] IntTableToByteTable(int[] intTable)
    {
      byte[] byteTable = new byte[intTable.Length * 2];
      int byteTableIndex = 0;
      foreach (int romdbl in intTable)
      {
        byteTable[byteTableIndex++] = (byte)(romdbl & 0xFF);	  // lows
        byteTable[byteTableIndex++] = (byte)((romdbl >> 8) & 0xFF);	  // highs
      }
      return byteTable;
    }
	
    /// <summary>
    /// Serializes the DTO, with the user settings attached, to XML and compresses the bytes with
    /// LZMA.
    /// </summary>
    private byte[] CompressIL(UserSettingsDTO us, BrinotiaProjectDTO brinotiaProjectIL)
    {
      using (MemoryStream il = new MemoryStream())
      {
        using (StreamWriter writer = new StreamWriter(il))
        {
          BrinotiaProjectXmlSerializer p = new BrinotiaProjectXmlSerializer();
          brinotiaProjectIL.UserSettingsDto = us;
          System.Xml.Linq.XDocument xDocument = p.SerializeBrinotiaProject(brinotiaProjectIL);
          xDocument.Save(writer);
        }
        // ToArray is read after the writer's using block, so the XML has already been flushed into
        // the stream; MemoryStream.ToArray still works after the writer has closed it.
        return SevenZip.Compression.LZMA.SevenZipHelper.Compress(il.ToArray());
      }
    }
  }
}
