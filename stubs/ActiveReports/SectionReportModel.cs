// The reporting library's stand-in (see README): the sections and controls of a section report.
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Drawing;

namespace GrapeCity.ActiveReports.SectionReportModel
{
    public enum SectionType { ReportHeader, PageHeader, GroupHeader, Detail, GroupFooter, PageFooter, ReportFooter }

    public enum ShapeType { Rectangle, Ellipse, RoundRect }

    public enum PageOrientation { Portrait, Landscape }

    /// <summary>Margins are inches.</summary>
    public class PageSettings
    {
        /// <summary>
        /// Only the orientation and margins are kept. With no paper size, the viewer always lays
        /// out a Letter sheet, where the library's page settings also carry the paper size.
        /// </summary>
        public PageOrientation Orientation { get; set; }
        public float LeftMargin { get; set; } = 0.5f;
        public float RightMargin { get; set; } = 0.5f;
        public float TopMargin { get; set; } = 0.5f;
        public float BottomMargin { get; set; } = 0.5f;

        internal PageSettings Clone() => (PageSettings)MemberwiseClone();
    }

    public class SectionCollection : Collection<Section> { }

    /// <summary>Ordered: the first control lies at the back.</summary>
    public class ControlCollection : Collection<ARControl> { }

    public class Section
    {
        internal Section(SectionType type)
        {
            Type = type;
            Name = type.ToString();
        }

        public SectionType Type { get; }
        public string Name { get; set; }
        /// <summary>Inches.</summary>
        public float Height { get; set; } = 1f;
        public Color BackColor { get; set; } = Color.White;
        public ControlCollection Controls { get; } = new ControlCollection();

        public event EventHandler BeforePrint;
        public event EventHandler AfterPrint;

        internal void RaiseBeforePrint() => BeforePrint?.Invoke(this, EventArgs.Empty);
        internal void RaiseAfterPrint() => AfterPrint?.Invoke(this, EventArgs.Empty);
    }

    public class ReportHeader : Section { public ReportHeader() : base(SectionType.ReportHeader) { } }
    public class PageHeader : Section { public PageHeader() : base(SectionType.PageHeader) { } }
    /// <summary>
    /// This header has no DataField, so it never starts a new group when a field's value changes,
    /// as the library's group header can.
    /// </summary>
    public class GroupHeader : Section { public GroupHeader() : base(SectionType.GroupHeader) { } }
    public class Detail : Section { public Detail() : base(SectionType.Detail) { } }
    public class GroupFooter : Section { public GroupFooter() : base(SectionType.GroupFooter) { } }
    public class PageFooter : Section { public PageFooter() : base(SectionType.PageFooter) { } }
    public class ReportFooter : Section { public ReportFooter() : base(SectionType.ReportFooter) { } }

    /// <summary>Positions and sizes are inches.</summary>
    public abstract class ARControl
    {
        public string Name { get; set; } = "";
        public float Left { get; set; }
        public float Top { get; set; }
        public float Width { get; set; } = 1f;
        public float Height { get; set; } = 0.2f;

        /// <summary>The text this control prints for a record, or null when it prints none.</summary>
        internal virtual string PrintText(DataRow record) => null;
    }

    public class Label : ARControl
    {
        public string Text { get; set; } = "";
        public GrapeCity.ActiveReports.Document.Drawing.Font Font { get; set; } = GrapeCity.ActiveReports.Document.Drawing.Font.Default();
        public Color ForeColor { get; set; } = Color.Black;
        public Color BackColor { get; set; } = Color.Transparent;

        internal override string PrintText(DataRow record) => Text;
    }

    public class TextBox : ARControl
    {
        public string Text { get; set; } = "";
        public string DataField { get; set; } = "";
        public GrapeCity.ActiveReports.Document.Drawing.Font Font { get; set; } = GrapeCity.ActiveReports.Document.Drawing.Font.Default();
        public Color ForeColor { get; set; } = Color.Black;
        public Color BackColor { get; set; } = Color.Transparent;

        internal override string PrintText(DataRow record)
        {
            if (record != null && !string.IsNullOrEmpty(DataField) && record.Table.Columns.Contains(DataField))
            {
                return Convert.ToString(record[DataField]);
            }
            return Text;
        }
    }

    public class CheckBox : ARControl
    {
        public string Text { get; set; } = "";
        public bool Checked { get; set; }
        public GrapeCity.ActiveReports.Document.Drawing.Font Font { get; set; } = GrapeCity.ActiveReports.Document.Drawing.Font.Default();

        /// <summary>
        /// Only the caption is printed; the checked state is not shown, where the library draws a
        /// box.
        /// </summary>
        internal override string PrintText(DataRow record) => Text;
    }

    public class Barcode : ARControl
    {
        public string Text { get; set; } = "";
        public Color ForeColor { get; set; } = Color.Black;
        public Color BackColor { get; set; } = Color.White;

        /// <summary>
        /// Only the text is printed, where the library draws the encoded bars.
        /// </summary>
        internal override string PrintText(DataRow record) => Text;
    }

    public class Shape : ARControl
    {
        public ShapeType Style { get; set; }
        public Color LineColor { get; set; } = Color.Black;
        public Color BackColor { get; set; } = Color.Transparent;
        public GrapeCity.ActiveReports.Controls.CornersRadius RoundingRadius { get; set; }
    }

    public class Line : ARControl
    {
        public Color LineColor { get; set; } = Color.Black;
    }

    public class Picture : ARControl
    {
        /// <summary>
        /// The image is kept in the layout but never printed or painted, where the library renders
        /// it.
        /// </summary>
        public GrapeCity.ActiveReports.Document.Drawing.Image Image { get; set; }
    }

    public class PageBreak : ARControl { }

    /// <summary>Hosts a WinForms control of the given type.</summary>
    public class CustomControl : ARControl
    {
        public CustomControl(Type type)
        {
            Control = (System.Windows.Forms.Control)Activator.CreateInstance(type);
        }

        public System.Windows.Forms.Control Control { get; }
    }
}

namespace GrapeCity.ActiveReports.Controls
{
    public struct CornersRadius
    {
        public CornersRadius(float radius)
        {
            Default = radius;
        }

        public float Default { get; }
    }
}

namespace GrapeCity.ActiveReports.Document.Drawing
{
    [Flags]
    public enum FontStyle { Regular = 0, Bold = 1, Italic = 2, Underline = 4, Strikeout = 8 }

    public enum GraphicsUnit { Point }

    public class Font
    {
        public Font(string name, float size, FontStyle style, GraphicsUnit unit, byte charSet)
        {
            Name = name;
            Size = size;
            Style = style;
        }

        internal static Font Default() => new Font("Arial", 10f, FontStyle.Regular, GraphicsUnit.Point, 1);

        public string Name { get; }
        public float Size { get; }
        internal FontStyle Style { get; }
        public bool Bold => (Style & FontStyle.Bold) != 0;
        public bool Italic => (Style & FontStyle.Italic) != 0;
        public bool Underline => (Style & FontStyle.Underline) != 0;
        public bool Strikeout => (Style & FontStyle.Strikeout) != 0;
    }

    public class Image
    {
        private Image(System.Drawing.Image source)
        {
            Source = source;
        }

        internal System.Drawing.Image Source { get; }

        public static explicit operator Image(System.Drawing.Image image) => image == null ? null : new Image(image);
    }
}
