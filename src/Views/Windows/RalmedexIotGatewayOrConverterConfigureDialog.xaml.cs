/*
 * Loads the dialog's XAML-declared content through InitializeComponent; no other logic.
 */
namespace BravoLin.Views.Windows;

public partial class RalmedexIotGatewayOrConverterConfigureDialog
{
    public RalmedexIotGatewayOrConverterConfigureDialog()
    {
        InitializeComponent();
    }
}
