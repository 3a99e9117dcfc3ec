// The reporting library's stand-in (see README): the viewer control that previews a report's pages.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GrapeCity.ActiveReports.Document;
using GrapeCity.ActiveReports.SectionReportModel;
using GrapeCity.Viewer.Common.Model;

namespace GrapeCity.Viewer.Common.Model
{
    public enum ViewType { SinglePage, Continuous, MultiplePage }
}

namespace GrapeCity.ActiveReports.Viewer.Win
{
    /// <summary>Paints each page as a white sheet of the report's orientation holding its lines and pictures from its margins, at Zoom.</summary>
    public class Viewer : Control
    {
        private const float PixelsPerInch = 96f;
        private const int Gap = 10;
        private readonly ListBox m_pageList = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        private readonly Panel m_pageArea = new Panel { Dock = DockStyle.Fill, AutoScroll = true, BackColor = Color.DarkGray };
        private SectionDocument m_document;
        private PageSettings m_pageSettings = new PageSettings();
        private ViewType m_viewType;
        private int m_nCols = 1;
        private int m_nRows = 1;
        private float m_zoom = 1f;

        public Viewer()
        {
            Sidebar = new Panel { Dock = DockStyle.Left, Width = 120 };
            Sidebar.Controls.Add(m_pageList);
            Controls.Add(m_pageArea);
            Controls.Add(Sidebar);
            m_pageArea.Paint += PaintPages;
            m_pageList.SelectedIndexChanged += (sender, e) => UpdatePages();
        }

        /// <summary>Lists the pages; picking one shows it.</summary>
        public Panel Sidebar { get; }

        public ViewType ViewType { get => m_viewType; set { m_viewType = value; UpdatePages(); } }
        public int MultiplePageCols { get => m_nCols; set { m_nCols = value; UpdatePages(); } }
        public int MultiplePageRows { get => m_nRows; set { m_nRows = value; UpdatePages(); } }
        /// <summary>1 is 100%.</summary>
        public float Zoom { get => m_zoom; set { m_zoom = value; UpdatePages(); } }

        /// <summary>Runs the report and shows the pages it printed.</summary>
        public void LoadDocument(SectionReport report)
        {
            report.Run();
            m_document = report.Document;
            m_pageSettings = report.PageSettings;
            m_pageList.Items.Clear();
            m_pageList.Items.AddRange(m_document.Pages.Select((p, i) => (object)("Page " + (i + 1))).ToArray());
            if (m_pageList.Items.Count > 0) m_pageList.SelectedIndex = 0;
            UpdatePages();
        }

        /// <summary>
        /// Always a Letter sheet, 8.5 by 11 inches; at Zoom 1 portrait is 816 by 1056 pixels.
        /// </summary>
        private Size SheetSize => m_pageSettings.Orientation == PageOrientation.Landscape
            ? new Size((int)(11f * PixelsPerInch * m_zoom), (int)(8.5f * PixelsPerInch * m_zoom))
            : new Size((int)(8.5f * PixelsPerInch * m_zoom), (int)(11f * PixelsPerInch * m_zoom));

        /// <summary>The first page shown and the columns and rows of the grid the shown pages fill.</summary>
        private void Arrange(out int first, out int cols, out int rows)
        {
            int count = m_document?.Pages.Count ?? 0;
            first = m_viewType == ViewType.Continuous ? 0 : Math.Max(0, m_pageList.SelectedIndex);
            cols = m_viewType == ViewType.MultiplePage ? Math.Max(1, m_nCols) : 1;
            rows = m_viewType == ViewType.MultiplePage ? Math.Max(1, m_nRows) : m_viewType == ViewType.Continuous ? count : 1;
        }

        private void UpdatePages()
        {
            Arrange(out _, out int cols, out int rows);
            m_pageArea.AutoScrollMinSize = new Size(Gap + cols * (SheetSize.Width + Gap), Gap + rows * (SheetSize.Height + Gap));
            m_pageArea.Invalidate();
        }

        private void PaintPages(object sender, PaintEventArgs e)
        {
            if (m_document == null) return;
            Arrange(out int first, out int cols, out int rows);
            Size sheet = SheetSize;
            float inch = PixelsPerInch * m_zoom;
            using (var font = new System.Drawing.Font(FontFamily.GenericSansSerif, Math.Max(1f, 0.14f * inch), GraphicsUnit.Pixel))
            {
                for (int i = 0; i < cols * rows && first + i < m_document.Pages.Count; i++)
                {
                    var page = m_document.Pages[first + i];
                    var origin = new Point(m_pageArea.AutoScrollPosition.X + Gap + i % cols * (sheet.Width + Gap),
                        m_pageArea.AutoScrollPosition.Y + Gap + i / cols * (sheet.Height + Gap));
                    e.Graphics.FillRectangle(Brushes.White, new Rectangle(origin, sheet));
                    e.Graphics.DrawRectangle(Pens.Black, new Rectangle(origin, sheet));
                    for (int line = 0; line < page.Lines.Count; line++)
                    {
                        // Each printed section takes a fixed 0.2-inch row below the top margin,
                        // and its texts are joined by spaces. Control positions, section heights,
                        // fonts and colours are ignored, where the library's viewer draws each
                        // control where the layout places it.
                        e.Graphics.DrawString(string.Join("   ", page.Lines[line]), font, Brushes.Black, origin.X + m_pageSettings.LeftMargin * inch, origin.Y + (m_pageSettings.TopMargin + 0.2f * line) * inch);
                    }
                    foreach (var picture in page.Pictures)
                    {
                        e.Graphics.DrawImage(picture.Bitmap, origin.X + (m_pageSettings.LeftMargin + picture.Left) * inch, origin.Y + (m_pageSettings.TopMargin + 0.2f * picture.Line) * inch,
                            picture.Bitmap.Width * m_zoom, picture.Bitmap.Height * m_zoom);
                    }
                }
            }
        }
    }
}
