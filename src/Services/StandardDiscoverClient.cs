/*
 * Builds, sends and parses the standard discovery protocol over UDP broadcast. Every outgoing
 * message starts with a version byte of 1, a random signature key, the key's encoded form and a
 * four-byte message type, followed by that message's payload. The base class calls ParseResponse
 * for each received datagram. A valid 189-byte type-2 reply becomes a StandardDevice that the base
 * passes on; other replies only raise the unrecognised or erroneous counters. Multi-byte numbers
 * are written and read with BitConverter, so in the machine's byte order.
 */
using BravoLin.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;

namespace BravoLin.Services
{
    // This class handles all of the transmission, reception, and interpretation of the "Standard Discovery Protocol" as defined by Document MDL3847A, at the time-of-writing Rev 01-00.
    // An instance of this class could for example be used to detect Lanbelor RALMEDEX1000X/RALMEDEX3000X device-servers on any IPv4 Ethernet network.
    
    public class StandardDiscoverClient : UdpDiscoverClient
    {
        /// <summary>
        /// The base class uses this number as the destination port of every packet it sends to
        /// BroadcastAddress.
        /// </summary>
        public StandardDiscoverClient() : base(37268) { }


        public override void Activate()
        {
            // Hands ParseResponse to the base, which starts the receive task; that task parses
            // datagrams only after the first packet has been sent.
            base.Activate(ParseResponse);
        }
        
        /// <summary>
        /// Sends a 13-byte poll: the nine-byte header plus type 1, with no payload.
        /// </summary>
        public override void SendDiscoveryPollMessage()
        {
            List<byte> packet = GetNewMessageFrameWithHeader();

            packet.AddRange(BitConverter.GetBytes((UInt32)1)); // Discovery request

            SendUdpPacket(packet.ToArray());
        }
        
        /// <summary>
        /// Builds a 40-byte message: header, type 3, the target's 6-byte MAC, one DHCP byte (1 or
        /// 0), then IP, mask, gateway, DNS1 and DNS2 at four bytes each. It is broadcast like every
        /// message, so the MAC is what picks the target.
        /// </summary>
        public void SendSetServerNetworkParametersMessage(Device device)
        {
            List<byte> packet = GetNewMessageFrameWithHeader();

            packet.AddRange(BitConverter.GetBytes((UInt32)3));      // Set server network parameters
            packet.AddRange(device.MacAddress.GetAddressBytes());  
            packet.Add((byte)(device.DhcpClientEnabled == true ? 1 : 0));  
            packet.AddRange(device.IpAddress.GetAddressBytes());  
            packet.AddRange(device.SubnetMask.GetAddressBytes());
            packet.AddRange(device.DefaultGateway.GetAddressBytes());
            packet.AddRange(device.Dns1.GetAddressBytes());
            packet.AddRange(device.Dns2.GetAddressBytes());

            SendUdpPacket(packet.ToArray());
        }

        /// <summary>
        /// Builds a 19-byte message: header, type 4, then the target MAC.
        /// </summary>
        public void SendSoftwareResetMessage(Device device)
        {
            List<byte> packet = GetNewMessageFrameWithHeader();

            packet.AddRange(BitConverter.GetBytes((UInt32)4));      // Software reset
            packet.AddRange(device.MacAddress.GetAddressBytes());

            SendUdpPacket(packet.ToArray());
        }

        /// <summary>
        /// Builds a 23-byte message: header, type 5, the target MAC, and the identify duration as a
        /// four-byte unsigned number.
        /// </summary>
        public void SendIdentifyMessage(Device device, uint identifyTimeMs)
        {
            List<byte> packet = GetNewMessageFrameWithHeader();

            packet.AddRange(BitConverter.GetBytes((UInt32)5));      // Identify
            packet.AddRange(device.MacAddress.GetAddressBytes());
            packet.AddRange(BitConverter.GetBytes(identifyTimeMs));

            SendUdpPacket(packet.ToArray());
        }


        /// <summary>
        /// Returns only the first nine bytes; each caller must append its four-byte message type
        /// next. Random.Next(Int32.MaxValue) yields 0 to 2147483646, so the key's top bit is always
        /// clear.
        /// </summary>
        private static List<byte> GetNewMessageFrameWithHeader()
        {
            List<byte> packet = new()
            {
                1   // This is the protocol version 0x01
            };

            // Randomly generate the signature key
            UInt32 signatureKey = (UInt32)new Random().Next(Int32.MaxValue);

            UInt32 encodedSignatureKey = GetEncodedSignatureKey(signatureKey);

            packet.AddRange(BitConverter.GetBytes(signatureKey));
            packet.AddRange(BitConverter.GetBytes(encodedSignatureKey));

            return packet;
        }

        /// <summary>
        /// Unsigned arithmetic wraps on overflow in the default unchecked context: key 2 gives 2 ×
        /// 3 + 1000000 = 1000006, and large keys wrap modulo 2^32. The parser recomputes this value
        /// to check a reply's key pair.
        /// </summary>
        private static UInt32 GetEncodedSignatureKey(UInt32 signatureKey)
        {
            return signatureKey * (signatureKey + 1) + 1000000;
        }


        /// <summary>
        /// Only the first byte is checked here: a version of 1 goes on to
        /// TryParseStandardV1Response, while anything else, including an empty datagram, counts as
        /// unrecognised and yields null.
        /// </summary>
        private Device ParseResponse(IPEndPoint deviceEndPoint, Byte[] response)
        {
            Device? device = null;

            if (response.Length >= 1 &&
                response[0] == 1)
            {
                device = TryParseStandardV1Response(response);
            }
            else
            {
                ++UnrecognisedResponsesCount;
            }
          
            return device;
        }

        /// <summary>
        /// Any rejection along the way leaves responseIsRecognised false and is counted once as
        /// unrecognised: fewer than 13 bytes, a key pair that fails GetEncodedSignatureKey, a type
        /// other than 2, or a length other than 189. Null is returned for these and for erroneous
        /// replies.
        /// </summary>
        private Device? TryParseStandardV1Response(Byte[] response)
        {
            StandardDevice? standardDevice = null;
            Boolean responseIsRecognised = false;

            // Firstly, just check if there's basically enough bytes to make this at least ONE message header:
            if (response.Length >= 13)
            {
                // 1 byte  = protocol version   (Assume = 1)
                // 4 bytes = signature key
                // 4 bytes = encoded signature key
                UInt32 signatureKey = BitConverter.ToUInt32(response, 1);
                UInt32 encodedSignatureKey = BitConverter.ToUInt32(response, 5);

                if (encodedSignatureKey == GetEncodedSignatureKey(signatureKey))
                {
                    UInt32 messageType = BitConverter.ToUInt32(response, 9);

                    if (messageType == 2)
                    {
                        // Exactly 189 bytes: 61 bytes of fixed fields, then string blocks of 32,
                        // 32 and 64 bytes ending at offset 188.
                        if (response.Length == 189)
                        {
                            responseIsRecognised = true;

                            try
                            {
                                // Fields follow without gaps: MAC at 13 to 18, the DHCP flag at
                                // 19, five IPv4 values at 20, 24, 28, 32 and 36, the web-page flag
                                // at 40, then five four-byte numbers from 41 to 60. A flag is true
                                // only when its byte is exactly 1.
                                PhysicalAddress            macAddress           = new PhysicalAddress(response.Skip(13).Take(6).ToArray());
                                Boolean                    dhcpClientEnabled    = response[19] == 1;
                                IPAddressSortable          ipAddress            = new IPAddressSortable(new IPAddress(response.Skip(20).Take(4).ToArray()));
                                IPAddressSortable          subnetMask           = new IPAddressSortable(new IPAddress(response.Skip(24).Take(4).ToArray()));
                                IPAddressSortable          defaultGateway       = new IPAddressSortable(new IPAddress(response.Skip(28).Take(4).ToArray()));
                                IPAddressSortable          dns1                 = new IPAddressSortable(new IPAddress(response.Skip(32).Take(4).ToArray()));
                                IPAddressSortable          dns2                 = new IPAddressSortable(new IPAddress(response.Skip(36).Take(4).ToArray()));
                                Boolean                    hasEmbeddedWebPage   = response[40] == 1;
                                UInt32                     ralmedexStatus            = BitConverter.ToUInt32(response, 41);
                                UInt32                     ralmedexSerialNumber      = BitConverter.ToUInt32(response, 45);
                                UInt32                     ralmedexFirmwareVersion   = BitConverter.ToUInt32(response, 49);
                                UInt32                     ralmedexDeviceTypeNumber  = BitConverter.ToUInt32(response, 53);
                                UInt32                     ralmedexModelCode         = BitConverter.ToUInt32(response, 57);
                                StringBuilder              stringBuilder        = new StringBuilder();
                              
                                Int32 stringBlockIndex = 61;       // Each string block starts at a fixed offset and ends at its null terminator or at the end of the block.
                                // The byte is read before the bound test; at offset 93 that read
                                // still lies inside the reply, so an unterminated 32-character
                                // model number ends at 92.
                                for (; response[stringBlockIndex] != 0 && stringBlockIndex <= 92; ++stringBlockIndex)
                                {
                                    // Each byte is decoded alone as ASCII, so bytes above 127
                                    // become '?'.
                                    stringBuilder.Append(Encoding.ASCII.GetChars(response, stringBlockIndex, 1));
                                }
                                String ralmedexModelNumber = stringBuilder.ToString();
                                stringBuilder.Clear();

                                stringBlockIndex = 93;
                                for (; response[stringBlockIndex] != 0 && stringBlockIndex <= 124; ++stringBlockIndex)
                                {
                                    stringBuilder.Append(Encoding.ASCII.GetChars(response, stringBlockIndex, 1));
                                }
                                String ralmedexShortName = stringBuilder.ToString();
                                stringBuilder.Clear();

                                stringBlockIndex = 125;
                                // Here the bound is tested first, which matters because offset 189
                                // lies past the end of the reply; an unterminated 64-character
                                // description ends at 188.
                                for (; stringBlockIndex <= 188 && response[stringBlockIndex] != 0; ++stringBlockIndex)
                                {
                                    stringBuilder.Append(Encoding.ASCII.GetChars(response, stringBlockIndex, 1));
                                }
                                String ralmedexDescription = stringBuilder.ToString();

                                // The serial number is padded to ten digits, e.g. 1234 becomes
                                // "0000001234".
                                standardDevice = new StandardDevice(macAddress,
                                                                    dhcpClientEnabled,
                                                                    ipAddress,
                                                                    subnetMask,
                                                                    defaultGateway,
                                                                    dns1,
                                                                    dns2,
                                                                    hasEmbeddedWebPage,
                                                                    ralmedexStatus,
                                                                    ralmedexSerialNumber.ToString("D10"),
                                                                    ralmedexFirmwareVersion,
                                                                    ralmedexDeviceTypeNumber,
                                                                    ralmedexModelCode,
                                                                    ralmedexModelNumber,
                                                                    ralmedexShortName,
                                                                    ralmedexDescription);
                            }
                            catch (Exception) // I don't actually know of any exceptions that this TryParse() method might encouter, but its best to be safe rather than sorry here.
                            {

                                // responseIsRecognised is already true here, so a failing reply
                                // counts only as erroneous, not also as unrecognised.
                                ++ErroneousResponsesCount;
                            }
                        }
                    }
                }
            }

            if (responseIsRecognised == false)
            {
                ++UnrecognisedResponsesCount;
            }

            return standardDevice;
        }
    }
}
