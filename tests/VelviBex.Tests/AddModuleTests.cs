/*
 * Sets ConToPcb's singleton onto an emulated board through its non-public CreateFormatter and
 * Open, then keeps the formatter so that each test can record the replies it expects. Each test
 * then runs one scan or inclusion step of the ZWIR, Brinotia or EnOcean model against those
 * replies. It checks the device that comes out, and checks that a shipped library element fits its
 * class or type. The singleton is shared by every test, so the constructor sets it up again and
 * Dispose closes it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Threading;
using PCBConnection;
using Utils.Localisation;
using VelviBex.AddModule;
using VelviBex.AddModule.DataObjects;
using VelviBex.AddModule.Model;
using VelviBex.AddModule.View;
using VelviBex.Model;
using VelviBex.ViewModel;
using WELLERO.Helpers;
using WELLERO.Model;
using Xunit;

/// <summary>
/// The add-module wizard's scans and inclusions against a board emulated by PCBConnection,
/// reached through ConToPcb's own formatter.
/// </summary>
public class AddModuleTests : IDisposable
{
    /// <summary>
    /// Reaches the non-public instance members of ConToPcb and the models' private steps that Run
    /// invokes.
    /// </summary>
    private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;
    /// <summary>
    /// The emulation formatter the open link uses; Expect records request and reply pairs on it.
    /// </summary>
    private readonly IDefaultPCBCommandsFormatter board;

    /// <summary>
    /// The dispatcher is attached before the formatter is created and opened over LAN, and the
    /// formatter is read only after both calls.
    /// </summary>
    public AddModuleTests()
    {
        var link = ConToPcb.Singleton;
        link.AttachGUIDispatcher(Dispatcher.CurrentDispatcher);
        typeof(ConToPcb).GetMethod("CreateFormatter", Hidden).Invoke(link, new object[] { ConnectionTypes.Emulation, new PCBConnectionConfig() });
        typeof(ConToPcb).GetMethod("Open", Hidden).Invoke(link, new object[] { ConnectedByType.LAN });
        board = (IDefaultPCBCommandsFormatter)typeof(ConToPcb).GetProperty("CommandsFormatter", Hidden).GetValue(link);
    }

    /// <summary>
    /// xUnit builds a new instance for each test, so closing here lets the next constructor open
    /// the singleton afresh.
    /// </summary>
    public void Dispose()
    {
        ConToPcb.Singleton.Close();
    }

    // The board answers the request with each reply in turn, 200 ms apart.
    private void Expect(int destination, int command, byte[] request, int replyCommand, params byte[][] replies)
    {
        // Each reply comes back from the request's own destination; with three replies the delays
        // are 200, 400 and 600 ms. ReturnDataCount is a byte, so a reply must stay under 256
        // bytes.
        board.RecordEmulation(new EmulatorExpectedSendData { Destination = destination, Command = command, Data = request, DataCount = request.Length },
            replies.Select((r, i) => new EmulatorExpectedReturnData { ReturnSource = destination, ReturnCommand = replyCommand, ReturnData = r, ReturnDataCount = (byte)r.Length, ReturnDelay = TimeSpan.FromMilliseconds(200 * (i + 1)) }).ToList());
    }

    /// <summary>
    /// Invokes a non-public instance method by name; a missing name makes GetMethod return null,
    /// and the step's own exceptions come back wrapped in TargetInvocationException.
    /// </summary>
    private static object Run(object model, string step, params object[] args)
    {
        return model.GetType().GetMethod(step, Hidden).Invoke(model, args);
    }

    private static byte[] Bytes(params object[] parts)
    {
        // Strings add their ASCII bytes with no terminator, arrays are copied in, and any other
        // value goes through Convert.ToByte, which throws above 255; e.g. Bytes(1, "eth0", 0)
        // gives 1, 'e', 't', 'h', '0', 0.
        return parts.SelectMany(p => p is string s ? Encoding.ASCII.GetBytes(s) : p is byte[] b ? b : new[] { Convert.ToByte(p) }).ToArray();
    }

    // A scan report: interface and address, each ended by a zero byte, then vendor, class and version.
    private static byte[] Report(string networkInterface, string address, ushort classId)
    {
        // The vendor 7 and the class id are written in the host's byte order. Report("eth0",
        // "fd00::9", 150) gives "eth0", 0, "fd00::9", 0, 7, 0, 150, 0, 1, 2 on a little-endian
        // machine.
        return Bytes(networkInterface, 0, address, 0, BitConverter.GetBytes((ushort)7), BitConverter.GetBytes(classId), 1, 2);
    }

    // The wizard makes each found device from the shipped library element its model's filter selects.
    private static Dictionary<string, ReadOnlyCollection<OneVEInPickerViewModel>> ShippedModules()
    {
        // Phrases are started before the library loads, as App.OnStartup does.
        XmlStringProvider.InitializeForDefaultPhrases();
        VectorElementsManager.Initialize(StartupTests.ShippedLibrary());
        return new VEPickerViewModel().AddModuleVEs;
    }

    [Fact]
    public void GatewayScanListsEachReportedGatewayOnce()
    {
        // Three reports come back, two of them identical; the test expects exactly one gateway, so
        // both the repeat and the class-150 report must be left out of the list.
        Expect(ConToPcb.OTHERS, 0x07, new byte[] { 1, 0 }, 0x08,
            Report("eth0", "fd00::12:3456", 12), Report("eth0", "fd00::12:3456", 12), Report("eth0", "fd00::9", 150));
        bool stop = false;

        // A null parent asks for gateways; passing a gateway, as the next test does, asks for the
        // modules behind it.
        var gateway = (ZwirGateway)Assert.Single(ZwirModel.ScanDevices(null, 1, ref stop));

        // Address and interface are joined in the IPv6 scoped form address%interface.
        Assert.Equal("fd00::12:3456%eth0", gateway.GatewayID);
        Assert.Equal(12, gateway.ClassID);
        // The expected PAN id 0x123456 matches the address's last two groups, 12:3456.
        Assert.Equal(0x123456u, gateway.PanID);
        Assert.NotNull(OneVEInPickerViewModelFactory.GetVMByProtocolAndClass(ShippedModules(), VEProtocol.ZWIR, gateway.ClassID));
    }

    [Fact]
    public void ModuleScanListsOnlyModulesBehindTheGateway()
    {
        var gateway = new ZwirGateway { GatewayID = "fd00::1%eth0", ClassID = 12 };
        // The request carries the gateway ID split back at '%' into the interface and the address,
        // each ended by a zero. Of the two reports, only the eth0 one must become a module.
        Expect(ConToPcb.OTHERS, 0x09, Bytes(1, "eth0", 0, "fd00::1", 0), 0x0A,
            Report("wlan0", "fd00::6", 150), Report("eth0", "fd00::5", 150));
        bool stop = false;

        var module = (ZwirModule)Assert.Single(ZwirModel.ScanDevices(gateway, 1, ref stop));

        Assert.Equal("fd00::5", module.IPv6Address);
        Assert.Equal(150, module.ClassID);
        // The module holds the very gateway object that was scanned, not a copy.
        Assert.Same(gateway, module.gateway);
        Assert.NotNull(OneVEInPickerViewModelFactory.GetVMByProtocolAndClass(ShippedModules(), VEProtocol.ZWIR, module.ClassID));
    }

    [Fact]
    public void BoardModuleTakesTheClassTheBoardProgrammed()
    {
        var model = new BrinotiaModel(null, null) { SelectedDevice = new BrinotiaDevice() };
        // The board answers the include request twice. The test expects the class, 33, to come
        // from the second reply's last byte.
        Expect(ConToPcb.COM, 0x41, new byte[] { 0, 0, 240 }, 0x41, new byte[] { 1, 1 }, new byte[] { 2, 33 });

        // The 240 passed to Include is the last byte of the request recorded above.
        var status = (ExecutionStatus)Run(model, "Include", new NameValuePair(240));

        Assert.True(status.Success, status.ErrorMessage);
        Assert.Equal(33, model.SelectedDevice.ClassId);
        Assert.NotNull(OneVEInPickerViewModelFactory.GetVMByProtocolAndClass(ShippedModules(), VEProtocol.BrinotiaGeneric, model.SelectedDevice.ClassId));
    }

    [Fact]
    public void BoardModuleNotProgrammedInTimeFails()
    {
        var model = new BrinotiaModel(null, null) { SelectedDevice = new BrinotiaDevice() };
        // Here the second reply is the single byte 3, and Include must report failure with the
        // not-programmed-in-time phrase instead of throwing.
        Expect(ConToPcb.COM, 0x41, new byte[] { 0, 0, 240 }, 0x41, new byte[] { 1, 1 }, new byte[] { 3 });

        var status = (ExecutionStatus)Run(model, "Include", new NameValuePair(240));

        Assert.False(status.Success);
        Assert.Equal(AddModule_Res.ErrorDeviceWasNotProgrammedInSpecifiedTime, status.ErrorMessage);
    }

    [Fact]
    public void EnOceanDeviceTakesTheIdAndTypeTheBoardReported()
    {
        var model = new EnOceanModel(null, null) { SelectedDevice = new EnOceanDevice() };
        // The reply's four bytes after the first, 78 56 34 12, must read little-endian as ID
        // 0x12345678, and its last byte as RORG 0xA5.
        Expect(ConToPcb.OTHERS, 0x11, new byte[] { 0 }, 0x12, new byte[] { 0, 0x78, 0x56, 0x34, 0x12, 0xA5 });

        var status = (ExecutionStatus)Run(model, "Include", new NameValuePair(5));

        Assert.True(status.Success, status.ErrorMessage);
        Assert.Equal(0x12345678u, model.SelectedDevice.ID);
        Assert.Equal(0xA5, model.SelectedDevice.RORG);
        // At least one shipped EnOcean element must have the reported RORG as its type.
        Assert.Contains(OneVEInPickerViewModelFactory.GetVMListForProtocol(ShippedModules(), MemCellHelper.GetProtocolValue(VEProtocol.EnOceanGeneric)),
            ve => EnOceanDevice.GetEnOceanType(ve.VEProperties) == model.SelectedDevice.RORG);
    }
}
