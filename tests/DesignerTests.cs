/*
 * Drives the designer wrapper the way a host would. Each test builds a wrapper initialised with a
 * recording listener and log, may load a fixed two-section layout, clicks at fixed screen points
 * of the designer's layout surface, and then checks both the report model and the callbacks the
 * listener received. The point fields line up with controls of Layout, so tests that click them
 * depend on that layout and on the page header sitting above the detail. Sizes come back from the
 * wrapper in centimetres and colours as packed numbers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GrapeCity.ActiveReports;
using GrapeCity.ActiveReports.Design;
using GrapeCity.ActiveReports.SectionReportModel;
using ReportsWrapperDesigner;
using Xunit;
using Model = GrapeCity.ActiveReports.SectionReportModel;

namespace ReportsWrapper.Tests
{
    /// <summary>The host's listener: records each callback; a pasted chart gets the name "Pasted".</summary>
    public class TestListener : IReportDesignerListener
    {
        /// <summary>
        /// Each callback appends one entry in call order; tests compare the list whole or filtered,
        /// so an extra or missing callback shows up as a failure.
        /// </summary>
        public List<string> Calls { get; } = new List<string>();

        public void OnElementSelected() => Calls.Add("selected");
        public void OnReportChanged(bool bChangeSelection) => Calls.Add("changed " + bChangeSelection);
        public void DeleteChart(string strChartName) => Calls.Add("delete " + strChartName);

        /// <summary>
        /// Always names the new chart "Pasted" and returns a fresh object, so a paste's result can
        /// be told apart from its source; the entry records the report cookie and the source chart
        /// name the wrapper passed.
        /// </summary>
        public void CreateE3ChartFromClipboard(uint uiSourceReportCookie, string strSourceChart, out string strChartName, out object iNewChart)
        {
            Calls.Add("create " + uiSourceReportCookie + " " + strSourceChart);
            strChartName = "Pasted";
            iNewChart = new object();
        }
    }

    /// <summary>
    /// xUnit makes a new instance for each test, so the wrapper, listener and log start fresh every
    /// time.
    /// </summary>
    public class DesignerTests
    {
        // The page header is 24 pixels high; the detail below it is 192.
        private const string Layout = "<ActiveReportsLayout><Sections><Section Type=\"PageHeader\" Name=\"PageHeader\" Height=\"360\" />" +
            "<Section Type=\"Detail\" Name=\"Detail\" Height=\"2880\">" +
            "<Control Type=\"Shape\" Name=\"Box\" Left=\"1440\" Width=\"1440\" Height=\"720\" Style=\"RoundRect\" LineColor=\"255\" />" +
            "<Control Type=\"Picture\" Name=\"Pic\" Left=\"2880\" Width=\"720\" Height=\"720\" />" +
            "<Control Type=\"Label\" Name=\"Caption\" Top=\"1440\" Width=\"1440\" Height=\"288\" Text=\"Hi\" />" +
            "<Control Type=\"TextBox\" Name=\"Field1\" Left=\"2880\" Top=\"1440\" Width=\"1440\" Height=\"288\" />" +
            "</Section></Sections></ActiveReportsLayout>";
        /// <summary>
        /// Layout sizes are twips, 1440 to the inch, and the surface draws them at 96 pixels per
        /// inch below the 24-pixel page header: Box spans x 96 to 192 and y 24 to 72, so (120, 40)
        /// lands inside it.
        /// </summary>
        private static readonly Point st_box = new Point(120, 40);
        /// <summary>
        /// Pic starts at 2880 twips, x 192, and is 48 pixels square just below the header, so (200,
        /// 40) hits it.
        /// </summary>
        private static readonly Point st_picture = new Point(200, 40);
        /// <summary>
        /// Caption sits 1440 twips into the detail, y 24 + 96 = 120, and is 19.2 pixels high, so
        /// (40, 125) hits it.
        /// </summary>
        private static readonly Point st_caption = new Point(40, 125);
        /// <summary>
        /// Field1 shares Caption's row and starts at x 192, so (200, 125) hits it.
        /// </summary>
        private static readonly Point st_field = new Point(200, 125);
        /// <summary>
        /// Inside the detail (y 24 to 216) but right of every control, so a click here selects the
        /// section or, in a placing mode, drops a new control at that spot.
        /// </summary>
        private static readonly Point st_detail = new Point(400, 100);

        private readonly TestListener m_listener = new TestListener();
        private readonly TestLog m_log = new TestLog();
        private readonly ARDesignerWrapper m_wrapper = new ARDesignerWrapper();

        public DesignerTests()
        {
            m_wrapper.Init(m_listener, m_log);
        }

        /// <summary>
        /// After Init the wrapper holds the designer as its first child; these casts fail if that
        /// arrangement changes.
        /// </summary>
        private Designer Designer => (Designer)m_wrapper.Controls[0];
        private SectionReport Report => (SectionReport)Designer.Report;
        /// <summary>
        /// Index 1 is the detail both in Layout and in the default three-section report, since the
        /// page header comes first.
        /// </summary>
        private Model.Section Detail => Report.Sections[1];

        private ARDesignerWrapper Loaded()
        {
            // Replaces the report Init created with Layout's two sections and four controls.
            m_wrapper.SetReport(Layout);
            return m_wrapper;
        }

        private Dictionary<string, Tuple<object, ReportsPropertyType>> Properties()
        {
            // The wrapper fills three parallel arrays for the current selection.
            m_wrapper.GetSelectedObjectProperties(out string[] names, out object[] values, out int[] types);
            // Entries with an empty name are left out; a repeated name would make ToDictionary
            // throw.
            return Enumerable.Range(0, names.Length).Where(i => names[i] != "").ToDictionary(i => names[i], i => Tuple.Create(values[i], (ReportsPropertyType)types[i]));
        }

        [Fact]
        public void Init_PutsTheToolboxAndADesignerWithASectionReportInPlace()
        {
            // Init alone, without SetReport, leaves a report with a page header, detail and page
            // footer.
            Assert.NotNull(Designer.Toolbox);
            Assert.Equal(new[] { "PageHeader", "Detail", "PageFooter" }, Report.Sections.Select(s => s.Name));
            m_wrapper.GetNewReport(out object report);
            // Assert.Same shows GetNewReport wraps the very report object the designer edits.
            Assert.Same(Report, ((SectionReportObjectWrapper)report).GetReport());
        }

        [Theory]
        [InlineData(SectionReportMouseMode.Label)]
        [InlineData(SectionReportMouseMode.Line)]
        [InlineData(SectionReportMouseMode.Shape)]
        [InlineData(SectionReportMouseMode.Picture)]
        [InlineData(SectionReportMouseMode.Field)]
        [InlineData(SectionReportMouseMode.Checkbox)]
        [InlineData(SectionReportMouseMode.Barcode)]
        [InlineData(SectionReportMouseMode.Pagebreak)]
        [InlineData(SectionReportMouseMode.Ellipse)]
        [InlineData(SectionReportMouseMode.RoundRect)]
        public void SetMode_SelectsTheToolThatGetCurrentMouseModeReports(SectionReportMouseMode mode)
        {
            m_wrapper.SetMode(mode);
            Assert.Equal(mode, m_wrapper.GetCurrentMouseMode());
            // Setting Chart leaves the previous mode reported.
            m_wrapper.SetMode(SectionReportMouseMode.Chart);
            Assert.Equal(mode, m_wrapper.GetCurrentMouseMode());
            m_wrapper.SetMode(SectionReportMouseMode.Select);
            Assert.Equal(SectionReportMouseMode.Select, m_wrapper.GetCurrentMouseMode());
        }

        [Theory]
        [InlineData(SectionReportMouseMode.Ellipse, ShapeType.Ellipse)]
        [InlineData(SectionReportMouseMode.RoundRect, ShapeType.RoundRect)]
        [InlineData(SectionReportMouseMode.Shape, ShapeType.Rectangle)]
        public void SetMode_PlacesTheNextClickedShapeWithItsStyle(SectionReportMouseMode mode, ShapeType style)
        {
            // The first click places a shape with the mode's style and returns the mode to Select,
            // so Shape is set again before the second click places a plain rectangle.
            m_wrapper.SetMode(mode);
            Designer.LayoutClick(st_detail);
            m_wrapper.SetMode(SectionReportMouseMode.Shape);
            Designer.LayoutClick(st_detail);

            Assert.Equal(new[] { (int)style, (int)ShapeType.Rectangle }, Detail.Controls.Cast<Shape>().Select(s => (int)s.Style));
            // The first shape's corner is the click point in inches: x 400 / 96, and y 100 less
            // the 24-pixel page header, 76 / 96.
            Assert.Equal(new[] { 400 / 96f, 76 / 96f }, new[] { Detail.Controls[0].Left, Detail.Controls[0].Top });
            // Only the last placed control is selected afterwards.
            Assert.Same(Detail.Controls[1], Designer.Selection.Single());
            Assert.Equal(SectionReportMouseMode.Select, m_wrapper.GetCurrentMouseMode());
        }

        [Fact]
        public void SetMode_LogsAndRethrowsAModeWithoutATool()
        {
            // Pan has no tool, so the lookup throws; the wrapper logs exactly one message and lets
            // the exception reach the caller.
            Assert.Throws<KeyNotFoundException>(() => m_wrapper.SetMode(SectionReportMouseMode.Pan));
            Assert.Single(m_log.Messages);
        }

        [Fact]
        public void SelectedObject_IsDescribedForAControlASectionAndTheReport()
        {
            Loaded();
            Designer.LayoutClick(st_box);
            Assert.Equal((SectionReportControlTypes.Shape, "Box"), (m_wrapper.GetSelectedItemType(), m_wrapper.GetSelectedObjectName()));
            var box = Properties();
            Assert.Equal(Tuple.Create((object)"Box", ReportsPropertyType.Simple), box["Name"]);
            // Style comes back as the enum's number, 2 for the layout's RoundRect.
            Assert.Equal(Tuple.Create((object)2, ReportsPropertyType.Simple), box["Style"]);
            // The layout's LineColor 255 is red; it is reported under the Color type as an
            // unsigned number with 0xFF in both the top byte and the low, red byte.
            Assert.Equal(Tuple.Create((object)0xFF0000FFu, ReportsPropertyType.Color), box["LineColor"]);
            Assert.Equal(Tuple.Create((object)0f, ReportsPropertyType.Radius), box["RoundingRadius"]);
            Assert.Equal(ReportsPropertyType.Size, box["Left"].Item2);
            // Left is reported in centimetres: 1440 twips is one inch, 2.54.
            Assert.Equal(2.54f, (float)box["Left"].Item1, 4);

            Designer.LayoutClick(st_picture);
            // A picture without an image reports a placeholder text under the Image type.
            Assert.Equal(Tuple.Create((object)"(Sem imagem)", ReportsPropertyType.Image), Properties()["Image"]);
            Designer.LayoutClick(st_caption);
            Assert.Equal((SectionReportControlTypes.Label, ReportsPropertyType.Font), (m_wrapper.GetSelectedItemType(), Properties()["Font"].Item2));
            Designer.LayoutClick(st_field);
            Assert.Equal(SectionReportControlTypes.Field, m_wrapper.GetSelectedItemType());

            // Clicking empty detail space selects the section, which has no name; its 2880-twip
            // height reads as 5.08 centimetres.
            Designer.LayoutClick(st_detail);
            Assert.Equal((SectionReportControlTypes.Detail, ""), (m_wrapper.GetSelectedItemType(), m_wrapper.GetSelectedObjectName()));
            Assert.Equal(5.08f, (float)Properties()["Height"].Item1, 4);
            // y 1000 lies below both sections, so the report itself becomes the selection.
            Designer.LayoutClick(new Point(10, 1000));
            Assert.Equal(SectionReportControlTypes.SectionReport, m_wrapper.GetSelectedItemType());
            Assert.Equal(Tuple.Create((object)"", ReportsPropertyType.Simple), Properties()["Script"]);
        }

        [Fact]
        public void SetSelectedObjectProperty_ConvertsColoursImagesRadiusSizesAndEnums()
        {
            Loaded();
            Designer.LayoutClick(st_box);
            // Kept to check the model directly after each write through the wrapper.
            var box = (Shape)Designer.Selection[0];
            // Writing back the value just read must give red again, so reading and writing use the
            // same packing.
            m_wrapper.SetSelectedObjectProperty("LineColor", Properties()["LineColor"].Item1);
            // Low byte 0x12 becomes red, then green 0x34 and blue 0x56; the top byte is zero, yet
            // the colour set is opaque.
            m_wrapper.SetSelectedObjectProperty("BackColor", 0x00563412);
            // A lower-case name still reaches RoundingRadius, and the value lands in the radius's
            // Default.
            m_wrapper.SetSelectedObjectProperty("roundingradius", 0.3f);
            // 5.08 centimetres is stored as 2 inches.
            m_wrapper.SetSelectedObjectProperty("Width", 5.08f);
            m_wrapper.SetSelectedObjectProperty("Style", 1);

            Assert.Equal(Color.FromArgb(255, 255, 0, 0), box.LineColor);
            Assert.Equal(Color.FromArgb(255, 0x12, 0x34, 0x56), box.BackColor);
            Assert.Equal((0.3f, 2f, ShapeType.Ellipse), (box.RoundingRadius.Default, box.Width, box.Style));
            // Opacity changes only the named colour's alpha: 0 for Transparent, 255 for Opaque.
            m_wrapper.SetSelectedObjectBackgroundOpacity("BackColor", SectionReportBackgroundOpacity.Transparent);
            Assert.Equal(0, box.BackColor.A);
            m_wrapper.SetSelectedObjectBackgroundOpacity("BackColor", SectionReportBackgroundOpacity.Opaque);
            Assert.Equal(255, box.BackColor.A);

            // The Image property takes a file path; a small bitmap saved to a unique temp file is
            // enough.
            string image = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            using (var bitmap = new Bitmap(4, 4)) bitmap.Save(image);
            Designer.LayoutClick(st_picture);
            m_wrapper.SetSelectedObjectProperty("Image", image);
            // Once an image is set, the picture reports a bitmap placeholder text instead of the
            // empty one.
            Assert.Equal("(Bitmap)", Properties()["Image"].Item1);

            Designer.LayoutClick(st_field);
            // Binding a text box to a field also sets its Text to the field name.
            m_wrapper.SetSelectedObjectProperty("DataField", "Qty");
            Assert.Equal(("Qty", "Qty"), (((Model.TextBox)Designer.Selection[0]).DataField, ((Model.TextBox)Designer.Selection[0]).Text));
        }

        [Fact]
        public void SelectedObjectFont_IsReadAndSetThroughTheHostsFont()
        {
            Loaded();
            Designer.LayoutClick(st_caption);
            // "font" here and "Font" below both work, so the name is matched without regard to
            // case; the label starts as 10-point Arial, not bold.
            m_wrapper.GetSelectedObjectFont("font", out IARFont before);
            Assert.Equal(("Arial", 10f, false), (before.Name(), before.Size(), before.Bold()));

            var font = new ReportObjectFont();
            font.SetFont(12f, true, 1, true, "Courier New", false, true, 700);
            // The assertion below shows what takes effect: size 12, bold, italic and underline on,
            // strikethrough off.
            m_wrapper.SetSelectedObjectFont("Font", font);

            m_wrapper.GetSelectedObjectFont("Font", out IARFont after);
            Assert.Equal(("Courier New", 12f, true, true, true, false), (after.Name(), after.Size(), after.Bold(), after.Italic(), after.Underline(), after.Strikethrough()));
            // The weight of 700 is read back from the object passed in, after the call.
            Assert.Equal(700, font.Weight());
        }

        [Fact]
        public void Switch_ChangesTheCurrentTabAndThePreviewRunsTheReport()
        {
            Loaded();
            m_wrapper.SwitchToScript();
            Assert.Equal(SectionReportTabs.Script, m_wrapper.GetCurrentTab());
            m_wrapper.SwitchToPreview();
            Assert.Equal(SectionReportTabs.Preview, m_wrapper.GetCurrentTab());
            // The designer's first child holds the pages, found by their text; once the preview
            // has run the report, its viewer's sidebar list holds one item.
            var preview = (GrapeCity.ActiveReports.Viewer.Win.Viewer)Designer.Controls[0].Controls.Cast<Control>().Single(c => c.Text == "Preview").Controls[0];
            Assert.Single(((ListBox)preview.Sidebar.Controls[0]).Items);
            m_wrapper.SwitchToEditor();
            Assert.Equal(SectionReportTabs.Editor, m_wrapper.GetCurrentTab());
        }

        [Fact]
        public void EditorActions_AnswerForClipboardActionsOnAnyTabAndForOthersOnTheLayout()
        {
            Loaded();
            Designer.LayoutClick(st_caption);
            m_wrapper.SwitchToScript();
            // On the Script tab Copy stays enabled while Delete does not, and Copy reports no
            // checked state.
            m_wrapper.QueryEditorAction(SectionReportDesignerAction.EditCopy, out bool copy, out bool copyChecked);
            m_wrapper.QueryEditorAction(SectionReportDesignerAction.EditDelete, out bool delete, out bool deleteChecked);
            Assert.Equal((true, false, false), (copy, copyChecked, delete));

            m_wrapper.SwitchToEditor();
            // Back on the layout, copying and pasting the selected caption appends a copy named
            // Caption1.
            m_wrapper.ExecuteEditorAction(SectionReportDesignerAction.EditCopy);
            m_wrapper.ExecuteEditorAction(SectionReportDesignerAction.EditPaste);
            Assert.Equal(new[] { "Box", "Pic", "Caption", "Field1", "Caption1" }, Detail.Controls.Select(c => c.Name));
            m_wrapper.QueryEditorAction(SectionReportDesignerAction.EditUndo, out bool undo, out bool undoChecked);
            Assert.True(undo);
            // One undo removes the pasted control, leaving the four loaded ones.
            m_wrapper.ExecuteEditorAction(SectionReportDesignerAction.EditUndo);
            Assert.Equal(4, Detail.Controls.Count);

            Designer.LayoutClick(st_caption);
            // Send to back and to front move the selection to the start and the end of the
            // section's control order.
            m_wrapper.ReportSendToBack();
            Assert.Equal("Caption", Detail.Controls.First().Name);
            m_wrapper.ReportSendToFront();
            Assert.Equal("Caption", Detail.Controls.Last().Name);
        }

        [Fact]
        public void PageSetup_PutsTheDialogsValuesIntoTheLayoutOnOkOnly()
        {
            m_wrapper.GetNewReport(out object report);
            // OK writes the dialog's choices into the layout; a 1-inch left margin is saved as
            // 1440 twips.
            PageSetup(settings => { settings.Orientation = PageOrientation.Landscape; settings.LeftMargin = 1f; }, true);
            string xml = ((IARSectionReport)report).GetReportXML();
            Assert.Contains("Orientation=\"Landscape\"", xml);
            Assert.Contains("LeftMargin=\"1440\"", xml);

            // Cancel leaves the saved layout text exactly as it was.
            PageSetup(settings => settings.Orientation = PageOrientation.Portrait, false);
            Assert.Equal(xml, ((IARSectionReport)report).GetReportXML());
            // The accepted page setup is one undoable step; undoing it removes the landscape
            // orientation.
            m_wrapper.ExecuteEditorAction(SectionReportDesignerAction.EditUndo);
            Assert.DoesNotContain("Landscape", ((IARSectionReport)report).GetReportXML());
        }

        /// <summary>Opens the dialog, and from a timer changes its settings and presses OK or Cancel.</summary>
        private void PageSetup(Action<PageSettings> choose, bool bOk)
        {
            // The test relies on PageSetup blocking while its modal dialog is open, so the timer,
            // ticking on that dialog's message loop, makes the choices.
            using (var timer = new Timer { Interval = 200 })
            {
                timer.Tick += (sender, e) =>
                {
                    // Stopping first keeps the timer from firing again while the dialog closes.
                    timer.Stop();
                    // The dialog is found by its title among open forms, and its settings through
                    // its only PropertyGrid.
                    Form dialog = Application.OpenForms.Cast<Form>().Single(f => f.Text == "Page Setup");
                    choose((PageSettings)dialog.Controls.OfType<PropertyGrid>().Single().SelectedObject);
                    ((Button)(bOk ? dialog.AcceptButton : dialog.CancelButton)).PerformClick();
                };
                timer.Start();
                m_wrapper.PageSetup();
            }
        }

        [Fact]
        public void CanCutOrCopy_RefusesASelectionOfSeveralHoldingAChart()
        {
            Loaded();
            // A select-all over the four plain controls may be copied.
            m_wrapper.ExecuteEditorAction(SectionReportDesignerAction.EditSelectAll);
            Assert.True(m_wrapper.CanCutOrCopy());
            // Once a chart is added, select-all gives a mixed selection holding it, which is
            // refused.
            m_wrapper.AddE3Chart(new object(), "Chart1");
            m_wrapper.ExecuteEditorAction(SectionReportDesignerAction.EditSelectAll);
            Assert.False(m_wrapper.CanCutOrCopy());
            // This point lies under no loaded control; the test relies on the added chart being
            // there, and the chart alone may be copied.
            Designer.LayoutClick(new Point(10, 30));
            Assert.True(m_wrapper.CanCutOrCopy());
        }

        [Fact]
        public void Charts_AreAddedAsOneChangeRecreatedByTheHostOnPasteAndReportedOnDelete()
        {
            m_wrapper.GetNewReport(out object wrapped);
            ((IARSectionReport)wrapped).SyncronizeReportCookie(5);
            m_wrapper.AddE3Chart(new object(), "Chart1");
            var chart = Assert.IsType<CustomControl>(Detail.Controls.Single());
            Assert.Equal(("Chart1", typeof(E3ChartWrapper)), (chart.Name, chart.Control.GetType()));
            // Adding a chart reports one change, with false for the selection flag, and nothing
            // else.
            Assert.Equal(new[] { "changed False" }, m_listener.Calls);

            // The test relies on the chart lying under this point in an otherwise empty detail.
            Designer.LayoutClick(new Point(10, 30));
            m_wrapper.ExecuteEditorAction(SectionReportDesignerAction.EditCopy);
            m_wrapper.ExecuteEditorAction(SectionReportDesignerAction.EditPaste);
            // Paste asks the listener to build the chart from cookie and source name, and uses the
            // name it returns.
            Assert.Equal(new[] { "Chart1", "Pasted" }, Detail.Controls.Select(c => c.Name));
            // Cut acts on the pasted chart, which the paste left selected.
            m_wrapper.ExecuteEditorAction(SectionReportDesignerAction.EditCut);
            Assert.Equal(new[] { "Chart1" }, Detail.Controls.Select(c => c.Name));

            // A cookie set as a signed number is read; a report without one keeps the last cookie.
            Report.UserData = 6;
            Designer.LayoutClick(new Point(10, 30));
            m_wrapper.ExecuteEditorAction(SectionReportDesignerAction.EditCopy);
            // With no cookie on the report, the next copy keeps 6 from the previous one.
            Report.UserData = null;
            m_wrapper.ExecuteEditorAction(SectionReportDesignerAction.EditCopy);
            m_wrapper.ExecuteEditorAction(SectionReportDesignerAction.EditPaste);
            // A section first in the selection: the pasted chart is deleted all the same.
            Designer.Selection.Insert(0, Detail);
            m_wrapper.ExecuteEditorAction(SectionReportDesignerAction.EditDelete);

            Assert.Equal(new[] { "Chart1" }, Detail.Controls.Select(c => c.Name));
            // Only create and delete entries are compared; selection and change reports are left
            // out.
            Assert.Equal(new[] { "create 5 Chart1", "delete Pasted", "create 6 Chart1" }, m_listener.Calls.Where(c => c.StartsWith("create") || c.StartsWith("delete")));
        }

        [Fact]
        public void Listener_HearsEachSelectionChangeAndEachEditOnce()
        {
            Loaded();
            m_listener.Calls.Clear();
            Designer.LayoutClick(st_caption);
            // Clicking the caption that is already selected adds no entry.
            Designer.LayoutClick(st_caption);
            m_wrapper.ExecuteEditorAction(SectionReportDesignerAction.EditDelete);
            m_wrapper.SetMode(SectionReportMouseMode.Label);
            Designer.LayoutClick(st_detail);

            // The delete reports a change with true and the placed label one with false, each
            // followed by a selection report.
            Assert.Equal(new[] { "selected", "changed True", "selected", "changed False", "selected" }, m_listener.Calls);
            bool cancelled = false;
            // The wrapper's handler, subscribed during Init, runs before this one, so this sees
            // the Cancel it left and the context menu is suppressed.
            Designer.ContextMenuOpen += (sender, e) => cancelled = e.Cancel;
            Designer.LayoutRightClick(st_detail);
            Assert.True(cancelled);
        }

        [Fact]
        public void SetReport_LoadsTheLayoutClearsUndoAndLogsAndRethrowsABadLayout()
        {
            // A chart added before loading goes with everything else the load replaces.
            m_wrapper.AddE3Chart(new object(), "Chart1");
            m_wrapper.SetReport(Layout);
            Assert.Equal(4, Detail.Controls.Count);
            // Loading clears undo, so the replaced content can't be brought back.
            Assert.False(Designer.QueryActionEnabled(DesignerAction.EditUndo));

            // An unterminated layout throws, is logged once, and leaves the loaded report
            // untouched.
            Assert.Throws<System.Xml.XmlException>(() => m_wrapper.SetReport("<ActiveReportsLayout>"));
            Assert.Single(m_log.Messages);
            Assert.Equal(4, Detail.Controls.Count);

            SectionReport loaded = Report;
            // Asking for a Page report leaves the current report in place; only Section replaces
            // it, and GetNewReport then wraps the new one.
            m_wrapper.NewReport(ActiveReportsTypes.Page);
            Assert.Same(loaded, Report);
            m_wrapper.NewReport(ActiveReportsTypes.Section);
            Assert.NotSame(loaded, Report);
            m_wrapper.GetNewReport(out object wrapped);
            Assert.Same(Report, ((SectionReportObjectWrapper)wrapped).GetReport());
        }

        [Fact]
        public void CloseDesignerAndCloseReport_StopTheCallbacksAndDisposeTheControl()
        {
            Designer designer = Designer;
            // The designer object still exists after CloseDesigner, but its events no longer reach
            // the listener.
            m_wrapper.CloseDesigner();
            designer.LayoutClick(st_detail);
            Assert.Empty(m_listener.Calls);

            // CloseReport disposes the wrapper and the designer control with it.
            m_wrapper.CloseReport();
            Assert.True(m_wrapper.IsDisposed);
            Assert.True(designer.IsDisposed);
        }

        [Fact]
        public void PreProcessMessage_HandsAKeyToTheWindowOfTheActivePage()
        {
            Loaded();
            Designer.LayoutClick(st_caption);
            Control layoutPage = Designer.Controls[0].Controls.Cast<Control>().Single(c => c.Text == "Designer");
            // The wrapper routes a message by the window handle given as its last argument.
            const int WM_KEYDOWN = 0x100;

            // -1 is no page's window, so the key is refused and nothing is deleted.
            Assert.False(m_wrapper.PreProcessMessage((IntPtr)WM_KEYDOWN, (IntPtr)Keys.Delete, IntPtr.Zero, (IntPtr)(-1)));
            Assert.Equal(4, Detail.Controls.Count);
            // With the layout page's handle, Delete acts on the selected caption.
            Assert.True(m_wrapper.PreProcessMessage((IntPtr)WM_KEYDOWN, (IntPtr)Keys.Delete, IntPtr.Zero, layoutPage.Handle));
            Assert.Equal(new[] { "Box", "Pic", "Field1" }, Detail.Controls.Select(c => c.Name));
        }
    }
}
