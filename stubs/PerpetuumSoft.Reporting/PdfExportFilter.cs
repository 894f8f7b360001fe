// Stand-in for PerpetuumSoft.Reporting's PDF export: writes the rendered text pages as a PDF file.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using PerpetuumSoft.Reporting.Rendering;

namespace PerpetuumSoft.Reporting.Export.Pdf
{
    /// <summary>
    /// Pages are set in the standard Courier font, so no font is embedded, and they hold no
    /// images; Compress deflates the page contents.
    /// </summary>
    public class PdfExportFilter
    {
        /// <summary>
        /// KeepOriginalImageResolutionAndQuality, like EmbedFonts, is never read here.
        /// </summary>
        public bool EmbedFonts { get; set; }
        public bool Compress { get; set; }
        public bool KeepOriginalImageResolutionAndQuality { get; set; }

        /// <summary>
        /// showDialog is never read, so no dialog appears and the file is written at once; the
        /// library's filter shows its export dialog when it is true.
        /// </summary>
        public void Export(Document document, string fileName, bool showDialog)
        {
            var offsets = new List<long>();
            using (var file = File.Create(fileName))
            {
                void Write(string text) => file.Write(Encoding.Latin1.GetBytes(text));
                void Begin(string text)
                {
                    offsets.Add(file.Position);
                    Write(offsets.Count + " 0 obj\n" + text);
                }
                string Escape(string text) => (text ?? string.Empty).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");

                Write("%PDF-1.4\n");
                Begin("<</Type/Catalog/Pages 2 0 R>>\nendobj\n");
                var kids = Enumerable.Range(0, document.Pages.Count).Select(i => (4 + 2 * i) + " 0 R");
                Begin("<</Type/Pages/Count " + document.Pages.Count + "/Kids[" + string.Join(" ", kids) + "]>>\nendobj\n");
                Begin("<</Type/Font/Subtype/Type1/BaseFont/Courier/Encoding/WinAnsiEncoding>>\nendobj\n");
                foreach (var page in document.Pages)
                {
                    int height = page.PaperKind == "Letter" ? 792 : 842;
                    Begin("<</Type/Page/Parent 2 0 R/MediaBox[0 0 " + (height == 792 ? 612 : 595) + " " + height + "]/Resources<</Font<</F1 3 0 R>>>>/Contents " + (offsets.Count + 2) + " 0 R>>\nendobj\n");
                    var text = new StringBuilder("BT /F1 10 Tf 12 TL 40 " + (height - 40) + " Td\n");
                    foreach (var line in page.Lines)
                        text.Append('(').Append(Escape(line)).Append(")'\n");
                    var content = Encoding.Latin1.GetBytes(text.Append("ET").ToString());
                    if (Compress)
                    {
                        var deflated = new MemoryStream();
                        using (var zlib = new ZLibStream(deflated, CompressionLevel.Optimal))
                            zlib.Write(content);
                        content = deflated.ToArray();
                    }
                    Begin("<</Length " + content.Length + (Compress ? "/Filter/FlateDecode" : string.Empty) + ">>\nstream\n");
                    file.Write(content);
                    Write("\nendstream\nendobj\n");
                }
                Begin("<</Title(" + Escape(document.Title) + ")>>\nendobj\n");
                long xref = file.Position;
                Write("xref\n0 " + (offsets.Count + 1) + "\n0000000000 65535 f \n" + string.Concat(offsets.Select(offset => offset.ToString("D10") + " 00000 n \n")));
                Write("trailer\n<</Size " + (offsets.Count + 1) + "/Root 1 0 R/Info " + offsets.Count + " 0 R>>\nstartxref\n" + xref + "\n%%EOF\n");
            }
        }
    }
}
