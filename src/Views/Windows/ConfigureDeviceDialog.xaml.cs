/*
 * Code-behind for the device configuration dialog. It binds to the container's singleton
 * StandardDeviceConfigureViewModel and forwards each button click to it.
 */
using System.Windows;
using BravoLin.ViewModels;

namespace BravoLin.Views.Windows;

public partial class ConfigureDeviceDialog
{
    private readonly StandardDeviceConfigureViewModel viewModel;

    public ConfigureDeviceDialog()
    {
        InitializeComponent();

        viewModel = App.GetService<StandardDeviceConfigureViewModel>();
        DataContext = viewModel;
    }

    private void ApplyChangesButton_Click(object sender, RoutedEventArgs e)
    {
        // Settings are sent to the device before the dialog closes; identify and reset leave the
        // dialog open.
        viewModel.SetDeviceNetworkParameters();
        Close();
    }

    private void IdentifyDeviceButton_Click(object sender, RoutedEventArgs e)
    {
        viewModel.IdentifyDevice();
    }

    private void ResetDeviceButton_Click(object sender, RoutedEventArgs e)
    {
        viewModel.ResetDevice();
    }
}
