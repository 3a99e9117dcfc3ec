using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using GrapeCity.ActiveReports;
using GrapeCity.ActiveReports.Design;
using GrapeCity.ActiveReports.Design.Toolbox;
using ReportsWrapper;
using System.IO;
using System.Xml;

namespace ReportsWrapperDesigner
{
    /// <summary>
    /// With ClassInterfaceType.None, COM clients reach this control only through IReportsDesigner,
    /// so a new public member is invisible to the host unless it is added to that interface.
    /// </summary>
    [ProgId("ActiveReportsWrapperDesigner.ActiveReports")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ARDesignerWrapper : UserControl, IReportsDesigner
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;
        /// <summary>
        /// Set only by Init and cleared by CloseReport. Every interface method except GetNewReport
        /// dereferences it, so Init must run first and nothing may be called after CloseReport.
        /// </summary>
        private SectionReportDesignerIntegration m_integration = null;
        private SectionReportObjectWrapper m_objectWrapper = null;
        /// <summary>
        /// Assigned in CommonInit, at the end of Init. UnhandledException uses it, so error logging
        /// works only after Init has completed.
        /// </summary>
        private IEcoLogWrapper m_logWrapper = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ReportsActiveX
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "ReportsActiveX";
            this.Size = new System.Drawing.Size(455, 462);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Perform common operations for designer initialization.
        /// </summary>
        /// <param name="ecoLogWrapper">Log wrapper.</param>
        private void CommonInit(IEcoLogWrapper ecoLogWrapper)
        {
            // The toolbox is attached before the designer is added to Controls, so it is in place
            // when the designer first appears.
            m_integration.m_Designer.Toolbox = new Toolbox();
            this.Controls.Add(m_integration.m_Designer);
            m_logWrapper = ecoLogWrapper;
        }

        /// <summary>
        /// Initialize this control.
        /// </summary>
        /// <param name="listener"></param>
        /// <param name="ecoLogWrapper"></param>
        #region IReportsDesigner Members

        public void Init(IReportDesignerListener listener,
                     IEcoLogWrapper ecoLogWrapper)
        {
            // The designer is created with the host's listener, so a second Init replaces the
            // designer and the listener together.
            m_integration = new SectionReportDesignerIntegration(listener);
            // Dock Fill lets the designer follow the control's size. The explicit size repeats the
            // 455x462 set in InitializeComponent.
            m_integration.m_Designer.Dock = System.Windows.Forms.DockStyle.Fill;
            m_integration.m_Designer.Location = new System.Drawing.Point(0, 0);
            m_integration.m_Designer.Name = "ARDesigner";
            m_integration.m_Designer.Size = new System.Drawing.Size(455, 462);
            m_integration.m_Designer.TabIndex = 0;
            m_integration.m_Designer.ShowDataSourceIcon = false;
            m_integration.m_Designer.ReportTabsVisible = false;
            m_integration.m_Designer.ToolPanel = (ToolPanelButton)63;
            // A section report is created right away so that the cast on the next line and every
            // later property call have a report to work on.
            m_integration.m_Designer.NewReport(DesignerReportType.Section);
            // m_objectWrapper already exists because the constructor creates it. Its Report is
            // updated here, in SetReport and in NewReport, so the host's wrapper always points at
            // the current report.
            m_objectWrapper.Report = (SectionReport)m_integration.m_Designer.Report;
            
            // This runs last, so an exception thrown earlier in Init is not sent to the log.
            CommonInit(ecoLogWrapper);
        }
        #endregion

        /// <summary> 
        /// Wrapping an ActiveReports.
        /// </summary>
        public ARDesignerWrapper()
        {
            InitializeComponent();
            // The wrapper is created before Init, so GetNewReport can hand it out early, but its
            // Report is unset until Init runs.
            m_objectWrapper = new SectionReportObjectWrapper();
        }

        #region IReportsDesigner Members

        /// <summary>
        /// Set the current mouse mode.
        /// </summary>
        /// <param name="mouseMode"></param>
        public void SetMode(SectionReportMouseMode mouseMode)
        {
            try
            {
                m_integration.SetMode(mouseMode);
            }
            catch (Exception e)
            {
                // This pattern is used throughout: log the error first, then rethrow, so the host
                // both gets the exception and has a log entry.
                this.UnhandledException(e);
                throw e;
            }
        }

        /// <summary>
        /// Get the type of control that is selected when the mouse mode is
        /// SelectObject.
        /// </summary>
        /// <returns></returns>
        public SectionReportControlTypes GetSelectedItemType()
        {
            try
            {
                return m_integration.GetSelectedItemType();
            }
            catch (Exception e)
            {
                this.UnhandledException(e);
                throw e;
            }       
        }

        /// <summary>
        /// Gets the font of the selected object.
        /// </summary>
        /// <param name="strFontProp"></param>
        /// <returns></returns>
        public void GetSelectedObjectFont(string strFontProp, out IARFont font)
        {
            try
            {
                m_integration.GetSelectedObjectFont(strFontProp, out font);
            }
            catch (Exception e)
            {
                this.UnhandledException(e);
                throw e;
            }
        }

        /// <summary>
        /// Gets the name of the selected object.
        /// </summary>
        /// <returns>Name of selected object, or "Report" if no section is selected.</returns>
        public string GetSelectedObjectName()
        {
            try
            {
                return m_integration.GetSelectedObjectName();
            }
            catch (Exception e)
            {
                this.UnhandledException(e);
                throw e;
            }      
        }

        /// <summary>
        /// Retrieve description of object properties.
        /// </summary>
        /// <remarks>
        /// As an alternative: Interigate the custom description to format the txtName tree control.
        /// </remarks>
        /// <returns>Embeded array with datagrid descriptions in ActiveReports.cs.  First value
        /// is property name, second is property value, and third is reserved for a flag indicating 
        /// the value is a null string.</returns>
        public void GetSelectedObjectProperties(out string[] strProps, out object[] values, out int[] types)
        {
            try
            {
                m_integration.GetSelectedObjectProperties(out strProps, out values, out types);
            }
            catch (Exception e)
            {
                this.UnhandledException(e);
                throw e;
            }
        }

        /// <summary>
        /// Sets the property defined in strProp to the value of vtProp.
        /// </summary>
        public void SetSelectedObjectProperty(string strProp, object vtProp)
        {
            try
            {
                m_integration.SetSelectedObjectProperty(strProp, vtProp);
            }
            catch (Exception e)
            {
                this.UnhandledException(e);
                throw e;
            }
        }

        /// <summary>
        /// Set the background glass effect of an ActiveReports object.
        /// </summary>
        /// <param name="strProp"></param>
        /// <param name="style"></param>
        public void SetSelectedObjectBackgroundOpacity(string strProp, SectionReportBackgroundOpacity style)
        {
            try
            {
                m_integration.SetSelectedObjectBackgroundOpacity(strProp, style);
            }
            catch (Exception e)
            {
                this.UnhandledException(e);
                throw e;
            }
        }

        /// <summary>
        /// Switch to editor mode.
        /// </summary>
        public void SwitchToEditor()
        {
            try
            {
                m_integration.ExecuteAction(DesignerAction.EditLayout);
            }
            catch (Exception e)
            {
                this.UnhandledException(e);
                throw e;
            }
        }

        /// <summary>
        /// Switch to script mode.
        /// </summary>
        public void SwitchToScript()
        {
            try
            {
                m_integration.ExecuteAction(DesignerAction.ViewCodeBehind);
            }
            catch (Exception e)
            {
                this.UnhandledException(e);
                throw e;
            }
        }

        /// <summary>
        /// Switch to preview mode.
        /// </summary>
        public void SwitchToPreview()
        {
            try
            {
                m_integration.ExecuteAction(DesignerAction.ViewPreview);
            }
            catch (InvalidOperationException)
            {
                // A failed preview with InvalidOperationException is retried once after switching
                // to the layout view. If the retry also fails, it is logged and rethrown.
                this.SwitchToEditor();
                try
                {
                    this.m_integration.ExecuteAction(DesignerAction.ViewPreview);
                }
                catch (Exception e)
                {
                    this.UnhandledException(e);
                    throw e;
                }
            }
            catch (Exception e)
            {
                this.UnhandledException(e);
                throw e;
            }
        }
        
        /// <summary>
        /// Returns the current mouse mode.
        /// </summary>
        public SectionReportMouseMode GetCurrentMouseMode()
        {
            try
            {
                return m_integration.GetCurrentMouseMode();
            }
            catch (Exception e)
            {
                this.UnhandledException(e); 
                throw e;
            }
        }

        /// <summary>
        /// Returns the current tab in the report designer.
        /// </summary>
        public SectionReportTabs GetCurrentTab()
        {
            try
            {
                return m_integration.GetCurrentTab();
            }
            catch (Exception e)
            {
                this.UnhandledException(e);
                throw e;
            }
        }

        /// <summary>
        /// Send dragged object to back.
        /// </summary>
        public void ReportSendToBack()
        {
            try
            {
                m_integration.SendToBack();
            }
            catch (Exception e)
            {
                this.UnhandledException(e);
                throw e;
            }
        }

        /// <summary>
        /// Send dragged object to the front.
        /// </summary>
        public void ReportSendToFront()
        {
            try
            {
                m_integration.SendToFront();
            }
            catch (Exception e)
            {
                this.UnhandledException(e);
                throw e;
            }
        }

        /// <summary>
        /// Sets the font of the selected object.
        /// </summary>
        /// <param name="strProp"></param>
        /// <param name="fontDescript"></param>
        public void SetSelectedObjectFont(string strProp, IARFont fontDescript)
        {
            try
            {
                m_integration.SetSelectedObjectFont(strProp, fontDescript);
            }
            catch (Exception e)
            {
                this.UnhandledException(e);
                throw e;
            }
        }

        /// <summary>
        /// Query the action status.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="bEnabled"></param>
        /// <param name="bChecked"></param>
        public void QueryEditorAction(SectionReportDesignerAction action, out bool bEnabled, out bool bChecked)
        {
            try
            {
                m_integration.QueryEditorAction(action, out bEnabled, out bChecked);
            }
            catch (Exception e)
            {
                this.UnhandledException(e);
                throw e;
            }
        }

        /// <summary>
        /// Execute an action.
        /// </summary>
        /// <param name="action"></param>
        public void ExecuteEditorAction(SectionReportDesignerAction action)
        {
            try
            {
                m_integration.ExecuteEditorAction(action); 
            }
            catch (Exception e)
            {
                this.UnhandledException(e);
                throw e;
            }
        }

        /// <summary>
        /// Add an E3 Chart.
        /// </summary>
        /// <param name="chartUnknown"></param>
        /// <param name="strName"></param>
        public void AddE3Chart(object chartUnknown, string strName)
        {
            try
            {
                m_integration.AddE3Chart(chartUnknown, strName);
            }
            catch (Exception e)
            {
                this.UnhandledException(e);
                throw e;
            }
        }
            
        /// <summary>
        /// Determine if ActiveReport object can be copied or cut to the clipboard.
        /// </summary>
        /// <returns>Does a selection exist?</returns>
        public bool CanCutOrCopy()
        {
            try
            {
                return m_integration.CanCutOrCopy();
            }
            catch (Exception e)
            {
                this.UnhandledException(e);
                throw e;
            }
        }

        /// <summary>
        /// Preprocess key message so that ctrl-Z will work.
        /// </summary>
        /// <param name="msgCode"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <returns></returns>
        public bool PreProcessMessage(IntPtr msgCode, IntPtr wParam, IntPtr lParam, IntPtr hWnd)
        {
            try
            {
                return m_integration.PreProcessMessage(msgCode, wParam, lParam, hWnd);
            }
            catch (Exception e)
            {
                this.UnhandledException(e);
                throw e;
            }
        }

        /// <summary>
        /// Invoke Windows' PageSetup dialog.
        /// </summary>
        public void PageSetup()
        {
            try
            {
                m_integration.PageSetup();
            }
            catch (Exception e)
            {
                this.UnhandledException(e);
                throw e;
            }
        }

        /// <summary>
        /// Return a new report wrapper.
        /// </summary>
        /// <param name="report"></param>
        public void GetNewReport(out object report)
        {
            // This always returns the same shared wrapper, not a new object. Later loads change
            // its Report under the host.
            report = m_objectWrapper;
        }

        /// <summary>
        /// Close the designer.
        /// </summary>
        public void CloseDesigner()
        {
            m_integration.CloseDesigner();
            // This forces a collection right away, so the objects the designer released are
            // reclaimed now rather than at some later point.
            GC.Collect();
        }

        /// <summary>
        /// Close Report.
        /// </summary>
        public void CloseReport()
        {
            m_integration.CloseReport();
            // The fields are cleared before Dispose. After this the control is disposed, and any
            // call other than GetNewReport dereferences a null m_integration.
            this.m_integration = null;
            this.m_logWrapper = null;

            this.Dispose();
            GC.Collect();
        }

        /// <summary>
        /// Set a new report.
        /// </summary>
        /// <param name="strReport"></param>
        public void SetReport(string strReport)
        {
            try
            {
                // The report arrives as XML text and is read through a StringReader and an
                // XmlReader. Both are disposed when the load ends.
                using (var textReader = new StringReader(strReport))
                {
                    using (var xmlReader = XmlReader.Create(textReader))
                    {
                        // As in the other members, a failure here is logged and rethrown, so the
                        // host knows that the report did not load.
                        m_integration.m_Designer.LoadReport(xmlReader, DesignerReportType.Section);
                        m_objectWrapper.Report = (SectionReport)m_integration.m_Designer.Report;
                    }
                    // Undo history is cleared after the load, so Ctrl-Z cannot step back into the
                    // previous report.
                    m_integration.m_Designer.UndoManager.Clear();
                }
            }
            catch (System.Exception e)
            {
                this.UnhandledException(e);
                throw e;
            }
        }

        public void NewReport(ActiveReportsTypes type)
        {
            switch (type)
            {
                // Only Section creates a report. Any other value leaves the current report
                // and the wrapper unchanged.
                case ActiveReportsTypes.Section:
                    m_integration.m_Designer.NewReport(DesignerReportType.Section);
                    m_objectWrapper.Report = (SectionReport)m_integration.m_Designer.Report;
                    break;
                default:
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Log any unhandled exceptions.
        /// </summary>
        /// <remarks>EcoLog tool expects the message to be clean text.</remarks>
        /// <param name="e"></param>
        private void UnhandledException(Exception e)
        {
            // e.ToString() already includes the stack trace, so each log entry holds the trace
            // twice.
            m_logWrapper.EcoLog(e.ToString() + " " + e.StackTrace.ToString());
		}
    }


}
