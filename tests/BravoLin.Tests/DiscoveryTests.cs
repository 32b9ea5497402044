using BravoLin.Models;
using BravoLin.Services;
using BravoLin.Utilities;
using RalmedexDevice;
using System.Globalization;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Xunit;

namespace BravoLin.Tests;

/// <summary>
/// Discovery through DeviceCollectionManager, as App builds it, against the device stand-in on
/// loopback. The stand-in's ports are fixed, so these tests share one class and run one at a time.
/// </summary>
public class DiscoveryTests
{
    /// <summary>
    /// The same client objects go to the manager in StartManager and are read directly for their
    /// message and response counters.
    /// </summary>
    private readonly StandardDiscoverClient standardClient = new StandardDiscoverClient { BroadcastAddress = IPAddress.Loopback };
    private readonly LegacyToolboxDiscoverClient legacyClient = new LegacyToolboxDiscoverClient { BroadcastAddress = IPAddress.Loopback };

    /// <summary>
    /// The first IPv4 address of the interface that NetworkHelper chooses.
    /// </summary>
    private static readonly IPAddress ThisPcIpAddress = NetworkHelper.GetNetworkInterface().GetIPProperties().UnicastAddresses
        .First(a => a.Address.AddressFamily == AddressFamily.InterNetwork).Address;

    private static IPAddress OffThisSubnet()
    {
        byte[] bytes = ThisPcIpAddress.GetAddressBytes();
        bytes[0] ^= 0x80;
        return new IPAddress(bytes);
    }

    /// <summary>
    /// Devices built here differ only in the last MAC byte, so tests tell them apart by MAC. Serial
    /// number 42 shows up as "0000000042" in SerialNumberFormatted.
    /// </summary>
    private static StandardDeviceState StandardDevice(byte lastMacByte, IPAddress ipAddress) => new StandardDeviceState
    {
        MacAddress = new PhysicalAddress([0x00, 0x11, 0x22, 0x33, 0x44, lastMacByte]),
        IpAddress = ipAddress,
        SubnetMask = IPAddress.Parse("255.255.255.0"),
        HasEmbeddedWebPage = true,
        SerialNumber = 42,
        ModelNumber = "RALMEDEX3000X",
    };

    static DiscoveryTests()
    {
        // Each manager and each client keeps a pool thread for good; enough threads keep the ones
        // started by earlier tests from delaying this one's.
        ThreadPool.SetMinThreads(64, 64);
    }

    private DeviceCollectionManager StartManager() => new DeviceCollectionManager(standardClient, legacyClient);

    /// <summary>
    /// A copy of the device list, taken again when it meets a change from the receive thread.
    /// </summary>
    private static Device[] Devices(DeviceCollectionManager manager)
    {
        // Retries with no limit. Only ArgumentException is swallowed; any other exception still
        // reaches the test.
        while (true)
        {
            try
            {
                return manager.DeviceCollection.ToArray();
            }
            catch (ArgumentException)
            {
            }
        }
    }

    private static Device[] WaitForDevices(DeviceCollectionManager manager, int count, Func<Device, bool> match, int timeoutMs = 8000)
    {
        Device[] devices = [];
        // The lambda keeps the latest filtered copy, and SpinUntil's result is ignored. On timeout
        // the shorter array is returned, so the caller's asserts report the count actually found.
        SpinWait.SpinUntil(() => (devices = Devices(manager).Where(match).ToArray()).Length >= count, timeoutMs);
        return devices;
    }

    [Fact]
    public void StandardDevicesAppearWithWhatTheyAnswered()
    {
        StandardDeviceState reachable = StandardDevice(0x01, ThisPcIpAddress);
        StandardDeviceState offSubnet = StandardDevice(0x02, OffThisSubnet());
        using RalmedexDeviceStandIn standIn = new RalmedexDeviceStandIn(IPAddress.Loopback, reachable, offSubnet);
        DeviceCollectionManager manager = StartManager();

        // Only devices still marked New are counted, so the check covers their state straight
        // after discovery.
        Device[] devices = WaitForDevices(manager, 2, d => d.ConnectionRecency == Device.ConnectionRecencyEnum.New);

        Assert.Equal(2, devices.Length);
        Device first = devices.Single(d => d.MacAddress.Equals(reachable.MacAddress));
        Device second = devices.Single(d => d.MacAddress.Equals(offSubnet.MacAddress));
        Assert.All(devices, d => Assert.Equal("RALMEDEX3000X", d.CompositeName));
        Assert.All(devices, d => Assert.Equal("0000000042", d.SerialNumberFormatted));
        Assert.Equal(ThisPcIpAddress, first.IpAddress);
        // The device at this PC's address is reachable and connectable, while the one moved off
        // the subnet is listed but flagged not reachable.
        Assert.Equal(Device.StatusEnum.LanbelorRalmedexDevice, first.Status);
        Assert.True(first.IsConnectable);
        Assert.Equal(offSubnet.IpAddress, second.IpAddress);
        Assert.Equal(Device.StatusEnum.NotReachableOverIp, second.Status);
        Assert.False(second.IsConnectable);
    }

    [Fact]
    public void LegacyDeviceAppearsAndOtherAnswersAreCounted()
    {
        // Alongside one real legacy device, two all-zero answers of 12 and 50 bytes are sent; the
        // asserts below expect one to count as ignored and one as unrecognised.
        LegacyDeviceState legacy = new LegacyDeviceState { ResponseType = 2, SerialNumber = "LEGACY01", FirmwareString = "V6.20", MacAddress = PhysicalAddress.Parse("00-11-22-33-44-66") };
        using RalmedexDeviceStandIn standIn = new RalmedexDeviceStandIn(IPAddress.Loopback,
            legacy, new RawAnswer(RalmedexDeviceStandIn.LegacyPort, new byte[12]), new RawAnswer(RalmedexDeviceStandIn.LegacyPort, new byte[50]));
        DeviceCollectionManager manager = StartManager();

        // The filter accepts any device, so Assert.Single also proves that neither raw answer
        // produced a device.
        LegacyToolboxDevice device = Assert.IsType<LegacyToolboxDevice>(Assert.Single(WaitForDevices(manager, 1, d => true)));

        Assert.Equal("LEGACY01", device.CompositeName);
        Assert.Equal(IPAddress.Loopback, device.IpAddress);
        Assert.Equal(legacy.MacAddress, device.MacAddress);
        Assert.True(device.IsRalmedexIotGatewayOrConverter);
        // The counters change on the receive thread, so the test spins instead of asserting at
        // once.
        Assert.True(SpinWait.SpinUntil(() => legacyClient.IgnoredResponsesCount >= 1 && legacyClient.UnrecognisedResponsesCount >= 1, 3000));
        Assert.Equal(0u, legacyClient.ErroneousResponsesCount);
    }

    [Fact]
    public void OldFirmwareVersionIsReadWithADecimalPointWhateverTheCulture()
    {
        // German formatting uses a comma as the decimal separator, so a parse tied to the current
        // culture would misread "6.10" and "6.20". With a fixed decimal point, V6.10 gives no
        // embedded web page and V6.20 does.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        using RalmedexDeviceStandIn standIn = new RalmedexDeviceStandIn(IPAddress.Loopback,
            new LegacyDeviceState { ResponseType = 1, SerialNumber = "OLD", FirmwareString = "V6.10", MacAddress = PhysicalAddress.Parse("00-11-22-33-44-61") },
            new LegacyDeviceState { ResponseType = 1, SerialNumber = "NEWER", FirmwareString = "V6.20", MacAddress = PhysicalAddress.Parse("00-11-22-33-44-62") });
        DeviceCollectionManager manager = StartManager();

        Device[] devices = WaitForDevices(manager, 2, d => true);

        Assert.False(devices.Single(d => d.CompositeName == "OLD").HasEmbeddedWebPage);
        Assert.True(devices.Single(d => d.CompositeName == "NEWER").HasEmbeddedWebPage);
    }

    [Fact]
    public void PollingGoesOnAfterASendFails()
    {
        // An IPv6 destination cannot be reached from the IPv4 sends, so every poll fails and
        // MessagesSentCount stays at zero.
        standardClient.BroadcastAddress = IPAddress.IPv6Loopback;
        using RalmedexDeviceStandIn standIn = new RalmedexDeviceStandIn(IPAddress.Loopback, StandardDevice(0x01, ThisPcIpAddress));
        DeviceCollectionManager manager = StartManager();
        Thread.Sleep(4500);
        Assert.Equal(0u, standardClient.MessagesSentCount);

        // Restoring loopback while the manager runs shows that polling kept going after the failed
        // sends.
        standardClient.BroadcastAddress = IPAddress.Loopback;

        Assert.Single(WaitForDevices(manager, 1, d => true));
    }

    [Fact]
    public void DevicesSharingAnIpAddressAreFlaggedAndNotConnectable()
    {
        using RalmedexDeviceStandIn standIn = new RalmedexDeviceStandIn(IPAddress.Loopback,
            StandardDevice(0x01, ThisPcIpAddress), StandardDevice(0x02, ThisPcIpAddress));
        DeviceCollectionManager manager = StartManager();

        // The first answer can add a device before the second arrives, so the filter waits for the
        // duplicate flag and not just for two devices.
        Device[] devices = WaitForDevices(manager, 2, d => d.IsDuplicateIpAddress && !d.IsConnectable);

        Assert.Equal(2, devices.Length);
        Assert.All(devices, d => Assert.Equal(Device.StatusEnum.NotReachableOverIp, d.Status));
    }

    [Fact]
    public void SilentDeviceTurnsLostAndLeavesTheList()
    {
        RalmedexDeviceStandIn standIn = new RalmedexDeviceStandIn(IPAddress.Loopback, StandardDevice(0x01, ThisPcIpAddress));
        DeviceCollectionManager manager = StartManager();
        Device device = Assert.Single(WaitForDevices(manager, 1, d => true));
        Assert.True(SpinWait.SpinUntil(() => standardClient.ReceivedResponsesCount >= 2, 5000));
        standIn.Dispose();

        // The reference taken earlier is the manager's own object, so its recency changes in
        // place.
        Assert.True(SpinWait.SpinUntil(() => device.ConnectionRecency == Device.ConnectionRecencyEnum.Lost, 13000));
        Assert.Equal(Device.StatusEnum.LostConnectivity, device.Status);
        Assert.False(device.IsConfigurable);
        Assert.False(device.IsConnectable);
        // A lost device stays listed for a while and is only removed later, which the next wait
        // checks.
        Assert.Contains(device, Devices(manager));

        Assert.True(SpinWait.SpinUntil(() => Devices(manager).Length == 0, 13000));
    }

    [Fact]
    public void ScanOnceSendsOnePollOnEachClientWhenAutoScanIsOff()
    {
        using RalmedexDeviceStandIn standIn = new RalmedexDeviceStandIn(IPAddress.Loopback,
            StandardDevice(0x01, ThisPcIpAddress), new LegacyDeviceState { SerialNumber = "LEGACY01", MacAddress = PhysicalAddress.Parse("00-11-22-33-44-66") });
        DeviceCollectionManager manager = StartManager();
        // Auto scan is switched off right after construction, so the counters below must stay at
        // zero.
        manager.AutoScanIsEnabled = false;

        Thread.Sleep(4500);
        Assert.Equal(0u, standardClient.MessagesSentCount);
        Assert.Equal(0u, legacyClient.MessagesSentCount);

        // ScanOnce sends before it returns, so the counts are checked without waiting; the devices
        // come later through the receive thread.
        manager.ScanOnce();
        Assert.Equal(1u, standardClient.MessagesSentCount);
        Assert.Equal(2u, legacyClient.MessagesSentCount); // The poll, and the message for the Bluebird converter.
        Assert.Equal(2, WaitForDevices(manager, 2, d => true, 3000).Length);
    }

    [Fact]
    public void ConfigureMessagesReachTheDevice()
    {
        StandardDeviceState played = StandardDevice(0x01, ThisPcIpAddress);
        using RalmedexDeviceStandIn standIn = new RalmedexDeviceStandIn(IPAddress.Loopback, played);
        DeviceCollectionManager manager = StartManager();
        Device device = Assert.Single(WaitForDevices(manager, 1, d => true)).DeepClone();
        IPAddressSortable newIpAddress = new IPAddressSortable(OffThisSubnet());

        device.IpAddress = newIpAddress;
        standardClient.SendSetServerNetworkParametersMessage(device);
        standardClient.SendIdentifyMessage(device, 15000);
        standardClient.SendSoftwareResetMessage(device);

        Assert.Single(WaitForDevices(manager, 1, d => d.IpAddress.Equals(newIpAddress)));
        Assert.Equal(newIpAddress, played.IpAddress);
        // Commands records identify and reset in order; the network change shows up only in
        // played.IpAddress.
        Assert.Equal(["Identify for 15000 ms", "Software reset"], played.Commands);
    }

    [Fact]
    public void StandardAnswerWithBadSignatureOrLengthIsUnrecognised()
    {
        byte[] badSignature = StandardDevice(0x01, ThisPcIpAddress).Answer();
        // XOR with 0xFF changes byte 5 whatever its value.
        badSignature[5] ^= 0xFF;
        // Keeps only the first 188 bytes of a valid answer.
        byte[] tooShort = StandardDevice(0x02, ThisPcIpAddress).Answer()[..188];
        using RalmedexDeviceStandIn standIn = new RalmedexDeviceStandIn(IPAddress.Loopback,
            new RawAnswer(RalmedexDeviceStandIn.StandardPort, badSignature), new RawAnswer(RalmedexDeviceStandIn.StandardPort, tooShort));
        DeviceCollectionManager manager = StartManager();

        // Each poll brings two bad answers, so a count of four means at least two polls were
        // rejected and none became a device.
        Assert.True(SpinWait.SpinUntil(() => standardClient.UnrecognisedResponsesCount >= 4, 8000));
        Assert.Empty(Devices(manager));
        Assert.Equal(0u, standardClient.ErroneousResponsesCount);
    }
}
