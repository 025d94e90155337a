/*
 * Wires Answer to the formatter's CommandSent before the link opens, so every command ConToPcb
 * sends gets its reply computed and recorded at send time. The fields act as the board's state,
 * shared between a key change and the logins after it. LogIn drives Connector's two-step sign-in
 * and hands each reply to the sent command's callback itself. Dispose closes the shared singleton
 * so that the next test starts over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Threading;
using PCBConnection;
using VelviBex.Model;
using VelviBex.ProjectManagement.Model;
using VelviBex.ProjectManagement.ViewModel;
using VelviBex.ServerManagement.Classes.ServerCommands;
using VelviBex.UsersManagement.Model;
using Xunit;

// ConToPcb over PCBConnection's emulation link. The board keeps the secret the key change sends
// it, answers a login request with a challenge and accepts the login key MD5(challenge + secret).
public class BoardLinkTests : IDisposable
{
    private readonly IDefaultPCBCommandsFormatter board;
    private readonly byte[] challenge = { 9, 8, 7, 6, 5, 4, 3, 2 };
    /// <summary>
    /// The starting secret; a login signed with any other secret fails until a key change the board
    /// accepts replaces it.
    /// </summary>
    private string boardSecret = "factory";
    /// <summary>
    /// 1 makes the board accept the key change, 0 makes it refuse, and null leaves it silent.
    /// </summary>
    private byte? keyChangeReply = 1;
    /// <summary>
    /// The queued command last answered; LogIn passes its ReceivedData to its Callback.
    /// </summary>
    private CommandHandler sent;

    public BoardLinkTests()
    {
        const BindingFlags own = BindingFlags.NonPublic | BindingFlags.Instance;
        ConToPcb.Singleton.AttachGUIDispatcher(Dispatcher.CurrentDispatcher);
        typeof(ConToPcb).GetMethod("CreateFormatter", own).Invoke(ConToPcb.Singleton, new object[] { ConnectionTypes.Emulation, new PCBConnectionConfig() });
        board = (IDefaultPCBCommandsFormatter)typeof(ConToPcb).GetProperty("CommandsFormatter", own).GetValue(ConToPcb.Singleton);
        // Subscribing before Open means no command sent by the opened link goes unanswered.
        board.CommandSent += Answer;
        typeof(ConToPcb).GetMethod("Open", own).Invoke(ConToPcb.Singleton, new object[] { ConnectedByType.LAN });
    }

    public void Dispose()
    {
        ConToPcb.Singleton.Close();
    }

    private void Answer(int destination, int command, byte[] data, int count)
    {
        byte[] reply = null;
        // Picks the first queued handler already sent with this command id; First throws if none
        // matches.
        sent = ConToPcb.Singleton.CommandQueue.Values.First(h => h.Sent && h.Command == command);
        switch (command)
        {
            case 0x1C:
                // The key change data is a length byte followed by that many ASCII bytes; the
                // secret changes only on an accepted change, so a refused or silent change leaves
                // the old secret in force.
                if (keyChangeReply == 1)
                    boardSecret = Encoding.ASCII.GetString(data, 1, data[0]);
                // With no reply nothing is recorded, so the key change runs out its timeout.
                reply = keyChangeReply.HasValue ? new[] { keyChangeReply.Value } : null;
                break;
            case 0x1A:
                reply = challenge;
                break;
            case 0x1B:
                // The login key is accepted only if the first count bytes sent equal MD5 of the
                // eight challenge bytes followed by the secret's ASCII bytes.
                using (var md5 = MD5.Create())
                    reply = new byte[] { (byte)(md5.ComputeHash(challenge.Concat(Encoding.ASCII.GetBytes(boardSecret)).ToArray()).SequenceEqual(data.Take(count)) ? 1 : 0) };
                break;
        }
        if (reply != null)
            board.RecordEmulation(null, new EmulatorExpectedReturnData { ReturnSource = ConToPcb.MAIN, ReturnCommand = command, ReturnData = reply, ReturnDataCount = (byte)reply.Length });
    }

    // The key change as ChangeConnAuthKeyDialog sends it.
    private static BasicCommand KeyChange(string key)
    {
        // The two-second timeout bounds how long the silent case waits before Run throws.
        return new BasicCommand { commandId = RecCommandsEvents.ChangeConnectionAuthKeyRet, parameters = new List<object> { User.GetHashedPassword(key) }, TimeoutSec = 2 };
    }

    // Connector's sign-in with the connection's data. ConToPcb hands a reply to its request's
    // callback through Dispatcher.BeginInvoke(Delegate, object[]), which Mono lacks, so the test
    // hands each reply on as the GUI thread does.
    private bool LogIn(PcbConnectionData data)
    {
        // Stays null until the callback runs; .Value throws if sign-in never completes.
        bool? loggedIn = null;
        new Connector(null) { ConnectionModel = new PcbModel { ConnectionData = data } }.AuthenticateConnectionByAuthKey(null, "default", ok => loggedIn = ok);
        // ConnectRequest and then ConnectAuthKey must each arrive within five seconds, and each
        // reply is handed on as a successful result.
        foreach (var reply in new[] { RecCommandsEvents.ConnectRequest, RecCommandsEvents.ConnectAuthKey })
        {
            Assert.True(ConToPcb.Singleton.WaitForEvent(reply, TimeSpan.FromSeconds(5)));
            sent.Callback(Tuple.Create(true, sent.ReceivedData));
        }
        return loggedIn.Value;
    }

    private static PcbConnectionData Typed(string key)
    {
        var data = new PcbConnectionData { Password = key };
        data.GeneratePassword();
        return data;
    }

    [Fact]
    public void LoginAfterKeyChangeSignsWithTheSecretTheBoardWasGiven()
    {
        // The login with the new key must pass and the login with the old key must fail. Then the
        // hashed key, stored under a random server GUID, must let data carrying only that GUID log
        // in.
        var change = KeyChange("new key");
        change.Run();
        Assert.True(change.ExecutionStatus);

        Assert.True(LogIn(Typed("new key")));
        Assert.False(LogIn(Typed("old key")));

        var typed = Typed("new key");
        string server = Guid.NewGuid().ToString();
        Assert.True(Trustee.Instance.WritePassword(server, typed.PasswordEncrypted, typed.MyHashedPassword));
        Assert.True(LogIn(new PcbConnectionData { GUIDString = server }));
    }

    [Theory]
    [InlineData((byte)0)]
    [InlineData(null)]
    public void KeyChangeFailsOnARefusalOrWithoutReply(byte? reply)
    {
        // Both a refusal (0) and silence (null) must leave the board's secret at the factory
        // value, so the new key is rejected.
        keyChangeReply = reply;
        var change = KeyChange("new key");
        if (reply.HasValue)
        {
            change.Run();
            Assert.False(change.ExecutionStatus);
        }
        else
        {
            Assert.Throws<CommandTimeoutException>(() => change.Run());
        }
        Assert.False(LogIn(Typed("new key")));
    }
}
