/*
 * Defines the COM contract between a script host and a .NET wrapper around ActiveReports section
 * reports. It has two parts: enums whose integer values cross the boundary, and IUnknown-based
 * interfaces that one side implements and the other calls. The host supplies callbacks through
 * IE3Link, IEcoLogWrapper, IPreviewConfig and IReportDesignerListener. These reach the wrapper
 * through SetE3Link, InitReport, IReportViewer.Init and IReportsDesigner.Init. Strings, values and
 * lists travel as BSTRs, VARIANTs and SAFEARRAYs, as set by the MarshalAs attributes. Callers bind
 * by number and by vtable slot, so the declaration order of enum members and interface methods is
 * part of the contract.
 */
using System.Runtime.InteropServices;
using GrapeCity.ActiveReports;
using GrapeCity.ActiveReports.SectionReportModel;
using GrapeCity.ActiveReports.Viewer.Win;

namespace ReportsWrapper
{
    #region ENUMERATORS EXPOSED TO SCRIPT
    /// <summary>
    /// Members have no explicit values, so they are numbered from 0 in declaration order; inserting
    /// or reordering members changes the integers COM callers send and receive.
    /// </summary>
    [ComVisible(true)]
    public enum SectionReportTabs
    {
        Editor,
        Script,
        Preview,
    }

    /// <summary>
    /// Same implicit numbering: Select is 0 and RoundRect is 12, so a new mode added anywhere but
    /// the end shifts every later value.
    /// </summary>
    [ComVisible(true)]
    public enum SectionReportMouseMode
    {
        Select,
        Pan,
        Label,
        Line,
        Shape,
        Picture,
        Field,
        Checkbox,
        Barcode,
        Pagebreak,
        Chart,
        Ellipse,
        RoundRect
    }

    [ComVisible(true)]
    public enum SectionReportBackgroundOpacity
    {
        Opaque,
        Transparent
    }

    /// <summary>
    /// Implicitly numbered from None = 0 to Chart = 17, with report sections (ReportHeader 7
    /// through ReportFooter 13) sharing one numbering with controls.
    /// </summary>
    [ComVisible(true)]
    public enum SectionReportControlTypes
    {
        None,
        Label,
        Shape,
        Picture,
        Field,
        Barcode,
        Line,
        ReportHeader,
        PageHeader,
        GroupHeader,
        Detail,
        GroupFooter,
        PageFooter,
        ReportFooter,
        Checkbox,
        SectionReport,
        Pagebreak,
        Chart
    }

    /// <summary>
    /// Every member has an explicit number and the list is not sorted by value, so declaration
    /// order is free here but each number is fixed: it is the integer passed to QueryEditorAction
    /// and ExecuteEditorAction, and changing one changes which action a caller's value selects.
    /// </summary>
    [ComVisible(true)]
    public enum SectionReportDesignerAction
    {
        FontBold = 47,
        FontItalic = 48,
        FontUnderline = 49,
        AlignRight = 22,
        AlignLeft = 21,
        AlignTop = 24,
        AlignBottom = 26,
        AlignCenter = 23,
        AlignMiddle = 25,
        SizeSameWidth = 30,
        SizeSameHeight = 31,
        SizeBoth = 32,
        SpaceEquallyVertical = 33,
        SpaceEquallyHorizontal = 36,
        SendToBack = 84,
        BringToFront = 83,
        TextAlignLeft = 50,
        TextAlignCenter = 51,
        TextAlignRight = 52,
        EditCopy = 5,
        EditPaste = 4,
        EditCut = 3,
        EditUndo = 6,
        EditRedo = 7,
        InsertReportHF = 9,
        InsertPageHF = 10,
        InsertGroupHF = 11,
        ReorderGroups = 12,
        FormatBorder = 61,
        EditDelete = 8,
        EditSelectAll = 72,

    }

    /// <summary>
    /// PDF is 0 through Xml 4; ExportReport receives these integers as its type argument.
    /// </summary>
    [ComVisible(true)]
    public enum SectionReportExportType
    {
        PDF,
        HTML,
        Excel,
        Word,
        Xml
    }

    /// <summary>
    /// Implicitly numbered from Simple = 0 to Size = 5.
    /// </summary>
    [ComVisible(true)]
    public enum ReportsPropertyType
    {
        Simple,
        Image,
        Color,
        Radius,
        Font,
        Size
    }


    #endregion

    /// <summary>
    /// Hidden from COM type export, so script callers cannot use it; InitReport takes its language
    /// as a string instead.
    /// </summary>
    [ComVisible(false)]
    public enum E3Language
    {
        PTB,
        ENU,
        ESN
    }


    #region INTERFACES EXPOSED TO SCRIPT

    /// <summary>
    /// As an IUnknown-only interface it is called through its vtable, so method order is its binary
    /// layout; adding or moving a method breaks callers built against the old order, and the same
    /// holds for every interface below. Getters return one attribute each while SetFont writes all
    /// eight, so changing one attribute means passing the current values of the rest.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IARFont
    {
        float Size();

        bool Bold();

        short Charset();

        bool Italic();

        string Name();

        bool Strikethrough();

        bool Underline();

        short Weight();

        void SetFont(
            float size,
            bool bold,
            short charset,
            bool italic,
            string name,
            bool strikeout,
            bool underline,
            short weight
            );

    }

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IARSectionReport
    {
        void LoadReportFromXML(
            string strReport
            );

        string GetReportXML();

        /// <summary>
        /// Field names arrive as a SAFEARRAY of BSTR and the second list as a SAFEARRAY of unsigned
        /// 16-bit integers.
        /// </summary>
        void PrepareDataTable(
            [In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] string[] strFields,
            [In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI2)] ushort[] values
            );

        /// <summary>
        /// Each record is one SAFEARRAY of VARIANTs, so a single row can mix value types.
        /// </summary>
        void AddDataTableRecord(
            [In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] object[] values
            );

        void FinishDataTable();

        void ClearDataTable();

        /// <summary>
        /// exportFilter is optional and marshalled as IDispatch, so callers may omit it or pass any
        /// late-bound object.
        /// </summary>
        void ExportReport(
            SectionReportExportType type,
            string strFilterText,
            string strFileName,
            bool bShowSaveDlg,
            [In, Optional, MarshalAs(UnmanagedType.IDispatch)] object exportFilter
            );

        void PrintReport(bool bShowPrintDialog);

        void CloseReport();

        void SaveToRPXFile(
            string strFileName
            );

        void LoadFromRPXFile(
            string strFileName
            );

        void InitReport(
            [In, MarshalAs(UnmanagedType.Interface)] IEcoLogWrapper ecoLogWrapper,
            string strLanguage,
            bool bLoadDefaultReport
            );

        void SetE3Link(
            [In, MarshalAs(UnmanagedType.Interface)] IE3Link ie3Link
            );

        void SyncronizeReportCookie(uint uiCookie);

        void SyncronizeChartName(
            string strOldName,
            string strNewName
            );

        /// <summary>
        /// The chart arrives as a raw IUnknown, and the outcome comes back through bFound rather
        /// than as a failing HRESULT.
        /// </summary>
        void LinkChartObject(
            [In, MarshalAs(UnmanagedType.IUnknown)] object iUnkChart,
            string strChartName,
            out bool bFound
            );

        void RemoveChart(
            string strName
            );

        /// <summary>
        /// The out SAFEARRAY is allocated by the callee, and by COM convention the caller owns and
        /// frees it.
        /// </summary>
        void GetChartList(
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] strFields
            );

        void StopProcessing();

    }

    /// <summary>
    /// Implemented on the host side and handed over through SetE3Link. Each getter returns object,
    /// which COM marshals as a VARIANT, so results come back untyped and may be plain values or
    /// object references.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IE3Link
    {
        object GetServerValue(string strPath, string strProperty);

        object GetScreenValue(string strPath, string strFrame, string strProperty);

        object GetViewerValue(string strPath, string strProperty);

        object GetServerObject(string strPath);

        object GetScreenObject(string strPath, string strFrame);

        object GetViewerObject(string strPath);

        /// <summary>
        /// Takes the same kind of uint cookie that SyncronizeReportCookie passes to the report.
        /// </summary>
        object GetReportE3Item(uint uiReportCookie, string strPath);

        object GetChartLink(uint uiReportCookie, string strChartName);
    }

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEcoLogWrapper
    {
        void EcoLog(string strMsg);
    }

    /// <summary>
    /// Read-only settings exposed as methods; IReportViewer.Init receives an implementation of it.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPreviewConfig
    {
        bool ShowSideBar();

        short PreviewViewType();

        float ZoomLevel();

        short MultipageCols();

        short MultipageRows();
    }

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IReportDesignerListener
    {
        void OnElementSelected();

        void OnReportChanged(
            bool bChangeSelection
            );

        void DeleteChart(string strChartName);

        /// <summary>
        /// Both out values are filled by the listener: the new chart's name and its IUnknown.
        /// </summary>
        void CreateE3ChartFromClipboard(
            uint uiSourceReportCookie,
            string strSourceChart,
            out string strChartName,
            [MarshalAs(UnmanagedType.IUnknown)] out object iNewChart
            );
    }

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IReportViewer
    {
        /// <summary>
        /// No MarshalAs is given, so both arguments use default interface marshalling.
        /// </summary>
        void Init(IARSectionReport report, IPreviewConfig previewTypeConfig);
    }

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IReportsDesigner
    {
        void SetMode(SectionReportMouseMode mouseMode);

        void SwitchToEditor();

        void SwitchToScript();

        void SwitchToPreview();

        void Init(
            [In, MarshalAs(UnmanagedType.Interface)] IReportDesignerListener listener,
            [In, MarshalAs(UnmanagedType.Interface)] IEcoLogWrapper ecoLogWrapper);

        SectionReportControlTypes GetSelectedItemType();

        void GetSelectedObjectProperties(
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] strProps,
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] out object[] values,
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_I4)] out int[] types
            );

        string GetSelectedObjectName();

        /// <summary>
        /// The font comes back as an IARFont interface through an out parameter, not as a value.
        /// </summary>
        void GetSelectedObjectFont(
            string strFontProp,
            out IARFont font);

        void SetSelectedObjectProperty(
            string strProp,
            object vtProp);

        void SetSelectedObjectFont(
            string strProp,
            [In, MarshalAs(UnmanagedType.Interface)] IARFont fontDescript);

        SectionReportMouseMode GetCurrentMouseMode();

        SectionReportTabs GetCurrentTab();

        void ReportSendToBack();

        void ReportSendToFront();

        void CloseDesigner();

        /// <summary>
        /// nint parameters are pointer-sized, so the same signature carries message arguments and
        /// the window handle in both 32-bit and 64-bit processes.
        /// </summary>
        bool PreProcessMessage(nint msgCode, nint wParam, nint lParam, nint hWnd);

        void PageSetup();

        void SetSelectedObjectBackgroundOpacity(string strProp, SectionReportBackgroundOpacity style);

        /// <summary>
        /// Two out flags let one call answer both whether the action is enabled and whether it
        /// shows as checked.
        /// </summary>
        void QueryEditorAction(
            SectionReportDesignerAction action,
            out bool bEnabled,
            out bool bChecked);

        void ExecuteEditorAction(SectionReportDesignerAction action);

        void AddE3Chart(
            [In, MarshalAs(UnmanagedType.IUnknown)] object chartUnknown,
            string strName);

        bool CanCutOrCopy();

        /// <summary>
        /// ActiveReportsTypes comes from the ActiveReports library, not from this file.
        /// </summary>
        void NewReport(ActiveReportsTypes type);

        void SetReport(string strReport);

        void CloseReport();

        /// <summary>
        /// The report is returned as an untyped IUnknown through an out parameter.
        /// </summary>
        void GetNewReport([MarshalAs(UnmanagedType.IUnknown)] out object report);
    }
    #endregion

}
