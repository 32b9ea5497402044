/*
 * Models a discovered network device whose settable network and status properties raise change
 * notifications for binding. The constructor stores the reported settings and decides once whether
 * the device shares this PC's IPv4 subnet. It also creates three stopped timers. After
 * ActivateForDynamicConnectionManagement, each call to RefreshGoodConnectionStatus restarts a
 * ten-second no-response countdown and recomputes Status and IsConnectable; if the countdown runs
 * out, the device is marked Lost, and ten seconds later IsLost becomes true. Timer callbacks run
 * on thread-pool threads, so these properties can change off the caller's thread.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using BravoLin.Utilities;
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

namespace BravoLin.Models
{
    public abstract class Device : ObservableObject, IEquatable<Device>
    {
        public static readonly PhysicalAddress DefaultAllZerosMacAddress = new PhysicalAddress(new byte[] { 0, 0, 0, 0, 0, 0 });
        public Boolean IsLegacyDevice
        {
            get { return isLegacyDevice; }
            set { SetProperty(ref isLegacyDevice, value); }
        }
        
        public PhysicalAddress MacAddress
        {
            get { return macAddress; }
            set 
            { 
                // SetProperty returns true only when the value actually changed, so
                // MacAddressAsString is notified only then; having no backing field, it would
                // otherwise never refresh in bindings.
                if (SetProperty(ref macAddress, value))
                {
                    OnPropertyChanged("MacAddressAsString");
                }
            }
        }
        public Boolean DhcpClientEnabled
        {
            get { return dhcpClientEnabled; }
            set { SetProperty(ref dhcpClientEnabled, value); }
        }
        public IPAddressSortable IpAddress
        {
            get { return ipAddress; }
            set { SetProperty(ref ipAddress, value); }
        }
        public IPAddressSortable SubnetMask
        {
            get { return subnetMask; }
            set { SetProperty(ref subnetMask, value); }
        }
        public IPAddressSortable DefaultGateway
        {
            get { return defaultGateway; }
            set { SetProperty(ref defaultGateway, value); }
        }
        public IPAddressSortable Dns1
        {
            get { return dns1; }
            set { SetProperty(ref dns1, value); }
        }
        public IPAddressSortable Dns2
        {
            get { return dns2; }
            set { SetProperty(ref dns2, value); }
        }
        public Boolean HasEmbeddedWebPage
        {
            get { return hasEmbeddedWebPage; }
            set { SetProperty(ref hasEmbeddedWebPage, value); }
        }
        public String CompositeName
        {
            get { return compositeName; }
            set { SetProperty(ref compositeName, value); }
        }
        public String SerialNumberFormatted
        {
            get { return serialNumberFormatted; }
            set { SetProperty(ref serialNumberFormatted, value); }
        } 
        public StatusEnum Status
        { 
            get { return status; }
            set { SetProperty(ref status, value); }
        }
        public Boolean IsOnThisSubnet
        {
            get { return isOnThisSubnet; }
            set { SetProperty(ref isOnThisSubnet, value); }
        }
        public Boolean IsConnectable
        {
            get { return isConnectable; }
            set { SetProperty(ref isConnectable, value); }
        }
        public Boolean IsConfigurable
        { 
            get { return isConfigurable; }
            set { SetProperty(ref isConfigurable, value); }
        }
        public Boolean IsDuplicateIpAddress
        {
            get { return isDuplicateIpAddress; }
            set { SetProperty(ref isDuplicateIpAddress, value); }
        }
        public ConnectionRecencyEnum ConnectionRecency
        {
            get { return connectionRecency; }
            set { SetProperty(ref connectionRecency, value); }
        }
        /// <summary>
        /// Set true only by the lost-recency timer and false only by first activation; its setter
        /// bypasses SetProperty, so neither change raises a notification.
        /// </summary>
        public Boolean IsLost
        {
            get;
            private set;        
        }
        public String MacAddressAsString
        {
            // Each byte becomes two uppercase hex digits joined by colons, e.g. bytes 0, 26, 255,
            // 1, 2, 3 give "00:1A:FF:01:02:03"; a null MacAddress throws here.
            get { return String.Join(':', MacAddress.GetAddressBytes().Select(x => x.ToString("X2"))); }
        }

      


        // Regardless of whether the device is a Legacy RALMEDEX device or a RALMEDEX IOT Gateway/Converter
        protected Device(PhysicalAddress macAddress, 
                         Boolean dhcpClientEnabled, 
                         IPAddressSortable ipAddress, 
                         IPAddressSortable subnetMask, 
                         IPAddressSortable defaultGateway, 
                         IPAddressSortable dns1, 
                         IPAddressSortable dns2,
                         Boolean hasEmbeddedWebpage,
                         string serialNumberFormatted) 
        {
            // The remaining values are written to fields directly, so no change notifications are
            // raised while constructing; LegacyToolboxDevice later switches IsLegacyDevice to
            // true.
            this.IsLegacyDevice = false;
            this.macAddress = macAddress;
            this.dhcpClientEnabled = dhcpClientEnabled;
            this.ipAddress = ipAddress;
            this.subnetMask = subnetMask;
            this.defaultGateway = defaultGateway;
            this.dns1 = dns1;
            this.dns2 = dns2;
            this.hasEmbeddedWebPage = hasEmbeddedWebpage;
            this.serialNumberFormatted = serialNumberFormatted;         
            this.compositeName = String.Empty;
            // Must come after the field assignments because DeviceIsOnSameSubnetAsThisPc reads
            // IpAddress; the result is computed once here and is not recomputed if IpAddress is
            // set later.
            this.IsOnThisSubnet = DeviceIsOnSameSubnetAsThisPc();
            this.IsConfigurable = true; 
            // A due time and period of Infinite create each timer stopped; activation, refresh and
            // the callbacks start and stop them through Change.
            newConnectionRecencyTimer = new Timer(NewConnectionRecencyTimerCallback, null, Timeout.Infinite, Timeout.Infinite);
            noResponseTimer = new Timer(NoResponseTimerCallback, null, Timeout.Infinite, Timeout.Infinite);
            lostConnectionRecencyTimer = new Timer(LostConnectionRecencyTimerCallback, null, Timeout.Infinite, Timeout.Infinite);
          
        }

        public abstract Device DeepClone();

        /// <summary>
        /// Uses the first IPv4 unicast address of the interface NetworkHelper returns. With no
        /// interface the answer is false; with an interface that has no IPv4 address,
        /// IPAddress.None is passed as both address and mask to NetworkHelper.IsInSubnet.
        /// </summary>
        private Boolean DeviceIsOnSameSubnetAsThisPc()
        {
            Boolean isOnSameSubnetAsThisPc = false;
            NetworkInterface? networkInterface = NetworkHelper.GetNetworkInterface();
            if (networkInterface != null)
            {
                UnicastIPAddressInformation? ipAddressInformation = networkInterface.GetIPProperties().UnicastAddresses.FirstOrDefault(n => n.Address.AddressFamily == AddressFamily.InterNetwork);
                System.Net.IPAddress thisNetworkInterfaceIpAddress = ipAddressInformation != null ? ipAddressInformation.Address : System.Net.IPAddress.None;
                System.Net.IPAddress thisNetworkInterfaceSubnetMask = ipAddressInformation != null ? ipAddressInformation.IPv4Mask : System.Net.IPAddress.None;
                isOnSameSubnetAsThisPc = NetworkHelper.IsInSubnet(this.IpAddress, thisNetworkInterfaceSubnetMask, thisNetworkInterfaceIpAddress);
            }

            return isOnSameSubnetAsThisPc;
        }


        /// <summary>
        /// The body runs only on the first call per instance; later calls do nothing. It marks the
        /// device New for ten seconds and, through RefreshGoodConnectionStatus, starts the
        /// no-response countdown.
        /// </summary>
        public void ActivateForDynamicConnectionManagement()
        {
            if (isActivatedForDynamicConnectionManagement == false)
            {
                this.ConnectionRecency = ConnectionRecencyEnum.New;
                newConnectionRecencyTimer.Change(newConnectionRecencyTimeMs, Timeout.Infinite);
                this.IsLost = false;
                this.isActivatedForDynamicConnectionManagement = true;
                RefreshGoodConnectionStatus();
            }
        }

        /// <summary>
        /// IsConfigurable is restored on every call, even before activation, undoing the false set
        /// by NoResponseTimerCallback; everything else here applies only after activation.
        /// </summary>
        public void RefreshGoodConnectionStatus()
        {
            this.IsConfigurable = true;

            if (this.isActivatedForDynamicConnectionManagement == true)
            {
                // Each call pushes the no-response deadline ten seconds past now, so as long as
                // calls keep arriving within ten seconds of each other, NoResponseTimerCallback
                // never fires.
                noResponseTimer.Change(noResponseTimeoutMs, Timeout.Infinite);
                if (IsOnThisSubnet)
                {
                    if (this.IsLegacyDevice)
                    {
                        // The cast relies on IsLegacyDevice being true only for
                        // LegacyToolboxDevice instances; any other subclass that set it would
                        // throw InvalidCastException here.
                        this.Status = ((LegacyToolboxDevice)this).IsRalmedexIotGatewayOrConverter ? StatusEnum.RalmedexIotGatewayOrConverter : StatusEnum.LegacyRalmedexDevice;
                    }
                    else
                    {
                        this.Status = StatusEnum.LanbelorRalmedexDevice;
                    }
                    // A duplicate IP overrides the status chosen above: a legacy device with a web
                    // page but a duplicate address ends as NotReachableOverIp with IsConnectable
                    // false.
                    this.IsConnectable = this.HasEmbeddedWebPage && !IsDuplicateIpAddress;
                    if (IsDuplicateIpAddress)
                    {
                        this.Status = StatusEnum.NotReachableOverIp;
                    }
                }
                else
                {
                    this.Status = StatusEnum.NotReachableOverIp;
                    this.IsConnectable = false;
                }

                // A response after loss cancels the pending IsLost countdown and clears the
                // recency back to None; IsLost itself is not changed here.
                if (this.ConnectionRecency == ConnectionRecencyEnum.Lost)
                {
                    lostConnectionRecencyTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    this.ConnectionRecency = ConnectionRecencyEnum.None;
                }
            }
        }

        public enum ConnectionRecencyEnum
        {
            None,
            New,
            Lost
        }

        public enum StatusEnum
        {
            LanbelorRalmedexDevice,
            RalmedexIotGatewayOrConverter,
            LegacyRalmedexDevice,
            NotReachableOverIp,
            LostConnectivity,
            Error
        }



        private void NewConnectionRecencyTimerCallback(Object? state)
        {
            // Only New ends here; a Lost set by the no-response timer stays.
            if (this.ConnectionRecency == ConnectionRecencyEnum.New)
            {
                this.ConnectionRecency = ConnectionRecencyEnum.None;
            }
        }

        /// <summary>
        /// Fires when no refresh arrived for ten seconds. It stops the New countdown and starts the
        /// ten-second countdown to IsLost. It also blocks configuring and connecting until the next
        /// RefreshGoodConnectionStatus.
        /// </summary>
        private void NoResponseTimerCallback(Object? state)
        {
            newConnectionRecencyTimer.Change(Timeout.Infinite, Timeout.Infinite);
            lostConnectionRecencyTimer.Change(lostConnectionRecencyTimeMs, Timeout.Infinite);
            this.ConnectionRecency = ConnectionRecencyEnum.Lost;
            this.Status = StatusEnum.LostConnectivity;
            this.IsConfigurable = false;
            this.IsConnectable = false;
        }

        private void LostConnectionRecencyTimerCallback(Object? state)
        {
            IsLost = true;
        }

        /// <summary>
        /// Compares four values; CompositeName uses string equality, so two nulls match, while a
        /// null IpAddress, MacAddress or SerialNumberFormatted on this instance throws.
        /// </summary>
        public bool Equals(Device? other)
        {
            if (other is null)
                return false;

            return this.CompositeName == other.CompositeName &&
                   this.IpAddress.Equals(other.IpAddress) &&
                   this.MacAddress.Equals(other.MacAddress) &&
                   this.SerialNumberFormatted.Equals(other.SerialNumberFormatted);
        }

        public override bool Equals(object? obj)
        {
            // Non-Device objects and null return false before the typed overload is reached.
            if (obj == null || !(obj is Device))
                return false;

            return Equals(obj as Device);
        }


        /// <summary>
        /// XORs three of the four values Equals compares, so devices that are equal always hash
        /// equally; all three are settable, so the hash changes whenever one of them does.
        /// </summary>
        public override int GetHashCode()
        {
            return this.CompositeName.GetHashCode() ^
                   this.IpAddress.GetHashCode() ^
                   this.MacAddress.GetHashCode();
        }


        /// <summary>
        /// This status is reported until the first RefreshGoodConnectionStatus after activation
        /// sets one derived from the device's state.
        /// </summary>
        private StatusEnum status = StatusEnum.LostConnectivity;
        /// <summary>
        /// All three windows are 10000 ms: New lasts ten seconds after activation, Lost follows ten
        /// seconds without a refresh, and IsLost follows ten seconds after that.
        /// </summary>
        private readonly Int32 newConnectionRecencyTimeMs = 10000;
        private readonly Int32 lostConnectionRecencyTimeMs = 10000;
        private readonly Int32 noResponseTimeoutMs = 10000;

        private PhysicalAddress macAddress;
        private Boolean dhcpClientEnabled;
        private IPAddressSortable ipAddress;
        private IPAddressSortable subnetMask;
        private IPAddressSortable defaultGateway;
        private IPAddressSortable dns1;
        private IPAddressSortable dns2;
        private String compositeName;
        private Boolean isConnectable;
        private Boolean isConfigurable;
        private Boolean isDuplicateIpAddress;
        private ConnectionRecencyEnum connectionRecency;  
        private Timer newConnectionRecencyTimer;
        private Timer lostConnectionRecencyTimer;
        private Timer noResponseTimer;
        /// <summary>
        /// Gates the timer logic in RefreshGoodConnectionStatus; set once by
        /// ActivateForDynamicConnectionManagement and never cleared.
        /// </summary>
        private Boolean isActivatedForDynamicConnectionManagement;
        private Boolean isLegacyDevice;
        private Boolean isOnThisSubnet;
        private Boolean hasEmbeddedWebPage;
        private String serialNumberFormatted;
    }
}
