// Stand-in for RALMEDEX devices on a network: plays one standard and one legacy Toolbox device on
// the address given (127.0.0.1 unless given) until it is stopped.
using System.Net;
using System.Net.NetworkInformation;
using RalmedexDevice;

IPAddress address = IPAddress.Parse(args.Length > 0 ? args[0] : "127.0.0.1");
using RalmedexDeviceStandIn standIn = new RalmedexDeviceStandIn(address,
    new StandardDeviceState
    {
        MacAddress = PhysicalAddress.Parse("00-11-22-33-44-55"),
        IpAddress = address,
        SubnetMask = IPAddress.Parse("255.255.255.0"),
        HasEmbeddedWebPage = true,
        SerialNumber = 1234,
        FirmwareVersion = 10023,
        DeviceTypeNumber = 7,
        ModelCode = 3000,
        ModelNumber = "RALMEDEX3000X",
        ShortName = "Standard",
        Description = "Standard device stand-in",
    },
    new LegacyDeviceState
    {
        ResponseType = 2,
        SerialNumber = "LEGACY01",
        FirmwareString = "V6.20",
        MacAddress = PhysicalAddress.Parse("00-11-22-33-44-66"),
    });
Console.WriteLine($"Playing a standard and a legacy device on {address}, UDP {RalmedexDeviceStandIn.StandardPort} and {RalmedexDeviceStandIn.LegacyPort}.");
Thread.Sleep(Timeout.Infinite);
