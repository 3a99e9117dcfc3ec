using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace ReportsWrapper
{
    /// <summary>
    /// This control is the surface for a chart object set by the host. All chart drawing is
    /// delegated to that object through a late-bound call.
    /// </summary>
    public class E3ChartWrapper : UserControl
    {
        #region Member Vars

        // Underlying chart object
        private object m_chartUnknown = null;
        // Alternative, runtime-specific chart object
        private object m_chartUnknownRuntime = null;

        #endregion

        #region Constructors / Destructors

        /// <summary>
        /// Construct the E3ChartWrapper Control 
        /// </summary>
        public E3ChartWrapper() :
            base()
        {
            InitializeComponent();
        }

        #endregion

        /// <summary>
        /// Together with the transparent BackColor, no fill happens here, so the chart draws over
        /// whatever lies beneath.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Don't do anything; this stops .NET from drawing and outlining the E3Chart bounds
        }

        /// <summary>
        /// Draw our embedded chart
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Rely on .NET to draw the base layers the way we expect
            base.OnPaint(e);

            // Draw our embedded chart through late-bound COM invocation
            Type typeDrawer = Type.GetTypeFromCLSID(new Guid("359E6F05-83DC-4E4D-A330-F03C755F8A0C"));
            // m_chartUnknown wins when both are set. parms[5] still reports true whenever a
            // runtime object exists.
            object chartUnknownRelay = m_chartUnknown ?? m_chartUnknownRuntime;
            if (chartUnknownRelay != null)
            {
                object[] parms = new object[6];
                // GetHdc locks e.Graphics, so no GDI+ drawing is possible until ReleaseHdc.
                parms[0] = e.Graphics.GetHdc();                   // Graphics
                // These are the clip bounds, not the client area; a partial repaint passes only
                // the invalid region. Right and Bottom are exclusive: Left 10 and Width 100 give
                // Right 110.
                parms[1] = e.ClipRectangle.Left;            // Left
                parms[2] = e.ClipRectangle.Right;           // Right
                parms[3] = e.ClipRectangle.Top;             // Top
                parms[4] = e.ClipRectangle.Bottom;          // Bottom
                parms[5] = m_chartUnknownRuntime != null;	// Runtime-specific chart object set?
                bool anyErrors = false;
                string err = "";
                try
                {
                    // ExternalDraw is resolved by name at call time. A missing member or a failure
                    // inside it throws, and the catch keeps the paint from failing.
                    typeDrawer.InvokeMember(
                        "ExternalDraw",
                        BindingFlags.InvokeMethod | BindingFlags.NonPublic,
                        null,
                        chartUnknownRelay,
                        parms);
                }
                catch (Exception exc)
                {
                    anyErrors = true;
                    err = exc.Message;
                }
                // Every exception is caught above, so this line always runs. It must come before
                // DrawString.
                e.Graphics.ReleaseHdc();
                if (anyErrors)
                {
                    Font font = SystemFonts.DefaultFont;
                    Brush brush = SystemBrushes.InfoText;
                    e.Graphics.DrawString("Error during Chart draw: " + err, font, brush, e.ClipRectangle);
                }
            }
            else
            {
                // This message is shown when neither setter has supplied an object, including
                // after ReleaseRefs.
                Font font = SystemFonts.DefaultFont;
                Brush brush = SystemBrushes.InfoText;
                e.Graphics.DrawString("Verify that the E3Chart link script is being used!", font, brush, e.ClipRectangle);
            }
        }

        /// <summary>
        /// Connect our drawing layers to the live interface
        /// </summary>
        /// <param name="chartUnknown"></param>
        public void SetChartUnknown(object chartUnknown)
        {
            m_chartUnknown = chartUnknown;
        }

        /// <summary>
        /// Connect our drawing layers to the live interface
        /// </summary>
        /// <param name="chartUnknownRuntime"></param>
        public void SetChartUnknownRuntime(object chartUnknownRuntime)
        {
            m_chartUnknownRuntime = chartUnknownRuntime;
        }

        /// <summary>
        /// Release all references to external objects ASAP
        /// </summary>
        public void ReleaseRefs()
        {
            // Dropping both references lets the external objects be released. The next paint then
            // shows the link-script message.
            m_chartUnknown = null;
            m_chartUnknownRuntime = null;
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // E3ChartWrapper
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.ForeColor = System.Drawing.Color.Transparent;
            this.Name = "E3ChartWrapper";
            this.ResumeLayout(false);
        }

        private IContainer components;
        #endregion
    }
}
