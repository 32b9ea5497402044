/*
 * Wraps IPAddress so that addresses can be ordered numerically, byte by byte, instead of by their
 * text.
 */
using System.Net;

public class IPAddressSortable :
    IPAddress,
    IComparable<IPAddressSortable>
{
    public IPAddressSortable(byte[] address) : base(address)
    { }

    public IPAddressSortable(long newAddress) : base(newAddress)
    { }

    public IPAddressSortable(byte[] address, long scopeid) : base(address, scopeid)
    { }

    public IPAddressSortable(IPAddress newAddress) : base(newAddress.GetAddressBytes())
    { }

    public int CompareTo(IPAddressSortable other)
    {
        if (other == null)
        {
            return 1;
        }

        for (var i = 0; i < GetAddressBytes().Length; i++)
        {
            var result = GetAddressBytes()[i].CompareTo(other.GetAddressBytes()[i]);
            if (result != 0)
            {
                return result;
            }
        }

        return 0;
    }
}
