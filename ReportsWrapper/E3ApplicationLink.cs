/*
 * Binds an ActiveReports section report to the host application through the shared IE3Link that
 * E3InternalLink holds. LinkWithApplication hooks print events on sections that host custom
 * controls and reads the report's cookie from UserData. At each section's BeforePrint, charts of
 * type E3ChartWrapper are given their host chart object, and at AfterPrint they release it again.
 * The set of bound wrappers is shared state that ReportEnd empties, releasing any wrapper still
 * held. The Get methods forward path lookups to the same link, and every call needs a link set
 * through E3InternalLink.SetIE3Link first.
 */
namespace ReportsWrapper
{
    using GrapeCity.ActiveReports.SectionReportModel;
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    [ClassInterface(ClassInterfaceType.None), ProgId("Reports.E3ApplicationLink")]
    public class E3ApplicationLink
    {
        /// <summary>
        /// Wrappers that currently hold a host chart; a HashSet, so a wrapper bound again in a
        /// later print pass is recorded only once.
        /// </summary>
        private HashSet<E3ChartWrapper> m_setWrappers = new HashSet<E3ChartWrapper>();
        /// <summary>
        /// Identifies this report to the host; it stays 0 until LinkWithApplication reads a value
        /// from UserData.
        /// </summary>
        private uint m_uiReportCookie;

        /// <summary>
        /// Only this lookup is scoped to the report by the cookie; the other Get methods pass their
        /// arguments straight to the link.
        /// </summary>
        public object GetReportItem(string strPath)
        {
            return E3InternalLink.GetIE3Link().GetReportE3Item(this.m_uiReportCookie, strPath);
        }

        public object GetScreenObject(string strPath, string strFrame = "")
        {
            return E3InternalLink.GetIE3Link().GetScreenObject(strPath, strFrame);
        }

        public object GetScreenValue(string strPath, string strFrame = "", string strProperty = "")
        {
            return E3InternalLink.GetIE3Link().GetScreenValue(strPath, strFrame, strProperty);
        }

        public object GetServerObject(string strPath)
        {
            return E3InternalLink.GetIE3Link().GetServerObject(strPath);
        }

        public object GetServerValue(string strPath, string strProperty = "")
        {
            return E3InternalLink.GetIE3Link().GetServerValue(strPath, strProperty);
        }

        public object GetViewerObject(string strPath)
        {
            return E3InternalLink.GetIE3Link().GetViewerObject(strPath);
        }

        public object GetViewerValue(string strPath, string strProperty = "")
        {
            return E3InternalLink.GetIE3Link().GetViewerValue(strPath, strProperty);
        }

        public void LinkWithApplication(object oReport)
        {
            if (oReport is GrapeCity.ActiveReports.SectionReport)
            {
                GrapeCity.ActiveReports.SectionReport report = (GrapeCity.ActiveReports.SectionReport) oReport;
                foreach (GrapeCity.ActiveReports.SectionReportModel.Section section in report.Sections)
                {
                    foreach (object control in section.Controls)
                    {
                        // One custom control is enough to hook the section; the break keeps the
                        // handlers from being added once per control.
                        if (control is GrapeCity.ActiveReports.SectionReportModel.CustomControl)
                        {
                            section.BeforePrint += new EventHandler(this.Sec_BeforePrint);
                            section.AfterPrint += new EventHandler(this.Sec_AfterPrint);
                            break;
                        }
                    }
                }
                report.ReportEnd += new EventHandler(this.SectionReport_ReportEnd);
                if (report.UserData is string)
                {
                    // TryParse sets the cookie to 0 when the text is not an unsigned integer, e.g.
                    // "17" gives 17 and "-5" gives 0.
                    uint.TryParse((string)report.UserData, out this.m_uiReportCookie);
                }
                else if (report.UserData != null && report.UserData.GetType().IsPrimitive)
                {
                    // Any primitive number is taken; a negative one keeps its bits, as the host's
                    // unsigned cookie passed as a signed number.
                    this.m_uiReportCookie = unchecked((uint)Convert.ToInt64(report.UserData));
                }
            }
        }

        private void ReleaseE3Charts(GrapeCity.ActiveReports.SectionReportModel.ControlCollection controls)
        {
            foreach (GrapeCity.ActiveReports.SectionReportModel.ARControl control in controls)
            {
                // A wrapper is released only when the host still returns a chart for the control's
                // name; otherwise it stays in the set until ReportEnd.
                if ((control is GrapeCity.ActiveReports.SectionReportModel.CustomControl) && (((GrapeCity.ActiveReports.SectionReportModel.CustomControl) control).Control is E3ChartWrapper))
                {
                    object chartLink = E3InternalLink.GetIE3Link().GetChartLink(this.m_uiReportCookie, control.Name);
                    if (chartLink != null)
                    {
                        E3ChartWrapper chartWrapper = (E3ChartWrapper) ((GrapeCity.ActiveReports.SectionReportModel.CustomControl) control).Control;
                        chartWrapper.ReleaseRefs();
                        this.m_setWrappers.Remove(chartWrapper);
                    }
                }
            }
        }

        private void ConnectE3Charts(GrapeCity.ActiveReports.SectionReportModel.ControlCollection controls)
        {
            foreach (GrapeCity.ActiveReports.SectionReportModel.ARControl control in controls)
            {
                if ((control is GrapeCity.ActiveReports.SectionReportModel.CustomControl) && (((GrapeCity.ActiveReports.SectionReportModel.CustomControl) control).Control is E3ChartWrapper))
                {
                    // The chart is looked up by cookie and control name, so a control the host has
                    // no chart for (null) is left untouched and not recorded.
                    object chartLink = E3InternalLink.GetIE3Link().GetChartLink(this.m_uiReportCookie, control.Name);
                    if (chartLink != null)
                    {
                        E3ChartWrapper chartWrapper = (E3ChartWrapper) ((GrapeCity.ActiveReports.SectionReportModel.CustomControl) control).Control;
                        chartWrapper.SetChartUnknownRuntime(chartLink);
                        this.m_setWrappers.Add(chartWrapper);
                    }
                }
            }
        }

        private void Sec_AfterPrint(object sender, EventArgs e)
        {
            // Events whose sender is not a Section are ignored.
            if (sender is GrapeCity.ActiveReports.SectionReportModel.Section)
            {
                GrapeCity.ActiveReports.SectionReportModel.Section sec = (GrapeCity.ActiveReports.SectionReportModel.Section) sender;
                this.ReleaseE3Charts(sec.Controls);
            }
        }

        private void Sec_BeforePrint(object sender, EventArgs e)
        {
            if (sender is GrapeCity.ActiveReports.SectionReportModel.Section)
            {
                GrapeCity.ActiveReports.SectionReportModel.Section sec = (GrapeCity.ActiveReports.SectionReportModel.Section) sender;
                this.ConnectE3Charts(sec.Controls);
            }
        }

        private void SectionReport_ReportEnd(object sender, EventArgs e)
        {
            // Releases every wrapper still recorded, such as one whose AfterPrint lookup returned
            // null, then empties the set for the next run.
            foreach (E3ChartWrapper wrapper in this.m_setWrappers)
            {
                wrapper.ReleaseRefs();
            }
            this.m_setWrappers.Clear();
        }
    }
}
