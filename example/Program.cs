// Plays the host application's part (see README): it implements the host's interfaces and drives
// the report object, the viewer and the designer as the host does, and no more.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ReportsWrapper;
using ReportsWrapperDesigner;

namespace ReportsExample
{
    public static class Program
    {
        /// <summary>
        /// Each export type's position in this array is the number cast to SectionReportExportType
        /// and also the index of its filter in st_exportFilters. For example, "excel" is at 2 and
        /// goes with "Excel files|*.xls", so the two arrays must stay in the same order.
        /// </summary>
        private static readonly string[] st_exportTypes = { "pdf", "html", "excel", "word", "xml" };
        private static readonly string[] st_exportFilters = { "PDF files|*.pdf", "HTML files|*.html", "Excel files|*.xls", "Word files|*.rtf", "Text files|*.txt" };

        private const string Usage = "usage: ReportsExample export <pdf|html|excel|word|xml> <layout.rpx|-> <data.csv|-> <out-file> [--dialog]\n" +
            "       ReportsExample print <layout.rpx|-> <data.csv|->\n" +
            "       ReportsExample preview <layout.rpx|-> <data.csv|-> [viewType cols rows zoom sidebar]\n" +
            "       ReportsExample designer [layout.rpx]";

        [STAThread]
        public static int Main(string[] args)
        {
            // ElementAtOrDefault gives null when there is only one argument, and IndexOf then
            // returns -1 because the array holds no null. The value is worked out for every
            // command but only the export case reads it.
            int type = Array.IndexOf(st_exportTypes, args.ElementAtOrDefault(1));
            // The when guards check the argument count. A known command with the wrong count falls
            // through to the usage text and exit code 2, the same as an unknown command.
            switch (args.FirstOrDefault())
            {
                case "export" when args.Length >= 5 && type >= 0:
                    // Because "--dialog" is matched at any position, an argument such as a file
                    // named "--dialog" turns the flag on as well.
                    Open(args[2], args[3]).ExportReport((SectionReportExportType)type, st_exportFilters[type], args[4], args.Contains("--dialog"), null);
                    return 0;
                case "print" when args.Length == 3:
                    Open(args[1], args[2]).PrintReport(false);
                    return 0;
                case "preview" when args.Length >= 3:
                    // Every argument after the data file goes to PreviewConfig, which uses
                    // defaults for the ones that are missing. For example, "preview a.rpx d.csv 1
                    // 2" gives viewType 1, two columns, one row, zoom 1 and the sidebar shown.
                    Application.Run(PreviewForm(Open(args[1], args[2]), new PreviewConfig(args.Skip(3).ToArray())));
                    return 0;
                case "designer" when args.Length <= 2:
                    // With no path argument, ElementAtOrDefault passes null and the designer keeps
                    // its new report.
                    Application.Run(DesignerForm(args.ElementAtOrDefault(1)));
                    return 0;
                default:
                    Console.Error.WriteLine(Usage);
                    return 2;
            }
        }

        /// <summary>
        /// A layout of "-" is the default report. The data file's first line names each field with
        /// its ADO type code (Name:130,Qty:3); each further line is a record.
        /// </summary>
        public static SectionReportObjectWrapper Open(string layout, string data)
        {
            var report = new SectionReportObjectWrapper();
            // The third argument is true only for "-", the case in which no layout file is loaded
            // afterwards.
            report.InitReport(new ConsoleLog(), "ENU", layout == "-");
            if (layout != "-") report.LoadFromRPXFile(layout);
            if (data != "-")
            {
                // Blank lines are dropped before the header is taken. A data file that is empty or
                // holds only blank lines therefore has no lines[0], and the indexing throws.
                string[] lines = File.ReadAllLines(data).Where(l => l.Length > 0).ToArray();
                // The header "Name:130,Qty:3" becomes [["Name","130"],["Qty","3"]]. A field with
                // no colon has no f[1], and the ushort parse further on then fails. Commas cannot
                // be quoted, so no name or value can contain one.
                string[][] fields = lines[0].Split(',').Select(f => f.Split(':')).ToArray();
                // The names and their type codes are passed as two parallel arrays of the same
                // length and order.
                report.PrepareDataTable(fields.Select(f => f[0]).ToArray(), fields.Select(f => ushort.Parse(f[1])).ToArray());
                foreach (string line in lines.Skip(1))
                {
                    // Each record is split on commas and its values are passed as strings. For
                    // example, "Pen,4" gives { "Pen", "4" }.
                    report.AddDataTableRecord(line.Split(',').Cast<object>().ToArray());
                }
                // The table is built in a fixed order: PrepareDataTable once, then
                // AddDataTableRecord for each record, then FinishDataTable once all the records
                // are in.
                report.FinishDataTable();
            }
            return report;
        }

        public static Form PreviewForm(IARSectionReport report, IPreviewConfig config)
        {
            var viewer = new ReportViewerWrapper { Dock = DockStyle.Fill };
            viewer.Init(report, config);
            var form = new Form { Text = "Preview", Size = new Size(900, 700) };
            form.Controls.Add(viewer);
            return form;
        }

        /// <summary>With a file, the layout is loaded from it and saved back when the form closes.</summary>
        public static Form DesignerForm(string path)
        {
            var designer = new ARDesignerWrapper { Dock = DockStyle.Fill };
            var listener = new DesignerListener(designer);
            // Init receives the listener and log before SetReport or GetNewReport is called on the
            // designer.
            designer.Init(listener, new ConsoleLog());
            if (path != null) designer.SetReport(File.ReadAllText(path));
            // The report object obtained here is the one used later to save the layout when the
            // form closes.
            designer.GetNewReport(out object report);
            ((IARSectionReport)report).SyncronizeReportCookie(1);

            var modes = new ToolStripDropDownButton("Mode");
            foreach (SectionReportMouseMode mode in Enum.GetValues(typeof(SectionReportMouseMode)))
            {
                // The foreach variable is new on each pass in C# 5 and later, so each menu item's
                // lambda sets its own mode rather than the last one.
                modes.DropDownItems.Add(mode.ToString(), null, (sender, e) => Try(() => designer.SetMode(mode)));
            }
            var actions = new ToolStripDropDownButton("Action");
            foreach (SectionReportDesignerAction action in Enum.GetValues(typeof(SectionReportDesignerAction)))
            {
                actions.DropDownItems.Add(action.ToString(), null, (sender, e) => Try(() => designer.ExecuteEditorAction(action)));
            }
            var tools = new ToolStrip { Dock = DockStyle.Top };
            tools.Items.AddRange(new ToolStripItem[] { modes, actions });
            tools.Items.Add("Editor", null, (sender, e) => Try(designer.SwitchToEditor));
            tools.Items.Add("Script", null, (sender, e) => Try(designer.SwitchToScript));
            tools.Items.Add("Preview", null, (sender, e) => Try(designer.SwitchToPreview));
            tools.Items.Add("Page setup", null, (sender, e) => Try(designer.PageSetup));
            // The chart name comes from the listener's counter, which CreateE3ChartFromClipboard
            // also uses. Names made by either path therefore do not repeat within a run.
            tools.Items.Add("Add chart", null, (sender, e) => Try(() => designer.AddE3Chart(new object(), listener.NewChartName())));

            var form = new Form { Text = "Designer", Size = new Size(1000, 700) };
            form.Controls.Add(designer);
            // The Fill control is added before the top strip. WinForms docks the later-added strip
            // first and gives the designer the space that is left; added the other way round, the
            // strip would lie over the designer.
            form.Controls.Add(tools);
            // Without a path nothing is ever saved. The save runs outside Try, so an exception
            // from it is not caught here.
            if (path != null) form.FormClosing += (sender, e) => ((IARSectionReport)report).SaveToRPXFile(path);
            return form;
        }

        /// <summary>The designer logs and rethrows; the host goes on.</summary>
        private static void Try(Action call)
        {
            try
            {
                call();
            }
            catch (Exception e)
            {
                // Only the message is written and the exception is not rethrown, so one failing
                // menu command does not end Application.Run.
                Console.Error.WriteLine(e.Message);
            }
        }
    }

    public class ConsoleLog : IEcoLogWrapper
    {
        /// <summary>
        /// Log messages go to standard error, which keeps standard output for the listener's
        /// callback lines.
        /// </summary>
        public void EcoLog(string strMsg) => Console.Error.WriteLine(strMsg);
    }

    /// <summary>Answers from the command's arguments: viewType cols rows zoom sidebar.</summary>
    public class PreviewConfig : IPreviewConfig
    {
        private readonly string[] m_args;

        public PreviewConfig(string[] args)
        {
            m_args = args;
        }

        /// <summary>
        /// Past the end of the argument array, ElementAtOrDefault gives null and the fallback text
        /// is used instead.
        /// </summary>
        private string Arg(int index, string fallback) => m_args.ElementAtOrDefault(index) ?? fallback;

        /// <summary>
        /// The value is parsed when the viewer asks for it, not when the form is built. A value
        /// that is not a number throws FormatException at that point.
        /// </summary>
        public short PreviewViewType() => short.Parse(Arg(0, "0"));

        public short MultipageCols() => short.Parse(Arg(1, "1"));

        public short MultipageRows() => short.Parse(Arg(2, "1"));

        /// <summary>
        /// The invariant culture makes "1.5" parse as one and a half whatever the machine's decimal
        /// separator is.
        /// </summary>
        public float ZoomLevel() => float.Parse(Arg(3, "1"), System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// bool.Parse accepts "true" or "false" in any letter case; any other value, such as "1",
        /// throws.
        /// </summary>
        public bool ShowSideBar() => bool.Parse(Arg(4, "true"));
    }

    /// <summary>Writes each callback to standard output, and the selected object's properties.</summary>
    public class DesignerListener : IReportDesignerListener
    {
        private readonly IReportsDesigner m_designer;
        private int m_nCharts;

        public DesignerListener(IReportsDesigner designer)
        {
            m_designer = designer;
        }

        /// <summary>
        /// The counter is incremented before it is read, so the first name is "Chart1".
        /// </summary>
        public string NewChartName() => "Chart" + ++m_nCharts;

        public void OnElementSelected()
        {
            Console.WriteLine("OnElementSelected: " + m_designer.GetSelectedObjectName() + " " + m_designer.GetSelectedItemType());
            m_designer.GetSelectedObjectProperties(out string[] names, out object[] values, out int[] types);
            // The loop stops at once when the designer returns null names. It assumes values and
            // types are at least as long as names.
            for (int i = 0; names != null && i < names.Length; i++)
            {
                // Entries with an empty name are skipped. Each type number is cast to
                // ReportsPropertyType, so its enum name is printed, or the bare number when no
                // name matches.
                if (!string.IsNullOrEmpty(names[i])) Console.WriteLine("  " + names[i] + " = " + values[i] + " (" + (ReportsPropertyType)types[i] + ")");
            }
        }

        public void OnReportChanged(bool bChangeSelection) => Console.WriteLine("OnReportChanged: " + bChangeSelection);

        public void DeleteChart(string strChartName) => Console.WriteLine("DeleteChart: " + strChartName);

        public void CreateE3ChartFromClipboard(uint uiSourceReportCookie, string strSourceChart, out string strChartName, out object iNewChart)
        {
            // The new chart's name comes from the same counter as NewChartName, and the chart
            // itself is a plain new object.
            strChartName = NewChartName();
            iNewChart = new object();
            Console.WriteLine("CreateE3ChartFromClipboard: " + uiSourceReportCookie + " " + strSourceChart + " -> " + strChartName);
        }
    }
}
