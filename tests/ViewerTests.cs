/*
 * xUnit tests that build reports in memory, open them in the viewer wrapper or a preview form, and
 * then check the viewer's settings and page list or compare painted bitmaps. Painting tests pass
 * when two renders differ or match, so they check only whether the output changes, not what it
 * looks like.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GrapeCity.ActiveReports.SectionReportModel;
using GrapeCity.ActiveReports.Viewer.Win;
using GrapeCity.Viewer.Common.Model;
using ReportsExample;
using Xunit;

namespace ReportsWrapper.Tests
{
    public class ViewerTests
    {
        /// <summary>
        /// Assumes the sidebar's first control is the page ListBox; the cast throws otherwise.
        /// </summary>
        private static ListBox PageList(Viewer viewer) => (ListBox)viewer.Sidebar.Controls[0];

        /// <summary>
        /// Single throws unless the wrapper's first child holds exactly one fill-docked panel, the
        /// page area that gets painted.
        /// </summary>
        private static Bitmap PaintPages(ReportViewerWrapper wrapper) =>
            Layouts.Paint(wrapper.Controls[0].Controls.OfType<Panel>().Single(p => p.Dock == DockStyle.Fill));

        /// <summary>
        /// Each config string is split on spaces for PreviewConfig, and its last token decides
        /// whether the sidebar should be visible.
        /// </summary>
        [Theory]
        [InlineData("0 3 3 1.5 true", ViewType.SinglePage, 1, 1, 1.5f)]
        [InlineData("1 3 3 2 false", ViewType.Continuous, 1, 1, 2f)]
        [InlineData("2 2 2 1.5 true", ViewType.MultiplePage, 2, 2, 1f)]
        [InlineData("2 1 1 0.5 false", ViewType.MultiplePage, 1, 1, 0.5f)]
        public void Init_ShowsTheReportsPagesWithTheConfigApplied(string config, ViewType viewType, int cols, int rows, float zoom)
        {
            // The page-break control and the two records below give the two page entries asserted
            // at the end.
            var report = Layouts.Report(Layouts.With("<Control Type=\"PageBreak\" Name=\"Break\" />"));
            report.PrepareDataTable(new[] { "Name" }, new ushort[] { 130 });
            report.AddDataTableRecord(new object[] { "a" });
            report.AddDataTableRecord(new object[] { "b" });
            // FinishDataTable comes after the records; the report is then handed to the preview.
            report.FinishDataTable();

            using (Form form = Program.PreviewForm(report, new PreviewConfig(config.Split(' '))))
            {
                form.Show();
                // The viewer is reached as the first control of the form's first control.
                var viewer = (Viewer)form.Controls[0].Controls[0];

                Assert.Equal(config.EndsWith("true"), viewer.Sidebar.Visible);
                Assert.Equal((viewType, cols, rows, zoom), (viewer.ViewType, viewer.MultiplePageCols, viewer.MultiplePageRows, viewer.Zoom));
                Assert.Equal(new object[] { "Page 1", "Page 2" }, PageList(viewer).Items.Cast<object>());
            }
        }

        [Fact]
        public void Init_WithoutAConfigKeepsTheDefaultsAndWithoutAReportStaysBlank()
        {
            var wrapper = new ReportViewerWrapper();
            // Passing no report and no config must leave the viewer's defaults unchanged and its
            // page list empty.
            wrapper.Init(null, null);

            var viewer = (Viewer)wrapper.Controls[0];
            Assert.Equal((ViewType.SinglePage, 1, 1, 1f), (viewer.ViewType, viewer.MultiplePageCols, viewer.MultiplePageRows, viewer.Zoom));
            Assert.Empty(PageList(viewer).Items);
        }

        [Fact]
        public void Chart_PaintsTheLinkMessageUntilAChartObjectIsSet()
        {
            var chart = new E3ChartWrapper { Size = new Size(200, 60) };
            Bitmap message = Layouts.Paint(chart);

            // Any object counts as set here, which changes the painting; ReleaseRefs restores the
            // message.
            chart.SetChartUnknown(new object());
            Bitmap error = Layouts.Paint(chart);
            chart.ReleaseRefs();

            Assert.False(Layouts.Same(message, error));
            Assert.True(Layouts.Same(message, Layouts.Paint(chart)));
        }

        [Fact]
        public void Preview_PaintsTheLinkedChartOnItsPage()
        {
            var report = Layouts.Report(Layouts.With(Layouts.Chart("Chart1")));
            var unlinked = new ReportViewerWrapper();
            unlinked.Init(report, null);
            var linked = new ReportViewerWrapper();
            // The order matters: the unlinked wrapper is initialized before the link and the
            // linked wrapper after it, on the same report.
            report.LinkChartObject(new object(), "Chart1", out bool found);
            linked.Init(report, null);

            Assert.False(Layouts.Same(PaintPages(unlinked), PaintPages(linked)));
        }
    }
}
