using System;
using System.Net.NetworkInformation;

namespace BravoLin.Models
{
    public class LegacyToolboxDevice : Device
    {
        // Regardless of whether the device is a Legacy RALMEDEX device or a RALMEDEX IOT Gateway/Converter
        public LegacyToolboxDevice(String title, String versionAndBuildNumbers, PhysicalAddress macAddress, IPAddressSortable ipAddress, Boolean hasEmbeddedWebpage, Boolean isRalmedexIotGatewayOrConverter) 
            : base(macAddress, false, ipAddress, new IPAddressSortable(new System.Net.IPAddress(0)), new IPAddressSortable(new System.Net.IPAddress(0)), new IPAddressSortable(new System.Net.IPAddress(0)), new IPAddressSortable(new System.Net.IPAddress(0)), hasEmbeddedWebpage, "")
        { 
            this.title                             = title;
            this.versionAndBuildNumbers            = versionAndBuildNumbers;
            this.IsRalmedexIotGatewayOrConverter        = isRalmedexIotGatewayOrConverter;
            IsLegacyDevice                         = true;
            // A null title becomes an empty name, so Equals and GetHashCode never see a null
            // CompositeName.
            CompositeName                          = this.title == null ? "" : title; // It's possible for the Title to be null, as in the case of the IOT Gateway or RALMEDEX IOT Converter.      
            IsConfigurable                         = true;
        }


        private readonly String       title;                            
        private readonly String       versionAndBuildNumbers;    
        public Boolean                IsRalmedexIotGatewayOrConverter;

        public override Device DeepClone()
        {
            // The MAC and IP instances are passed along as they are, unlike
            // StandardDevice.DeepClone, which rebuilds the addresses.
            return new LegacyToolboxDevice(title, versionAndBuildNumbers, MacAddress, IpAddress, HasEmbeddedWebPage, IsRalmedexIotGatewayOrConverter);
        }
    }
}
