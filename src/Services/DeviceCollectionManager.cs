using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BravoLin.Models;
using System;
using System.Buffers.Binary;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Data;

namespace BravoLin.Services
{
    public partial class DeviceCollectionManager : ObservableObject
    {
        /// <summary>
        /// Both clients raise the same event into this manager; typed as the interface so either
        /// can be swapped.
        /// </summary>
        public IDiscoverClient StandardDiscoverClient { get; set; }
        public IDiscoverClient LegacyToolboxDiscoverClient { get; set; }

        private ObservableCollection<Device> deviceCollection = new ObservableCollection<Device>();
        public ObservableCollection<Device> DeviceCollection
        {
            get { return this.deviceCollection; }
            protected set { base.SetProperty(ref this.deviceCollection, value); }
        }
        /// <summary>
        /// Shared with WPF through EnableCollectionSynchronization, so every change from the poll
        /// or receive threads must hold this lock.
        /// </summary>
        private readonly object deviceCollectionLock = new object();

        private const int PollPeriodMs = 1000;

        [ObservableProperty]
        private bool autoScanIsEnabled = true;

        public DeviceCollectionManager(StandardDiscoverClient standardDiscoverClient, LegacyToolboxDiscoverClient legacyToolboxDiscoverClient)
        {
            this.StandardDiscoverClient = standardDiscoverClient;
            this.LegacyToolboxDiscoverClient = legacyToolboxDiscoverClient;

            // Enable multithreaded access to the collection.
            BindingOperations.EnableCollectionSynchronization(DeviceCollection, deviceCollectionLock);

            // Start both Discover clients activating.
            standardDiscoverClient.DeviceResponseReceivedEvent += DiscoverClient_DeviceResponseReceivedEvent;
            legacyToolboxDiscoverClient.DeviceResponseReceivedEvent += DiscoverClient_DeviceResponseReceivedEvent;
            standardDiscoverClient.Activate();
            legacyToolboxDiscoverClient.Activate();

            // This task has the sole aim of maintaining the device list. This includes regularly polling for devices, and removing lost ones.
            _ = Task.Factory.StartNew(this.BackgroundPollTaskFunction);
        }

        private void DiscoverClient_DeviceResponseReceivedEvent(Device device)
        {
            lock (this.deviceCollectionLock)
            {
                // See if this device is already in the collection.
                Device existingDevice = this.DeviceCollection.FirstOrDefault(d => d.Equals(device));
                if (existingDevice != null)
                {
                    // If so, just update reception time; no need for a new collection entry.
                    existingDevice.RefreshGoodConnectionStatus();
                }
                else
                {
                    // If not in the collection, activate the new device to allow successful connectivity state management, then add it to the collection.
                    device.ActivateForDynamicConnectionManagement(); // Activate the device to make it start communicating over TCP.
                    DeviceCollection.Add(device);
                }
            }
        }

        public void ScanOnce()
        {
            // Manual scans only send when auto scan is off, since the background loop already
            // polls every second otherwise.
            if (!AutoScanIsEnabled)
            {
                this.StandardDiscoverClient.SendDiscoveryPollMessage();
                this.LegacyToolboxDiscoverClient.SendDiscoveryPollMessage();
            }

        }

        /// <summary>
        /// Loops forever: poll, wait PollPeriodMs, then prune and flag duplicates, giving roughly
        /// one cycle per second.
        /// </summary>
        private void BackgroundPollTaskFunction()
        {
            // Give enough time for our device collection to initialise.
            System.Threading.Thread.Sleep(3000);

            try
            {
                while (true)
                {
                    try
                    {
                        // Ask all devices on the network to respond so we know exactly who/what they are.
                        if (AutoScanIsEnabled)
                        {
                            this.StandardDiscoverClient.SendDiscoveryPollMessage();
                            this.LegacyToolboxDiscoverClient.SendDiscoveryPollMessage();
                        }
                    }
                    catch (System.Exception)
                    {
                        // A failed send, such as a socket error, skips this poll only.
                    }

                    // Check for new or lost devices.
                    RefreshCollection();
                    
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                return; // This is reached if/when main program exits and kills this thread, so just disregard the exception.
            }
            catch (System.Exception)
            {
                // An exception from RefreshCollection ends the loop for good, after which no more
                // polls are sent and no lost devices are removed.
                return;
            }
        }

        private void RefreshCollection()
        {
            // Pause before sending next refresh requests to allow time for replies to come in. The UDP discovery clients update the device collection as new replies come in.
            System.Threading.Thread.Sleep(PollPeriodMs);

            lock (this.deviceCollectionLock)
            {
                // Check for stale devices and remove them from the collection.
                foreach (Device device in this.DeviceCollection.ToList()) // Enumerate over a copy to avoid the possibility of a Collection changed exception.
                {
                    if (device.IsLost)
                    {
                        this.DeviceCollection.Remove(device);
                    }
                    // Flags are reset on every cycle, including removed devices, so a device only
                    // stays flagged while a conflicting device is present.
                    device.IsDuplicateIpAddress = false; // Start assuming that there are no duplicate IP addresses.
                }

                // Check for duplicate IP addresses.
                foreach (Device outerDevice in this.DeviceCollection)
                {
                    // Each pair is visited twice and each device meets itself; a self-match has
                    // the same MAC so it never sets the flag.
                    foreach (Device innerDevice in this.DeviceCollection)
                    {
                        if (outerDevice.IpAddress.Equals(innerDevice.IpAddress))
                        {
                            if (!outerDevice.MacAddress.Equals(innerDevice.MacAddress))
                            {
                                outerDevice.IsDuplicateIpAddress = true;
                                innerDevice.IsDuplicateIpAddress = true;
                            }
                        }
                    }
                }
            }
        }

    }
}
