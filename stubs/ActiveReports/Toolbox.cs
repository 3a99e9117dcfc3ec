// The reporting library's stand-in (see README): the designer's toolbox and the host it hands out.
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Linq;
using GrapeCity.ActiveReports.SectionReportModel;

namespace GrapeCity.ActiveReports.Design.Toolbox
{
    public class Toolbox
    {
        private static readonly string[] st_classNames = { "TextBox", "Line", "Label", "PageBreak", "Shape", "Barcode", "CheckBox", "Picture" };
        private readonly ToolboxItemCollection m_items;
        private ToolboxItem m_selected;

        public Toolbox()
        {
            m_items = new ToolboxItemCollection(st_classNames.Select(n => new ToolboxItem(typeof(ARControl).Assembly.GetType("GrapeCity.ActiveReports.SectionReportModel." + n))).ToArray());
        }

        /// <summary>Set by the designer that this toolbox is handed to.</summary>
        public DesignerHost DesignerHost { get; internal set; }

        public ToolboxItemCollection GetToolboxItems() => m_items;

        public void SetSelectedToolboxItem(ToolboxItem item) => m_selected = item;

        public ToolboxItem GetSelectedToolboxItem() => m_selected;

        /// <summary>Back to no tool, as after a control has been placed.</summary>
        public void SelectedToolboxItemUsed() => m_selected = null;
    }
}

namespace GrapeCity.ActiveReports.Design
{
    /// <summary>Gives the toolbox the designer's transactions and change service: a change
    /// announced through it is one undo step and one ReportChanged.</summary>
    public class DesignerHost : IComponentChangeService
    {
        private readonly Designer m_designer;

        internal DesignerHost(Designer designer)
        {
            m_designer = designer;
        }

        public DesignerTransaction CreateTransaction() => new Transaction();

        public object GetService(Type serviceType) => serviceType == typeof(IComponentChangeService) ? this : null;

        void IComponentChangeService.OnComponentChanging(object component, MemberDescriptor member) => m_designer.TakeSnapshot();

        void IComponentChangeService.OnComponentChanged(object component, MemberDescriptor member, object oldValue, object newValue) => m_designer.OnReportChanged();

        /// <summary>
        /// Handlers added to these events are dropped and never called in this stub, whereas a
        /// System.ComponentModel.Design change service raises ComponentChanging and
        /// ComponentChanged to its subscribers when OnComponentChanging and OnComponentChanged are
        /// called.
        /// </summary>
        event ComponentEventHandler IComponentChangeService.ComponentAdded { add { } remove { } }
        event ComponentEventHandler IComponentChangeService.ComponentAdding { add { } remove { } }
        event ComponentChangedEventHandler IComponentChangeService.ComponentChanged { add { } remove { } }
        event ComponentChangingEventHandler IComponentChangeService.ComponentChanging { add { } remove { } }
        event ComponentEventHandler IComponentChangeService.ComponentRemoved { add { } remove { } }
        event ComponentEventHandler IComponentChangeService.ComponentRemoving { add { } remove { } }
        event ComponentRenameEventHandler IComponentChangeService.ComponentRename { add { } remove { } }

        private class Transaction : DesignerTransaction
        {
            protected override void OnCommit() { }

            protected override void OnCancel() { }
        }
    }
}
