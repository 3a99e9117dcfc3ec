/*
 * Exercises the report wrapper without a designer: initialisation in several languages, layout
 * round trips, a data table built from column type codes, chart lookup and renaming, and the
 * application link a report script uses to reach the host. Charts are checked by painting them and
 * comparing with a drawing taken before they were linked. A differing bitmap therefore means a
 * link is in place. Reports are built through Layouts and log to their own TestLog.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using GrapeCity.ActiveReports.SectionReportModel;
using Xunit;
using Model = GrapeCity.ActiveReports.SectionReportModel;

namespace ReportsWrapper.Tests
{
    public class ReportObjectTests
    {
        [Theory]
        [InlineData("PTB", "'Esse script")]
        [InlineData("ENU", "'This script")]
        [InlineData("ESN", "'This script")]
        [InlineData("DEU", "'This script")]
        [InlineData("", "'Esse script")]
        public void InitReport_LoadsTheDefaultLayoutWithTheStartUpScriptInTheLanguageAsked(string language, string comment)
        {
            // PTB and an empty language give the Portuguese startup comment; ENU, ESN and DEU all
            // give the English one.
            var report = new SectionReportObjectWrapper();
            // true loads the default three-section layout along with the startup script, which
            // calls LinkWithApplication.
            report.InitReport(new TestLog(), language, true);

            Assert.Equal(new[] { "PageHeader", "Detail", "PageFooter" }, report.GetReport().Sections.Select(s => s.Name));
            Assert.StartsWith("Sub ActiveReport_ReportStart\r\n" + comment, report.GetReport().Script);
            Assert.Contains("Application.LinkWithApplication(rpt)", report.GetReport().Script);
        }

        [Fact]
        public void InitReport_WithoutTheDefaultLoadsNoLayout()
        {
            new SectionReportDummy();
            var report = new SectionReportObjectWrapper();
            report.InitReport(new TestLog(), "ENU", false);

            // Without the default layout the report starts with no sections at all.
            Assert.Empty(report.GetReport().Sections);
        }

        [Fact]
        public void GetReportXML_GivesBackTheLoadedSectionsControlsAndScript()
        {
            string layout = Layouts.With("<Control Type=\"TextBox\" Name=\"Qty\" Left=\"720\" DataField=\"Qty\" ForeColor=\"255\" Font=\"Courier New;12;1\" />" +
                Layouts.Chart("Chart1"), "Sub ActiveReport_ReportStart\r\n'custom\r\nEnd Sub");

            // Saves the loaded layout to XML and loads that into a second report, so every
            // assertion checks what survives the round trip.
            var copy = Layouts.Report(Layouts.Report(layout).GetReportXML());

            var report = copy.GetReport();
            Assert.Equal(new[] { "PageHeader", "Detail" }, report.Sections.Select(s => s.Name));
            // 360 twips is a quarter inch, and the TextBox's 720-twip Left below is half an inch.
            Assert.Equal(0.25f, report.Sections[0].Height);
            var box = Assert.IsType<Model.TextBox>(report.Sections[1].Controls[0]);
            // ForeColor 255 in the layout reads back as red.
            Assert.Equal(("Qty", 0.5f, "Qty", Color.Red.ToArgb()), (box.Name, box.Left, box.DataField, box.ForeColor.ToArgb()));
            // The font's third field, 1, comes back as bold and not italic.
            Assert.Equal(("Courier New", 12f, true, false), (box.Font.Name, box.Font.Size, box.Font.Bold, box.Font.Italic));
            Assert.IsType<E3ChartWrapper>(Assert.IsType<CustomControl>(report.Sections[1].Controls[1]).Control);
            Assert.Equal("Sub ActiveReport_ReportStart\r\n'custom\r\nEnd Sub", report.Script);
            // The stylesheet is carried over as written.
            Assert.Contains("<Style Name=\"Normal\" Value=\"font-family: Arial\" />", copy.GetReportXML());
        }

        [Theory]
        [InlineData("", true)]
        [InlineData("\r\nSub ActiveReport_ReportStart\r\n\r\nEnd Sub\r\n", true)]
        [InlineData("\r\nsub activereport_reportstart\r\n\r\nend sub\r\n", true)]
        [InlineData("Sub ActiveReport_ReportStart\r\n'custom\r\nEnd Sub", false)]
        public void LoadFromRPXFile_ReplacesAnEmptyOrOldDefaultScriptWithTheStartUpScript(string script, bool replaced)
        {
            string file = Path.GetTempFileName();
            // Saves a report holding the given script, so loading it shows which scripts are
            // swapped.
            Layouts.Report(Layouts.With("<Control Type=\"Label\" Name=\"Caption\" />", script)).SaveToRPXFile(file);

            var report = new SectionReportObjectWrapper();
            report.InitReport(new TestLog(), "PTB", false);
            // An empty script or a bare ReportStart sub, matched regardless of case and
            // surrounding blank lines, becomes the Portuguese startup script; any other script is
            // kept as written.
            report.LoadFromRPXFile(file);

            Assert.Equal("Caption", report.GetReport().Sections[1].Controls.Single().Name);
            if (replaced) Assert.StartsWith("Sub ActiveReport_ReportStart\r\n'Esse script", report.GetReport().Script);
            else Assert.Equal(script, report.GetReport().Script);
        }

        [Fact]
        public void DataTable_TypesItsColumnsAndFeedsTheBoundTextBoxes()
        {
            var report = Layouts.Report(Layouts.With("<Control Type=\"TextBox\" Name=\"NameBox\" DataField=\"Name\" Text=\"unbound\" />" +
                "<Control Type=\"TextBox\" Name=\"TimeBox\" Left=\"1440\" DataField=\"Time\" />" +
                "<Control Type=\"TextBox\" Name=\"Other\" Left=\"2880\" DataField=\"Missing\" Text=\"fixed\" />"));
            var time = new DateTime(1899, 12, 30, 8, 15, 0);

            // Column types are given as codes: 130 and 8 give string, 11 bool, 7 DateTime, 131
            // decimal, 3 int, 72 Guid, and the unlisted 999 falls back to string.
            report.PrepareDataTable(new[] { "Name", "Time", "Flag", "When", "Amount", "Count", "Id", "Odd" }, new ushort[] { 130, 8, 11, 7, 131, 3, 72, 999 });
            // Records with two values for eight columns are accepted.
            report.AddDataTableRecord(new object[] { "Bolts", time });
            report.AddDataTableRecord(new object[] { "Nuts", time.AddHours(9) });
            report.FinishDataTable();

            var table = Assert.IsType<DataTable>(report.GetReport().DataSource);
            Assert.Equal(new[] { typeof(string), typeof(string), typeof(bool), typeof(DateTime), typeof(decimal), typeof(int), typeof(Guid), typeof(string) },
                table.Columns.Cast<DataColumn>().Select(c => c.DataType));
            report.GetReport().Run();
            var lines = report.GetReport().Document.Pages.Single().Lines;
            // Index 0 is the header's Title, so rows start at 1. The Time column is text, so the
            // DateTime value shows as its long time string. A box bound to a missing column keeps
            // its fixed Text.
            Assert.Equal(new[] { "Bolts", time.ToLongTimeString(), "fixed" }, lines[1]);
            Assert.Equal(new[] { "Nuts", time.AddHours(9).ToLongTimeString(), "fixed" }, lines[2]);

            // Clearing drops the data source entirely.
            report.ClearDataTable();
            Assert.Null(report.GetReport().DataSource);
        }

        [Fact]
        public void Charts_AreFoundListedRenamedAndRemovedByName()
        {
            // The third control is a custom control of another class and isn't listed as a chart.
            var report = Layouts.Report(Layouts.With(Layouts.Chart("Chart1") + Layouts.Chart("Chart2", 4320) +
                "<Control Type=\"CustomControl\" Class=\"" + typeof(Button).AssemblyQualifiedName + "\" Name=\"Other\" />"));

            report.GetChartList(out string[] names);
            Assert.Equal(new[] { "Chart1", "Chart2" }, names);
            // Linking matches names regardless of case, and found is true even for the non-chart
            // control Other.
            report.LinkChartObject(new object(), "chart1", out bool found);
            Assert.True(found);
            report.LinkChartObject(new object(), "Other", out found);
            Assert.True(found);
            report.LinkChartObject(new object(), "Missing", out found);
            Assert.False(found);

            // Renaming needs the exact case, so this call changes nothing, while RemoveChart below
            // matches CHART1 to Chart1.
            report.SyncronizeChartName("chart2", "Ignored");
            report.SyncronizeChartName("Chart2", "Sales");
            report.RemoveChart("CHART1");
            report.GetChartList(out names);
            Assert.Equal(new[] { "Sales" }, names);

            // The cookie is kept as an unsigned number in the report's UserData.
            report.SyncronizeReportCookie(42);
            Assert.Equal(42u, report.GetReport().UserData);
        }

        [Fact]
        public void ApplicationLink_AnswersThroughTheHostAndConnectsChartsWhileTheirSectionPrints()
        {
            var link = new TestLink();
            var report = Layouts.Report(Layouts.With(Layouts.Chart("Chart1")));
            report.SetE3Link(link);
            report.SyncronizeReportCookie(7);
            var chart = (E3ChartWrapper)((CustomControl)report.GetReport().Sections[1].Controls[0]).Control;
            // Sized so Paint can draw it; this first bitmap is the unlinked look every later
            // drawing is compared with.
            chart.Size = new Size(96, 48);
            Bitmap unlinked = Layouts.Paint(chart);
            var application = new E3ApplicationLink();
            // The script-side link reads the report's cookie, 7, and passes it with each request
            // to the host.
            application.LinkWithApplication(report.GetReport());
            var linked = new List<bool>();
            // Each handler records whether the chart draws as linked at that moment.
            report.GetReport().Sections[1].BeforePrint += (sender, e) => linked.Add(!Layouts.Same(unlinked, Layouts.Paint(chart)));
            report.GetReport().Sections[1].AfterPrint += (sender, e) => linked.Add(!Layouts.Same(unlinked, Layouts.Paint(chart)));

            // While the host answers with a link, the chart is linked as the detail starts
            // printing and released after it: true, then false.
            link.ChartLink = (cookie, name) => new object();
            report.GetReport().Run();
            // The host no longer knows the chart when its section ends: ReportEnd releases it.
            int calls = 0;
            // Only the first request gets a link; the chart stays linked through AfterPrint, true
            // and true, then draws unlinked after the run.
            link.ChartLink = (cookie, name) => calls++ == 0 ? new object() : null;
            report.GetReport().Run();
            linked.Add(!Layouts.Same(unlinked, Layouts.Paint(chart)));

            Assert.Equal(new[] { true, false, true, true, false }, linked);
            Assert.Equal("ChartLink 7 Chart1", link.Calls.Last());
            // Each result is TestLink's call text, showing the host method reached and the
            // arguments forwarded; report items also carry the cookie.
            Assert.Equal("ReportItem 7 Tags.Total", application.GetReportItem("Tags.Total"));
            Assert.Equal("ServerValue Data1 Value", application.GetServerValue("Data1", "Value"));
            Assert.Equal("ScreenValue Screen1 Frame1 Text", application.GetScreenValue("Screen1", "Frame1", "Text"));
            Assert.Equal("ViewerValue Viewer Caption", application.GetViewerValue("Viewer", "Caption"));
            Assert.Equal("ServerObject Data1", application.GetServerObject("Data1"));
            // No frame is given, so an empty or null frame is forwarded, hence the trailing space.
            Assert.Equal("ScreenObject Screen1 ", application.GetScreenObject("Screen1"));
            Assert.Equal("ViewerObject Viewer", application.GetViewerObject("Viewer"));
            // A host's script may set the cookie as a signed number.
            report.GetReport().UserData = 9;
            // The cookie is read when linking, so a new link is made to pick up 9.
            application = new E3ApplicationLink();
            application.LinkWithApplication(report.GetReport());
            Assert.Equal("ReportItem 9 Tags.Total", application.GetReportItem("Tags.Total"));
            report.CloseReport();
        }

        [Fact]
        public void CloseReport_ReleasesTheChartsAndDropsTheHostLinkWithTheLastReport()
        {
            var link = new TestLink();
            var first = Layouts.Report(Layouts.With(Layouts.Chart("Chart1")));
            var second = Layouts.Report(Layouts.With(""));
            first.SetE3Link(link);
            // Both reports set a host link, but the shared static one stays the first as long as
            // either report is open.
            second.SetE3Link(new TestLink());
            var chart = (E3ChartWrapper)((CustomControl)first.GetReport().Sections[1].Controls[0]).Control;
            chart.Size = new Size(96, 48);
            Bitmap unlinked = Layouts.Paint(chart);
            // Linking Chart1 directly changes its drawing from the unlinked one.
            first.LinkChartObject(new object(), "Chart1", out bool found);
            Assert.False(Layouts.Same(unlinked, Layouts.Paint(chart)));

            // Closing releases the chart, so it draws as before, and drops the wrapped report.
            first.CloseReport();
            Assert.True(Layouts.Same(unlinked, Layouts.Paint(chart)));
            Assert.Null(first.GetReport());
            Assert.Same(link, E3InternalLink.GetIE3Link());
            second.CloseReport();
            // The shared link is cleared only when the last open report closes.
            Assert.Null(E3InternalLink.GetIE3Link());
        }

        [Fact]
        public void StopProcessing_EndsARunningReportAfterTheCurrentSection()
        {
            var report = Layouts.Report(Layouts.With("<Control Type=\"TextBox\" Name=\"NameBox\" DataField=\"Name\" />"));
            report.PrepareDataTable(new[] { "Name" }, new ushort[] { 130 });
            foreach (string name in new[] { "a", "b", "c" }) report.AddDataTableRecord(new object[] { name });
            report.FinishDataTable();
            bool ended = false;
            report.GetReport().ReportEnd += (sender, e) => ended = true;
            // Stopping from the detail's BeforePrint lets that record finish: a prints, b and c
            // don't, and ReportEnd still fires.
            report.GetReport().Sections[1].BeforePrint += (sender, e) => report.StopProcessing();

            report.GetReport().Run();

            Assert.Equal(new[] { "Title", "a" }, report.GetReport().Document.Pages.Single().Lines.Select(l => l[0]));
            Assert.True(ended);
        }

        [Fact]
        public void Errors_AreLoggedThenRethrownToTheHost()
        {
            var log = new TestLog();
            var report = new SectionReportObjectWrapper();
            report.InitReport(log, "ENU", false);

            // An unclosed layout and an unknown control type both throw an XmlException or a
            // subclass of it.
            Assert.ThrowsAny<XmlException>(() => report.LoadReportFromXML("<ActiveReportsLayout><Sections>"));
            Assert.ThrowsAny<XmlException>(() => report.LoadReportFromXML(Layouts.With("<Control Type=\"Gauge\" />")));
            // Repeated column names are rejected; each of the three failures adds one log entry
            // before reaching the caller.
            Assert.Throws<DuplicateNameException>(() => report.PrepareDataTable(new[] { "A", "A" }, new ushort[] { 3, 3 }));
            Assert.Equal(3, log.Messages.Count);
        }
    }
}
