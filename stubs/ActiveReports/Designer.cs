// The reporting library's stand-in (see README): the report designer control.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using GrapeCity.ActiveReports.SectionReportModel;

namespace GrapeCity.ActiveReports.Design
{
    public enum DesignerReportType { Section }

    public enum DesignerTab { Layout, Script, Preview }

    [Flags]
    public enum ToolPanelButton { None = 0 }

    public enum LayoutChangeType { Create, Delete, DeleteSelected }

    /// <summary>The numbers of ReportsWrapper.SectionReportDesignerAction, and four of its own.</summary>
    public enum DesignerAction
    {
        EditCut = 3, EditPaste = 4, EditCopy = 5, EditUndo = 6, EditRedo = 7, EditDelete = 8,
        InsertReportHF = 9, InsertPageHF = 10, InsertGroupHF = 11, ReorderGroups = 12,
        AlignLeft = 21, AlignRight = 22, AlignCenter = 23, AlignTop = 24, AlignMiddle = 25, AlignBottom = 26,
        SizeSameWidth = 30, SizeSameHeight = 31, SizeBoth = 32, SpaceEquallyVertical = 33, SpaceEquallyHorizontal = 36,
        FontBold = 47, FontItalic = 48, FontUnderline = 49, TextAlignLeft = 50, TextAlignCenter = 51, TextAlignRight = 52,
        FormatBorder = 61, EditSelectAll = 72, BringToFront = 83, SendToBack = 84,
        EditLayout = 90, ViewCodeBehind = 91, ViewPreview = 92, PageSetup = 93,
    }

    public class LayoutChangingArgs : EventArgs
    {
        internal LayoutChangingArgs(LayoutChangeType type, string name, object newValue)
        {
            Type = type;
            Name = name;
            NewValue = newValue;
        }

        public LayoutChangeType Type { get; }
        public string Name { get; }
        public object NewValue { get; }
        public bool AllowChange { get; set; } = true;
    }

    public class LayoutChangedArgs : EventArgs
    {
        internal LayoutChangedArgs(LayoutChangeType type)
        {
            Type = type;
        }

        public LayoutChangeType Type { get; }
    }

    public class ContextMenuOpenArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }

    /// <summary>Controls, sections or the report.</summary>
    public class Selection : Collection<object> { }

    /// <summary>Layout snapshots taken before each change.</summary>
    public class UndoManager
    {
        internal Stack<string> UndoSteps { get; } = new Stack<string>();
        internal Stack<string> RedoSteps { get; } = new Stack<string>();

        public void Clear()
        {
            UndoSteps.Clear();
            RedoSteps.Clear();
        }
    }

    public class Designer : Control
    {
        internal const float PixelsPerInch = 96f;
        /// <summary>Shared by all designers, so a copy in one can be pasted into another.</summary>
        private static readonly List<XElement> st_clipboard = new List<XElement>();
        private readonly ReportDesignerMain m_main;
        private readonly DesignerHost m_host;
        private GrapeCity.ActiveReports.Design.Toolbox.Toolbox m_toolbox;
        private SectionReport m_report;
        private bool m_bTabsVisible = true;

        public Designer()
        {
            m_host = new DesignerHost(this);
            m_main = new ReportDesignerMain(this) { Dock = DockStyle.Fill };
            Controls.Add(m_main);
            NewReport(DesignerReportType.Section);
        }

        public event Action SelectionChanged;
        public event EventHandler ReportChanged;
        public event EventHandler<LayoutChangingArgs> LayoutChanging;
        public event EventHandler<LayoutChangedArgs> LayoutChanged;
        public event EventHandler<ContextMenuOpenArgs> ContextMenuOpen;

        public object Report => m_report;
        public Selection Selection { get; } = new Selection();
        public UndoManager UndoManager { get; } = new UndoManager();
        public DesignerTab ActiveTab { get; private set; }
        /// <summary>
        /// In this stub ShowDataSourceIcon is stored and never read, whereas the library's designer
        /// shows or hides its data source icon by it.
        /// </summary>
        public bool ShowDataSourceIcon { get; set; }
        public ToolPanelButton ToolPanel { get; set; }

        public bool ReportTabsVisible
        {
            get => m_bTabsVisible;
            set => m_main.TabStrip.Visible = m_bTabsVisible = value;
        }

        public GrapeCity.ActiveReports.Design.Toolbox.Toolbox Toolbox
        {
            get => m_toolbox;
            set
            {
                m_toolbox = value;
                if (value != null) value.DesignerHost = m_host;
            }
        }

        /// <summary>A report with a page header, a detail and a page footer.</summary>
        public void NewReport(DesignerReportType type)
        {
            // In this stub the type argument is ignored and every new report is a section report,
            // whereas the library's designer uses this argument to create page and RDL reports as
            // well.
            var report = new SectionReport();
            report.Sections.Add(new PageHeader { Height = 0.25f });
            report.Sections.Add(new Detail { Height = 2f });
            report.Sections.Add(new PageFooter { Height = 0.25f });
            SetReport(report);
        }

        public void LoadReport(XmlReader reader, DesignerReportType type)
        {
            // In this stub the type argument is ignored and the layout is always read as a section
            // report, whereas the library's designer uses this argument to open page and RDL
            // layouts too.
            var report = new SectionReport();
            report.LoadLayout(reader);
            SetReport(report);
        }

        public void ExecuteAction(DesignerAction action) => ExecuteAction(action, null);

        public void ExecuteAction(DesignerAction action, object target)
        {
            // Only the actions listed below do anything in this stub. The rest, such as the align,
            // size, spacing, font, border and insert actions, return without changing the report,
            // whereas the library's designer carries them out.
            switch (action)
            {
                case DesignerAction.EditLayout: ShowTab(DesignerTab.Layout); break;
                case DesignerAction.ViewCodeBehind: ShowTab(DesignerTab.Script); break;
                case DesignerAction.ViewPreview: ShowTab(DesignerTab.Preview); break;
                case DesignerAction.EditSelectAll: Select(m_report.Sections.SelectMany(s => s.Controls)); break;
                case DesignerAction.EditCopy: Copy(); break;
                case DesignerAction.EditCut: Copy(); Delete(); break;
                case DesignerAction.EditPaste: Paste(); break;
                case DesignerAction.EditDelete: Delete(); break;
                case DesignerAction.EditUndo: Restore(UndoManager.UndoSteps, UndoManager.RedoSteps); break;
                case DesignerAction.EditRedo: Restore(UndoManager.RedoSteps, UndoManager.UndoSteps); break;
                case DesignerAction.SendToBack: Reorder(target as ARControl, true); break;
                case DesignerAction.BringToFront: Reorder(target as ARControl, false); break;
                case DesignerAction.PageSetup: PageSetup(); break;
            }
        }

        public bool QueryActionEnabled(DesignerAction action)
        {
            switch (action)
            {
                case DesignerAction.EditCut:
                case DesignerAction.EditCopy:
                case DesignerAction.EditDelete: return Selection.OfType<ARControl>().Any();
                case DesignerAction.EditPaste: return st_clipboard.Count > 0;
                case DesignerAction.EditUndo: return UndoManager.UndoSteps.Count > 0;
                case DesignerAction.EditRedo: return UndoManager.RedoSteps.Count > 0;
                case DesignerAction.EditSelectAll:
                case DesignerAction.SendToBack:
                case DesignerAction.BringToFront:
                case DesignerAction.EditLayout:
                case DesignerAction.ViewCodeBehind:
                case DesignerAction.ViewPreview:
                case DesignerAction.PageSetup: return true;
                // The actions that do nothing in this stub are also reported as disabled here.
                default: return false;
            }
        }

        public bool QueryActionChecked(DesignerAction action) =>
            action == (ActiveTab == DesignerTab.Layout ? DesignerAction.EditLayout : ActiveTab == DesignerTab.Script ? DesignerAction.ViewCodeBehind : DesignerAction.ViewPreview);

        /// <summary>A left click on the layout at a point in pixels, 96 an inch: places the selected
        /// toolbox item's control there, else selects what lies under it.</summary>
        public void LayoutClick(Point location)
        {
            object hit = HitTest(location, out Section section, out PointF inches);
            ToolboxItem item = m_toolbox?.GetSelectedToolboxItem();
            if (item == null || section == null)
            {
                Select(new[] { hit });
                return;
            }
            var control = (ARControl)Activator.CreateInstance(typeof(ARControl).Assembly.GetType(item.TypeName));
            control.Name = UniqueName(control.GetType().Name + "1");
            control.Left = inches.X;
            control.Top = inches.Y;
            bool bCreated = Create(section, control);
            m_toolbox.SelectedToolboxItemUsed();
            if (bCreated) Select(new[] { control });
        }

        /// <summary>A right click on the layout: the context menu, unless ContextMenuOpen cancels it.</summary>
        public void LayoutRightClick(Point location)
        {
            var args = new ContextMenuOpenArgs();
            ContextMenuOpen?.Invoke(this, args);
            if (args.Cancel) return;
            var menu = new ContextMenuStrip();
            foreach (DesignerAction action in new[] { DesignerAction.EditCut, DesignerAction.EditCopy, DesignerAction.EditPaste, DesignerAction.EditDelete })
            {
                menu.Items.Add(action.ToString().Substring(4), null, (sender, e) => ExecuteAction(action)).Enabled = QueryActionEnabled(action);
            }
            menu.Show(m_main.LayoutPage, location);
        }

        internal SectionReport CurrentReport => m_report;

        internal void TakeSnapshot()
        {
            UndoManager.UndoSteps.Push(LayoutText());
            UndoManager.RedoSteps.Clear();
        }

        internal void OnReportChanged()
        {
            m_main.LayoutPage.UpdateSurface();
            ReportChanged?.Invoke(this, EventArgs.Empty);
        }

        private void SetReport(SectionReport report)
        {
            m_report = report;
            UndoManager.Clear();
            Select(new object[0]);
            m_main.ShowTab(ActiveTab);
        }

        private void ShowTab(DesignerTab tab)
        {
            ActiveTab = tab;
            m_main.ShowTab(tab);
        }

        private void Select(IEnumerable<object> items)
        {
            var list = items.ToList();
            if (list.SequenceEqual(Selection)) return;
            Selection.Clear();
            list.ForEach(Selection.Add);
            m_main.LayoutPage.UpdateSurface();
            SelectionChanged?.Invoke();
        }

        private object HitTest(Point location, out Section section, out PointF inches)
        {
            float top = 0;
            foreach (Section band in m_report.Sections)
            {
                float bottom = top + band.Height * PixelsPerInch;
                if (location.Y >= top && location.Y < bottom)
                {
                    section = band;
                    PointF point = inches = new PointF(location.X / PixelsPerInch, (location.Y - top) / PixelsPerInch);
                    return band.Controls.LastOrDefault(c => new RectangleF(c.Left, c.Top, c.Width, c.Height).Contains(point)) ?? (object)band;
                }
                top = bottom;
            }
            section = null;
            inches = PointF.Empty;
            return m_report;
        }

        private string LayoutText()
        {
            var text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text)) m_report.SaveLayout(writer);
            return text.ToString();
        }

        private void Restore(Stack<string> from, Stack<string> to)
        {
            if (from.Count == 0) return;
            to.Push(LayoutText());
            using (XmlReader reader = XmlReader.Create(new StringReader(from.Pop()))) m_report.LoadLayout(reader);
            Select(new object[0]);
            OnReportChanged();
        }

        private void Copy()
        {
            var controls = Selection.OfType<ARControl>().ToList();
            if (controls.Count == 0) return;
            st_clipboard.Clear();
            st_clipboard.AddRange(controls.Select(LayoutXml.WriteControl));
        }

        private void Delete()
        {
            var allowed = new List<ARControl>();
            foreach (ARControl control in Selection.OfType<ARControl>().ToList())
            {
                var args = new LayoutChangingArgs(LayoutChangeType.Delete, control.Name, null);
                LayoutChanging?.Invoke(this, args);
                if (args.AllowChange) allowed.Add(control);
            }
            if (allowed.Count == 0) return;
            TakeSnapshot();
            allowed.ForEach(c => SectionOf(c).Controls.Remove(c));
            LayoutChanged?.Invoke(this, new LayoutChangedArgs(LayoutChangeType.DeleteSelected));
            OnReportChanged();
            Select(new object[0]);
        }

        private void Paste()
        {
            Section section = SectionOf(Selection.FirstOrDefault()) ?? m_report.Sections.FirstOrDefault(s => s.Type == SectionType.Detail);
            var pasted = new List<object>();
            foreach (XElement element in st_clipboard)
            {
                ARControl control = LayoutXml.ReadControl(element);
                control.Name = UniqueName(control.Name);
                if (Create(section, control)) pasted.Add(control);
            }
            if (pasted.Count > 0) Select(pasted);
        }

        /// <summary>LayoutChanging may veto the new control; else it is added as one undo step.</summary>
        private bool Create(Section section, ARControl control)
        {
            var args = new LayoutChangingArgs(LayoutChangeType.Create, control.Name, control);
            LayoutChanging?.Invoke(this, args);
            if (!args.AllowChange) return false;
            TakeSnapshot();
            section.Controls.Add(control);
            LayoutChanged?.Invoke(this, new LayoutChangedArgs(LayoutChangeType.Create));
            OnReportChanged();
            return true;
        }

        private void Reorder(ARControl control, bool bToBack)
        {
            Section section = SectionOf(control);
            if (section == null) return;
            TakeSnapshot();
            section.Controls.Remove(control);
            if (bToBack) section.Controls.Insert(0, control);
            else section.Controls.Add(control);
            OnReportChanged();
        }

        /// <summary>A modal dialog over a copy of the report's page settings; OK puts them in as one undo step.</summary>
        private void PageSetup()
        {
            PageSettings settings = m_report.PageSettings.Clone();
            using (var dialog = new Form { Text = "Page Setup", Size = new Size(360, 320), StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, MaximizeBox = false })
            {
                var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                buttons.Controls.AddRange(new Control[] { cancel, ok });
                dialog.Controls.Add(new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = settings });
                dialog.Controls.Add(buttons);
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;
                if (dialog.ShowDialog(FindForm()) != DialogResult.OK) return;
            }
            TakeSnapshot();
            m_report.PageSettings = settings;
            OnReportChanged();
        }

        private Section SectionOf(object item) => item as Section ?? m_report.Sections.FirstOrDefault(s => item is ARControl control && s.Controls.Contains(control));

        private string UniqueName(string name)
        {
            var names = new HashSet<string>(m_report.Sections.SelectMany(s => s.Controls).Select(c => c.Name), StringComparer.OrdinalIgnoreCase);
            string stem = name.TrimEnd("0123456789".ToCharArray());
            for (int i = 1; names.Contains(name); i++) name = stem + i;
            return name;
        }
    }

    /// <summary>The designer's pages: Designer (the layout), Script and Preview, and their tab strip.</summary>
    internal class ReportDesignerMain : Control
    {
        private readonly Designer m_designer;
        private readonly Panel m_scriptPage = new Panel { Text = "Script", Dock = DockStyle.Fill };
        private readonly System.Windows.Forms.TextBox m_scriptBox = new System.Windows.Forms.TextBox { Multiline = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill };
        private readonly Panel m_previewPage = new Panel { Text = "Preview", Dock = DockStyle.Fill };
        private readonly GrapeCity.ActiveReports.Viewer.Win.Viewer m_viewer = new GrapeCity.ActiveReports.Viewer.Win.Viewer { Dock = DockStyle.Fill };
        private bool m_bShowingScript;

        public ReportDesignerMain(Designer designer)
        {
            m_designer = designer;
            LayoutPage = new LayoutPage(designer) { Text = "Designer", Dock = DockStyle.Fill };
            m_scriptPage.Controls.Add(m_scriptBox);
            m_previewPage.Controls.Add(m_viewer);
            TabStrip = new ToolStrip { Dock = DockStyle.Top };
            TabStrip.Items.Add("Designer", null, (sender, e) => designer.ExecuteAction(DesignerAction.EditLayout));
            TabStrip.Items.Add("Script", null, (sender, e) => designer.ExecuteAction(DesignerAction.ViewCodeBehind));
            TabStrip.Items.Add("Preview", null, (sender, e) => designer.ExecuteAction(DesignerAction.ViewPreview));
            Controls.AddRange(new Control[] { LayoutPage, m_scriptPage, m_previewPage, TabStrip });
            m_scriptBox.TextChanged += ScriptEdited;
        }

        public LayoutPage LayoutPage { get; }
        public ToolStrip TabStrip { get; }

        public void ShowTab(DesignerTab tab)
        {
            LayoutPage.Visible = tab == DesignerTab.Layout;
            m_scriptPage.Visible = tab == DesignerTab.Script;
            m_previewPage.Visible = tab == DesignerTab.Preview;
            m_bShowingScript = true;
            m_scriptBox.Text = m_designer.CurrentReport.Script;
            m_bShowingScript = false;
            if (tab == DesignerTab.Preview) m_viewer.LoadDocument(m_designer.CurrentReport);
            LayoutPage.UpdateSurface();
        }

        private void ScriptEdited(object sender, EventArgs e)
        {
            if (m_bShowingScript) return;
            m_designer.CurrentReport.Script = m_scriptBox.Text;
            m_designer.OnReportChanged();
        }
    }

    /// <summary>The layout surface: each section a band with its name, each control a rectangle with its name.</summary>
    internal class LayoutPage : Panel
    {
        private const float PageWidth = 6.5f * Designer.PixelsPerInch;
        private readonly Designer m_designer;

        public LayoutPage(Designer designer)
        {
            m_designer = designer;
            AutoScroll = true;
            DoubleBuffered = true;
            TabStop = true;
            SetStyle(ControlStyles.Selectable, true);
        }

        public void UpdateSurface()
        {
            float height = m_designer.CurrentReport.Sections.Sum(s => s.Height) * Designer.PixelsPerInch;
            AutoScrollMinSize = new Size((int)PageWidth + 1, (int)height + 1);
            Invalidate();
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Delete) m_designer.ExecuteAction(DesignerAction.EditDelete);
            else if (keyData == (Keys.Control | Keys.Z)) m_designer.ExecuteAction(DesignerAction.EditUndo);
            else return base.ProcessCmdKey(ref msg, keyData);
            return true;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            var location = new Point(e.X - AutoScrollPosition.X, e.Y - AutoScrollPosition.Y);
            if (e.Button == MouseButtons.Right) m_designer.LayoutRightClick(location);
            else if (e.Button == MouseButtons.Left) m_designer.LayoutClick(location);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.TranslateTransform(AutoScrollPosition.X, AutoScrollPosition.Y);
            float top = 0;
            foreach (Section section in m_designer.CurrentReport.Sections)
            {
                float height = section.Height * Designer.PixelsPerInch;
                using (var brush = new SolidBrush(section.BackColor)) g.FillRectangle(brush, 0, top, PageWidth, height);
                g.DrawRectangle(m_designer.Selection.Contains(section) ? Pens.Blue : Pens.Gray, 0, top, PageWidth, height);
                g.DrawString(section.Name, Font, Brushes.Gray, 2, top + 2);
                foreach (ARControl control in section.Controls)
                {
                    var bounds = new RectangleF(control.Left * Designer.PixelsPerInch, top + control.Top * Designer.PixelsPerInch,
                        control.Width * Designer.PixelsPerInch, control.Height * Designer.PixelsPerInch);
                    g.DrawRectangle(m_designer.Selection.Contains(control) ? Pens.Blue : Pens.Black, bounds.X, bounds.Y, bounds.Width, bounds.Height);
                    g.DrawString(control.Name, Font, Brushes.Black, bounds);
                }
                top += height;
            }
        }
    }
}
