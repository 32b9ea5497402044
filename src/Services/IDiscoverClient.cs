using BravoLin.Models;

namespace BravoLin.Services
{
    // This class is the interface for the whole UDP discover packet testing code

    public interface IDiscoverClient
    {
        void Activate();

        /// <summary>
        /// The counters are settable so that implementations can count in place; none of the shown
        /// code resets them.
        /// </summary>
        uint MessagesSentCount { get; set; }
        uint ReceivedResponsesCount { get; set; }
        uint IgnoredResponsesCount { get; set; }
        uint UnrecognisedResponsesCount { get; set; }
        uint ErroneousResponsesCount { get; set; }

        void SendDiscoveryPollMessage();

        event DeviceResponseReceivedDelegate DeviceResponseReceivedEvent;
        /// <summary>
        /// Raised once for each device response that is parsed, which can be on a background
        /// thread.
        /// </summary>
        public delegate void DeviceResponseReceivedDelegate(Device device); 
    }
}
