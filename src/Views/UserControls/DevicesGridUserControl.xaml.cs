/*
 * Code-behind for the device grid, bound to the DevicesGridViewModel from App.GetService.
 * Right-clicking selects the row and cell, and a timer rebinds the grid every five seconds. The
 * connect button opens a device's address in the browser. The gear button opens a modal configure
 * dialog on a deep copy of the clicked device, with the dialog chosen by whether the device is
 * legacy.
 */
using BravoLin.Models;
using BravoLin.Services;
using BravoLin.Utilities;
using BravoLin.ViewModels;
using BravoLin.Views.Windows;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace BravoLin.Views.UserControls
{
    public partial class DevicesGridUserControl : UserControl
    {
        private readonly DevicesGridViewModel viewModel;
        private readonly DispatcherTimer rebindDispatcherTimer;

        public DevicesGridUserControl()
        {
            InitializeComponent();

            viewModel = App.GetService<DevicesGridViewModel>();
            this.DataContext = viewModel;

            DeviceRadGridView.MouseRightButtonDown += DeviceRadGridView_MouseRightButtonDown;

            // Set up a timer for rebinding.
            rebindDispatcherTimer = new DispatcherTimer();
            this.rebindDispatcherTimer.Tick += rebindDispatcherTimer_Tick;
            // DispatcherTimer ticks on the UI thread, so the Rebind in the tick handler touches
            // the grid on the thread that owns it.
            this.rebindDispatcherTimer.Interval = new TimeSpan(0, 0, 5);
            this.rebindDispatcherTimer.Start();
        }

        private void DeviceRadGridView_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // When the click lands on a TextBlock, this selects its row and makes its cell
            // current, so CopyCellMenuItem_Click then copies that cell.
            RadGridViewUtilities.MouseButtonRowAndCellSelect(e);
        }

        private void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            RadButton? btnSender = sender as RadButton;
            Device device = btnSender.DataContext as Device;
            Process.Start(new ProcessStartInfo("http://" + device.IpAddress.ToString()) { UseShellExecute = true });
        }

        private void GearButton_Click(object sender, RoutedEventArgs e)
        {
            RadButton? btnSender = sender as RadButton;
            Device device = (btnSender.DataContext as Device).DeepClone(); // We need to populate the configure dialogs with *disconnected* objects, and make a deep copy of each.

            if (device.IsLegacyDevice)
            {
                Window legacyDeviceConfigDialog;

                if (((LegacyToolboxDevice)device).IsRalmedexIotGatewayOrConverter)
                {
                    legacyDeviceConfigDialog = new RalmedexIotGatewayOrConverterConfigureDialog();
                }
                else
                {
                    legacyDeviceConfigDialog = new LegacyDeviceConfigureDialog();
                }
                // Legacy dialogs bind straight to the copied device. On the standard path the copy
                // is given to StandardDeviceConfigureViewModel instead, and no DataContext is set
                // here.
                legacyDeviceConfigDialog.DataContext = device;

                // ShowDialog blocks until the dialog closes, and its result is discarded.
                _ = legacyDeviceConfigDialog.ShowDialog();
            }
            else
            {
                StandardDeviceConfigureViewModel standardDeviceConfigureViewModel = App.GetService<StandardDeviceConfigureViewModel>();
                standardDeviceConfigureViewModel.SetDevice(device);

                Window standardDeviceConfigDialog = new ConfigureDeviceDialog();
                _ = standardDeviceConfigDialog.ShowDialog();
            }
        }

        private void DeviceRadGridView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

        }

        private void rebindDispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Re-bind the grid to force the live status indicator to update like magic.
            DeviceRadGridView.Rebind();
        }

        private void CopyCellMenuItem_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            // Copies the current cell's value as text, retrying once after a short delay if the
            // clipboard throws.
            RadGridViewUtilities.CopyCellToClipboard(DeviceRadGridView);
        }
    }
}
