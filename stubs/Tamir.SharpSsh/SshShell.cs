// Stands in for Tamir.SharpSsh's SshShell (an interactive SSH shell whose IO is a byte stream);
// the session and the shell stream are SSH.NET's.
using System.IO;
using Renci.SshNet;

namespace Tamir.SharpSsh
{
    /// <summary>
    /// Interactive shell on an SSH server, reached with a user name and password.
    /// </summary>
    public class SshShell
    {
        private readonly string fHost;
        private readonly string fUser;
        private readonly string fPassword;
        private SshClient fClient;
        private ShellStream fShell;

        public SshShell(string host, string user, string password)
        {
            fHost = host;
            fUser = user;
            fPassword = password;
        }

        /// <summary>
        /// When set, the shell asks for a "dumb" terminal, which sends no escape sequences.
        /// </summary>
        public bool RemoveTerminalEmulationCharacters { get; set; }

        /// <summary>
        /// Bytes written go to the shell's input; bytes read come from its output.
        /// </summary>
        public Stream IO { get { return fShell; } }

        public bool Connected { get { return fClient != null && fClient.IsConnected; } }

        public void Connect(int port)
        {
            fClient = new SshClient(fHost, port, fUser, fPassword);
            fClient.Connect();
            fShell = fClient.CreateShellStream(RemoveTerminalEmulationCharacters ? "dumb" : "vt100", 80, 24, 800, 600, 1024);
        }

        public void Close()
        {
            fShell?.Dispose();
            fClient?.Dispose();
            fShell = null;
            fClient = null;
        }
    }
}
