/*
 * Loads Help.docx in the same way as the contact dialog. The embedded resource stream is imported
 * into a RadDocument, closed, and the document is assigned to the help text box.
 */
using System.IO;
using System.Reflection;
using System.Windows;
using Telerik.Windows.Documents.FormatProviders.OpenXml.Docx;
using Telerik.Windows.Documents.Model;

namespace BravoLin.Views.Windows;

public partial class HelpDialog
{
    public HelpDialog()
    {
        InitializeComponent();

        RadDocument wordData;
        var provider = new DocxFormatProvider();
        // The stream is closed right after Import, before the document is shown.
        using (var input = Application.GetResourceStream(GetResourceUri("Help.docx")).Stream)
        {
            wordData = provider.Import(input);
        }
        HelpRadRichTextBox.Document = wordData;
    }

    private Uri GetResourceUri(string resource)
    {
        var assemblyShortName = new AssemblyName(GetType().Assembly.FullName).Name;
        return new Uri('/' + assemblyShortName + ";component/" + resource, UriKind.Relative);
    }
}
