/*
 * Loads a project from a connected board as a chain of steps, each of which builds a
 * StepExecutionStatus, fires its own event with it and passes it on. Connect opens the shared
 * ConToPcb connection, by IP or by websocket. Authenticate checks the auth key and then reads
 * flash info. LoadXml runs Prepare and, if it succeeds, ReadProjectInfo, whose GetFlashInfo
 * callback runs ReadProject and DecompressXml and passes the last status to the caller.
 * GetPcbProjectModel and LoadProject are separate entry points that read the board's project info
 * and load the project into the editor or onto the remote; the work itself is done by a
 * FlashLoadingViewModel and a Connector.
 */
using System;
using System.Text;
using System.Windows;
using System.Threading;
using System.Xml.Linq;
using System.Windows.Forms;
using System.Media;

using VelviBex.ProjectManagement.View;

namespace VelviBex.ProjectManagement.ViewModel
{
    class PcbProjectLoader
    {
        /// <summary>
        /// Each step fires its own event with the status it builds; ConnectStatus and
        /// AuthenticateStatus cover the connection steps.
        /// </summary>
        public event UpdateStatus PrepareStatus;
        public event UpdateStatus ReadProjectInfoStatus;
        public event UpdateStatus ReadProjectStatus;
        public event UpdateStatus DecompressXmlStatus;
        public event UpdateStatus GetPcbProjectModelStatus;
        public event UpdateStatus LoadProjectStatus;

        public event UpdateStatus ConnectStatus;
        public event UpdateStatus AuthenticateStatus;

        /// <summary>
        /// Passed on to the flash loader: LoadingProgressCallback by LoadProject,
        /// ReadingProgressCallback by ReadProject. Either may still be null when it is passed.
        /// </summary>
        public Action<double> LoadingProgressCallback;
        public Action<int> ReadingProgressCallback;


        public delegate void UpdateStatus(StepExecutionStatus s);

        /// <summary>
        /// Holds the PcbModel that Connect or Authenticate assigns; the version getters and
        /// GetPcbModel read through it.
        /// </summary>
        Connector connector;
        public PcbProjectLoader(VelviBex.ViewModel.ApplicationMainViewModel a)
        {
            
            flashLoadingViewModel = new VelviBex.ViewModel.Dialogs.FlashLoadingViewModel(a);
            connector = new Connector(a);
            

        }

        public VelviBex.ViewModel.Dialogs.FlashLoadingViewModel flashLoadingViewModel
        {
            get;
            set;
        }


        /// <summary>
        /// If Prepare fails, callback is never called, and only PrepareStatus sees the failure.
        /// </summary>
        public void LoadXml(Action<StepExecutionStatus> callback)
        {
            StepExecutionStatus ret = Prepare();

            if (ret.Success)
            {
                ReadProjectInfo(callback);
            }
        }

        private StepExecutionStatus Prepare()
        {
            // Message starts as the step name, and an exception's text is appended to it.
            var ret = new StepExecutionStatus() { Success = true, Message = ProjectManagement_Res.Prepare };

            try
            {
                //kod za pripremu
                flashLoadingViewModel.Prepare();
            }
            catch (Exception e)
            {
                ret.Message += e.Message;
                ret.Success = false;
            }


            if (PrepareStatus != null)
                PrepareStatus(ret);

            return ret;
        }

        private void ReadProjectInfo(Action<StepExecutionStatus> callback)
        {
            // Blocks the calling thread for 500 ms before asking the board for flash info.
            System.Threading.Thread.Sleep(500);
            var ret = new StepExecutionStatus() { Success = true, Message = ProjectManagement_Res.ReadProjectInfo };
            try
            {
                // GetFlashInfo answers through a callback, so the reading and decompress steps and
                // the final callback run inside it; if GetFlashInfo throws, the catch below reports
                // the failure.
                flashLoadingViewModel.GetFlashInfo(p =>
                {
                    // p is GetFlashInfo's result; false fails the step without firing
                    // ReadProjectInfoStatus.
                    if (p)
                    {
                        flashLoadingViewModel.ProcessAndVerifyFlashInfo();
                        if (ReadProjectInfoStatus != null)
                        {
                            // ProgressMax is computed only when a listener is attached.
                            ret.ProgressMax = flashLoadingViewModel.CalcPartitionsCount();

                            ReadProjectInfoStatus(ret);
                        }
                        if (ret.Success)
                        {
                            // ret is replaced by each later step's status, so callback receives
                            // the status of the last step that ran. Decompression runs only after
                            // a successful read.
                            ret = ReadProject();
                            if (ret.Success)
                                ret = DecompressXml();
                        }
                    }
                    else
                        ret.Success = false;

                    callback(ret);
                }
                );
            }
            catch (Exception e)
            {
                ret.Message += e.Message;
                ret.Success = false;
                // A thrown failure is marked projectEmpty and, unlike a false p, is reported
                // through ReadProjectInfoStatus as well as callback.
                ret.Status = StepExecutionStatus.ErrorStatus.projectEmpty;
                if (ReadProjectInfoStatus != null)
                    ReadProjectInfoStatus(ret);
                callback(ret);
            }
        }

        /// <summary>
        /// Only a BrinotiaFileSystemOperationException marks the step projectErrorLoading and adds
        /// its ErrorMessage; any other exception leaves Status at its default noError.
        /// </summary>
        private StepExecutionStatus ReadProject()  //ucitava particije iz flash-a u EngineeringLib
        {
            var ret = new StepExecutionStatus() { Success = true, Message = " " };
            try
            {
                flashLoadingViewModel.ReadProject(ReadingProgressCallback);
            }
            catch (VelviBex.Model.BrinotiaFileSystem.BrinotiaFileSystemOperationException e)
            {
                ret.Message += e.ErrorMessage;
                ret.Success = false;
                ret.Status = StepExecutionStatus.ErrorStatus.projectErrorLoading;
            }
            catch (Exception e)
            {
                ret.Message += e.Message;
                ret.Success = false;
            }

            if (ReadProjectStatus != null)
                ReadProjectStatus(ret);

            return ret;
        }

        private StepExecutionStatus DecompressXml() // dekmpresja XMl-a u Xdocument varijablu u flashLoaderu
        {

            var ret = new StepExecutionStatus() { Success = true, Message = ProjectManagement_Res.DecompressXml };
            try
            {
                flashLoadingViewModel.DecompressILAndLoadToXml();
            }
            catch (Exception e)
            {
                ret.Message += e.Message;
                ret.Success = false;
            }

            if (DecompressXmlStatus != null)
                DecompressXmlStatus(ret);

            return ret;
        }

        /// <summary>
        /// The model object is filled in place by PcbProjectModel's callback; the ref parameter
        /// itself is never reassigned.
        /// </summary>
        public void GetPcbProjectModel(ref ProjectManagement.Model.ProjectModel pcbProjectModel, Action<StepExecutionStatus> callback)
        {
            StepExecutionStatus ret = new StepExecutionStatus() { Success = true, Message = ProjectManagement_Res.GetPcbProjectModel };

            try
            {

                // GetPcbProjectModelStatus gets the board's result with this step's message, and
                // the caller gets it through callback.
                PcbProjectModel(pcbProjectModel, p =>
                {
                    // ret keeps this step's message but takes Success and Status from the board's
                    // answer; the caller receives p, which carries no Message.
                    ret.Success = p.Success;
                    ret.Status = p.Status;
                    if (GetPcbProjectModelStatus != null)
                        GetPcbProjectModelStatus(ret);

                    callback(p);
                }



                );
            }
            catch (Exception e)
            {
                ret.Message += e.Message;
                ret.Success = false;
                // A throw while sending the request is marked projectEmpty and reported both to
                // the event and to callback.
                ret.Status = StepExecutionStatus.ErrorStatus.projectEmpty;
                if (GetPcbProjectModelStatus != null)
                    GetPcbProjectModelStatus(ret);
                callback(ret);
            }

        }

        public StepExecutionStatus LoadProject(bool loadToEditor)
        {
            var ret = new StepExecutionStatus() { Success = true, Message = ProjectManagement_Res.LoadProject }; ;

            // When EnableRC is false nothing is loaded, yet the step still fires LoadProjectStatus
            // with Success true.
            if (flashLoadingViewModel.EnableRC)
            {
                try
                {
                    // loadToEditor chooses between LoadProject(false, …) and LoadProjectToRemote;
                    // both report progress through LoadingProgressCallback.
                    if (loadToEditor)
                        flashLoadingViewModel.LoadProject(false, this.LoadingProgressCallback);
                    else
                        flashLoadingViewModel.LoadProjectToRemote(this.LoadingProgressCallback);

                    System.Threading.Thread.Sleep(300);
                }
                catch (Exception e)
                {
                    ret.Message += e.Message;
                    ret.Success = false;
                }


            }

            if (LoadProjectStatus != null)
                LoadProjectStatus(ret);


            return ret;
        }




        /// <summary>
        /// Sends a ProjectInfo request with a 30 s timeout; the handler's callback parses the
        /// answer into p and reports the outcome through callback.
        /// </summary>
        private void PcbProjectModel(ProjectManagement.Model.ProjectModel p, Action<StepExecutionStatus> callback)
        {
            VelviBex.Model.CommandHandler cmdh = new VelviBex.Model.CommandHandler()
            {
                Timeout = TimeSpan.FromSeconds(30),
                MyEvent = VelviBex.Model.RecCommandsEvents.ProjectInfo,
                Callback = q =>
                {
                    // The answer arrives as a Tuple whose Item1 is the success flag and whose
                    // Item2 is the payload.
                    Tuple<bool, byte[]> ret = (System.Tuple<bool, byte[]>)q;
                    bool err = false;
                    if (ret.Item1)
                    {
                        // The payload holds three fields, each a length byte followed by that many
                        // bytes: a UTF-16 name, an ASCII number and ASCII Unix seconds. For
                        // example, with [4,'A',0,'B',0,2,'1','2',1,'0'] the name is "AB", pos
                        // moves to 5 and then 8, the number is 12 and the time is 0.
                        byte[] data = ret.Item2;
                        byte[] nameBytes = new byte[data[0]];
                        Array.Copy(data, 1, nameBytes, 0, data[0]); //kopira Name
                        string projectName1 = Encoding.Unicode.GetString(nameBytes);
                        // Null characters in the name become spaces, which Trim then removes from
                        // both ends.
                        projectName1 = projectName1.Replace('\0', ' ').Trim();
                        int pos = data[0] + 1;
                        byte[] langBytes = new byte[data[pos]];
                        Array.Copy(data, pos + 1, langBytes, 0, data[pos]); // upisuje Length u byte[] p i  kopira vrijednost Lenguage
                        string lenguage1 = Encoding.ASCII.GetString(langBytes);
                        pos += (data[pos] + 1);
                        byte[] datetimeBytes = new byte[data[pos]];
                        Array.Copy(data, pos + 1, datetimeBytes, 0, data[pos]);
                        string datetime1 = Encoding.ASCII.GetString(datetimeBytes);

                        // The date stays at the Unix epoch when the timestamp field is empty;
                        // otherwise the seconds are added and the result is converted to local
                        // time.
                        DateTime date = new System.DateTime(1970, 1, 1, 0, 0, 0, 0);
                        if (!string.IsNullOrEmpty(datetime1))
                            date = date.AddSeconds(Convert.ToInt64(datetime1)).ToLocalTime();

                        p.Name = projectName1;
                        p.DateTime = date;
                        int num = 0;
                        // A non-numeric second field sets err and leaves No as "00000"; D5 pads 12
                        // to "00012".
                        if (!Int32.TryParse(lenguage1, out num))
                        {
                            err = true;
                        }
                        p.No = num.ToString("D5");
                    }
                    StepExecutionStatus fin = new StepExecutionStatus();
                    // A false Item1 gives Success false but Status noError; only a parse failure
                    // sets projectEmpty.
                    fin.Success = !err && ret.Item1;
                    fin.Status = err ? StepExecutionStatus.ErrorStatus.projectEmpty : StepExecutionStatus.ErrorStatus.noError;
                    callback(fin);

                }

            };


            // Blocks the calling thread for 500 ms, then sends through the shared connection.
            Thread.Sleep(500);
            VelviBex.Model.ConToPcb.Singleton.SendProjectInfo(cmdh);

        }

        internal VelviBex.ViewModel.Dialogs.FlashLoadingViewModel.FlashAndVersionCheckResult VerifyVersions()
        {
            return flashLoadingViewModel.VerifyVersions();
        }
        internal XDocument XML()
        {
            return flashLoadingViewModel.XML;
        }


        /// <summary>
        /// connDelegate must be a PcbModel; any other type throws InvalidCastException inside the
        /// try.
        /// </summary>
        public StepExecutionStatus Connect(object connDelegate)
        {
            VelviBex.Model.ConToPcb con = VelviBex.Model.ConToPcb.Singleton;
            // Success starts true if the connection is already open, and in that case nothing is
            // reopened.
            StepExecutionStatus ret = new StepExecutionStatus() { Success = con.IsOpened, Message = ProjectManagement_Res.Connect};
            try
            {


                connector.ConnectionModel = (ProjectManagement.Model.PcbModel)connDelegate;

                if (!con.IsOpened)
                {

                    // An address starting with "wss" opens a websocket; anything else opens a
                    // plain IP connection.
                    if (((ProjectManagement.Model.PcbModel)connDelegate).ConnectionData.IP.StartsWith("wss"))//konekcija na websocket
                    {
                        connector.OpenByWebSocket();
                    }
                    else
                    {
                        connector.OpenByIP();
                    }

                    ret.Success = con.IsOpened;
                }
            }
            catch (Exception e)
            {
                // The whole exception, not only its message, is appended, and Success keeps the
                // value it already had.
                ret.Message += e;
            }



            if (ConnectStatus != null)
                ConnectStatus(ret);

            return ret;
        }

        /// <summary>
        /// Returns at once; the result arrives later through AuthenticateStatus, which receives
        /// this same status object after it has been updated. If the connection is closed, Success
        /// is false and no event fires.
        /// </summary>
        public StepExecutionStatus Authenticate(object connDelegate)
        {
            StepExecutionStatus status = new StepExecutionStatus() { Success = VelviBex.Model.ConToPcb.Singleton.IsOpened, Message = ProjectManagement_Res.Authenticate };

            try
            {
                connector.ConnectionModel = (ProjectManagement.Model.PcbModel)connDelegate;
                // authenticate
                if (VelviBex.Model.ConToPcb.Singleton.IsOpened)
                {
                    // Once the auth key is accepted, flash info is read and its result becomes
                    // Success; a rejected key sets projectErrorLoading instead.
                    connector.AuthenticateConnectionByAuthKey(status, DefaultPassword, p =>
                    {
                        if (p)
                        {
                            connector.ReadFlashInfoData(q =>
                            {
                                status.Success = q;
                                if (AuthenticateStatus != null)
                                    AuthenticateStatus(status);

                            });

                        }
                        else
                        {
                            status.Success = p;
                            status.Status = StepExecutionStatus.ErrorStatus.projectErrorLoading;
                            if (AuthenticateStatus != null)
                                AuthenticateStatus(status);
                        }
                    });
                }
            }
            catch (Exception)
            {
                // A thrown failure is returned but not reported through AuthenticateStatus.
                status.Status = StepExecutionStatus.ErrorStatus.projectErrorLoading;
                status.Success = false;
            }

            return status;
        }

        public void NextActionAuthenticate()
        {

        }

        public static string DefaultPassword = "<default-password>";
        public static int AuthenticationRetryCount = 3;

        public bool IsFirmwareTheSame()
        {
            return connector.IsFirmwareTheSame();
        }

        public string GetHCVersion()
        {
            return this.connector.GetHCVersion();

        }

        public string GetMainVersion()
        {
            return this.connector.GetMainVersion();

        }
        private string GetComVersion()
        {
            return this.connector.GetComVersion();

        }
        public string GetRouterVersion()
        {
            return this.connector.GetRouterVersion();

        }

        internal void GetServerInfo(Action<bool> nextStep)
        {
            this.connector.GetServerInfo(nextStep);
        }

        public ProjectManagement.Model.PcbModel GetPcbModel()
        {
            return this.connector.ConnectionModel;
        }
    }
}
