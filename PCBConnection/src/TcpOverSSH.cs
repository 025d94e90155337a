/*
 * Offers the same connection contract as the plain TCP class, but the bytes travel through an
 * interactive SSH shell from Tamir.SharpSsh, logged in with the configured user and password.
 * Sending is decoupled from the caller: SendBuf copies data into a queue under iSendLock, and a
 * sender thread drains that queue to the shell stream every 50 ms. A receiver thread reads up to
 * 1024 bytes at a time and passes them to OnReceived. Open validates the configuration, connects,
 * starts both threads and only then marks the connection opened. Close aborts whichever threads
 * are still running, then flushes and closes the shell.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Tamir.SharpSsh;
using log4net;
using PCBConnection.Exceptions;

namespace PCBConnection
{
  class TcpOverSSH : PCBConnectionBase
  {
    private readonly string iIP;
    private readonly string iPort;
    private readonly string iUser;
    private readonly string iPass;
    private Thread iRecThread;
    private Thread iSendThread;
    /// <summary>
    /// Each flag is set by its own thread when it leaves its loop, so Close skips aborting a thread
    /// that has already ended.
    /// </summary>
    private volatile bool iReceiveAborting;
    private volatile bool iSendAborting;
    /// <summary>
    /// Keeps the order of SendBuf calls. Every access happens under iSendLock.
    /// </summary>
    private Queue<byte[]> iSendQueue;
    private readonly Object iSendLock = new Object();
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    #region Construction / Destruction
    // ----------------------------------------------------------------
    internal TcpOverSSH (System.Collections.Generic.IDictionary<string, string> connConf)
    {
      iPort = connConf["Port"];
      iIP = connConf["IP"];
      iUser = connConf["User"];
      iPass = connConf["Password"];
      PrivateOpened = false;
      // The queue is created only here; Close and Open never clear it.
      iSendQueue = new Queue<byte[]>();
    }

    // ----------------------------------------------------------------
    #endregion

    #region methods
    public override void Open ()
    {
      if (Opened)
        throw new ConnectionAlreadyOpenedException("TcpOverSSH Connection to " + iIP + " Already Opened And In Use.");

      OpenByIP ();
      iReceiveAborting = false;
      iSendAborting = false;
      PrivateOpened = true; 
    }

    public override void Close ()
    {
      // Check if Connection is Already Closed
      if (!Opened)
      {
        return;
      }

      PrivateOpened = false;

      // Threads are aborted before the shell is closed, so neither one touches a shell that has
      // been disposed.
      if (iRecThread != null && !iReceiveAborting)
      {
        iRecThread.Abort();
        iRecThread = null;
      }

      if (iSendThread != null && !iSendAborting)
      {
        iSendThread.Abort();
        iSendThread = null;
      }

      if (SshLayer != null)
      {
        // Flush pushes out anything the shell has buffered. Buffers still waiting in iSendQueue
        // are not written.
        SshLayer.IO.Flush();
        SshLayer.Close();
        SshLayer = null;
      }
    } // Close

    public override void SendBuf (byte[] buf, int count)
    {
      // Check if Connection is Already Opened
      if (!Opened)
      {
        throw new Exception("TcpOverSSH.Connection is not opened.");
      }

      lock(iSendLock)
      {
        // The copy lets the caller reuse buf as soon as the method returns. Array.Copy throws if
        // count is negative or larger than buf.
        var bufCopy = new Byte[count];
        Array.Copy(buf, bufCopy, count);
        iSendQueue.Enqueue(bufCopy);
      }
    }

    public override void SendBuf (byte[] buf, int count, int startIndex)
    {
      // Check if Connection is Already Opened
      if (!Opened)
      {
        throw new Exception("TcpOverSSH.Connection is not opened.");
      }

      if (count <= 0)
      {
        throw new ArgumentException("count cannot be 0 or less.");
      }

      // For a 10-byte buffer, startIndex 7 with count 3 is accepted and copies indices 7 to 9;
      // startIndex 8 gives 11 and is rejected.
      if (startIndex<0 || startIndex+count>buf.Length)
      {
        throw new ArgumentException("startIndex is not in valid range.");
      }

      var newBuf = new byte[count];
      for (int i = startIndex; i < count+startIndex; i++)
      {
        newBuf[i-startIndex] = buf[i];
      }

      lock(iSendLock)
      {
        iSendQueue.Enqueue(newBuf);
      }
    }

    public override ConnectionTypes GetConnectionType ()
    {
      return ConnectionTypes.TcpOverSSH;
    }

    protected override bool IsConnectionOpened()
    {
      return PrivateOpened;
    }

    public override string Describe ()
    {
      return iIP;
    }
    // ----------------------------------------------------------------
    #endregion
    
    #region Private Methods And Parameters
    // ----------------------------------------------------------------

    private bool PrivateOpened { get; set; }
    /// <summary>
    /// Null before Open and after Close; the receive loop checks for this.
    /// </summary>
    private SshShell SshLayer { get; set; }

    private void OpenByIP()
    {
      if (iIP == null)
      {
        throw new ConnectionOpeningException("Unable to open TCP/IP over SSH connection on null IP address.");
      }
      if (iPort == null)
      {
        throw new ConnectionOpeningException("Unable to open TCP/IP over SSH connection on null IP port.");
      }
      // User and password must be non-empty, while IP and port are only checked for null.
      if (string.IsNullOrEmpty(iUser))
      {
        throw new ConnectionOpeningException("Unable to open TCP/IP over SSH connection with empty user name.");
      }
      if (string.IsNullOrEmpty(iPass))
      {
        throw new ConnectionOpeningException("Unable to open TCP/IP over SSH connection with empty password.");
      }

      SshLayer = new SshShell(iIP, iUser, iPass)
      {
        RemoveTerminalEmulationCharacters = true
      };
      // The port is parsed here, so a non-numeric value throws a parse exception that is not
      // wrapped.
      SshLayer.Connect(int.Parse(iPort));

      iRecThread = new Thread(ReceiveThread) { Name = "TcpOverSSHReceiver" };
      iRecThread.Start();
      
      iSendThread = new Thread(SendThread) { Name = "TcpOverSSHSender" };
      iSendThread.Start();
    }

    private void ReceiveThread()
    {
      try
      {
        // One buffer is reused for every read, so the data passed to OnReceived is overwritten by
        // the next read. Only the first bytesRead bytes are valid.
        var buf = new byte[1024];
        while (true)
        {
          int bytesRead = SshLayer.IO.Read(buf, 0, 1024);
          if (bytesRead > 0)
          {
            OnReceived(buf, bytesRead);
          }
          else
          {
            Thread.Sleep(50);
          }

          // Checked after every read so that a dropped shell or a Close ends the loop through the
          // catch below.
          if (SshLayer == null || !SshLayer.Connected)
          {
            throw new Exception("Ssh layer lost connection.");
          }
        }
      }
      catch (Exception e)
      {
        iReceiveAborting = true;
        if (!(e is ThreadAbortException)) // Probably We're Closing...
        {
          Log.Info("TcpOverSSH thread received exception: " + e);
          OnConnectionLost();
        }
      }
    }

    private void SendThread()
    {
      try
      {
        while (true)
        {
          lock(iSendLock)
          {
            // The whole queue is written while the lock is held, so SendBuf callers wait until the
            // writes finish.
            while (iSendQueue.Count>0)
            {
              var buf = iSendQueue.Dequeue();
              SshLayer.IO.Write(buf, 0, buf.Length);
            }
          }
          // The sleep happens outside the lock, which lets SendBuf enqueue while the sender is
          // idle.
          Thread.Sleep (50);
        }
      }
      catch (Exception e)
      {
        // A send failure is only logged; it stops the sender but does not raise OnConnectionLost.
        if (!(e is ThreadAbortException)) // Probably We're Closing...
          Log.Info("TcpOverSSH send thread received exception: " + e);
        iSendAborting = true;
      }
    }
    // ----------------------------------------------------------------
    #endregion
  } // TcpOverSSH
} // PCBConnection
