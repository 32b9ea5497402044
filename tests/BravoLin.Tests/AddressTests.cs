/*
 * Checks that IPAddressSortable orders addresses by byte values and ranks any address above null,
 * and that NetworkHelper.IsInSubnet compares the masked address bytes with the subnet's.
 */
using BravoLin.Utilities;
using System.Net;
using Xunit;

namespace BravoLin.Tests;

public class AddressTests
{
    private static IPAddressSortable Address(string address) => new IPAddressSortable(IPAddress.Parse(address));

    [Fact]
    public void IPAddressSortableOrdersByteByByte()
    {
        IPAddressSortable[] addresses = [Address("10.0.0.10"), Address("9.255.255.255"), Address("10.0.0.2")];
        Array.Sort(addresses);

        Assert.Equal(["9.255.255.255", "10.0.0.2", "10.0.0.10"], addresses.Select(a => a.ToString()));
        Assert.Equal(0, Address("10.0.0.2").CompareTo(Address("10.0.0.2")));
        Assert.True(Address("10.0.0.2").CompareTo(null) > 0);
    }

    [Fact]
    public void IsInSubnetComparesTheMaskedBytes()
    {
        IPAddress mask = IPAddress.Parse("255.255.255.0");

        Assert.True(NetworkHelper.IsInSubnet(IPAddress.Parse("192.168.1.200"), mask, IPAddress.Parse("192.168.1.0")));
        Assert.False(NetworkHelper.IsInSubnet(IPAddress.Parse("192.168.2.200"), mask, IPAddress.Parse("192.168.1.0")));
        Assert.True(NetworkHelper.IsInSubnet(IPAddress.IPv6Loopback, mask, IPAddress.Parse("192.168.1.0")));
    }
}
