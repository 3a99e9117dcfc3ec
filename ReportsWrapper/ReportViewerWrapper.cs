/*
 * Hosts a report viewer inside a COM-visible Windows Forms control. The constructor only sets the
 * designer layout, and the viewer itself is built later in Init. Init applies the optional preview
 * settings, loads the report when it is a section report wrapper, and then adds the viewer to the
 * control. Until Init runs, the control holds no viewer.
 */
using GrapeCity.ActiveReports;
using GrapeCity.ActiveReports.Viewer.Win;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ReportsWrapper
{
    /// <summary>
    /// COM clients create this control by this ProgId and reach it only through IReportViewer,
    /// since no class interface is generated.
    /// </summary>
    [ProgId("ActiveReportsWrapper.ReportViewer")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ReportViewerWrapper : UserControl, IReportViewer
    {
        private IContainer components;
        /// <summary>
        /// Null until Init is called.
        /// </summary>
        private Viewer m_Viewer;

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
            SuspendLayout();
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Name = "ReportViewerActiveX";
            Size = new Size(455, 462);
            ResumeLayout(false);
        }

        #endregion

        public ReportViewerWrapper()
        {
            //This call is required by the Windows Form Designer.
            InitializeComponent();
        }

        public void Init(IARSectionReport report, IPreviewConfig previewTypeConfig)
        {
            m_Viewer = new Viewer();
            m_Viewer.Dock = DockStyle.Fill;
            m_Viewer.Location = new Point(0, 0);
            m_Viewer.Name = "ARDesigner";
            m_Viewer.Size = new Size(455, 462);
            m_Viewer.TabIndex = 0;

            // Designer Viewer Default Configuration
            if (previewTypeConfig != null)
            {
                m_Viewer.Sidebar.Visible = previewTypeConfig.ShowSideBar();
                // The configured value is cast directly onto the viewer's view type enum.
                m_Viewer.ViewType = (GrapeCity.Viewer.Common.Model.ViewType)previewTypeConfig.PreviewViewType();
                if (m_Viewer.ViewType == GrapeCity.Viewer.Common.Model.ViewType.MultiplePage)
                {
                    m_Viewer.MultiplePageCols = previewTypeConfig.MultipageCols();
                    m_Viewer.MultiplePageRows = previewTypeConfig.MultipageRows();
                    // Zoom is applied only to a single-page grid, so 2 columns by 1 row keeps the
                    // viewer's own zoom.
                    if (m_Viewer.MultiplePageCols == 1 && m_Viewer.MultiplePageRows == 1)
                        m_Viewer.Zoom = previewTypeConfig.ZoomLevel();
                }
                else
                {
                    m_Viewer.Zoom = previewTypeConfig.ZoomLevel();
                }
            }

            // Any other report implementation is not loaded, which leaves the viewer empty.
            if (report is SectionReportObjectWrapper wrapper)
                m_Viewer.LoadDocument(wrapper.GetReport());

            Controls.Add(m_Viewer);
        }
    }
}
