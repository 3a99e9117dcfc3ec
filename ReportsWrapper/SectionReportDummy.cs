/*
 * Its constructor builds and at once disposes a SectionReport, so creating it through its ProgId
 * loads the ActiveReports library without keeping a report.
 */
namespace ReportsWrapper
{
    using GrapeCity.ActiveReports;
    using System.Runtime.InteropServices;

    [ClassInterface(ClassInterfaceType.None), ProgId("ActiveReportsWrapper.SectionReportDummy")]
    public class SectionReportDummy
    {
        public SectionReportDummy()
        {
            new GrapeCity.ActiveReports.SectionReport().Dispose();
        }
    }
}
