/*
 * Carries PCB byte traffic to a cloud server as JSON messages over a TLS 1.2 WebSocket. Open
 * blocks on an AutoResetEvent while a two-step handshake runs on WebSocket4Net's event threads.
 * Once the socket opens, WsOnOpened requests a resource session, an ok reply makes
 * OpenHcSessionOnServer send hc_start, and the server's hc_start message releases Open. Errors,
 * closure, a non-ok reply and failed sends also release it, so Open returning does not by itself
 * mean the session exists. Outgoing bytes travel base64-encoded in hc_request messages, incoming
 * hc_response payloads are decoded and passed to OnReceived, and a timer sends hc_ping every ten
 * seconds.
 */
using System;
using System.Diagnostics;
using System.Security.Authentication;
using System.Threading;
using System.Timers;
using log4net;
using Newtonsoft.Json;
using WebSocket4Net;

namespace PCBConnection
{
    public class WebSocket : PCBConnectionBase
    {
        /// <summary>
        /// These are keys for the PCBConnectionConfig indexer. Address gives the socket URL,
        /// uniqueId and UserEmail go into the session request, AdminPassword goes into every hc_
        /// message, and ServerFriendlyName is used by Describe.
        /// </summary>
        public const string Address = "Address";

	    public const string ServerUid = "uniqueId";

        /// <summary>
        /// A literal login value sent in the hc_start, hc_stop, hc_ping and hc_request messages; it
        /// is not a config key.
        /// </summary>
        public const string AdminLogin = "admin";

        public const string UserEmail = "UserEmail";

        public const string Password = "AdminPassword";

        public const string ServerName = "ServerFriendlyName";

	    /// <summary>
	    /// Compared with the status of the session-open reply. Any other value, including a missing
	    /// status, ends the handshake.
	    /// </summary>
	    public const string StatusOk = "ok";

        /// <summary>
        /// Action name of the first handshake step; the server's reply arrives under the same name.
        /// </summary>
        public const string OpenResourceSessionRequest = "open_client_to_resource_session";

        /// <summary>
        /// hc_response carries device bytes back. The other names are outgoing actions, and
        /// hc_start also arrives from the server as the final handshake confirmation.
        /// </summary>
        public const string WsServerResponse = "hc_response";
        public const string WsServerStartRequest = "hc_start";
        public const string WsServerStopRequest = "hc_stop";
        public const string WsServerPingRequest = "hc_ping";
        public const string WsServerRequest = "hc_request";

        private readonly PCBConnectionConfig _connConf;
        private readonly System.Timers.Timer _pingTimer;
        private readonly WebSocket4Net.WebSocket _ws;
	    /// <summary>
	    /// Released by whichever handshake outcome comes first. Because it is auto-reset, each Set
	    /// lets one WaitOne through and then clears itself.
	    /// </summary>
	    private readonly AutoResetEvent _wsOpenedAndConnectedLock;
	    private readonly ILog _log;

        public WebSocket(PCBConnectionConfig connConf)
        {
            _connConf = connConf;
            _ws = new WebSocket4Net.WebSocket(connConf[Address]);
            _ws.MessageReceived += WsOnOnMessage;
            // Only TLS 1.2 is enabled for secure addresses.
            _ws.Security.EnabledSslProtocols = SslProtocols.Tls12;
            _ws.Opened += WsOnOpened;
			_ws.Closed += _ws_Closed;
			// An error releases a blocked Open; WaitOne has no timeout, so without this Open would
			// wait forever.
			_ws.Error += (s, args) => _wsOpenedAndConnectedLock.Set();


	        _wsOpenedAndConnectedLock = new AutoResetEvent(false);

            // The interval is 10000 ms and AutoReset is true, so pings repeat until Close stops
            // the timer. The timer starts here, before any Open, and nothing in this class starts
            // it again after Close.
            _pingTimer = new System.Timers.Timer(TimeSpan.FromSeconds(10).TotalMilliseconds);
            _pingTimer.Elapsed += PingTimerOnElapsed;
            _pingTimer.AutoReset = true;
            _pingTimer.Start();

            _log = LogManager.GetLogger("WebSocket");
        }

	    void _ws_Closed(object sender, EventArgs e)
	    {
		    _log.Info("WS Connection closed");
		    // The event is set before listeners are notified, so a blocked Open is released even
		    // if a ConnectionLost handler throws. Such exceptions are logged and not passed back
		    // to the socket library.
		    _wsOpenedAndConnectedLock.Set();
		    try
		    {
			    OnConnectionLost();
		    }
		    catch (Exception ex)
		    {
			    _log.Error("WS connection closed!", ex);
		    }
	    }

	    private void PingTimerOnElapsed(object sender, ElapsedEventArgs e)
	    {
		    _log.Info("Sending WebSocket ping");
		    // Runs on a thread-pool thread at each interval and sends whatever the socket state
		    // is.
		    var pingRequest = String.Format("{{\"action_name\":\"{0}\", \"login\": \"{1}\", \"password\": \"{2}\"}}", WsServerPingRequest, AdminLogin, _connConf[Password]);
		    _ws.Send(pingRequest);
	    }

	    private void WsOnOnMessage(object sender, MessageReceivedEventArgs e)
	    {
		    _log.Info(e.Message);
            // Each text message is read as JSON shaped like WebSocketServerMessage. Action names
            // other than the three cases below are only logged.
            var wsMessage = (WebSocketServerMessage) JsonConvert.DeserializeObject(e.Message, typeof(WebSocketServerMessage));

            switch (wsMessage.action_name)
            {
                case WsServerResponse:
                    // The payload is base64. For example, "AgM=" decodes to bytes 02 03 and is
                    // reported with a count of 2.
                    byte[] data = Convert.FromBase64String(wsMessage.payload);
                    OnReceived(data, data.Length);
                    break;
				case OpenResourceSessionRequest:
					// A refused session runs Close, which attempts hc_stop, closes the socket and
					// stops pings, and then Open is released.
					if (wsMessage.status != StatusOk)
					{
						Close();
						_wsOpenedAndConnectedLock.Set();
						return;
					}
					else
					{
						OpenHcSessionOnServer();
					}
                    break;
				case WsServerStartRequest:	
					// This is the only path on which Open is released after a successful
					// handshake.
					_wsOpenedAndConnectedLock.Set();
				    break;
            }
        }

		private void WsOnOpened(object sender, EventArgs e)
	    {
			_log.Info("Establishing connection to resource");
			_log.Info(String.Format("Sending: {{\"action_name\":\"{0}\",\"email\":\"{1}\",\"unique_id\":\"{2}\"}}", OpenResourceSessionRequest, _connConf[UserEmail], _connConf[ServerUid]));
			_ws.Send(String.Format("{{\"action_name\":\"{0}\",\"email\":\"{1}\",\"unique_id\":\"{2}\"}}", OpenResourceSessionRequest, _connConf[UserEmail], _connConf[ServerUid]));
	    }

	    private void OpenHcSessionOnServer()
	    {
			_log.Info("Opening HC session on remote server");
			// The password is masked as *** in the log, but the real value is sent.
			_log.Info(String.Format("Sending: {{\"action_name\":\"{0}\",\"login\":\"{1}\",\"password\":\"{2}\"}}", WsServerStartRequest, AdminLogin, "***"));
			try
			{
				_ws.Send(String.Format("{{\"action_name\":\"{0}\",\"login\":\"{1}\",\"password\":\"{2}\"}}", WsServerStartRequest, AdminLogin, _connConf[Password]));
			}
			catch (Exception ex)
			{
				// If the socket is no longer open, it is reopened and the request is sent once
				// more. Any failure that remains releases Open so it does not wait indefinitely.
				Debug.WriteLine(ex.StackTrace);

				if (_ws.State != WebSocketState.Open)
				{
					try
					{
						_ws.Open();
						_ws.Send(String.Format("{{\"action_name\":\"{0}\",\"login\":\"{1}\",\"password\":\"{2}\"}}", WsServerStartRequest, AdminLogin, _connConf[Password]));
					}
					catch (Exception retryEx)
					{
						_log.Error("Sending HC start request failed", retryEx);
						_wsOpenedAndConnectedLock.Set();
					}
				}
				else
				{
					_log.Error("Sending HC start request failed", ex);
					_wsOpenedAndConnectedLock.Set();
				}
			}
	    }

	    public override void Open()
        {
			_log.Info("Opening WS to cloud 2.0");
	        // Reset clears a signal left over from an earlier close or error; without it WaitOne
	        // could return at once.
	        _wsOpenedAndConnectedLock.Reset();
	        _ws.Open();
	        _wsOpenedAndConnectedLock.WaitOne();
        }

	    public override void Close()
	    {
		    // hc_stop is tried first and a send failure is only logged. The finally block still
		    // closes the socket and stops the ping timer.
		    try
		    {
			    _log.Info("Closing HC session on remote server");
			    _log.Info(String.Format("Sending: {{\"action_name\":\"{0}\",\"login\":\"{1}\",\"password\":\"{2}\"}}", WsServerStopRequest, AdminLogin, "***"));
			    _ws.Send(String.Format("{{\"action_name\":\"{0}\",\"login\":\"{1}\",\"password\":\"{2}\"}}", WsServerStopRequest, AdminLogin, _connConf[Password]));
			}
		    catch (Exception e)
		    {
			    _log.Error(String.Format("Exception closing remote session, details: {0}", e.Message));
		    }

			finally
			{
				_ws.Close();
				_pingTimer.Stop();
			}
	    }

	    public override void SendBuf(byte[] buf, int count)
        {
            SendBuf(buf, count, 0);
        }

        public override void SendBuf(byte[] buf, int count, int startIndex)
        {
            // Copies count bytes starting at startIndex; if buf holds fewer than startIndex +
            // count bytes, the loop throws IndexOutOfRangeException. For example, buf {1,2,3,4}
            // with count 2 and startIndex 1 gives {2,3}, which is sent as payload "AgM=".
            byte[] data = new byte[count];
            
            for (int i = 0; i < count; i++)
            {
                data[i] = buf[startIndex + i];
            }

            var wsMsg = new WebSocketServerMessage
            {
                password = _connConf[Password],
                login = AdminLogin,
                action_name = WsServerRequest,
                payload = Convert.ToBase64String(data)
            };
		    _log.Info(String.Format("Sending: {{\"action_name\":\"{0}\",\"login\":\"{1}\",\"payload\":\"{2}\"}}", wsMsg.action_name, wsMsg.login, wsMsg.payload));

			// Null fields (source and status) are left out of the JSON. The log line above leaves
			// out the password.
			_ws.Send(JsonConvert.SerializeObject(wsMsg, Formatting.None, new JsonSerializerSettings {NullValueHandling = NullValueHandling.Ignore}));
        }

        public override ConnectionTypes GetConnectionType()
        {
            return ConnectionTypes.WebSocket;
        }

        public override string Describe()
        {
			return String.Format("Cloud 2.0, {0}", _connConf[ServerName]);
        }

        protected override bool IsConnectionOpened()
        {
            // Reflects only the socket state, not whether the hc_start handshake completed.
            return (_ws.State == WebSocketState.Open);
        }
    }
}
