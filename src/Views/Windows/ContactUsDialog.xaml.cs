/*
 * Shows the ContactUs.docx document embedded in the assembly in a Telerik rich text box, loading
 * it once in the constructor.
 */
using System.IO;
using System.Reflection;
using System.Windows;
using Telerik.Windows.Documents.FormatProviders.OpenXml.Docx;
using Telerik.Windows.Documents.Model;

namespace BravoLin.Views.Windows;

public partial class ContactUsDialog
{
    public ContactUsDialog()
    {
        InitializeComponent();
        
        RadDocument wordData;
        var provider = new DocxFormatProvider();
        using (var input = Application.GetResourceStream(GetResourceUri("ContactUs.docx")).Stream)
        {
            wordData = provider.Import(input);
        }
        ContactUsRadRichTextBox.Document = wordData;
    }

    private Uri GetResourceUri(string resource)
    {
        var assemblyShortName = new AssemblyName(GetType().Assembly.FullName).Name;
        // Builds a relative pack-style URI such as "/MyAssembly;component/ContactUs.docx", which
        // Application.GetResourceStream resolves against this assembly's own resources.
        return new Uri('/' + assemblyShortName + ";component/" + resource, UriKind.Relative);
    }
}
