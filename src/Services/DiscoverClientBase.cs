/*
 * Shared base for the discovery clients. It keeps five message counters that raise change
 * notifications through ObservableObject, a guard that starts a subclass's response reception
 * once, and the event that hands each parsed device to subscribers such as
 * DeviceCollectionManager. Subclasses supply Activate and SendDiscoveryPollMessage, increment the
 * counters while parsing, and call FireDeviceResponseReceivedEvent for each device.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using BravoLin.Models;
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace BravoLin.Services
{
    public abstract class DiscoverClientBase : ObservableObject, IDiscoverClient
    {
        /// <summary>
        /// Raised on whichever thread calls FireDeviceResponseReceivedEvent, so handlers must do
        /// their own locking, as DeviceCollectionManager does.
        /// </summary>
        public event IDiscoverClient.DeviceResponseReceivedDelegate DeviceResponseReceivedEvent;

        private bool isActivated = false;

        private uint messagesSentCount = 0;
        public uint MessagesSentCount
        {
            get { return this.messagesSentCount; }
            set { base.SetProperty(ref this.messagesSentCount, value); }
        }

        private uint receivedResponsesCount = 0;
        public uint ReceivedResponsesCount
        {
            get { return this.receivedResponsesCount; }
            set { base.SetProperty(ref this.receivedResponsesCount, value); }
        }

        private uint erroneousResponsesCount = 0;
        public uint ErroneousResponsesCount
        {
            get { return this.erroneousResponsesCount; }
            set { base.SetProperty(ref this.erroneousResponsesCount, value); }
        }

        private uint ignoredResponsesCount = 0;
        public uint IgnoredResponsesCount
        {
            get { return this.ignoredResponsesCount; }
            set { base.SetProperty(ref this.ignoredResponsesCount, value); }
        }

        private uint unrecognisedResponsesCount = 0;
        public uint UnrecognisedResponsesCount
        {
            get { return this.unrecognisedResponsesCount; }
            set { base.SetProperty(ref this.unrecognisedResponsesCount, value); }
        }

        protected DiscoverClientBase()
        {
        }

        public abstract void Activate();
        /// <summary>
        /// Runs the start function on the first call only, so a second Activate does not start a
        /// second reception task. The returned Task is not awaited here.
        /// </summary>
        protected void Activate(Func<Task> responseReceptionTaskStartFunction)
        {
            if (!this.isActivated)
            {
                responseReceptionTaskStartFunction();
            }
            this.isActivated = true;
        }

        public abstract void SendDiscoveryPollMessage();

        protected void FireDeviceResponseReceivedEvent(Device device)
        {
            // Copying the delegate to a local first means that an unsubscribe on another thread,
            // between the null check and the call, cannot leave a null to invoke.
            IDiscoverClient.DeviceResponseReceivedDelegate handler = this.DeviceResponseReceivedEvent;
            handler?.Invoke(device);
        }

    }
}
