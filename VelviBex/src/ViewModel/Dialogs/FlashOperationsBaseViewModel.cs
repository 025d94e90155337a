/*
 * Base for dialogs that work with the board's flash: it asks the board for flash information and
 * keeps that as FlashInfo for the subclasses. GetFlashInfo sends the request and parses the
 * answer, then chains the com-version read and the router-version read; only when both callbacks
 * have run does it publish FlashInfo and call nextAction(true). WaitForFlashInfo turns this
 * callback chain into a blocking call with a bounded wait for a worker thread. Three
 * BrinotiaFileSystem instances, for the project, security and cloud files, share one array
 * partitioner. Subclasses override CalcPartitionsCount.
 */
using VelviBex.Model;
using VelviBex.Model.BrinotiaFileSystem;
using VelviBex.Utils;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;

namespace VelviBex.ViewModel.Dialogs
{
    public abstract class FlashOperationsBaseViewModel : ViewModelBase
    {
        /// <summary>
        /// WaitForFlashInfo waits this timeout plus the two version timeouts, which comes to 80
        /// seconds in all.
        /// </summary>
        private static readonly TimeSpan FlashInfoTimeout = TimeSpan.FromSeconds(60);
        private static readonly TimeSpan VersionTimeout = TimeSpan.FromSeconds(10);

        protected readonly IArrayPartitioner ArrayPartitioner;

        protected readonly BrinotiaFileSystem BrinotiaFileSystemForCloudFile;
        protected readonly BrinotiaFileSystem BrinotiaFileSystemForILFile;
        protected readonly BrinotiaFileSystem BrinotiaFileSystemForSecurityFile;

        /// <summary>
        /// Filled from the flash-info answer, with the com and router fields added from the two
        /// version answers that follow it.
        /// </summary>
        public class GetFlashInfoData
        {
            public int FirmwareMajorVersion { get; set; }
            public int FirmwareMinorVersion { get; set; }
            public int FirmwareBuildVersion { get; set; }

            public int ComMajorVersion { get; set; }
            public int ComMinorVersion { get; set; }
            public int ComBuildVersion { get; set; }

            public int RouterMajorVersion { get; set; }
            public int RouterMinorVersion { get; set; }
            public int RouterBuildVersion { get; set; }

            public int ROMVectorTableSize { get; set; }
            public int RAMVectorTableSize { get; set; }

            public int ObjectCount { get; set; }
            public int ROMBytesUsed { get; set; }
            public int RAMBytesUsed { get; set; }

            public int ObjectUsage { get; set; }
            public int FileSystemCapacity { get; set; }

            public int FileSize { get; set; }
            public int URAMSize { get; set; }

            public Byte ServerType { get; set; }
        }

        /// <summary>
        /// Reads three consecutive signed 16-bit values at startIndex, startIndex+2 and
        /// startIndex+4; the array needs at least startIndex+6 bytes, or BitConverter throws.
        /// </summary>
        protected class ServerVersion
        {
            public ServerVersion(byte[] versionInfoBytes, int startIndex)
            {
                this.Major = BitConverter.ToInt16(versionInfoBytes, startIndex);
                this.Minor = BitConverter.ToInt16(versionInfoBytes, startIndex + 2);
                this.Build = BitConverter.ToInt16(versionInfoBytes, startIndex + 4);
            }

            public int Major { get; set; }
            public int Minor { get; set; }
            public int Build { get; set; }
        }

        /// <summary>
        /// Set by the reply callbacks and never reset, so a failed reply leaves the version from an
        /// earlier read in place.
        /// </summary>
        protected ServerVersion comVersion;
        protected ServerVersion routerVersion;

        protected ApplicationMainViewModel ApplicationMainViewModel { get; }

        protected FlashOperationsBaseViewModel(ApplicationMainViewModel amvm)
        {
            ApplicationMainViewModel = amvm;
            ArrayPartitioner = new StandardArrayPartitioner();
            // The constructor names the file each file system reads: "prjx" for the project and
            // "urom" for security.
            BrinotiaFileSystemForILFile = new BrinotiaFileSystem("prjx");
            BrinotiaFileSystemForSecurityFile = new BrinotiaFileSystem("urom");

            BrinotiaFileSystemForCloudFile = new BrinotiaFileSystem(Consts.BrinotiaFileSystem_CloudFileName);

        }



        /// <summary>
        /// The board's refusal of its last flash-info answer, for the user; null when there was none.
        /// </summary>
        private string flashInfoErrorMessage;

        public void GetFlashInfo(Action<bool> nextAction)
        {
            // Cleared on every call, so that WaitForFlashInfo does not report a refusal left over
            // from an earlier request.
            flashInfoErrorMessage = null;
            CommandHandler timeout = new CommandHandler()
            {
                Timeout = FlashInfoTimeout,
                MyEvent = RecCommandsEvents.GetFlashInfo,
                Callback = (q) =>
                {
                    var tuple = (Tuple<bool, byte[]>)q;
                    if (tuple.Item1)
                    {
                        var packetData = tuple.Item2;
                        if (packetData != null)
                        {
                            // Answer layout: firmware version at offsets 0, 2 and 4, table sizes
                            // at 6 and 8, counts at 10 to 16 (each 16 bits), capacity at 18 and
                            // file size at 22 (each 32 bits). URAMSize at 26 is read only when
                            // neither the firmware major nor minor version is below its minimum,
                            // and ServerType at byte 30 likewise, also checking build. Otherwise
                            // each is 0. A full answer is therefore 31 bytes.
                            var retData = new GetFlashInfoData
                            {
                                FirmwareMajorVersion = BitConverter.ToUInt16(packetData, 0),
                                FirmwareMinorVersion = BitConverter.ToUInt16(packetData, 2),
                                FirmwareBuildVersion = BitConverter.ToUInt16(packetData, 4),

                                ROMVectorTableSize = BitConverter.ToUInt16(packetData, 6),
                                RAMVectorTableSize = BitConverter.ToUInt16(packetData, 8),

                                ObjectCount = BitConverter.ToUInt16(packetData, 10),
                                ROMBytesUsed = BitConverter.ToUInt16(packetData, 12),
                                RAMBytesUsed = BitConverter.ToUInt16(packetData, 14),

                                ObjectUsage = BitConverter.ToUInt16(packetData, 16),
                                FileSystemCapacity = BitConverter.ToInt32(packetData, 18),

                                FileSize = BitConverter.ToInt32(packetData, 22),
                                URAMSize = ((BitConverter.ToUInt16(packetData, 0) < Consts.MinVersionMajorUram) || (BitConverter.ToUInt16(packetData, 2) < Consts.MinVersionMinorUram)) ? 0 : BitConverter.ToInt32(packetData, 26),
                                ServerType = ((BitConverter.ToUInt16(packetData, 0) < Consts.MinVersionMajorModbus) || (BitConverter.ToUInt16(packetData, 2) < Consts.MinVersionMinorModbus) || (BitConverter.ToUInt16(packetData, 4) < Consts.MinVersionBuildModbus)) ? (Byte)0 : packetData[30]
                            };
                            // Reported through nextAction: this callback runs on the dispatcher,
                            // where a throw reaches no caller.
                            if (retData.ObjectCount != Consts.MaxObjectsCount)
                            {
                                flashInfoErrorMessage = FlashOperationsBaseViewModel_Res.ErrorMessage_PCBAndVelviBexAreNotConfiguredCorrectly;
                                nextAction(false);
                                return;
                            }

                            // The version reads run in sequence: com first, then router. A missing
                            // version becomes 0 in retData.
                            Action<object> nxt = p =>
                            {
                                retData.ComMajorVersion = comVersion?.Major ?? 0;
                                retData.ComMinorVersion = comVersion?.Minor ?? 0;
                                retData.ComBuildVersion = comVersion?.Build ?? 0;

                                ReadRouterVersion(z =>
                                {
                                    retData.RouterMajorVersion = routerVersion?.Major ?? 0;
                                    retData.RouterMinorVersion = routerVersion?.Minor ?? 0;
                                    retData.RouterBuildVersion = routerVersion?.Build ?? 0;

                                    // FlashInfo changes only on a complete, accepted answer; a
                                    // failed call leaves the previous value.
                                    FlashInfo = retData;
                                    ApplicationMainViewModel.FlashInfo = retData;
                                    nextAction(true);
                                });
                            };

                            ReadComVersion(nxt);


                        }
                        else
                        {
                            // A failed or empty answer sets no message, so WaitForFlashInfo
                            // reports that the board did not answer.
                            nextAction(false);
                        }
                    }
                    else
                    {
                        nextAction(false);
                    }
                }

            };
            ConToPcb.Singleton.SendGetFlashInfo(timeout);
        }

        /// <summary>
        /// Step 1 of Load from PCB and Save to PCB, on the dialog's worker thread: GetFlashInfo,
        /// waiting until nextAction has run on the board's answer, at most the timeouts of the
        /// flash-info request and the two version requests after it; a later answer is ignored.
        /// Throws, with the text for the user, when no usable answer came, and rethrows what
        /// nextAction threw.
        /// </summary>
        public void WaitForFlashInfo(Action nextAction)
        {
            // The gate lock makes the callback and the waiting thread's decision exclusive. If the
            // callback is already running when the wait ends, the decision waits for it to finish.
            var gate = new object();
            var answered = new ManualResetEvent(false);
            bool abandoned = false;
            bool success = false;
            Exception error = null;
            GetFlashInfo(p =>
            {
                lock (gate)
                {
                    // Once the waiter has given up, a late answer is dropped and nextAction is not
                    // run.
                    if (abandoned)
                        return;
                    try
                    {
                        // nextAction runs on the callback's thread inside the lock. Anything it
                        // throws is stored and thrown again on the waiting thread.
                        if (p)
                            nextAction();
                        success = p;
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    answered.Set();
                }
            });
            // The return value of WaitOne is not used: after a timeout, success is still false, so
            // the method throws the message below.
            answered.WaitOne(FlashInfoTimeout + VersionTimeout + VersionTimeout);
            lock (gate)
            {
                abandoned = true;
                if (error != null)
                    throw error;
                if (!success)
                    throw new Exception(flashInfoErrorMessage ?? FlashOperationsBaseViewModel_Res.ErrorMessage_PCBDidNotAnswerFlashInfo);
            }
        }

        /// <summary>
        /// Sends the com-version request. On a failed reply comVersion stays as it was, but
        /// callback is called either way; an exception while sending is only written to the trace.
        /// </summary>
        internal void ReadComVersion(Action<object> callback)
        {
            try
            {
                CommandHandler timeout = new CommandHandler()
                {
                    Timeout = VersionTimeout,
                    MyEvent = RecCommandsEvents.GetComInfo,
                    Callback = (q) =>
                    {
                        var tuple = (Tuple<bool, byte[]>)q;
                        if (tuple.Item1)
                        {
                            this.comVersion = new ServerVersion(tuple.Item2, 0);


                        }
                        callback(q);
                    }
                };
                ConToPcb.Singleton.SendGetComVersion(timeout);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("ConToPcbConWizardViewModel:Exception during reading ComInfo." + ex);
            }
        }
        /// <summary>
        /// Returns true once the request has been sent and false when sending threw. A null payload
        /// leaves routerVersion unchanged.
        /// </summary>
        internal bool ReadRouterVersion(Action<object> callback)
        {
            CommandHandler timeout = null;
            try
            {

                timeout = new CommandHandler()
                {
                    Timeout = VersionTimeout,
                    MyEvent = RecCommandsEvents.GetRouterInfo,
                    Callback = (q) =>
                    {
                        var tuple = (Tuple<bool, byte[]>)q;
                        if (tuple.Item1)
                        {
                            var t = tuple.Item2;
                            if (t != null)
                                this.routerVersion = new ServerVersion(t, 0);

                        }
                        callback(q);
                    }
                };
                ConToPcb.Singleton.SendGetRouterVersion(timeout);

            }
            catch (Exception ex)
            {
                Trace.WriteLine("ConToPcbConWizardViewModel:Exception during reading ComInfo." + ex);
                return false;
            }
            return true;

        }

        /// <summary>
        /// Returns null unless the firmware major version equals the URAM minimum and its minor
        /// version is at least the minimum. Otherwise it reads the cloud file into a buffer of
        /// URAMSize bytes.
        /// </summary>
        public byte[] ReadCloud(Action<int> progressCallback)
        {
            if (FlashInfo.FirmwareMajorVersion != Consts.MinVersionMajorUram || FlashInfo.FirmwareMinorVersion < Consts.MinVersionMinorUram)
                return null;

            byte[] cloudBuf = new byte[FlashInfo.URAMSize];
            BrinotiaFileSystemForCloudFile.Read(cloudBuf, ArrayPartitioner, progressCallback, true);
            return cloudBuf;
        }

        /// <summary>
        /// Null until GetFlashInfo has accepted a complete answer.
        /// </summary>
        public GetFlashInfoData FlashInfo { get; private set; }

        /// <summary>
        /// The base class reports no partitions; subclasses return their own count.
        /// </summary>
        public virtual int CalcPartitionsCount()
        {
            return 0;
        }

    }
}
