// The reporting library's stand-in (see README): the document exports and the printer's stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using GrapeCity.ActiveReports.Document;

namespace GrapeCity.ActiveReports
{
    public static class PrintExtension
    {
        /// <summary>There is no printer here: each page and its lines go to standard output.</summary>
        public static bool Print(this SectionDocument document, bool showPrintDialog)
        {
            // In this stub showPrintDialog is ignored and no dialog appears, whereas the library
            // shows the print dialog when the argument is true.
            for (int i = 0; i < document.Pages.Count; i++)
            {
                Console.WriteLine("Page " + (i + 1));
                document.Pages[i].Lines.ForEach(line => Console.WriteLine(string.Join("\t", line)));
            }
            return true;
        }
    }
}

namespace GrapeCity.ActiveReports.Export
{
    public interface IDocumentExport
    {
        void Export(SectionDocument document, Stream stream);
    }

    internal static class ExportLines
    {
        /// <summary>Each page's lines, empty lines left out when asked.</summary>
        public static List<List<string[]>> Of(SectionDocument document, bool removeEmpty) =>
            document.Pages.Select(p => p.Lines.Where(l => !removeEmpty || l.Any(v => v.Length > 0)).ToList()).ToList();
    }
}

namespace GrapeCity.ActiveReports.Export.Xml.Section
{
    public class TextExport : IDocumentExport, IDisposable
    {
        public string TextDelimiter { get; set; } = "\t";
        public string PageDelimiter { get; set; } = "";
        public bool SuppressEmptyLines { get; set; }
        public Encoding Encoding { get; set; } = Encoding.UTF8;

        public void Export(SectionDocument document, Stream stream)
        {
            using (var writer = new StreamWriter(stream, Encoding, 1024, true))
            {
                var pages = ExportLines.Of(document, SuppressEmptyLines);
                for (int i = 0; i < pages.Count; i++)
                {
                    if (i > 0) writer.Write(PageDelimiter);
                    pages[i].ForEach(line => writer.Write(string.Join(TextDelimiter, line) + "\r\n"));
                }
            }
        }

        public void Dispose() { }
    }
}

namespace GrapeCity.ActiveReports.Export.Pdf.Section
{
    [Flags]
    public enum PdfPermissions { None = 0 }

    /// <summary>Held, not applied.</summary>
    public class PdfSecurity
    {
        public bool Encrypt { get; set; }
        public string OwnerPassword { get; set; }
        public string UserPassword { get; set; }
        public PdfPermissions Permissions { get; set; }
    }

    public class PdfExport : IDocumentExport, IDisposable
    {
        public PdfSecurity Security { get; } = new PdfSecurity();

        /// <summary>A page per page, a line of Helvetica text per printed section.</summary>
        public void Export(SectionDocument document, Stream stream)
        {
            var pages = ExportLines.Of(document, false);
            var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null, "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>" };
            var kids = new List<string>();
            foreach (var lines in pages)
            {
                var content = new StringBuilder("BT /F1 10 Tf 14 TL 72 756 Td\n");
                lines.ForEach(line => content.Append("(" + Escape(string.Join("  ", line)) + ") Tj T*\n"));
                content.Append("ET");
                objects.Add("<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream");
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 3 0 R >> >> /Contents " + objects.Count + " 0 R >>");
                kids.Add(objects.Count + " 0 R");
            }
            objects[1] = "<< /Type /Pages /Kids [" + string.Join(" ", kids) + "] /Count " + kids.Count + " >>";

            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            offsets.ForEach(o => pdf.Append(o.ToString("D10")).Append(" 00000 n \n"));
            pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            byte[] bytes = pdf.ToString().Select(c => c > 255 ? (byte)'?' : (byte)c).ToArray();
            stream.Write(bytes, 0, bytes.Length);
        }

        private static string Escape(string text) => text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)").Replace("\r", " ").Replace("\n", " ");

        public void Dispose() { }
    }
}

namespace GrapeCity.ActiveReports.Export.Html.Section
{
    public class HtmlExport : IDocumentExport, IDisposable
    {
        public string Title { get; set; } = "";
        public bool MultiPage { get; set; }
        public bool RemoveVerticalSpace { get; set; }

        public void Export(SectionDocument document, Stream stream)
        {
            Write(stream, ExportLines.Of(document, RemoveVerticalSpace));
        }

        /// <summary>MultiPage puts each page after the first in a file of its own beside this one.</summary>
        public void Export(SectionDocument document, string fileName)
        {
            var pages = ExportLines.Of(document, RemoveVerticalSpace);
            int inFirst = MultiPage ? Math.Min(1, pages.Count) : pages.Count;
            using (var stream = File.Create(fileName)) Write(stream, pages.Take(inFirst));
            for (int i = inFirst; i < pages.Count; i++)
            {
                string name = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(fileName)), Path.GetFileNameWithoutExtension(fileName) + (i + 1) + Path.GetExtension(fileName));
                using (var stream = File.Create(name)) Write(stream, pages.Skip(i).Take(1));
            }
        }

        private void Write(Stream stream, IEnumerable<List<string[]>> pages)
        {
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false), 1024, true))
            {
                writer.WriteLine("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>" + WebUtility.HtmlEncode(Title) + "</title></head><body>");
                foreach (var lines in pages)
                {
                    writer.WriteLine("<table class=\"page\">");
                    lines.ForEach(line => writer.WriteLine("<tr>" + string.Concat(line.Select(v => "<td>" + WebUtility.HtmlEncode(v) + "</td>")) + "</tr>"));
                    writer.WriteLine("</table>");
                }
                writer.WriteLine("</body></html>");
            }
        }

        public void Dispose() { }
    }
}

namespace GrapeCity.ActiveReports.Export.Excel.Section
{
    public enum FileFormat { Xlsx }

    /// <summary>Held, not applied.</summary>
    public class XlsSecurity
    {
        public string Password { get; set; }
        public string WritePassword { get; set; }
    }

    /// <summary>Writes SpreadsheetML 2003; the format and layout options are held.</summary>
    public class XlsExport : IDocumentExport, IDisposable
    {
        private const string SpreadsheetNamespace = "urn:schemas-microsoft-com:office:spreadsheet";

        public FileFormat FileFormat { get; set; }
        public XlsSecurity Security { get; } = new XlsSecurity();
        public bool AutoRowHeight { get; set; }
        public bool DisplayGridLines { get; set; }
        public bool MultiSheet { get; set; }
        public bool RemoveVerticalSpace { get; set; }
        public bool UseCellMerging { get; set; }
        public float MinColumnWidth { get; set; }
        public float MinRowHeight { get; set; }

        public void Export(SectionDocument document, Stream stream)
        {
            var pages = ExportLines.Of(document, RemoveVerticalSpace);
            var sheets = MultiSheet ? pages : new List<List<string[]>> { pages.SelectMany(p => p).ToList() };
            using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, CloseOutput = false }))
            {
                writer.WriteStartDocument();
                writer.WriteProcessingInstruction("mso-application", "progid=\"Excel.Sheet\"");
                writer.WriteStartElement("Workbook", SpreadsheetNamespace);
                writer.WriteAttributeString("xmlns", "ss", null, SpreadsheetNamespace);
                for (int i = 0; i < sheets.Count; i++)
                {
                    writer.WriteStartElement("Worksheet", SpreadsheetNamespace);
                    writer.WriteAttributeString("Name", SpreadsheetNamespace, "Sheet" + (i + 1));
                    writer.WriteStartElement("Table", SpreadsheetNamespace);
                    foreach (string[] line in sheets[i])
                    {
                        writer.WriteStartElement("Row", SpreadsheetNamespace);
                        foreach (string value in line)
                        {
                            writer.WriteStartElement("Cell", SpreadsheetNamespace);
                            writer.WriteStartElement("Data", SpreadsheetNamespace);
                            writer.WriteAttributeString("Type", SpreadsheetNamespace, "String");
                            writer.WriteString(value);
                            writer.WriteEndElement();
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                writer.WriteEndDocument();
            }
        }

        public void Dispose() { }
    }
}

namespace GrapeCity.ActiveReports.Export.Word.Section
{
    /// <summary>Minimal RTF, a paragraph a line; EnableShapes is held.</summary>
    public class RtfExport : IDocumentExport, IDisposable
    {
        public bool Pagination { get; set; }
        public bool EnableShapes { get; set; }

        public void Export(SectionDocument document, Stream stream)
        {
            var rtf = new StringBuilder("{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0 Helvetica;}}\\f0\\fs20\n");
            var pages = ExportLines.Of(document, false);
            for (int i = 0; i < pages.Count; i++)
            {
                if (i > 0 && Pagination) rtf.Append("\\page\n");
                pages[i].ForEach(line => rtf.Append(string.Join("\\tab ", line.Select(Escape))).Append("\\par\n"));
            }
            rtf.Append("}");
            byte[] bytes = Encoding.ASCII.GetBytes(rtf.ToString());
            stream.Write(bytes, 0, bytes.Length);
        }

        private static string Escape(string text) =>
            string.Concat(text.Select(c => c == '\\' || c == '{' || c == '}' ? "\\" + c : c > 127 ? "\\u" + (short)c + "?" : c.ToString()));

        public void Dispose() { }
    }
}
