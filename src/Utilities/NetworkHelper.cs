/*
 * Static helpers that read this PC's network adapters through System.Net.NetworkInformation and
 * compare IPv4 addresses under a subnet mask. MainWindowViewModel uses GetNetworkInterface to pick
 * the adapter whose address, mask and gateway it shows.
 */
using System.Data.SqlTypes;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace BravoLin.Utilities
{
    public class NetworkHelper
    {
        /// <summary>
        /// Returns the mask of the first IPv4 unicast address on the first Ethernet or Wi-Fi
        /// adapter that has one, in the order the system lists them. It does not check whether the
        /// adapter is up, and returns null if none qualify.
        /// </summary>
        public static IPAddress GetIPv4SubnetMask()
        {
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface nic in networkInterfaces)
            {
                if (nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet || nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                {
                    IPInterfaceProperties ipProperties = nic.GetIPProperties();
                    foreach (UnicastIPAddressInformation addr in ipProperties.UnicastAddresses)
                    {
                        if (addr.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            return addr.IPv4Mask;
                        }
                    }
                }
            }

            return null;
        }

        public static NetworkInterface GetNetworkInterface()
        {
            // Get operational NICs.
            var operationalNics = NetworkInterface.GetAllNetworkInterfaces().Where(ni => ni.OperationalStatus == OperationalStatus.Up);

            // Select first NIC that has gateway addresses.
            NetworkInterface targetNic = operationalNics.FirstOrDefault(ni => ni.GetIPProperties().GatewayAddresses.Any(g => g.Address.AddressFamily == AddressFamily.InterNetwork));
            // An up adapter with an IPv4 gateway is preferred. Otherwise the first up adapter is
            // used, so null is returned only when no adapter is up.
            targetNic ??= operationalNics.FirstOrDefault(); // If no NICs have a gateway address, select first operational NIC.

            return targetNic;
        }

        public static bool IsInSubnet(IPAddress address, IPAddress subnetMask, IPAddress networkBaseAddress)
        {
            byte[] ipAddressBytes = address.GetAddressBytes();
            byte[] subnetMaskBytes = subnetMask.GetAddressBytes();
            byte[] networkBaseAddressBytes = networkBaseAddress.GetAddressBytes();

            if (ipAddressBytes.Length == subnetMaskBytes.Length && subnetMaskBytes.Length == networkBaseAddressBytes.Length)
            {
                for (int i = 0; i < ipAddressBytes.Length; i++)
                {
                    if ((ipAddressBytes[i] & subnetMaskBytes[i]) != (networkBaseAddressBytes[i] & subnetMaskBytes[i]))
                        return false;
                }
            }

            return true;
        }
    }
}
