using System;
using System.Text;
using VelviBex.Model;
using VelviBex.ProjectManagement.Model;
using VelviBex.ViewModel;
using VelviBex.ViewModel.Dialogs;

namespace VelviBex.ProjectManagement.ViewModel
{
    /// <summary>
    /// Opens the link to a server, signs in and reads what the loader needs to know about it
    /// (versions, name, unique id), all through ConToPcb.
    /// </summary>
    class Connector
    {
        private static readonly TimeSpan CommandTimeout = TimeSpan.FromSeconds(10);

        private readonly ApplicationMainViewModel _applicationMainViewModel;

        public Connector(ApplicationMainViewModel applicationMainViewModel)
        {
            _applicationMainViewModel = applicationMainViewModel;
        }

        /// <summary>
        /// The server being connected; GetServerInfo fills its name and unique id.
        /// </summary>
        public PcbModel ConnectionModel { get; set; }

        public void OpenByIP()
        {
            ConToPcb.Singleton.OpenByIP(ConnectionModel.ConnectionData.EndPoint());
        }

        public void OpenByWebSocket()
        {
            PcbConnectionData data = ConnectionModel.ConnectionData;
            ConToPcb.Singleton.OpenByWebSocket(data.IP, data.MyHashedPassword, data.Email, data.ServerUID, data.ServerNameWS);
        }

        /// <summary>
        /// Asks the board for a challenge and answers it signed with the connection's secret
        /// (PcbConnectionData.SignChallenge), the given password standing in when none is stored
        /// or typed. The board answers 1 in the first byte when it accepts the key.
        /// </summary>
        public void AuthenticateConnectionByAuthKey(StepExecutionStatus status, string password, Action<bool> nextStep)
        {
            PcbConnectionData data = ConnectionModel.ConnectionData ?? new PcbConnectionData();
            Send(ConToPcb.Singleton.SendConnectRequest, RecCommandsEvents.ConnectRequest, null, (ok, challenge) =>
            {
                if (!ok || challenge == null)
                {
                    nextStep(false);
                    return;
                }
                byte[] key = data.SignChallenge(challenge, password);
                Send(ConToPcb.Singleton.SendConnectAuthKey, RecCommandsEvents.ConnectAuthKey, key,
                    (accepted, answer) => nextStep(accepted && answer != null && answer.Length > 0 && answer[0] == 1));
            });
        }

        /// <summary>
        /// Reads the board's flash info (versions and sizes) into the main view model.
        /// </summary>
        public void ReadFlashInfoData(Action<bool> nextStep)
        {
            try
            {
                new FlashLoadingViewModel(_applicationMainViewModel).GetFlashInfo(nextStep);
            }
            catch (Exception)
            {
                nextStep(false);
            }
        }

        /// <summary>
        /// True when the board's firmware has the program's major, minor and build version.
        /// </summary>
        public bool IsFirmwareTheSame()
        {
            Version hcVersion = Version.Parse(GetHCVersion());
            return GetMainVersion() == $"{hcVersion.Major}.{hcVersion.Minor}.{hcVersion.Build}";
        }

        public string GetHCVersion()
        {
            return _applicationMainViewModel.HcVersion;
        }

        public string GetMainVersion()
        {
            var info = _applicationMainViewModel.FlashInfo;
            return info == null ? string.Empty : $"{info.FirmwareMajorVersion}.{info.FirmwareMinorVersion}.{info.FirmwareBuildVersion}";
        }

        public string GetComVersion()
        {
            var info = _applicationMainViewModel.FlashInfo;
            return info == null ? string.Empty : $"{info.ComMajorVersion}.{info.ComMinorVersion}.{info.ComBuildVersion}";
        }

        public string GetRouterVersion()
        {
            var info = _applicationMainViewModel.FlashInfo;
            return info == null ? string.Empty : $"{info.RouterMajorVersion}.{info.RouterMinorVersion}.{info.RouterBuildVersion}";
        }

        /// <summary>
        /// Reads the board's unique id (first entry of its main info) and its name into the
        /// connection data; nextStep gets false when either read fails.
        /// </summary>
        public void GetServerInfo(Action<bool> nextStep)
        {
            Send(ConToPcb.Singleton.SendMainInfo, RecCommandsEvents.MainInfo, null, (ok, info) =>
            {
                if (!ok || info == null || info.Length == 0)
                {
                    nextStep(false);
                    return;
                }
                ConnectionModel.ConnectionData.GUIDString = Encoding.ASCII.GetString(info, 1, Math.Min(info[0], info.Length - 1));
                Send(ConToPcb.Singleton.SendMainName, RecCommandsEvents.MainName, null, (named, name) =>
                {
                    if (named && name != null)
                    {
                        ConnectionModel.ConnectionData.Name = Encoding.ASCII.GetString(name).Trim('\0', ' ');
                    }
                    nextStep(named);
                });
            });
        }

        private static void Send(Action<CommandHandler> send, RecCommandsEvents answer, byte[] outData, Action<bool, byte[]> done)
        {
            var handler = new CommandHandler
            {
                Timeout = CommandTimeout,
                MyEvent = answer,
                OutData = outData,
                Callback = q =>
                {
                    var result = (Tuple<bool, byte[]>)q;
                    done(result.Item1, result.Item2);
                }
            };
            send(handler);
        }
    }
}
