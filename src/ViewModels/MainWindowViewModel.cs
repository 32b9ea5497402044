/*
 * Main window state. At construction it builds the banner title from the entry assembly's
 * informational version and takes the DeviceCollectionManager from App.GetService. It also reads
 * this PC's IPv4 address, mask and gateway, and starts a one-shot five-second timer.
 * EnterDebugMode only works before that timer fires.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BravoLin.Services;
using BravoLin.Utilities;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;

namespace BravoLin.ViewModels
{
    public partial class MainWindowViewModel : ObservableObject
    {
        [ObservableProperty]
        private string applicationVersion;

        [ObservableProperty]
        private string bannerTitle;

        [ObservableProperty]
        private DeviceCollectionManager deviceCollectionManager;
        
        /// <summary>
        /// Kept in a field so the timer stays referenced, since an unreferenced
        /// System.Threading.Timer can be garbage collected before it fires.
        /// </summary>
        private readonly System.Threading.Timer enterDebugModeTimer;
        private bool enterDebugTimerHasExpired;

        [ObservableProperty]
        private bool isInDebugMode;

        [ObservableProperty]
        private IPAddress thisPcIpAddress;

        [ObservableProperty]
        private IPAddress thisPcSubnetMask;

        [ObservableProperty]
        private IPAddress thisPcGateway;

        public MainWindowViewModel()
        {
            // These are set on the fields directly so the three addresses read as IPAddress.None
            // rather than null when no adapter or no IPv4 address is found.
            this.thisPcIpAddress = IPAddress.None;
            this.thisPcSubnetMask = IPAddress.None;
            this.thisPcGateway = IPAddress.None;

            var version = Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyInformationalVersionAttribute>();
            this.ApplicationVersion = version.InformationalVersion;
            // For example, an informational version of 1.2.3 gives a title ending in " - V1.2.3".
            this.BannerTitle = "RALMEDEX Discover - V" + ApplicationVersion;

            this.deviceCollectionManager = App.GetService<DeviceCollectionManager>();

            this.GetNetworkInformation();

            this.IsInDebugMode = false;
            this.enterDebugTimerHasExpired = false;
            // A due time of 5000 ms and an infinite period make the callback run once, on a
            // thread-pool thread, five seconds after construction.
            this.enterDebugModeTimer = new System.Threading.Timer(this.EnterDebugModeTimerCallback, null, 5000, System.Threading.Timeout.Infinite);
        }

        private void GetNetworkInformation()
        {
            NetworkInterface NIC = NetworkHelper.GetNetworkInterface();

            if (NIC is not null)
            {
                UnicastIPAddressInformation ipAddressInformation = NIC.GetIPProperties().UnicastAddresses.FirstOrDefault(n => n.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
                if (ipAddressInformation != null)
                {
                    this.ThisPcIpAddress = ipAddressInformation.Address;
                    this.ThisPcSubnetMask = ipAddressInformation.IPv4Mask;
                }

                GatewayIPAddressInformation gatewayAddressInformation = NIC.GetIPProperties().GatewayAddresses.FirstOrDefault(g => g.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
                // With no IPv4 gateway the gateway shows IPAddress.None. The address and mask keep
                // their earlier values if the adapter has no IPv4 address.
                this.ThisPcGateway = gatewayAddressInformation is not null ? gatewayAddressInformation.Address : IPAddress.None;

            }
        }

        private void EnterDebugModeTimerCallback(object state)
        {
            this.enterDebugTimerHasExpired = true;
        }

        public void ScanOnce()
        {
            this.deviceCollectionManager.ScanOnce();
        }

        public void EnterDebugMode()
        {
            // Once the timer has fired this call does nothing, so debug mode can only be entered
            // within the first five seconds. It also shows the counters on the
            // DevicesGridViewModel instance that App.GetService returns.
            if (!this.enterDebugTimerHasExpired)
            {
                this.IsInDebugMode = true;

                DevicesGridViewModel devicesGridViewModel = App.GetService<DevicesGridViewModel>();
                devicesGridViewModel.MessageCountersAreVisible = true;
            }
        }
    }
}
