/*
 * Tests VelviBex against a fake board reached over loopback TCP, plus the parsing of Wi-Fi lines
 * and the user and group store. Each DeviceTests test starts a listener, opens ConToPcb's
 * connection to it, and then acts as the board: it reads the frames ConToPcb sends and writes
 * replies back. ConToPcb.Singleton is shared by every test, so the constructor opens it and
 * Dispose closes it.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Newtonsoft.Json;
using VelviBex.Model;
using VelviBex.Model.BrinotiaFileSystem;
using VelviBex.ServerManagement.Classes;
using VelviBex.UsersManagement.Model;
using Xunit;

// ConToPcb and the program's settings are process-wide, so the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class DeviceTests : IDisposable
{
    // A board on loopback speaking the 16-bit-count frame: AA, sender, destination, command,
    // count (LE16), data, XOR of all bytes before it.
    private readonly TcpListener board = new TcpListener(IPAddress.Loopback, 0);
    /// <summary>
    /// Board end of the accepted connection; ReadFrame and Reply both use it.
    /// </summary>
    private Stream link;

    public DeviceTests()
    {
        // Port 0 makes the system pick a free port at Start, and LocalEndpoint then reports it, so
        // Start has to come before OpenByIP.
        board.Start();
        ConToPcb.Singleton.AttachGUIDispatcher(Dispatcher.CurrentDispatcher);
        ConToPcb.Singleton.OpenByIP((IPEndPoint)board.LocalEndpoint);
        // Blocks until ConToPcb's connection from OpenByIP arrives.
        link = board.AcceptTcpClient().GetStream();
    }

    public void Dispose()
    {
        // Closing the singleton lets the next test's constructor open it again.
        ConToPcb.Singleton.Close();
        board.Stop();
    }

    /// <summary>
    /// Reads one frame from ConToPcb and returns its data; for example, count bytes 0x0C, 0x02 give
    /// 12 | 512 = 524 data bytes.
    /// </summary>
    private byte[] ReadFrame(out int command)
    {
        var r = new BinaryReader(link);
        var head = r.ReadBytes(6);
        command = head[3];
        var data = r.ReadBytes(head[4] | head[5] << 8);
        // Reads the trailing XOR byte and drops it, so the next read starts at the next frame.
        r.ReadByte();
        return data;
    }

    private void Reply(int command, params byte[] data)
    {
        // Frames a reply as the board: sender ConToPcb.MAIN, destination 1, and the count in two
        // little-endian bytes.
        var frame = new byte[] { 0xAA, ConToPcb.MAIN, 1, (byte)command, (byte)data.Length, (byte)(data.Length >> 8) }.Concat(data).ToList();
        // XOR of every byte before it, 0xAA included.
        frame.Add(frame.Aggregate((a, b) => (byte)(a ^ b)));
        link.Write(frame.ToArray(), 0, frame.Count);
    }

    [Fact]
    public void QueuedCommandIsSentAndMatchedByItsReply()
    {
        ConToPcb.Singleton.SendMainInfo(new CommandHandler { MyEvent = RecCommandsEvents.MainInfo });
        ReadFrame(out int command);
        Assert.Equal(0x1D, command);
        // The reply's data is handed whole to WaitForEvent, and the matched command leaves the
        // queue.
        Reply(0x1D, 3, 0x41, 0x42, 0x43);
        Assert.True(ConToPcb.Singleton.WaitForEvent(RecCommandsEvents.MainInfo, TimeSpan.FromSeconds(5), out byte[] data));
        Assert.Equal(new byte[] { 3, 0x41, 0x42, 0x43 }, data);
        Assert.True(ConToPcb.Singleton.CommandQueue.IsEmpty);
        // The event is consumed by the first wait, so a second wait runs out after 100 ms with
        // null data.
        Assert.False(ConToPcb.Singleton.WaitForEvent(RecCommandsEvents.MainInfo, TimeSpan.FromMilliseconds(100), out data));
        Assert.Null(data);
    }

    [Theory]
    [InlineData(0x02, 0x1D, true)]
    [InlineData(0x03, 0x1D, false)]
    [InlineData(0x02, 0x1E, false)]
    public void HandlerTakesOnlyTheReplyOfItsCommandFromItsDestination(int sender, int command, bool matches)
    {
        var handler = new CommandHandler { Destination = ConToPcb.MAIN, Command = 0x1D, Sent = true };
        // With the final argument 1, the matched handler keeps only the first data byte, {9}; a
        // mismatch leaves ReceivedData null.
        Assert.Equal(matches, handler.CheckIfNotify(sender, command, new byte[] { 9, 9 }, 1));
        Assert.Equal(matches ? new byte[] { 9 } : null, handler.ReceivedData);
    }

    [Theory]
    [InlineData(0, true)]
    [InlineData(5, false)]
    public void FileIsWrittenBlockByBlockAndAnErrorCodeStopsIt(byte code, bool ok)
    {
        // Write waits for the board's replies, which this thread sends, so it runs on another
        // task.
        var write = Task.Run(() => new BrinotiaFileSystem("prjx").Write(new byte[600], new StandardArrayPartitioner(), null));
        var block = ReadFrame(out int command);
        Assert.Equal(0x3D, command);
        // Six hundred bytes go out as a 512-byte block and then an 88-byte block; after the name,
        // the header holds the offset as LE32, then the block length as LE16 (0,2 = 512).
        Assert.Equal(new byte[] { 0x70, 0x72, 0x6A, 0x78, 0, 0, 0, 0, 0, 2, 0, 0 }, block.Take(12));
        Assert.Equal(512 + 12, block.Length);
        // Code 0 lets Write go on; code 5 makes it throw BrinotiaFileSystemOperationException with
        // Result 5, which Task.Wait wraps in AggregateException.
        Reply(0x3D, code);
        if (ok)
        {
            Assert.Equal(new byte[] { 0, 2, 0, 0, 88, 0, 2, 0 }, ReadFrame(out command).Skip(4).Take(8));
            Reply(0x3D, code);
            Assert.True(write.Wait(5000));
        }
        else
        {
            var e = Assert.Throws<AggregateException>(() => write.Wait(5000)).InnerException;
            Assert.Equal(code, (int)((BrinotiaFileSystemOperationException)e).Result);
        }
    }

    private class Reader : IRamReader
    {
        /// <summary>
        /// Lets the test wait for a callback that comes from another thread.
        /// </summary>
        public readonly TaskCompletionSource<Tuple<ReadStatus, byte[]>> Done = new TaskCompletionSource<Tuple<ReadStatus, byte[]>>();
        public void ReadRam(ReadStatus status, byte[] readRam, int startAddress, int byteCount) => Done.SetResult(Tuple.Create(status, readRam));
    }

    [Fact]
    public void RamReadForAnElementIsAnsweredOrTimesOut()
    {
        var answered = new Reader();
        var unanswered = new Reader();
        ConToPcb.Singleton.SendReadRamForId(0x0102, 2, TimeSpan.FromSeconds(5), answered);
        // Id 0x0102 goes out little-endian as 2,1, followed by the count 2 as 2,0.
        Assert.Equal(new byte[] { 2, 1, 2, 0 }, ReadFrame(out int command));
        Assert.Equal(0x2C, command);
        // Sent while the first read still waits; its reply never comes, so its 100 ms timeout
        // gives ReadTimeout.
        ConToPcb.Singleton.SendReadRamForId(0x0300, 1, TimeSpan.FromMilliseconds(100), unanswered);
        // The leading 2,1 match the first read's id, and that reader gets the whole data, id
        // included.
        Reply(0x2C, 2, 1, 0, 7, 8);
        Assert.True(answered.Done.Task.Wait(5000));
        Assert.Equal(ReadStatus.ReadSuccess, answered.Done.Task.Result.Item1);
        Assert.Equal(new byte[] { 2, 1, 0, 7, 8 }, answered.Done.Task.Result.Item2);
        Assert.True(unanswered.Done.Task.Wait(5000));
        Assert.Equal(ReadStatus.ReadTimeout, unanswered.Done.Task.Result.Item1);
    }

    [Fact]
    public void MobilePreviewOpensThePanelAtTheLanAddressOnly()
    {
        // While connected, a null last argument is passed as an empty quoted string.
        Assert.Equal("\"MobilePanel\" \"127.0.0.1\" \"de-DE\" \"\"", ConToPcb.Singleton.MobilePanelViewerArguments("de-DE", null));
        ConToPcb.Singleton.Close();
        // After Close the arguments are null, even when a password is given.
        Assert.Null(ConToPcb.Singleton.MobilePanelViewerArguments("de-DE", "secret"));
    }
}

public class UsersAndNetworkTests
{
    [Theory]
    [InlineData("\"Home net\" WPA2 -60", "Home net", 0)]
    [InlineData("\"Cafe\" open -70", "Cafe", 1)]
    public void ScanLineGivesNameAndPasswordNeed(string line, string name, int visiblePasswordField)
    {
        // A WPA2 line gives VisiblePasswordField 0, and an open network gives 1.
        var wifi = new NetworkInfo(line, false);
        Assert.Equal(name, wifi.Name);
        Assert.Equal(visiblePasswordField, wifi.VisiblePasswordField);
        Assert.False(wifi.IsConnected);
    }

    [Theory]
    [InlineData("\"Home\" connected", true)]
    [InlineData("\"Home\" disconnected", false)]
    public void StatusLineTellsWhetherConnected(string line, bool connected)
    {
        Assert.Equal(connected, new NetworkInfo(line).IsConnected);
    }

    [Fact]
    public void GroupsGetFreshIdsAndUniqueNamesAndGroupZeroStays()
    {
        var security = new Security { Groups = new[] { new Group { Id = 0, Name = "Administrators" } } };
        // A name that is already taken gets no group.
        Assert.Null(security.GetNewGroup("Administrators"));
        var kitchen = security.GetNewGroup("Kitchen");
        security.AddGroup(kitchen);
        security.AddGroup(security.GetNewGroup("Garden"));
        Assert.Equal(new[] { 0, 1, 2 }, security.Groups.Select(g => g.Id));
        // Deleting group 0 leaves it in place; deleting Kitchen removes id 1 and keeps 2.
        security.DeleteGroup(0);
        security.DeleteGroup(kitchen.Id);
        Assert.Equal(new[] { 0, 2 }, security.Groups.Select(g => g.Id));
    }

    [Fact]
    public void SecurityJsonRoundTripsUsersAndGroups()
    {
        var security = new Security { Users = new[] { new User { Login = "admin", Password = User.GetHashedPassword("admin") } } };
        security.AddGroup(security.GetNewGroup("Kitchen"));
        security.Groups[0].AddToReadOnly(7);
        string json = JsonConvert.SerializeObject(security);
        // The hash is written under the lowercase key "password".
        Assert.Contains("\"password\":\"21116c86a1014b6bfdd29734201ca434\"", json);
        var back = JsonConvert.DeserializeObject<Security>(json);
        Assert.Equal("admin", back.Users[0].Login);
        Assert.Equal(new[] { 7 }, back.Groups[0].ReadOnly);
    }
}
