// Stand-in for RALMEDEX devices on a network: listens on UDP 37268 (standard discovery protocol)
// and 1024 (legacy Toolbox protocol) of one local address and answers for the devices it plays.
using System.Net;
using System.Net.Sockets;

namespace RalmedexDevice;

public sealed class RalmedexDeviceStandIn : IDisposable
{
    public const int StandardPort = 37268;
    public const int LegacyPort = 1024;

    private readonly IReadOnlyList<PlayedDevice> devices;
    private readonly UdpClient standardSocket;
    private readonly UdpClient legacySocket;

    public RalmedexDeviceStandIn(IPAddress address, params PlayedDevice[] devices)
    {
        this.devices = devices;
        standardSocket = Listen(new IPEndPoint(address, StandardPort));
        legacySocket = Listen(new IPEndPoint(address, LegacyPort));
    }

    /// <summary>
    /// The check that the standard protocol's receiver makes on a message's signature key.
    /// </summary>
    public static uint EncodeSignatureKey(uint signatureKey)
    {
        return signatureKey * (signatureKey + 1) + 1000000;
    }

    public void Dispose()
    {
        standardSocket.Dispose();
        legacySocket.Dispose();
    }

    private UdpClient Listen(IPEndPoint endPoint)
    {
        UdpClient socket = new UdpClient(endPoint);
        _ = Serve(socket, endPoint.Port);
        return socket;
    }

    /// <summary>
    /// Receives without blocking a thread, so that Dispose ends the receive and frees the port.
    /// </summary>
    private async Task Serve(UdpClient socket, int port)
    {
        try
        {
            while (true)
            {
                UdpReceiveResult message = await socket.ReceiveAsync();
                foreach (byte[] answer in AnswersTo(port, message.Buffer))
                {
                    await socket.SendAsync(answer, answer.Length, message.RemoteEndPoint);
                }
            }
        }
        catch (Exception e) when (e is SocketException or ObjectDisposedException)
        {
            // Disposed: the devices fall silent.
        }
    }

    /// <summary>
    /// A poll is answered by every device on its port; a standard command goes to the standard
    /// device whose MAC it carries; anything else is ignored.
    /// </summary>
    private List<byte[]> AnswersTo(int port, byte[] message)
    {
        lock (devices)
        {
            if (port == StandardPort)
            {
                if (message.Length < 13 || message[0] != 1 ||
                    BitConverter.ToUInt32(message, 5) != EncodeSignatureKey(BitConverter.ToUInt32(message, 1)))
                {
                    return [];
                }

                uint messageType = BitConverter.ToUInt32(message, 9);
                if (messageType != 1)
                {
                    foreach (StandardDeviceState device in devices.OfType<StandardDeviceState>())
                    {
                        if (message.Length >= 19 && message.AsSpan(13, 6).SequenceEqual(device.MacAddress.GetAddressBytes()))
                        {
                            device.Obey(messageType, message);
                        }
                    }

                    return [];
                }
            }
            else if (message.Length != 192 || message[0] != 0x05 || message[1] != 0x01)
            {
                return [];
            }

            return devices.Where(d => d.Port == port).Select(d => d.Answer()).ToList();
        }
    }
}
