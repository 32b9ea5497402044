using BravoLin.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

namespace BravoLin.Services
{
    public class LegacyToolboxDiscoverClient : UdpDiscoverClient
    {
        /// <summary>
        /// The base is passed 1024, which it uses for the UDP setup.
        /// </summary>
        public LegacyToolboxDiscoverClient() : base(1024)
        {
        }

        public override void Activate()
        {
            base.Activate(ParseResponse);
        }

        public override void SendDiscoveryPollMessage()
        {
            List<byte> message = new List<byte>();
            
            // Add message to all converter types. This is the only reliable way of eliciting a response from all firmware types.
            message.AddRange(new byte[] { 0x05, 0x01 });
            // The message is padded with zeros to 192 bytes in total.
            message.AddRange(new byte[190]);

            SendUdpPacket(message.ToArray());

            // This message will allow us to discover the Bluebird converter.
            List<byte> bbMessage = new List<byte>();
            bbMessage.AddRange(new byte[] { 0x01, 0x01, 0x3A, 0x37, 0x3E, 0xB6, 0x00, 0x00, 0x0D, 0x0A });

            SendUdpPacket(bbMessage.ToArray());
        }

        private LegacyToolboxDevice? ParseResponse(IPEndPoint deviceEndPoint, byte[] response)
        {
            LegacyToolboxDevice device = null;
            bool messageWasRecognised = false;
            bool combinedFirmwareIsSupported = false;

            // Only 192- or 196-byte replies are decoded as device responses.
            if (response.Length == 192 || response.Length == 196)
            {
                if (response[0] == 0x06) // Message ID should be 0x06 (message from converter)
                {
                    if (response[1] == 0x01 || response[1] == 0x02) // Response type 1 = No Firmware Sensing, these are old Firmware versions. Response type 2 = Firmware Sensing, modern Firmware.
                    {
                        messageWasRecognised = true;

                        try
                        {
                            IPAddressSortable ipAddress = new IPAddressSortable(deviceEndPoint.Address);

                            // Extract serial number.
                            StringBuilder serialNumber = new StringBuilder();
                            int n = 2;
                            // The serial number is read from byte 2 until a zero byte, ending at
                            // byte 0x2A at most.
                            while (response[n] != 0x00 && n <= 0x2A)
                            {
                                serialNumber.Append(Encoding.ASCII.GetChars(response, n++, 1));
                            }

                            // Extract raw Firmware string.
                            StringBuilder firmwareStringAsStringBuilder = new StringBuilder();
                            n = 0x2C;
                            // The firmware string starts at 0x2C, reads until a zero byte and ends
                            // at 0x52 at most.
                            while (response[n] != 0x00 && n <= 0x52)
                            {
                                firmwareStringAsStringBuilder.Append(Encoding.ASCII.GetChars(response, n++, 1));
                            }
                            string firmwareStringAsString = firmwareStringAsStringBuilder.ToString();

                            // Extrct MAC address.
                            PhysicalAddress macAddress = new PhysicalAddress(response.Skip(0x8A).Take(6).ToArray());

                            bool firmwareSensingIsSupported = response[1] == 0x02;

                            // Calculate whether combined Firmware is supported for the converter response.
                            if (firmwareSensingIsSupported)
                            {
                                combinedFirmwareIsSupported = true;
                            }
                            else
                            {
                                // Characters 1 to 4 of the firmware string are read as a number; a
                                // too-short string throws and is counted as erroneous by the outer
                                // catch.
                                string firmwareVersion = firmwareStringAsString.Substring(1, 4);
                                try
                                {
                                    if (Convert.ToDouble(firmwareVersion, CultureInfo.InvariantCulture) >= 6.14)
                                    {
                                        combinedFirmwareIsSupported = true;
                                    }
                                }
                                catch // Just ignore any Firmware conversion issues.
                                { }
                            }

                            // Construct device.
                            device = new LegacyToolboxDevice(serialNumber.ToString(), firmwareStringAsString, macAddress, ipAddress, combinedFirmwareIsSupported, firmwareSensingIsSupported);
                        }
                        catch (System.Exception) // If there is an exception parsing, don't even return the erroneous Device.
                        {
                            this.ErroneousResponsesCount++;
                        }
                    }
                }
            }

            // A 12-byte reply is recognised but deliberately not turned into a device.
            if (response.Length == 0x0C)
            {
                // Partial SerialNumber response.
                messageWasRecognised = true;
                this.IgnoredResponsesCount++;
            }

            if (!messageWasRecognised)
            {
                // Not sure what kind of packet this is, can't decode it.
                this.UnrecognisedResponsesCount++;
            }

            // Null means no device was produced, whether the reply was ignored, unrecognised or
            // failed to parse.
            return device;
        }

    }
}
