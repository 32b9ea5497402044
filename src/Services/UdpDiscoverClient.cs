using BravoLin.Models;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace BravoLin.Services
{
    // This class is a little complicated because UDP is not a stateful or synchronous protocol -- consider these two cases:
    // 1) It is both possible to receive UDP messages before we've ever sent a packet anywhere,
    // 2) It is possible to receive UDP responses to packets that we've sent to one IP address but receive them from a different IP address.
    // Consequently, we have another field that remembers the IP address of the last received UDP message - and we fire delegate events for the *received* packets rather than the outboung packets.
    // For the same reason, we only really care about fixing the local IP port number - the other end of the scoket should be the broadcast endpoint because in an ideal world the destination port should not matter & we want to talk to everything.
    // The race condition check for socketHasBeenOpened is there just to ensure that we ignore potential garbage responses that might be received before we're in a position to send anything on the same socket.
    
    public abstract class UdpDiscoverClient : DiscoverClientBase
    {
        /// <summary>
        /// The broadcast flag must be set before the first Send to the broadcast address, or the
        /// send is refused.
        /// </summary>
        protected UdpDiscoverClient(Int32 localPortNumber)
        {
            this.localPortNumber = localPortNumber;
            udpClient.EnableBroadcast = true;
        }


        protected void Activate(Func<IPEndPoint, Byte[], Device?> childResponseParseFunction)
        {
            Activate(() => Task.Factory.StartNew(ResponseReceptionTaskFunction));
            // The parser is stored after the task starts, so an early datagram could see it null;
            // the ?. on the invoke then yields no device.
            this.responseParseFunction = childResponseParseFunction;
        }
     

        /// <summary>
        /// Where SendUdpPacket sends: the broadcast address unless set.
        /// </summary>
        public IPAddress BroadcastAddress { get; set; } = IPAddress.Broadcast;

        public void SendUdpPacket(Byte[] packet)
        {
            udpClient.Send(packet,
                           packet.Length,
                           new IPEndPoint(BroadcastAddress, localPortNumber));
      
            // Receiving waits on this flag, because UdpClient.Receive needs the socket to be
            // bound, and the first Send binds it.
            socketHasBeenOpened = true;
            ++MessagesSentCount;
        }

        private void ResponseReceptionTaskFunction()
        {
            // Simple solution to race condition that might occur between sending, receiving, and getting the state of the UDP client correct
            while (socketHasBeenOpened == false)
            {
                System.Threading.Thread.Sleep(100);
            }

            // Overall the way we fire the events here is a little complicated because if/when we fire events *AS* we're working out what to call them, we make a mess of the ordering / doubled events.
            // Perhaps a cleaner way to handle this would be to have the "response parsers" fire an event themselves at the very end, but then DiscoverClientBase.DeviceResponseReceivedEvent() couldn't have been a simple delegate

            try
            {
                while (true)
                {
                    // The warning about this call blocking endlessly is completely OK, because if we're Activated()d we are meant to be blocking endlessly.
                    Byte[] response = udpClient.Receive(ref deviceServerEndPoint);
                    ++ReceivedResponsesCount;

                    // Parsers return null for anything that should raise no event.
                    Device? device = responseParseFunction?.Invoke(deviceServerEndPoint, response);

                    if (device != null)
                    {
                        FireDeviceResponseReceivedEvent(device);
                    }
                }
            }
            catch (Exception e)
            {
                // This runs on a background task, so the rethrow ends reception silently unless
                // the task is observed.
                throw new Exception("EXCEPTION - UdpDiscoverClient. Message=" + e.Message);
            }
            finally
            {
                // Once closed, this client cannot receive again; a new instance is needed.
                udpClient.Close();
            }
        }
    


        private Boolean socketHasBeenOpened = false;

        private readonly Int32 localPortNumber;
        private Func<IPEndPoint, Byte[], Device?>? responseParseFunction;

        /// <summary>
        /// Reused as the out-parameter for every Receive call.
        /// </summary>
        private IPEndPoint deviceServerEndPoint = new IPEndPoint(IPAddress.Any, 0);

        private UdpClient udpClient = new UdpClient();
    }
}
