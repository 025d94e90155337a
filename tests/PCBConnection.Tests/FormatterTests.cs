/*
 * Runs each default PCB command formatter over an emulated connection. The emulator answers with a
 * recorded reply only when it receives the recorded frame, so a reply arrives only if Send wrote
 * that frame byte for byte.
 */
using System.Threading.Tasks;
using PCBConnection;
using Xunit;

/// <summary>
/// In these frames the last byte equals the XOR of all the bytes before it, for example
/// 0xAA^1^2^0x10^2^5^6 = 0xB8. The 16-bit and WebSockets layouts add a 0 byte after the count,
/// which leaves that value unchanged. The last case swaps the reply's 0xBE for 0x00.
/// </summary>
public class FormatterTests
{
    // Send(2, 0x10, {5, 6}) must go out as the recorded frame; the board's reply frame is parsed into
    // {sender, command, count, first data byte (-1 for none)}; a bad checksum arrives as command 0xFF.
    [Theory]
    [InlineData(DefaultPCBCommandsFormatters.ExtendedAddressing_8BitsCount, new byte[] { 0xAA, 1, 2, 0x10, 2, 5, 6, 0xB8 }, new byte[] { 0xAA, 2, 1, 0x11, 1, 7, 0xBE }, new[] { 2, 0x11, 1, 7 })]
    [InlineData(DefaultPCBCommandsFormatters.ExtendedAddressing_16BitsCount, new byte[] { 0xAA, 1, 2, 0x10, 2, 0, 5, 6, 0xB8 }, new byte[] { 0xAA, 2, 1, 0x11, 1, 0, 7, 0xBE }, new[] { 2, 0x11, 1, 7 })]
    [InlineData(DefaultPCBCommandsFormatters.WebSockets, new byte[] { 0xAA, 1, 2, 0x10, 2, 0, 5, 6, 0xB8 }, new byte[] { 0xAA, 2, 1, 0x11, 1, 0, 7, 0xBE }, new[] { 2, 0x11, 1, 7 })]
    [InlineData(DefaultPCBCommandsFormatters.ExtendedAddressing_16BitsCount, new byte[] { 0xAA, 1, 2, 0x10, 2, 0, 5, 6, 0xB8 }, new byte[] { 0xAA, 2, 1, 0x11, 1, 0, 7, 0x00 }, new[] { 2, 0xFF, 0, -1 })]
    public void FormatterFramesCommandAndParsesReply(DefaultPCBCommandsFormatters type, byte[] frame, byte[] reply, int[] expected)
    {
        var con = ConnectionFactory.CreateConnection(ConnectionTypes.Emulation, new PCBConnectionConfig());
        var formatter = DefaultPCBCommandsFormatterFactory.CreateDefaultPCBCommandsFormatter(type, con);
        var received = new TaskCompletionSource<int[]>();
        // TrySetResult keeps only the first reply, so a later one cannot replace the values that
        // are checked.
        formatter.CommandReceived += (s, c, d, n) => received.TrySetResult(new[] { s, c, n, d == null ? -1 : d[0] });
        formatter.RecordEmulation(frame, new EmulatorExpectedReturnBuffer { Buffer = reply });
        con.Open();
        // The arguments 2, 0x10, {5, 6} and count 2 reappear in the frame as the bytes 2, 0x10, 2,
        // 5, 6 after 0xAA and 1.
        formatter.Send(2, 0x10, new byte[] { 5, 6 }, 2);
        // Wait gives false after 5000 ms without a reply, which is how a frame that differs from
        // the recorded one shows up.
        Assert.True(received.Task.Wait(5000), "no reply: the frame sent differs from the recorded one");
        con.Close();
        Assert.Equal(expected, received.Task.Result);
    }
}
