/*
 * WPF binding converters for the device grid. Two of them map the device status and connection
 * recency enums to image resource paths and have no reverse conversion. The third turns an
 * IPAddressSortable into text and parses edited text back into one.
 */
using System.Globalization;
using System.Net;
using System.Windows.Data;
using BravoLin.Models;

namespace BravoLin.Views;

[ValueConversion(typeof(Device.StatusEnum), typeof(string))]
public class DeviceConnectionStateConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Each status picks a coloured dot image; input that is not the enum, or an undefined enum
        // value, throws instead of falling back to a blank image.
        var result = string.Empty;

        if (value is Device.StatusEnum statusEnum)
        {
            result = statusEnum switch
            {
                Device.StatusEnum.LanbelorRalmedexDevice => "/Images/Green Dot.png",
                Device.StatusEnum.RalmedexIotGatewayOrConverter => "/Images/Blue Dot.png",
                Device.StatusEnum.LegacyRalmedexDevice => "/Images/Purple Dot.png",
                Device.StatusEnum.NotReachableOverIp => "/Images/Yellow Dot.png",
                Device.StatusEnum.LostConnectivity => "/Images/Black Dot.png",
                Device.StatusEnum.Error => "/Images/Red Dot.png",
                _ => throw new ArgumentOutOfRangeException(nameof(value), value, null)
            };
        }
        else
        {
            throw new ArgumentException();
        }
        return result;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

[ValueConversion(typeof(Device.ConnectionRecencyEnum), typeof(string))]
public class DeviceConnectionRecencyConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Follows the status converter's contract: None still maps to an image (a blank label),
        // and undefined values or non-enum input throw.
        var result = string.Empty;

        if (value is Device.ConnectionRecencyEnum connectionRecency)
        {
            result = connectionRecency switch
            {
                Device.ConnectionRecencyEnum.None => "/Images/Label Blank.png",
                Device.ConnectionRecencyEnum.New => "/Images/Label New.png",
                Device.ConnectionRecencyEnum.Lost => "/Images/Label Lost.png",
                _ => throw new ArgumentOutOfRangeException(nameof(value), value, null)
            };
        }
        else
        {
            throw new ArgumentException();
        }

        return result;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

[ValueConversion(typeof(IPAddressSortable), typeof(string))]
public class IpAddressSortableToStringConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The cast throws for any non-null value of another type; a null value yields an empty
        // string.
        var ipAddressSortable = (IPAddressSortable)value;
        var result = string.Empty;
        if (ipAddressSortable != null)
        {
            result = ipAddressSortable.ToString();
        }
        return result;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (IPAddress.TryParse((string)value, out var result))
        {
            return new IPAddressSortable(result);
        }
        return new IPAddressSortable(IPAddress.Parse("0.0.0.0"));
    }
}
