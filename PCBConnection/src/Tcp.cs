/*
 * Connects as a TCP client to the IP and port taken from a configuration dictionary. Writes go
 * straight to the socket stream on the caller's thread, while a background thread polls for
 * incoming bytes and passes them to OnReceived. Open must succeed before SendBuf. OpenByIP
 * connects, builds the stream, writer and reader, then starts the receiver before the connection
 * is marked opened. Close aborts the receiver only if it is still running, then closes writer,
 * reader, stream and client. When the receiver ends for any reason other than a thread abort, it
 * raises OnConnectionLost.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using log4net;
using PCBConnection.Exceptions;

namespace PCBConnection
{
  class Tcp : PCBConnectionBase
  {
    private readonly string iIP;
    private readonly string iPort;
    private Thread iRecThread;
    private NetworkStream iOutput;
    private BinaryWriter iWriter;
    private BinaryReader iReader;
    private TcpClient iClient;
    /// <summary>
    /// Written by the receiver thread and read by Close on the caller's thread, hence volatile;
    /// true once the receive loop has ended on its own.
    /// </summary>
    private volatile bool iAborting;
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    #region Construction / Destruction
    // ----------------------------------------------------------------

    internal Tcp (System.Collections.Generic.IDictionary<string, string> connConf)
    {
      // Both keys must exist in connConf; the port stays a string and is parsed only when the
      // connection is opened.
      iPort = connConf["Port"];
      iIP = connConf["IP"];
      PrivateOpened = false; 
    }

    // ----------------------------------------------------------------
    #endregion

    #region methods
    // ----------------------------------------------------------------
    public override void Open ()
    {
      if (Opened)
        throw new ConnectionAlreadyOpenedException("Tcp Connection to " + iIP + " Already Opened And In Use.");

      // If OpenByIP throws, PrivateOpened stays false, so the object remains closed and Open can
      // be tried again.
      OpenByIP();
      iAborting = false;
      PrivateOpened = true; 
    }

    public override void Close ()
    {
      // If it is not open, the function has nothing to do...
      if (!Opened)
      {
        return;
      }

      PrivateOpened = false;

      // A receiver that has already left its loop has set iAborting, so only a still-running
      // thread is aborted here.
      if (iRecThread != null && !iAborting)
      {
        iRecThread.Abort();
        iRecThread = null;
      }

      // Wrappers are closed before the stream they share, and the client last.
      if (iWriter != null)
      {
        iWriter.Close();
        iWriter = null;
      }

      if (iReader != null)
      {
        iReader.Close();
        iReader = null;
      }

      if (iOutput != null)
      {
        iOutput.Close();
        iOutput = null;
      }

      if (iClient != null)
      {
        iClient.Close(); 
        iClient = null; 
      }
    } // Close

    protected override bool IsConnectionOpened()
    {
      return PrivateOpened;
    }

    public override void SendBuf (byte[] buf, int count)
    {
      // Check if Connection is Already Opened
      if (!Opened)
      {
        throw new Exception("Tcp.Connection is not opened.");
      }

      // Sends the first count bytes synchronously on the caller's thread through the shared
      // writer.
      iWriter.Write(buf, 0, count);
    }

    public override void SendBuf (byte[] buf, int count, int startIndex)
    {
      // Check if Connection is Already Opened
      if (!Opened)
      {
        throw new Exception("Tcp.Connection is not opened.");
      }

      if (count <= 0)
      {
        throw new ArgumentException("count cannot be 0 or less.");
      }

      // For a 10-byte buffer, startIndex 7 with count 3 passes and copies indices 7 to 9, while
      // startIndex 8 with count 3 gives 11 and is rejected.
      if (startIndex<0 || startIndex+count>buf.Length)
      {
        throw new ArgumentException("startIndex is not in valid range.");
      }

      var newBuf = new byte[count];
      for (int i = startIndex; i < count+startIndex; i++)
      {
        newBuf[i-startIndex] = buf[i];
      }

      // The slice is copied into its own array and handed to the two-argument overload, which
      // checks Opened again.
      SendBuf(newBuf, count);
    }

    public override ConnectionTypes GetConnectionType ()
    {
      return ConnectionTypes.Tcp;
    }

    public override string Describe ()
    {
      // Only the IP is returned; the port is not part of the description.
      return iIP;
    }
    // ----------------------------------------------------------------
    #endregion
    
    #region Private Methods And Parameters
    // ----------------------------------------------------------------

    private bool PrivateOpened { get; set; }
    private void OpenByIP()
    {
      iClient = new TcpClient();
      if (iIP == null)
      {
        throw new ConnectionOpeningException("Unable to open TCP/IP connection on null IP address.");
      }
      try
      {
        // IPAddress.Parse accepts only literal addresses. Only SocketException is wrapped, so a
        // malformed IP or port surfaces as the parser's own exception.
        iClient.Connect(IPAddress.Parse(iIP), int.Parse(iPort));
      }
      catch (SocketException e)
      {
        throw new ConnectionOpeningException("Unable to open TCP/IP connection.", e);
      }

      iRecThread = new Thread(ReceiveThread) { Name = "TcpReceiver" };
      iOutput = iClient.GetStream();
      iWriter = new BinaryWriter(iOutput);
      iReader = new BinaryReader(iOutput);
      
      // Started last so that iReader and iClient are set before the loop first reads them.
      iRecThread.Start();
    }

    private void ReceiveThread()
    {
        try
        {
            while (true)
            {
              // Reads exactly the bytes already buffered, so ReadBytes returns without waiting for
              // more.
              int dataLen = iClient.Available;
              if (dataLen > 0)
              {
                byte[] buffer = iReader.ReadBytes(dataLen);
                OnReceived(buffer, buffer.Length);
              }
              else if (iClient.Client.Poll(0, SelectMode.SelectRead) && iClient.Available == 0)
              {
                throw new IOException("Connection closed by remote host.");
              }
              else
              {
                // When idle, the loop checks again every 50 ms, so incoming data can wait up to
                // about that long.
                Thread.Sleep(50);
              }
            }
        }
        catch (Exception e)
        {
          Log.Info("Tcp thread received exception: " + e);
          iAborting = true;
          // A thread abort comes from Close, so no lost-connection event is raised in that case.
          if (!(e is ThreadAbortException))
            OnConnectionLost();
        }
    }

    // ----------------------------------------------------------------
    #endregion
  } // Tcp
} // PCBConnection
