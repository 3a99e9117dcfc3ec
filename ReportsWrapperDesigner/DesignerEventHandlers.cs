/*
 * Connects an ActiveReports section-report designer to an IReportDesignerListener by subscribing
 * to the designer's selection, report, layout and context-menu events. The constructor attaches
 * the handlers and CloseDesigner detaches them and drops both references. Layout events tell the
 * listener about edits and set a flag so the listener is not told twice. New shapes get the style
 * held in m_eNextShape, and new chart controls are filled from the chart last recorded by
 * SetCopiedChart. Deleting a chart tells the listener and releases the hosted wrapper's
 * references.
 */
using System;
using GrapeCity.ActiveReports;
using GrapeCity.ActiveReports.Design;
using ReportsWrapper;
using System.Windows.Forms;
using GrapeCity.ActiveReports.SectionReportModel;

namespace ReportsWrapperDesigner
{
    [System.Runtime.InteropServices.ComVisible(false)]
    class DesignerEventHandlers
    {
        private Designer m_Designer;
        private IReportDesignerListener m_listener = null;
        /// <summary>
        /// Read by the next Shape creation only, and reset to Select after that shape, so a chosen
        /// ellipse or rounded rectangle style applies to one shape.
        /// </summary>
        public SectionReportMouseMode m_eNextShape = SectionReportMouseMode.Select;

        /// <summary>
        /// Both fields are static, so a chart recorded in one designer instance is used when a
        /// chart control is created in any instance.
        /// </summary>
        private static string st_strLastCopiedChart = null;
        private static uint st_uintLastCopiedChartReportCookie = 0;

        /// <summary>
        /// skip 1 ReportChanged event after a layout change
        /// </summary>        
        private bool m_bSkipReportChanged = false;

        /// <summary>
        /// A pending skip flag swallows exactly one notification, because LayoutChanged has already
        /// told the listener about the same edit.
        /// </summary>
        public void ReportChanged(Object sender, EventArgs e)
        {
            if (!m_bSkipReportChanged)
            {
                if (m_listener != null)
                {
                    m_listener.OnReportChanged(false);
                }
            }
            else
            {
                m_bSkipReportChanged = false;
            }            
        }

        private void LayoutChanged(Object sender, LayoutChangedArgs e)
        {
            // Only edits made on the Layout tab are forwarded. Delete and DeleteSelected pass
            // true, and every other change type passes false.
            if ((m_Designer.ActiveTab == DesignerTab.Layout) && (m_listener != null))
            {
                if ((e.Type == LayoutChangeType.Delete) ||
                    (e.Type == LayoutChangeType.DeleteSelected))
                {
                    m_listener.OnReportChanged(true);
                }
                else
                {
                    m_listener.OnReportChanged(false);
                }
                m_bSkipReportChanged = true;
            }
        }

        private void SelectionChanged()
        {
            if (m_listener != null)
            {
                m_listener.OnElementSelected();
            }
        }

        private void LayoutChanging(Object sender, LayoutChangingArgs e)
        {
            if (e.Type == LayoutChangeType.Create)
            {
                if (e.NewValue is Shape)
                {
                    if (m_eNextShape != SectionReportMouseMode.Select)
                    {
                        if (m_eNextShape == SectionReportMouseMode.Ellipse)
                        {
                            ((Shape)e.NewValue).Style = ShapeType.Ellipse;
                        }
                        else if (m_eNextShape == SectionReportMouseMode.RoundRect)
                        {
                            ((Shape)e.NewValue).Style = ShapeType.RoundRect;
                        }
                    }
                    // The reset happens even when no style was applied, so the mode never carries
                    // over to a later shape.
                    m_eNextShape = SectionReportMouseMode.Select;
                }
                else if (e.NewValue is CustomControl)
                {
                    CustomControl objCtrl = (CustomControl)e.NewValue;  
                    if (objCtrl.Control is E3ChartWrapper)
                    {
                        try
                        {
                            object chartObj;
                            string strChartName;
                            // The listener builds the chart from the recorded cookie and name. If
                            // it returns no object, the control keeps its default name and an
                            // empty wrapper.
                            m_listener.CreateE3ChartFromClipboard(st_uintLastCopiedChartReportCookie, st_strLastCopiedChart, out strChartName, out chartObj);
                            if (chartObj != null)
                            {
                                objCtrl.Name = strChartName;
                                ((E3ChartWrapper)objCtrl.Control).SetChartUnknown(chartObj);                            
                            }
                        }
                        catch (System.Runtime.InteropServices.COMException)
                        {
                            e.AllowChange = false;  // easier than overriding the CreateNew method on the custom ARControlDesigner, which is a pain because it has to be registered by type
                        }
                    }
                }
            }
            else if (e.Type == LayoutChangeType.Delete)
            {
                // Only the first selected item is checked, and only if it is a control whose name
                // matches the deleted one, so deleting several charts at once notifies just one.
                if (m_Designer.Selection.Count > 0)
                {
                    ARControl objToDelete = m_Designer.Selection[0] as ARControl;                    
                    if (objToDelete is CustomControl)
                    {
                        if (objToDelete.Name == e.Name)
                        { 
                            object hostedControl = ((CustomControl)objToDelete).Control;
                            if (hostedControl is E3ChartWrapper)
                            {
                                // The listener is told before the wrapper drops its references,
                                // while the chart object is still held.
                                m_listener.DeleteChart(objToDelete.Name);
                                ((E3ChartWrapper)hostedControl).ReleaseRefs();
                            }                                                        
                        }
                    }
                }
            }
        }

        private void ContextMenuOpen(Object sender, ContextMenuOpenArgs e)
        {
            // By default, the designer will offer various options to rearrange controls and to 
            // customize the tab order, but those options don't apply to us (controls all have 
            // fixed positions and don't have tab indices), so it's better to turn them off
            e.Cancel = true;
        }

        public void CloseDesigner()
        {
            // These five removals mirror the constructor's subscriptions. Afterwards m_Designer is
            // null, so SetCopiedChart must not be called on this instance again.
            m_Designer.SelectionChanged -= SelectionChanged;
            m_Designer.ReportChanged -= ReportChanged;
            m_Designer.LayoutChanging -= LayoutChanging;                
            m_Designer.LayoutChanged -= LayoutChanged;
            m_Designer.ContextMenuOpen -= ContextMenuOpen;

            m_Designer = null;            
            m_listener = null;
        }

        public void SetCopiedChart(string strName)
        {
            // The cookie is updated only for a SectionReport. Otherwise it keeps the value from
            // the previous copy, while the name is always replaced.
            if (m_Designer.Report is SectionReport report)
            {
                if (report.UserData is string)
                {
                    // TryParse writes 0 on failure. For example, "42" gives a cookie of 42, and
                    // "abc" gives 0.
                    uint.TryParse(report.UserData as string, out st_uintLastCopiedChartReportCookie);
                }
                else if (report.UserData != null && report.UserData.GetType().IsPrimitive) // IsValueType won't work here as UserData will be a boxed value type
                {
                    // Any primitive number is taken, as in E3ApplicationLink.LinkWithApplication.
                    st_uintLastCopiedChartReportCookie = unchecked((uint)Convert.ToInt64(report.UserData));
                }
            }
			st_strLastCopiedChart = strName;
        }

        public DesignerEventHandlers(Designer designer, IReportDesignerListener listener)
        {
            // Each instance attaches five handlers to the designer, and only CloseDesigner removes
            // them.
            m_Designer = designer;
            m_Designer.SelectionChanged += SelectionChanged;
            m_Designer.ReportChanged += ReportChanged;
            m_Designer.LayoutChanging += LayoutChanging;
            m_Designer.LayoutChanged += LayoutChanged;
            m_Designer.ContextMenuOpen += ContextMenuOpen;

            m_listener = listener;
            m_bSkipReportChanged = false;
        }
    }
}
