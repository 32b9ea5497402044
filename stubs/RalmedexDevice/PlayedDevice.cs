// Stand-in for RALMEDEX devices: the devices that RalmedexDeviceStandIn plays, each with its own
// state, and the answer each gives to a discovery poll.
using System.Collections.Concurrent;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;

namespace RalmedexDevice;

public abstract class PlayedDevice
{
    public abstract int Port { get; }

    public abstract byte[] Answer();
}

/// <summary>
/// A standard device: answers a poll with the 189-byte type-2 message of its state.
/// </summary>
public class StandardDeviceState : PlayedDevice
{
    public PhysicalAddress MacAddress { get; set; } = PhysicalAddress.None;
    public bool DhcpClientEnabled { get; set; }
    public IPAddress IpAddress { get; set; } = IPAddress.Any;
    public IPAddress SubnetMask { get; set; } = IPAddress.Any;
    public IPAddress DefaultGateway { get; set; } = IPAddress.Any;
    public IPAddress Dns1 { get; set; } = IPAddress.Any;
    public IPAddress Dns2 { get; set; } = IPAddress.Any;
    public bool HasEmbeddedWebPage { get; set; }
    public uint Status { get; set; }
    public uint SerialNumber { get; set; }
    public uint FirmwareVersion { get; set; }
    public uint DeviceTypeNumber { get; set; }
    public uint ModelCode { get; set; }
    public string ModelNumber { get; set; } = "";
    public string ShortName { get; set; } = "";
    public string Description { get; set; } = "";

    /// <summary>
    /// The identify and software reset commands received, in order.
    /// </summary>
    public ConcurrentQueue<string> Commands { get; } = new ConcurrentQueue<string>();

    public override int Port => RalmedexDeviceStandIn.StandardPort;

    public override byte[] Answer()
    {
        byte[] answer = new byte[189];
        uint signatureKey = (uint)Random.Shared.Next(int.MaxValue);
        answer[0] = 1;
        BitConverter.TryWriteBytes(answer.AsSpan(1), signatureKey);
        BitConverter.TryWriteBytes(answer.AsSpan(5), RalmedexDeviceStandIn.EncodeSignatureKey(signatureKey));
        BitConverter.TryWriteBytes(answer.AsSpan(9), 2u);
        MacAddress.GetAddressBytes().CopyTo(answer, 13);
        answer[19] = (byte)(DhcpClientEnabled ? 1 : 0);
        IpAddress.GetAddressBytes().CopyTo(answer, 20);
        SubnetMask.GetAddressBytes().CopyTo(answer, 24);
        DefaultGateway.GetAddressBytes().CopyTo(answer, 28);
        Dns1.GetAddressBytes().CopyTo(answer, 32);
        Dns2.GetAddressBytes().CopyTo(answer, 36);
        answer[40] = (byte)(HasEmbeddedWebPage ? 1 : 0);
        BitConverter.TryWriteBytes(answer.AsSpan(41), Status);
        BitConverter.TryWriteBytes(answer.AsSpan(45), SerialNumber);
        BitConverter.TryWriteBytes(answer.AsSpan(49), FirmwareVersion);
        BitConverter.TryWriteBytes(answer.AsSpan(53), DeviceTypeNumber);
        BitConverter.TryWriteBytes(answer.AsSpan(57), ModelCode);
        Encoding.ASCII.GetBytes(ModelNumber).CopyTo(answer, 61);
        Encoding.ASCII.GetBytes(ShortName).CopyTo(answer, 93);
        Encoding.ASCII.GetBytes(Description).CopyTo(answer, 125);
        return answer;
    }

    /// <summary>
    /// Type 3 sets the network parameters, 4 is a software reset and 5 an identify.
    /// </summary>
    internal void Obey(uint messageType, byte[] message)
    {
        switch (messageType)
        {
            case 3:
                DhcpClientEnabled = message[19] == 1;
                IpAddress = new IPAddress(message.AsSpan(20, 4));
                SubnetMask = new IPAddress(message.AsSpan(24, 4));
                DefaultGateway = new IPAddress(message.AsSpan(28, 4));
                Dns1 = new IPAddress(message.AsSpan(32, 4));
                Dns2 = new IPAddress(message.AsSpan(36, 4));
                break;
            case 4:
                Record("Software reset");
                break;
            case 5:
                Record($"Identify for {BitConverter.ToUInt32(message, 19)} ms");
                break;
        }
    }

    private void Record(string command)
    {
        Console.WriteLine($"{MacAddress}: {command}");
        Commands.Enqueue(command);
    }
}

/// <summary>
/// A legacy Toolbox device: answers a poll with a 192-byte message beginning 0x06.
/// </summary>
public class LegacyDeviceState : PlayedDevice
{
    /// <summary>
    /// 1: no firmware sensing (old firmware); 2: firmware sensing.
    /// </summary>
    public byte ResponseType { get; set; } = 2;
    public string SerialNumber { get; set; } = "";
    public string FirmwareString { get; set; } = "";
    public PhysicalAddress MacAddress { get; set; } = PhysicalAddress.None;

    public override int Port => RalmedexDeviceStandIn.LegacyPort;

    public override byte[] Answer()
    {
        byte[] answer = new byte[192];
        answer[0] = 0x06;
        answer[1] = ResponseType;
        Encoding.ASCII.GetBytes(SerialNumber).CopyTo(answer, 2);
        Encoding.ASCII.GetBytes(FirmwareString).CopyTo(answer, 0x2C);
        MacAddress.GetAddressBytes().CopyTo(answer, 0x8A);
        return answer;
    }
}

/// <summary>
/// Answers each poll on its port with the same bytes, whatever their form.
/// </summary>
public class RawAnswer(int port, byte[] answer) : PlayedDevice
{
    public override int Port => port;

    public override byte[] Answer() => answer;
}
