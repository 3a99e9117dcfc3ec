// The reporting library's stand-in (see README): the report object, its run and the document it builds.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using GrapeCity.ActiveReports.Document;
using GrapeCity.ActiveReports.SectionReportModel;
using Page = GrapeCity.ActiveReports.Document.Section.Page;
using PagePicture = GrapeCity.ActiveReports.Document.Section.PagePicture;

namespace GrapeCity.ActiveReports
{
    public class SectionReport : Component
    {
        private bool m_bStop;
        private Page m_page;

        public SectionCollection Sections { get; } = new SectionCollection();
        public string Script { get; set; } = "";
        public object UserData { get; set; }
        public object DataSource { get; set; }
        public CompatibilityModes CompatibilityMode { get; set; }
        public PageSettings PageSettings { get; set; } = new PageSettings();
        /// <summary>Built by Run; null before the first run.</summary>
        public SectionDocument Document { get; private set; }

        /// <summary>The loaded layout's root, whose attributes and other elements SaveLayout carries through.</summary>
        internal XElement Layout { get; set; }

        public event EventHandler ReportEnd;

        public static float InchToCm(float inches) => inches * 2.54f;

        public static float CmToInch(float cm) => cm / 2.54f;

        public void LoadLayout(XmlReader reader) => LayoutXml.Load(this, reader);

        public void SaveLayout(XmlWriter writer) => LayoutXml.Save(this, writer);

        /// <summary>Ends a running report after the section being printed.</summary>
        public void Stop()
        {
            m_bStop = true;
        }

        public void Run()
        {
            m_bStop = false;
            m_page = null;
            Document = new SectionDocument();
            // Only a DataTable gives records. Any other data source, such as a DataView, prints
            // the detail once with no record, where the library binds those sources too.
            List<DataRow> records = DataSource is DataTable table ? table.Rows.Cast<DataRow>().ToList() : new List<DataRow> { null };
            DataRow first = records.FirstOrDefault();
            PrintSections(SectionType.ReportHeader, first);
            // The group header and footer print once around all the records, never once per group.
            PrintSections(SectionType.GroupHeader, first);
            foreach (DataRow record in records)
            {
                PrintSections(SectionType.Detail, record);
            }
            PrintSections(SectionType.GroupFooter, records.LastOrDefault());
            PrintSections(SectionType.ReportFooter, records.LastOrDefault());
            if (m_page != null && !m_bStop)
            {
                EndPage(records.LastOrDefault());
            }
            ReportEnd?.Invoke(this, EventArgs.Empty);
        }

        private void PrintSections(SectionType type, DataRow record)
        {
            foreach (Section section in Sections.Where(s => s.Type == type).ToList())
            {
                if (m_bStop) return;
                if (m_page == null)
                {
                    m_page = new Page();
                    Document.Pages.Add(m_page);
                    PrintSections(SectionType.PageHeader, record);
                    if (m_bStop) return;
                }
                PrintSection(section, record);
                // A new page starts only after a section that holds a PageBreak. Section and
                // control heights are never measured, where the library also starts a new page
                // once the printable height is full.
                if (section.Controls.OfType<PageBreak>().Any() && !m_bStop)
                {
                    EndPage(record);
                }
            }
        }

        private void EndPage(DataRow record)
        {
            foreach (Section footer in Sections.Where(s => s.Type == SectionType.PageFooter).ToList())
            {
                PrintSection(footer, record);
            }
            m_page = null;
        }

        private void PrintSection(Section section, DataRow record)
        {
            section.RaiseBeforePrint();
            var values = new List<string>();
            // Controls are reduced to their text, ordered by Left only. Only custom controls are
            // drawn as pictures, while the library draws every control at its own position.
            foreach (ARControl control in section.Controls.OrderBy(c => c.Left).ToList())
            {
                string text = control.PrintText(record);
                if (text != null) values.Add(text);
                if (control is CustomControl custom)
                {
                    var size = new Size(Math.Max(1, (int)(control.Width * Design.Designer.PixelsPerInch)), Math.Max(1, (int)(control.Height * Design.Designer.PixelsPerInch)));
                    var bitmap = new Bitmap(size.Width, size.Height);
                    custom.Control.Size = size;
                    custom.Control.DrawToBitmap(bitmap, new Rectangle(Point.Empty, size));
                    m_page.Pictures.Add(new PagePicture(m_page.Lines.Count, control.Left, bitmap));
                }
            }
            m_page.Lines.Add(values.ToArray());
            section.RaiseAfterPrint();
        }
    }
}

namespace GrapeCity.ActiveReports.Document
{
    public enum CompatibilityModes { CrossPlatform }

    public class SectionDocument
    {
        public List<Section.Page> Pages { get; } = new List<Section.Page>();
    }
}

namespace GrapeCity.ActiveReports.Document.Section
{
    public class Page
    {
        /// <summary>A line a printed section: the texts of its controls from left to right.</summary>
        public List<string[]> Lines { get; } = new List<string[]>();

        internal List<PagePicture> Pictures { get; } = new List<PagePicture>();
    }

    /// <summary>A custom control drawn beside the line of its section; only the viewer paints it.</summary>
    internal class PagePicture
    {
        public PagePicture(int line, float left, System.Drawing.Bitmap bitmap)
        {
            Line = line;
            Left = left;
            Bitmap = bitmap;
        }

        public int Line { get; }
        public float Left { get; }
        public System.Drawing.Bitmap Bitmap { get; }
    }
}
