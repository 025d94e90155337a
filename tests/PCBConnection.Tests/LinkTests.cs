/*
 * Tests the TCP and WebSocket links of PCBConnection against fake peers on loopback ports that the
 * OS chooses. The TCP tests check sending a slice of a buffer, receiving, closing, loss of the
 * peer and the error when nobody listens. The WebSocket test runs a small relay on a background
 * task. It does the upgrade handshake, records each JSON message the link sends and answers with
 * the session steps the link waits for. Then it checks the order of the messages and the Base64
 * frame payloads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PCBConnection;
using PCBConnection.Exceptions;
using Xunit;

public class LinkTests
{
    [Fact]
    public void TcpLinkSendsReceivesAndCloses()
    {
        // Port 0 asks the OS for a free port, read back from LocalEndpoint.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var con = ConnectionFactory.CreateConnection(ConnectionTypes.Tcp, new PCBConnectionConfig { ["IP"] = "127.0.0.1", ["Port"] = ((IPEndPoint)listener.LocalEndpoint).Port.ToString() });
        var received = new TaskCompletionSource<byte[]>();
        con.Received += (b, n) => received.TrySetResult(b.Take(n).ToArray());
        con.Open();
        using (var peer = listener.AcceptTcpClient())
        {
            var stream = peer.GetStream();
            // The assertion below shows this sends the bytes 1, 2, 3 and skips the leading 9.
            con.SendBuf(new byte[] { 9, 1, 2, 3 }, 3, 1);
            Assert.Equal(new byte[] { 1, 2, 3 }, new BinaryReader(stream).ReadBytes(3));
            stream.Write(new byte[] { 7, 8 }, 0, 2);
            // Received is raised asynchronously; waiting at most 5 seconds turns a missing event
            // into a failure instead of a hang.
            Assert.True(received.Task.Wait(5000));
            Assert.Equal(new byte[] { 7, 8 }, received.Task.Result);
            con.Close();
            Assert.False(con.Opened);
            // A read of zero bytes means the link closed its end of the socket.
            Assert.Equal(0, stream.Read(new byte[1], 0, 1));
        }
        listener.Stop();
    }

    [Fact]
    public void TcpLinkReportsThePeerClosingTheConnection()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var con = ConnectionFactory.CreateConnection(ConnectionTypes.Tcp, new PCBConnectionConfig { ["IP"] = "127.0.0.1", ["Port"] = ((IPEndPoint)listener.LocalEndpoint).Port.ToString() });
        var lost = new TaskCompletionSource<bool>();
        con.ConnectionLost += () => lost.TrySetResult(true);
        con.Open();
        // The server side is accepted and closed at once; the link must notice and raise
        // ConnectionLost.
        listener.AcceptTcpClient().Close();

        Assert.True(lost.Task.Wait(5000));
        listener.Stop();
    }

    [Fact]
    public void TcpLinkWithoutListenerFailsToOpen()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        // After the listener stops, the port refuses connections, so Open must throw
        // ConnectionOpeningException wrapping a SocketException.
        listener.Stop();
        var con = ConnectionFactory.CreateConnection(ConnectionTypes.Tcp, new PCBConnectionConfig { ["IP"] = "127.0.0.1", ["Port"] = port.ToString() });
        Assert.IsType<SocketException>(Assert.Throws<ConnectionOpeningException>(() => con.Open()).InnerException);
    }

    [Fact]
    public void WebSocketLinkOpensRelaySessionAndCarriesFramesInBase64()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var sent = new List<JObject>();
        var relay = Task.Run(() =>
        {
            using (var client = listener.AcceptTcpClient())
            {
                var s = client.GetStream();
                // Each ReadText records one client message, and the reply after it moves the link
                // to its next step.
                Handshake(s);
                sent.Add(ReadText(s));
                SendText(s, "{\"action_name\":\"open_client_to_resource_session\",\"status\":\"ok\"}");
                sent.Add(ReadText(s));
                SendText(s, "{\"action_name\":\"hc_start\"}");
                sent.Add(ReadText(s));
                // The formatter decodes this Base64 payload and raises CommandReceived with
                // command 0x11, as asserted below.
                SendText(s, "{\"action_name\":\"hc_response\",\"payload\":\"" + Convert.ToBase64String(new byte[] { 0xAA, 2, 1, 0x11, 1, 0, 7, 0xBE }) + "\"}");
                sent.Add(ReadText(s));
            }
        });
        var con = ConnectionFactory.CreateConnection(ConnectionTypes.WebSocket, new PCBConnectionConfig
        {
            [PCBConnection.WebSocket.Address] = "ws://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/",
            [PCBConnection.WebSocket.UserEmail] = "user@example.org",
            [PCBConnection.WebSocket.ServerUid] = "uid-1",
            [PCBConnection.WebSocket.Password] = "secret",
        });
        var formatter = DefaultPCBCommandsFormatterFactory.CreateDefaultPCBCommandsFormatter(DefaultPCBCommandsFormatters.WebSockets, con);
        var received = new TaskCompletionSource<int>();
        formatter.CommandReceived += (src, cmd, d, n) => received.TrySetResult(cmd);
        // Open blocks until the relay sends hc_start; running it on a task with a 10-second limit
        // turns a hang into a failure.
        Assert.True(Task.Run(() => con.Open()).Wait(10000), "the link did not wait for hc_start");
        formatter.Send(2, 0x10);
        Assert.True(received.Task.Wait(5000));
        Assert.Equal(0x11, received.Task.Result);
        con.Close();
        // The relay reads its fourth message after Close. Waiting for the relay makes sure that
        // message is in sent before the list is read on this thread.
        Assert.True(relay.Wait(5000));
        listener.Stop();
        Assert.Equal(new[] { "open_client_to_resource_session", "hc_start", "hc_request", "hc_stop" }, sent.ConvertAll(m => (string)m["action_name"]));
        Assert.Equal("uid-1", (string)sent[0]["unique_id"]);
        Assert.Equal("secret", (string)sent[1]["password"]);
        Assert.Equal(new byte[] { 0xAA, 1, 2, 0x10, 0, 0, 0xB9 }, Convert.FromBase64String((string)sent[2]["payload"]));
    }

    // RFC 6455 server side: answers the upgrade request, reads masked client frames, writes plain text frames.
    static void Handshake(Stream s)
    {
        var head = "";
        while (!head.EndsWith("\r\n\r\n")) head += (char)s.ReadByte();
        var key = Regex.Match(head, @"Sec-WebSocket-Key:\s*(\S+)", RegexOptions.IgnoreCase).Groups[1].Value;
        // The accept value is the Base64 of SHA-1 over the client key joined with the fixed GUID
        // of the WebSocket protocol.
        var accept = Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
        var answer = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
        s.Write(answer, 0, answer.Length);
    }

    static JObject ReadText(Stream s)
    {
        var r = new BinaryReader(s);
        while (true)
        {
            // The low nibble of byte one is the opcode and the low 7 bits of byte two the length.
            // A length of 126 means a 16-bit big-endian length follows, so bytes 0x01 0x2C give
            // 300.
            int opcode = r.ReadByte() & 0x0F, len = r.ReadByte() & 0x7F;
            if (len == 126) len = r.ReadByte() << 8 | r.ReadByte();
            // Client frames carry a 4-byte mask key, and each payload byte is XORed with key[i %
            // 4].
            var mask = r.ReadBytes(4);
            var data = r.ReadBytes(len);
            for (int i = 0; i < len; i++) data[i] ^= mask[i % 4];
            // Frames that are not text, such as pings, are skipped and reading goes on.
            if (opcode == 1) return JObject.Parse(Encoding.UTF8.GetString(data));
        }
    }

    static void SendText(Stream s, string text)
    {
        var data = Encoding.UTF8.GetBytes(text);
        // 0x81 marks a final text frame. One unmasked length byte fits only payloads shorter than
        // 126 bytes.
        s.Write(new byte[] { 0x81, (byte)data.Length }, 0, 2);
        s.Write(data, 0, data.Length);
    }
}
