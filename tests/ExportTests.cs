/*
 * Runs exports and printing end to end. Two tests go through the command-line entry point with a
 * sample layout and CSV beside the test binaries. The rest call the report wrapper's export and
 * print methods on small in-memory layouts and check the files written, the console output and the
 * host log.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ReportsExample;
using Xunit;

namespace ReportsWrapper.Tests
{
    public class ExportTests
    {
        private static readonly string st_layout = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.rpx");
        /// <summary>
        /// The data's rows include Bolts, Nuts and Washers, which the assertions look for.
        /// </summary>
        private static readonly string st_data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.csv");

        /// <summary>
        /// A fresh name in the temp folder for each call, so tests never read each other's output.
        /// </summary>
        private static string TempFile(string extension) => Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "." + extension);

        [Theory]
        [InlineData("pdf", "%PDF-1.4")]
        [InlineData("html", "<!DOCTYPE html>")]
        [InlineData("excel", "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<?mso-application progid=\"Excel.Sheet\"?>")]
        [InlineData("word", "{\\rtf1")]
        [InlineData("xml", "Stock list\r\nItem:\tBolts\t120\r\n")]
        public void ExportCommand_WritesTheReportsDataInEachFormat(string type, string start)
        {
            string file = TempFile(type);

            // Arguments are command, format, layout, data and output file; 0 means the export
            // succeeded.
            Assert.Equal(0, Program.Main(new[] { "export", type, st_layout, st_data, file }));

            string text = File.ReadAllText(file);
            // Line endings are made CRLF before comparing, so a format that writes LF still
            // matches.
            Assert.StartsWith(start, text.Replace("\r\n", "\n").Replace("\n", "\r\n"));
            Assert.Contains("Washers", text);
        }

        [Fact]
        public void ExportReport_LogsAnUnreadableFilterAndExportsWithTheDefaults()
        {
            var log = new TestLog();
            var report = Layouts.Report(Layouts.With("<Control Type=\"Label\" Name=\"A\" Text=\"a\" /><Control Type=\"Label\" Name=\"B\" Left=\"1440\" Text=\"b\" />"), log);
            string file = TempFile("txt");

            // The last argument is an options object the export can't read; it logs once and uses
            // its defaults, writing the header's label and then the detail's two labels
            // tab-separated.
            report.ExportReport(SectionReportExportType.Xml, "", file, false, new object());

            Assert.Single(log.Messages);
            Assert.Equal("Title\r\na\tb\r\n", File.ReadAllText(file));
        }

        [Fact]
        public void ExportReport_WritesNothingForAnUnknownTypeOrACancelledSaveDialog()
        {
            var report = Layouts.Report(Layouts.With(""));
            string file = TempFile("pdf");
            // Type 99 matches no export, so no file appears.
            report.ExportReport((SectionReportExportType)99, "", file, false, null);
            Assert.False(File.Exists(file));

            using (var timer = new Timer { Interval = 200 })
            {
                // With the save dialog requested, the timer closes the last open form while the
                // export waits, and nothing is written.
                timer.Tick += (sender, e) => Application.OpenForms[Application.OpenForms.Count - 1].Close();
                timer.Start();
                report.ExportReport(SectionReportExportType.PDF, "PDF files|*.pdf", file, true, null);
            }
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void PrintCommand_HandsTheDocumentToThePrinter()
        {
            var output = new StringWriter();
            TextWriter console = Console.Out;
            // Printing writes to the console here, so Console.Out is swapped and restored in
            // finally even if Main throws.
            Console.SetOut(output);
            try
            {
                Assert.Equal(0, Program.Main(new[] { "print", st_layout, st_data }));
            }
            finally
            {
                Console.SetOut(console);
            }

            string[] lines = output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            // The page number comes first, then the header, then one tab-separated line per data
            // row.
            Assert.Equal(new[] { "Page 1", "Stock list", "Item:\tBolts\t120", "Item:\tNuts\t300", "Item:\tWashers\t75", "" }, lines.Take(6));
        }

        [Fact]
        public void PrintReport_LogsAndRethrowsAFailure()
        {
            var log = new TestLog();
            var report = Layouts.Report(Layouts.With(""), log);
            // A BeforePrint handler that throws makes printing fail; its message must appear in
            // the single log entry.
            report.GetReport().Sections[1].BeforePrint += (sender, e) => throw new InvalidOperationException("out of paper");

            Assert.Throws<InvalidOperationException>(() => report.PrintReport(false));
            Assert.Contains("out of paper", log.Messages.Single());
        }
    }
}
