// Stands in for Tamir.SharpSsh's SshShell (an interactive SSH shell whose IO is a byte stream);
// the session and the shell stream are SSH.NET's.
using System;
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
        private Stream fIO;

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
        public Stream IO { get { return fIO; } }

        public bool Connected { get { return fClient != null && fClient.IsConnected; } }

        public void Connect(int port)
        {
            fClient = new SshClient(fHost, port, fUser, fPassword);
            fClient.Connect();
            fShell = fClient.CreateShellStream(RemoveTerminalEmulationCharacters ? "dumb" : "vt100", 80, 24, 800, 600, 1024);
            fIO = new ShellIO(fShell);
        }

        public void Close()
        {
            fShell?.Dispose();
            fClient?.Dispose();
            fShell = null;
            fClient = null;
            fIO = null;
        }

        /// <summary>
        /// The shell stream, sending each write at once.
        /// </summary>
        private class ShellIO : Stream
        {
            private readonly ShellStream fShell;

            public ShellIO(ShellStream shell) { fShell = shell; }

            public override bool CanRead { get { return true; } }
            public override bool CanWrite { get { return true; } }
            public override bool CanSeek { get { return false; } }
            public override long Length { get { throw new NotSupportedException(); } }
            public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

            public override int Read(byte[] buffer, int offset, int count) { return fShell.Read(buffer, offset, count); }
            public override void Write(byte[] buffer, int offset, int count) { fShell.Write(buffer, offset, count); fShell.Flush(); }
            public override void Flush() { fShell.Flush(); }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
        }
    }
}
