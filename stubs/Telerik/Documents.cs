// Stand-in for Telerik UI for WPF's documents (not served here): a RadDocument is a FlowDocument of
// paragraphs, and DocxFormatProvider reads the paragraphs of a .docx with the framework's zip and
// XML classes.
using System.IO;
using System.IO.Compression;
using System.Windows.Documents;
using System.Xml.Linq;
using Telerik.Windows.Documents.Model;

namespace Telerik.Windows.Documents.Model
{
    public class RadDocument : FlowDocument { }
}

namespace Telerik.Windows.Documents.FormatProviders.OpenXml.Docx
{
    public class DocxFormatProvider
    {
        private static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

        /// <summary>
        /// One paragraph for each w:p of word/document.xml, holding the text of its w:t runs.
        /// </summary>
        public RadDocument Import(Stream input)
        {
            RadDocument document = new RadDocument();
            using ZipArchive archive = new ZipArchive(input, ZipArchiveMode.Read);
            ZipArchiveEntry entry = archive.GetEntry("word/document.xml") ?? throw new InvalidDataException("word/document.xml is missing.");
            using Stream xml = entry.Open();
            foreach (XElement paragraph in XDocument.Load(xml).Descendants(W + "p"))
            {
                document.Blocks.Add(new Paragraph(new Run(string.Concat(paragraph.Descendants(W + "t").Select(t => t.Value)))));
            }

            return document;
        }
    }
}
