/*
 * View model behind the device grid. It exposes the shared DeviceCollectionManager for binding and
 * a flag that shows the message counters, which MainWindowViewModel.EnterDebugMode switches on.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using BravoLin.Services;

namespace BravoLin.ViewModels
{
    public partial class DevicesGridViewModel : ObservableObject
    {
        [ObservableProperty]
        private bool messageCountersAreVisible;

        public DeviceCollectionManager DeviceCollectionManager { get; set; }

        public DevicesGridViewModel()
        {
        }

        public DevicesGridViewModel(DeviceCollectionManager deviceCollectionManager)
        {
            DeviceCollectionManager = deviceCollectionManager;
            MessageCountersAreVisible = false;
        }
    }
}
