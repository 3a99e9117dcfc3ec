// The reporting library's stand-in (see README): reads and writes the layout XML.
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using GrapeCity.ActiveReports.SectionReportModel;

namespace GrapeCity.ActiveReports
{
    /// <summary>
    /// Sections and controls are elements whose Type attribute names the class; every public
    /// settable property of plain type that differs from the class default is an attribute, as
    /// are the page settings of the PageSettings element.
    /// Inches are kept as twips, colours as OLE colours.
    /// </summary>
    internal static class LayoutXml
    {
        private const float TwipsPerInch = 1440f;
        private const string ModelNamespace = "GrapeCity.ActiveReports.SectionReportModel.";

        public static void Load(SectionReport report, XmlReader reader)
        {
            XElement root = XDocument.Load(reader).Root;
            var sections = root.Elements("Sections").Elements("Section").Select(ReadSection).ToList();
            report.Sections.Clear();
            sections.ForEach(report.Sections.Add);
            // XML reading turns CRLF into LF; scripts keep their Windows line ends.
            report.Script = ((string)root.Element("Script") ?? "").Replace("\r\n", "\n").Replace("\n", "\r\n");
            report.PageSettings = new PageSettings();
            ReadProperties(root.Element("PageSettings") ?? new XElement("PageSettings"), report.PageSettings);
            report.Layout = root;
        }

        public static void Save(SectionReport report, XmlWriter writer)
        {
            var root = new XElement(report.Layout ?? new XElement("ActiveReportsLayout"));
            Replace(root, new XElement("Sections", report.Sections.Select(WriteSection)));
            Replace(root, new XElement("Script", new XCData(report.Script ?? "")));
            XElement pageSettings = root.Element("PageSettings") ?? new XElement("PageSettings");
            WriteProperties(pageSettings, report.PageSettings);
            if (pageSettings.Parent == null && pageSettings.HasAttributes) root.Add(pageSettings);
            new XDocument(root).Save(writer);
        }

        public static XElement WriteControl(ARControl control)
        {
            // The Type attribute holds the bare class name, and a font is one name;size;style
            // attribute, whereas the library's layout files use type names such as AR.Label and
            // keep fonts in a CSS-like Style attribute.
            var element = new XElement("Control", new XAttribute("Type", control.GetType().Name));
            if (control is CustomControl custom)
            {
                element.Add(new XAttribute("Class", custom.Control.GetType().AssemblyQualifiedName));
            }
            WriteProperties(element, control);
            return element;
        }

        public static ARControl ReadControl(XElement element)
        {
            string type = (string)element.Attribute("Type");
            ARControl control = type == nameof(CustomControl)
                ? new CustomControl(Type.GetType((string)element.Attribute("Class"), true))
                : (ARControl)Create(typeof(ARControl), type);
            ReadProperties(element, control);
            return control;
        }

        private static void Replace(XElement root, XElement element)
        {
            XElement existing = root.Element(element.Name);
            if (existing != null) existing.ReplaceWith(element);
            else root.Add(element);
        }

        private static XElement WriteSection(Section section)
        {
            var element = new XElement("Section", new XAttribute("Type", section.Type));
            WriteProperties(element, section);
            element.Add(section.Controls.Select(WriteControl));
            return element;
        }

        private static Section ReadSection(XElement element)
        {
            var section = (Section)Create(typeof(Section), (string)element.Attribute("Type"));
            ReadProperties(element, section);
            foreach (XElement control in element.Elements("Control"))
            {
                section.Controls.Add(ReadControl(control));
            }
            return section;
        }

        private static object Create(Type baseType, string typeName)
        {
            Type type = baseType.Assembly.GetType(ModelNamespace + typeName);
            if (type == null || type.IsAbstract || !baseType.IsAssignableFrom(type) || type == typeof(CustomControl))
            {
                throw new XmlException("Unknown " + baseType.Name + " type in the layout: " + typeName);
            }
            return Activator.CreateInstance(type);
        }

        private static PropertyInfo[] PlainProperties(Type type) => type.GetProperties().Where(p => p.CanWrite && IsPlain(p.PropertyType)).ToArray();

        private static bool IsPlain(Type type) =>
            type == typeof(string) || type.IsPrimitive || type.IsEnum || type == typeof(Color) || type == typeof(Document.Drawing.Font);

        private static void WriteProperties(XElement element, object target)
        {
            object defaults = target is CustomControl ? null : Activator.CreateInstance(target.GetType());
            foreach (PropertyInfo property in PlainProperties(target.GetType()))
            {
                object value = property.GetValue(target);
                bool bDefault = value == null || (defaults != null && Equals(value, property.GetValue(defaults)));
                element.SetAttributeValue(property.Name, bDefault ? null : ToText(value));
            }
        }

        private static void ReadProperties(XElement element, object target)
        {
            foreach (PropertyInfo property in PlainProperties(target.GetType()))
            {
                XAttribute attribute = element.Attribute(property.Name);
                if (attribute != null) property.SetValue(target, FromText(property.PropertyType, attribute.Value));
            }
        }

        private static string ToText(object value)
        {
            switch (value)
            {
                case float inches: return (inches * TwipsPerInch).ToString("R", CultureInfo.InvariantCulture);
                case Color color: return ColorTranslator.ToOle(color).ToString(CultureInfo.InvariantCulture);
                case Document.Drawing.Font font: return string.Format(CultureInfo.InvariantCulture, "{0};{1};{2}", font.Name, font.Size, (int)font.Style);
                default: return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        private static object FromText(Type type, string text)
        {
            if (type == typeof(float)) return float.Parse(text, CultureInfo.InvariantCulture) / TwipsPerInch;
            if (type == typeof(Color)) return ColorTranslator.FromOle(int.Parse(text, CultureInfo.InvariantCulture));
            if (type.IsEnum) return Enum.Parse(type, text);
            if (type == typeof(Document.Drawing.Font))
            {
                string[] parts = text.Split(';');
                return new Document.Drawing.Font(parts[0], float.Parse(parts[1], CultureInfo.InvariantCulture),
                    (Document.Drawing.FontStyle)int.Parse(parts[2], CultureInfo.InvariantCulture), Document.Drawing.GraphicsUnit.Point, 1);
            }
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
