/*
 * Provides the host-side objects the wrappers call back into: a log and an application link that
 * record each call. It also holds builders for layout XML and small reports, and a pixel
 * comparison tests use to tell whether a chart draws as linked. Parallel runs are switched off for
 * the assembly because tests share process-wide state such as Console.Out, open forms and the
 * static host link.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ReportsWrapper;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ReportsWrapper.Tests
{
    /// <summary>The host's log.</summary>
    public class TestLog : IEcoLogWrapper
    {
        /// <summary>
        /// Each EcoLog call adds one entry; tests count them to check that a failure was logged
        /// exactly once.
        /// </summary>
        public List<string> Messages { get; } = new List<string>();

        public void EcoLog(string strMsg) => Messages.Add(strMsg);
    }

    /// <summary>The host's link: records each call and answers chart links from ChartLink.</summary>
    public class TestLink : IE3Link
    {
        public List<string> Calls { get; } = new List<string>();
        /// <summary>
        /// By default the host knows no chart and returns null; tests replace this to hand out link
        /// objects.
        /// </summary>
        public Func<uint, string, object> ChartLink { get; set; } = (cookie, name) => null;

        /// <summary>
        /// Returns the call text itself, so the value a test gets back shows which host method was
        /// reached and with which arguments.
        /// </summary>
        private object Call(string call)
        {
            Calls.Add(call);
            return call;
        }

        public object GetServerValue(string strPath, string strProperty) => Call("ServerValue " + strPath + " " + strProperty);
        public object GetScreenValue(string strPath, string strFrame, string strProperty) => Call("ScreenValue " + strPath + " " + strFrame + " " + strProperty);
        public object GetViewerValue(string strPath, string strProperty) => Call("ViewerValue " + strPath + " " + strProperty);
        public object GetServerObject(string strPath) => Call("ServerObject " + strPath);
        public object GetScreenObject(string strPath, string strFrame) => Call("ScreenObject " + strPath + " " + strFrame);
        public object GetViewerObject(string strPath) => Call("ViewerObject " + strPath);
        public object GetReportE3Item(uint uiReportCookie, string strPath) => Call("ReportItem " + uiReportCookie + " " + strPath);

        public object GetChartLink(uint uiReportCookie, string strChartName)
        {
            Calls.Add("ChartLink " + uiReportCookie + " " + strChartName);
            return ChartLink(uiReportCookie, strChartName);
        }
    }

    public static class Layouts
    {
        /// <summary>
        /// The assembly-qualified name lets the layout loader resolve the custom control's class.
        /// </summary>
        public static readonly string ChartClass = typeof(E3ChartWrapper).AssemblyQualifiedName;

        /// <summary>A layout with a page header and a detail holding the given controls.</summary>
        public static string With(string detailControls, string script = "") =>
            "<ActiveReportsLayout Version=\"3.4\"><StyleSheet><Style Name=\"Normal\" Value=\"font-family: Arial\" /></StyleSheet><Sections>" +
            "<Section Type=\"PageHeader\" Name=\"PageHeader\" Height=\"360\"><Control Type=\"Label\" Name=\"Title\" Text=\"Title\" /></Section>" +
            "<Section Type=\"Detail\" Name=\"Detail\" Height=\"1440\">" + detailControls + "</Section>" +
            "</Sections><Script><![CDATA[" + script + "]]></Script></ActiveReportsLayout>";

        /// <summary>
        /// Twips: a chart 1 inch wide and half an inch high, 2 inches from the left unless told
        /// otherwise.
        /// </summary>
        public static string Chart(string name, int left = 2880) =>
            "<Control Type=\"CustomControl\" Class=\"" + ChartClass + "\" Name=\"" + name + "\" Left=\"" + left + "\" Width=\"1440\" Height=\"720\" />";

        public static SectionReportObjectWrapper Report(string layout, TestLog log = null)
        {
            var report = new SectionReportObjectWrapper();
            // false asks for no default layout, so only the given XML defines the report.
            report.InitReport(log ?? new TestLog(), "ENU", false);
            report.LoadReportFromXML(layout);
            return report;
        }

        public static Bitmap Paint(Control control)
        {
            // Draws the control at its current size; a zero-sized control can't make a Bitmap, so
            // tests size charts before painting them.
            var bitmap = new Bitmap(control.Width, control.Height);
            control.DrawToBitmap(bitmap, new Rectangle(0, 0, control.Width, control.Height));
            return bitmap;
        }

        public static bool Same(Bitmap a, Bitmap b)
        {
            // Walks a's size only, so b must be at least as large; true when every pixel matches.
            for (int x = 0; x < a.Width; x++)
                for (int y = 0; y < a.Height; y++)
                    if (a.GetPixel(x, y) != b.GetPixel(x, y)) return false;
            return true;
        }
    }
}
