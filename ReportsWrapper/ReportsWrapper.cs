/*
 * Holds shared definitions for the report wrapper: the fully qualified type names of the report
 * engine's section-report controls, kept as string constants, and a COM-visible enum that names
 * three report kinds.
 */
using System.Runtime.InteropServices;

namespace ReportsWrapper
{
    /// <summary>
    /// Hidden from COM, so only .NET code sees these names; each value must match the engine's type
    /// name exactly, down to the namespace.
    /// </summary>
    [ComVisible(false)]
    public static class ClassNames
    {
        public const string TextBox = "GrapeCity.ActiveReports.SectionReportModel.TextBox";
        public const string Line = "GrapeCity.ActiveReports.SectionReportModel.Line";
        public const string Label = "GrapeCity.ActiveReports.SectionReportModel.Label";
        public const string PageBreak = "GrapeCity.ActiveReports.SectionReportModel.PageBreak";
        public const string Shape = "GrapeCity.ActiveReports.SectionReportModel.Shape";
        public const string Barcode = "GrapeCity.ActiveReports.SectionReportModel.Barcode";
        public const string CheckBox = "GrapeCity.ActiveReports.SectionReportModel.CheckBox";
        public const string Picture = "GrapeCity.ActiveReports.SectionReportModel.Picture";
        public const string Chart = "GrapeCity.ActiveReports.SectionReportModel.ChartControl";
    }

    /// <summary>
    /// Unlike ClassNames this enum is exposed to COM clients, which see its members by their
    /// position.
    /// </summary>
    [ComVisible(true)]
    public enum ActiveReportsTypes
    {
        Section,
        Page,
        RDL
    }
}
