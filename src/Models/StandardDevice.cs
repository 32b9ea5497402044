/*
 * Extends Device with the product fields carried in a standard discovery reply and derives display
 * strings from them. The constructor passes network settings and the formatted serial number to
 * Device, stores the product fields directly, and uses the model number as CompositeName.
 * GetExampleInstance builds randomized sample devices for testing. DeepClone rebuilds an instance
 * from the current property values through the same constructor.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace BravoLin.Models
{
    public class StandardDevice : Device
    {
        /// <summary>
        /// Holds the raw status number from the reply; nothing here interprets it.
        /// </summary>
        public UInt32 RalmedexStatus
        {
            get { return ralmedexStatus; }
            set { SetProperty(ref ralmedexStatus, value); }
        }
        /// <summary>
        /// The last four decimal digits form the minor part and the rest the major part, as split
        /// in ConcatenatedFirmwareVersionAndDeviceTypeNumber.
        /// </summary>
        public UInt32 RalmedexFirmwareVersion
        {
            get { return ralmedexFirmwareVersion; }
            set { SetProperty(ref ralmedexFirmwareVersion, value); }
        }
        public UInt32 RalmedexDeviceTypeNumber
        {
            get { return ralmedexDeviceTypeNumber; }
            set { SetProperty(ref ralmedexDeviceTypeNumber, value); }
        }
        public UInt32 RalmedexModelCode
        {
            get { return ralmedexModelCode; }
            set { SetProperty(ref ralmedexModelCode, value); }
        }
        public String RalmedexModelNumber
        {
            get { return ralmedexModelNumber; }
            set { SetProperty(ref ralmedexModelNumber, value); }
        }
        public String RalmedexShortName
        {
            get { return ralmedexShortName; }
            set { SetProperty(ref ralmedexShortName, value); }
        }
        public String RalmedexDescription
        {
            get { return ralmedexDescription; }
            set { SetProperty(ref ralmedexDescription, value); }
        }


        /// <summary>
        /// Example: a model code of 3000 gives "RALMEDEX 3000".
        /// </summary>
        public String RalmedexModelCodeFormatted
        {
            get
            {
                return $"RALMEDEX {ralmedexModelCode}";
            }
        }

        /// <summary>
        /// Splits the firmware number at four decimal digits and appends the device type number,
        /// e.g. firmware 30012 with type 4 gives "3.0012 - 4", and the example instance's firmware
        /// 3 with type 4 gives "0.0003 - 4".
        /// </summary>
        public String ConcatenatedFirmwareVersionAndDeviceTypeNumber
        {
            get
            {
                UInt32 majorFirmwareVersion = ralmedexFirmwareVersion / 10000;
                UInt32 minorFirmwareVersion = ralmedexFirmwareVersion % 10000;
                return majorFirmwareVersion.ToString() + "." + minorFirmwareVersion.ToString("0000") + " - " + ralmedexDeviceTypeNumber;
            }
        }



        // Call me if you want concrete test data, otherwise GetExampleInstance() uses pseudorandom to generate some plausable test data if you don't mind what it looks like.
        public StandardDevice(PhysicalAddress      macAddress,
                              Boolean              dhcpClientEnabled,
                              IPAddressSortable    ipAddress, 
                              IPAddressSortable    subnetMask, 
                              IPAddressSortable    defaultGateway, 
                              IPAddressSortable    dns1, 
                              IPAddressSortable    dns2, 
                              Boolean              hasEmbeddedWebPage,
                              UInt32               ralmedexStatus,
                              String               ralmedexSerialNumberFormatted,
                              UInt32               ralmedexFirmwareVersion,
                              UInt32               ralmedexDeviceTypeNumber,
                              UInt32               ralmedexModelCode,
                              String               ralmedexModelNumber,
                              String               ralmedexShortName,
                              String               ralmedexDescription) 
            : base(macAddress,
                   dhcpClientEnabled,
                   ipAddress,
                   subnetMask,
                   defaultGateway,
                   dns1,
                   dns2,
                   hasEmbeddedWebPage,
                   ralmedexSerialNumberFormatted)
                   
        {       
            // Written to fields directly, so no change notifications are raised during
            // construction.
            this.ralmedexStatus             = ralmedexStatus;    
            this.ralmedexFirmwareVersion    = ralmedexFirmwareVersion;
            this.ralmedexDeviceTypeNumber   = ralmedexDeviceTypeNumber;
            this.ralmedexModelCode          = ralmedexModelCode;
            this.ralmedexModelNumber        = ralmedexModelNumber;
            this.ralmedexShortName          = ralmedexShortName;
            this.ralmedexDescription        = ralmedexDescription;

            // StringBuilder.Append ignores a null string, so a null model number yields an empty
            // CompositeName rather than null; CompositeName then takes part in Device's Equals and
            // GetHashCode.
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(RalmedexModelNumber);
            CompositeName = stringBuilder.ToString();   
        }


        /// <summary>
        /// Each call creates its own Random; every MAC byte is drawn from 0 to 16 and the last IP
        /// octet from 0 to 254, while all other fields are fixed. Two instances therefore compare
        /// equal whenever they draw the same MAC and IP, since name and serial number never differ.
        /// </summary>
        public static StandardDevice GetExampleInstance()
        {
            Random generator = new Random();

            return new StandardDevice(
                macAddress: new PhysicalAddress(new Byte[] { (Byte)generator.Next(0x11), (Byte)generator.Next(0x11), (Byte)generator.Next(0x11), (Byte)generator.Next(0x11), (Byte)generator.Next(0x11), (Byte)generator.Next(0x11) }),
                dhcpClientEnabled: false,
                ipAddress: new IPAddressSortable(new Byte[] { 192, 168, 1, (Byte)generator.Next(255) }),
                subnetMask: new IPAddressSortable(new Byte[] { 255, 255, 255, 0 }),
                defaultGateway: new IPAddressSortable(new Byte[] { 192, 168, 1, 1 }),
                dns1: new IPAddressSortable(new Byte[] { 192, 168, 1, 2 }),
                dns2: new IPAddressSortable(new Byte[] { 192, 168, 1, 3 }),
                hasEmbeddedWebPage: false,
                ralmedexStatus: 1,
                ralmedexSerialNumberFormatted: "2",
                ralmedexFirmwareVersion: 3,
                ralmedexDeviceTypeNumber: 4,
                ralmedexModelCode: 5,
                ralmedexModelNumber: "Model ABC",
                ralmedexShortName: "Name XYZ",
                ralmedexDescription: "Example instance");
        }

        /// <summary>
        /// Each IP value is rebuilt from its bytes into a new object, while the same MacAddress
        /// instance is passed on. The clone goes through Device's constructor again, so it gets
        /// fresh stopped timers and a newly computed IsOnThisSubnet. The original's Status, recency
        /// and flags such as IsDuplicateIpAddress are not carried over.
        /// </summary>
        public override Device DeepClone()
        {
            return new StandardDevice(MacAddress,
                                      DhcpClientEnabled,
                                      new IPAddressSortable(new System.Net.IPAddress(IpAddress.GetAddressBytes())),
                                      new IPAddressSortable(new System.Net.IPAddress(SubnetMask.GetAddressBytes())),
                                      new IPAddressSortable(new System.Net.IPAddress(DefaultGateway.GetAddressBytes())),
                                      new IPAddressSortable(new System.Net.IPAddress(Dns1.GetAddressBytes())),
                                      new IPAddressSortable(new System.Net.IPAddress(Dns2.GetAddressBytes())),
                                      HasEmbeddedWebPage,
                                      RalmedexStatus,
                                      SerialNumberFormatted,
                                      RalmedexFirmwareVersion,
                                      RalmedexDeviceTypeNumber,
                                      RalmedexModelCode,
                                      RalmedexModelNumber,
                                      RalmedexShortName,
                                      RalmedexDescription);
        }


        private UInt32 ralmedexStatus;
        private UInt32 ralmedexFirmwareVersion;
        private UInt32 ralmedexDeviceTypeNumber;
        private UInt32 ralmedexModelCode;
        private String ralmedexModelNumber;
        private String ralmedexShortName;
        private String ralmedexDescription;
    }
}
