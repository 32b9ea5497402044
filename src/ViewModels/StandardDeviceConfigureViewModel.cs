/*
 * Holds the device a configure dialog is editing, set through SetDevice. It turns three user
 * actions into messages sent by the StandardDiscoverClient obtained from App.GetService. Each
 * action does nothing while no device has been set.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using BravoLin.Models;
using BravoLin.Services;

namespace BravoLin.ViewModels
{
    public class StandardDeviceConfigureViewModel : ObservableObject
    {
        private Device deviceBeingConfigured;
        public Device DeviceBeingConfigured
        {
            get { return this.deviceBeingConfigured; }
            protected set { base.SetProperty(ref this.deviceBeingConfigured, value); }
        }

        public StandardDeviceConfigureViewModel()
        {
        }

        public void SetDevice(Device device)
        {
            // GearButton_Click passes a deep copy here, so the messages carry the dialog's copy
            // and not the device held in the live collection.
            DeviceBeingConfigured = device;
        }

        public void SetDeviceNetworkParameters()
        {
            StandardDiscoverClient discoverClient;
            if (DeviceBeingConfigured != null)
            {
                discoverClient = App.GetService<StandardDiscoverClient>();
                discoverClient.SendSetServerNetworkParametersMessage(DeviceBeingConfigured);
            }
        }

        public void IdentifyDevice()
        {
            StandardDiscoverClient discoverClient;
            if (DeviceBeingConfigured != null)
            {
                discoverClient = App.GetService<StandardDiscoverClient>();
                discoverClient.SendIdentifyMessage(DeviceBeingConfigured, 15000);
            }
        }

        public void ResetDevice()
        {
            StandardDiscoverClient discoverClient;
            if (DeviceBeingConfigured != null)
            {
                discoverClient = App.GetService<StandardDiscoverClient>();
                discoverClient.SendSoftwareResetMessage(DeviceBeingConfigured);
            }
        }
    }
}
