/*
 * Main window code-behind. It appends the executable's file version to the title and passes scan
 * and debug-mode actions to its view model; the help and contact menu items open modal dialogs.
 */
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Input;
using BravoLin.ViewModels;
using Telerik.Windows;

namespace BravoLin.Views.Windows;

public partial class MainWindow
{
    private readonly MainWindowViewModel viewModel;

    public MainWindow()
    {
        InitializeComponent();
        var fileVersionInfo = FileVersionInfo.GetVersionInfo(Environment.ProcessPath!);
        var sb = new StringBuilder(Title);
        sb.Append($" (V{fileVersionInfo.FileVersion})");
        Title = sb.ToString();
    }

    public MainWindow(MainWindowViewModel viewModel) : this()
    {
        this.viewModel = viewModel;
        DataContext = viewModel;
    }

    private void ManualScanRadButton_Click(object sender, RoutedEventArgs e)
    {
        // viewModel is null when the parameterless constructor is used, so these calls do nothing.
        viewModel?.ScanOnce();
    }

    private void HelpRadMenuItem_Click(object sender, RadRoutedEventArgs e)
    {
        // A new dialog is created for each click and shown modally.
        var window = new HelpDialog();
        window.ShowDialog();
    }

    private void ContactUsRadMenuItem_Click(object sender, RadRoutedEventArgs e)
    {
        var window = new ContactUsDialog();
        window.ShowDialog();
    }

    private void LogoImage_MouseDown(object sender, MouseButtonEventArgs e)
    {
        viewModel?.EnterDebugMode();
    }
}
