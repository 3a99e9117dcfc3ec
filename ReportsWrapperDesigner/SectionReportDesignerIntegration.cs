/*
 * Connects a host program to the ActiveReports section-report Designer, which this class creates
 * and owns, and to a listener wrapped in DesignerEventHandlers. Property reads and writes act on
 * the first selected object by reflection. GetComplexPropType sends image, color, radius, font and
 * size names to dedicated converters: colors travel as ABGR integers and sizes in centimetres
 * against the report's inches. Any other name goes through a generic reflection path. Drawing-tool
 * requests map mouse modes to toolbox type names through two lazily filled dictionaries plus a
 * cache of toolbox positions, and window messages are forwarded to the matching child control
 * under the active tab. CloseReport disposes the Designer and sets m_Designer to null, and most
 * members dereference m_Designer directly, so they must run between the constructor and
 * CloseReport.
 */
using GrapeCity.ActiveReports.Document.Section;
using GrapeCity.ActiveReports.SectionReportModel;
using ReportsWrapper;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing.Design;
using GrapeCity.ActiveReports.Design;
using GrapeCity.ActiveReports;
using GrapeCity.ActiveReports.Design.Toolbox;
using System.ComponentModel.Design;
using System.CodeDom;
using GrapeCity.ActiveReports.Controls;
using System.Reflection.Emit;
using System.ComponentModel.Design.Serialization;

namespace ReportsWrapperDesigner
{
    /// <summary>
    /// ComVisible(false) keeps this type out of COM type exposure even when the assembly itself is
    /// COM-visible.
    /// </summary>
    [ComVisible(false)]
    class SectionReportDesignerIntegration
    {
        /// <summary>
        /// Created by the constructor, disposed and set to null by CloseReport; every other member
        /// reads it without a null check.
        /// </summary>
        public GrapeCity.ActiveReports.Design.Designer m_Designer = null;
        #region Private Methods

        /// <summary>
        /// Selects the toolbox item whose TypeName equals strMode, looking in the position cache
        /// first and scanning the toolbox only on a miss. If no item matches, nothing is selected
        /// and nothing is cached, so each later call with that name scans again. A cached index is
        /// trusted as long as the toolbox keeps the item order it had at the first lookup.
        /// </summary>
        private void SetMode(string strMode)
        {
            int nIndex = 0;

            // On a cache hit the item is fetched by position, with no check that its TypeName
            // still equals strMode.
            if (m_dicToolboxClassPos.TryGetValue(strMode, out nIndex))
            {
                m_Designer.Toolbox.SetSelectedToolboxItem(m_Designer.Toolbox.GetToolboxItems()[nIndex]);
                return;
            }

            ToolboxItemCollection toolboxItemCollection = m_Designer.Toolbox.GetToolboxItems();

            for (int i = 0; i < toolboxItemCollection.Count; i++)
            {
                ToolboxItem item = toolboxItemCollection[i];

                if (item.TypeName == strMode)
                {
                    // Add cannot meet a duplicate key here, because this branch runs only after
                    // TryGetValue missed the same key.
                    m_dicToolboxClassPos.Add(strMode, i);
                    m_Designer.Toolbox.SetSelectedToolboxItem(item);
                    break;
                }
            }
        }

        /// <summary>
        /// Toolbox type name to its index in GetToolboxItems, filled on demand by SetMode(string).
        /// </summary>
        private Dictionary<string, int> m_dicToolboxClassPos = new Dictionary<string, int>();
        /// <summary>
        /// This map and the next are exact inverses, and FillToolboxClassToMouseMode fills both in
        /// one call. SetMode tests one count and GetCurrentMouseMode the other, so either test
        /// fills both, and neither runs the fill a second time, when Add would throw on duplicate
        /// keys.
        /// </summary>
        private Dictionary<string, SectionReportMouseMode> m_dicToolboxClassToMouseMode = new Dictionary<string, SectionReportMouseMode>();
        private Dictionary<SectionReportMouseMode, string> m_dicMouseModeToToolboxClass = new Dictionary<SectionReportMouseMode, string>();
        /// <summary>
        /// Stays null when the constructor gets a null listener. Its m_eNextShape field carries the
        /// requested shape kind from SetMode to GetCurrentMouseMode.
        /// </summary>
        private DesignerEventHandlers m_evHandler;
        #endregion

        /// <summary>
        /// Adds a CustomControl hosting an E3ChartWrapper to the first Detail section of a
        /// SectionReport and hands chartUnknown to the wrapper. Nothing happens when the report is
        /// not a SectionReport or has no Detail section. The method also returns without adding
        /// anything when the toolbox is not a Toolbox.
        /// </summary>
        public void AddE3Chart(object chartUnknown, string strName)
        {
            SectionReport Report = null;

            if (m_Designer.Report is SectionReport)
            {
                Report = ((SectionReport)m_Designer.Report);

                foreach (Section section in Report.Sections)
                {
                    if (section.Type == SectionType.Detail)
                    {
                        Toolbox toolbox = null;

                        if (m_Designer.Toolbox is Toolbox)
                        {
                            toolbox = (Toolbox)m_Designer.Toolbox;
                        }

                        if (toolbox != null)
                        {
                            // The change is wrapped in a designer transaction, so the host sees
                            // the Controls change as one unit; the transaction is committed only
                            // after OnComponentChanged.
                            using (DesignerTransaction transaction = toolbox.DesignerHost.CreateTransaction())
                            {
                                PropertyDescriptor propDesc = TypeDescriptor.GetProperties(section)["Controls"];
                                IComponentChangeService changeService = toolbox.DesignerHost.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
                                // OnComponentChanging must precede the Controls mutation and
                                // OnComponentChanged must follow it, matching the component change
                                // service contract.
                                changeService.OnComponentChanging(section, propDesc);

                                CustomControl customControl = new CustomControl(typeof(E3ChartWrapper));
                                customControl.Name = strName;

                                section.Controls.Add(customControl);

                                E3ChartWrapper chartWrapper = customControl.Control as E3ChartWrapper;
                                chartWrapper.SetChartUnknown(chartUnknown);

                                changeService.OnComponentChanged(section, propDesc, null, null);
                                transaction.Commit();
                            }
                        }
                        // Only the first Detail section is used; the loop ends here whether or not
                        // a control was added.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Cut and copy are allowed for zero or one selected object, even when that one is a chart.
        /// With more, any selected CustomControl hosting an E3ChartWrapper blocks them: a label
        /// plus a chart gives false, a chart alone gives true.
        /// </summary>
        public bool CanCutOrCopy()
        {
            if (m_Designer.Selection.Count <= 1) return true;

            foreach (Object obj in m_Designer.Selection)
            {
                if (obj is CustomControl)
                {
                    CustomControl customControl = obj as CustomControl;

                    if (customControl.Control is E3ChartWrapper)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Switches the designer's drawing tool. Chart is ignored here because charts are inserted
        /// through AddE3Chart.
        /// </summary>
        public void SetMode(SectionReportMouseMode mode)
        {
            if (mode == SectionReportMouseMode.Chart) return;

            // The mode maps are built on first use rather than in the constructor.
            if (m_dicMouseModeToToolboxClass.Count == 0)
            {
                FillToolboxClassToMouseMode();
            }

            // Ellipse and RoundRect have no toolbox item of their own. They draw with the
            // Shape tool, and m_eNextShape remembers which kind was asked for. GetCurrentMouseMode
            // reads it back.
            if (mode == SectionReportMouseMode.Ellipse || mode == SectionReportMouseMode.RoundRect || mode == SectionReportMouseMode.Shape)
            {
                m_evHandler.m_eNextShape = mode;
                mode = SectionReportMouseMode.Shape;
            }
            else
            {
                // Any non-shape mode resets the remembered shape to Select, so GetCurrentMouseMode
                // cannot later report a stale Ellipse or RoundRect.
                m_evHandler.m_eNextShape = SectionReportMouseMode.Select;
            }

            // Select releases the current tool instead of selecting one.
            if (mode == SectionReportMouseMode.Select)
            {
                m_Designer.Toolbox.SelectedToolboxItemUsed();
            }
            else
            {
                // The indexer throws KeyNotFoundException for a mode that has no entry in the map.
                // Only the nine modes added by FillToolboxClassToMouseMode have one.
                string strMode = m_dicMouseModeToToolboxClass[mode];
                SetMode(strMode);
            }
        }

        /// <summary>
        /// Classifies only the first selected object. The checks run in order and the first type
        /// that matches wins, so the order matters if any of these types derive from one another.
        /// Anything unmatched, including an empty selection, is None.
        /// </summary>
        public SectionReportControlTypes GetSelectedItemType()
        {
            Selection selection = m_Designer.Selection;

            if (selection.Count > 0)
            {
                if (selection[0] is GrapeCity.ActiveReports.SectionReportModel.Label)
                {
                    return SectionReportControlTypes.Label;
                }
                else if (selection[0] is GrapeCity.ActiveReports.SectionReportModel.Shape)
                {
                    return SectionReportControlTypes.Shape;
                }
                else if (selection[0] is GrapeCity.ActiveReports.SectionReportModel.Picture)
                {
                    return SectionReportControlTypes.Picture;
                }
                else if (selection[0] is GrapeCity.ActiveReports.SectionReportModel.TextBox)
                {
                    return SectionReportControlTypes.Field;
                }
                else if (selection[0] is GrapeCity.ActiveReports.SectionReportModel.Barcode)
                {
                    return SectionReportControlTypes.Barcode;
                }
                else if (selection[0] is GrapeCity.ActiveReports.SectionReportModel.Line)
                {
                    return SectionReportControlTypes.Line;
                }
                else if (selection[0] is GrapeCity.ActiveReports.SectionReportModel.ReportHeader)
                {
                    return SectionReportControlTypes.ReportHeader;
                }
                else if (selection[0] is GrapeCity.ActiveReports.SectionReportModel.PageHeader)
                {
                    return SectionReportControlTypes.PageHeader;
                }
                else if (selection[0] is GrapeCity.ActiveReports.SectionReportModel.GroupHeader)
                {
                    return SectionReportControlTypes.GroupHeader;
                }
                else if (selection[0] is GrapeCity.ActiveReports.SectionReportModel.Detail)
                {
                    return SectionReportControlTypes.Detail;
                }
                else if (selection[0] is GrapeCity.ActiveReports.SectionReportModel.GroupFooter)
                {
                    return SectionReportControlTypes.GroupFooter;
                }
                else if (selection[0] is GrapeCity.ActiveReports.SectionReportModel.PageFooter)
                {
                    return SectionReportControlTypes.PageFooter;
                }
                else if (selection[0] is GrapeCity.ActiveReports.SectionReportModel.ReportFooter)
                {
                    return SectionReportControlTypes.ReportFooter;
                }
                else if (selection[0] is GrapeCity.ActiveReports.SectionReportModel.CheckBox)
                {
                    return SectionReportControlTypes.Checkbox;
                }
                else if (selection[0] is SectionReport)
                {
                    return SectionReportControlTypes.SectionReport;
                }
                else if (selection[0] is GrapeCity.ActiveReports.SectionReportModel.PageBreak)
                {
                    return SectionReportControlTypes.Pagebreak;
                }
                else if (selection[0] is CustomControl && (selection[0] as CustomControl).Control is E3ChartWrapper)
                {
                    return SectionReportControlTypes.Chart;
                }
            }

            return SectionReportControlTypes.None;
        }

        /// <summary>
        /// Yields a value and name pair, or null with an empty name to tell the caller to skip the
        /// property. CurrentLocation is always skipped, primitives and strings pass through
        /// unchanged, and enums become their int value. A null string property becomes an empty
        /// string with its name, while other nulls, other object types and getters that throw are
        /// skipped.
        /// </summary>
        private void GetSimpleProp(object selObj, PropertyInfo propInfo, out object propValue, out string propName)
        {
            if (propInfo.Name == "CurrentLocation")
            {
                propValue = null;
                propName = "";
            }
            else
            {
                try
                {
                    // The getter is invoked twice, once for the null test and once for the value,
                    // so a property whose getter has side effects runs them twice.
                    if (propInfo.GetValue(selObj) != null)
                    {
                        propValue = propInfo.GetValue(selObj);

                        if (propValue.GetType().IsPrimitive || propValue is System.String)
                        {
                            propName = propInfo.Name;
                        }
                        else
                        {
                            if (propValue.GetType().IsEnum)
                            {
                                // Convert.ToInt32 throws OverflowException for an enum value
                                // outside the int range, for example a uint-based member above
                                // int.MaxValue; that case is skipped like any other unsupported
                                // value.
                                try
                                {
                                    propValue = Convert.ToInt32(propValue);
                                    propName = propInfo.Name;
                                }
                                catch
                                {
                                    propValue = null;
                                    propName = "";
                                }
                            }
                            else
                            {
                                propValue = null;
                                propName = "";
                            }
                        }
                    }
                    else
                    {
                        if (propInfo.PropertyType == typeof(string))
                        {
                            propValue = "";
                            propName = propInfo.Name;
                        }
                        else
                        {
                            propValue = null;
                            propName = "";
                        }
                    }
                }
                catch (TargetInvocationException)
                {
                    propValue = null;
                    propName = "";
                }
            }
        }

        /// <summary>
        /// Returns null unless propType is Font. For a Font property whose value is not an
        /// ActiveReports Font, it still returns a new ReportObjectFont, but SetFont has not been
        /// called on it.
        /// </summary>
        private void GetFontProp(object selObj, PropertyInfo propInfo, ReportsPropertyType propType, out IARFont reportFont)
        {
            reportFont = null;

            if (propType == ReportsPropertyType.Font)
            {
                reportFont = new ReportObjectFont();
                object objFont = propInfo.GetValue(selObj);

                if (objFont is GrapeCity.ActiveReports.Document.Drawing.Font)
                {
                    GrapeCity.ActiveReports.Document.Drawing.Font font = (GrapeCity.ActiveReports.Document.Drawing.Font)objFont;
                    reportFont.SetFont( font.Size, font.Bold, 1, font.Italic, font.Name, font.Strikeout, font.Underline, 1);
                }
            }
        }

        /// <summary>
        /// Converts the five non-simple property kinds for display. An image becomes one of two
        /// fixed text placeholders, depending only on whether the value is null. A color becomes an
        /// ABGR uint, a radius becomes its Default corner value, and a size is converted from
        /// inches to centimetres. Skipped values here are 0 rather than null, but the empty name
        /// still marks the slot as skipped.
        /// </summary>
        private void GetComplexProp(object selObj, PropertyInfo propInfo, ReportsPropertyType propType, out object propValue, out string propName)
        {
            if (propType == ReportsPropertyType.Image)
            {
                if (propInfo.GetValue(selObj) == null)
                {
                    propValue = "(Sem imagem)";
                    propName = propInfo.Name;
                }
                else
                {
                    propValue = "(Bitmap)";
                    propName = propInfo.Name;
                }
            }
            else if (propType == ReportsPropertyType.Color)
            {
                object objColor = propInfo.GetValue(selObj);

                if (objColor != null && objColor is System.Drawing.Color)
                {
                    Color theColor = (Color)objColor;
                    propValue = ToABGR(theColor);
                    propName = propInfo.Name;
                }
                else
                {
                    propValue = 0;
                    propName = "";
                }
            }
            else if (propType == ReportsPropertyType.Radius)
            {
                // This is a direct unboxing cast, so the property value must be a CornersRadius.
                GrapeCity.ActiveReports.Controls.CornersRadius radius = (GrapeCity.ActiveReports.Controls.CornersRadius)propInfo.GetValue(selObj);
                propValue = radius.Default;
                propName = propInfo.Name;
            }
            else if (propType == ReportsPropertyType.Font)
            {// Font will be set separately
                // Only the name is reported here; callers fetch the font itself through
                // GetSelectedObjectFont.
                propValue = 0;
                propName = propInfo.Name;
            }
            else if (propType == ReportsPropertyType.Size)
            {
                object propUnits = propInfo.GetValue(selObj);

                if (propUnits is float value)
                {
                    // A float of 1.0 inch comes out as about 2.54 centimetres. A non-float size
                    // property is skipped.
                    propValue = SectionReport.InchToCm(value);
                    propName = propInfo.Name;
                }
                else
                {
                    propValue = 0;
                    propName = "";
                }
            }
            else
            {
                propValue = 0;
                propName = "";
            }
        }

        #region Public Methods

        /// <summary>
        /// Fills three parallel arrays with one slot per public property of the first selected
        /// object's runtime type. types holds each ReportsPropertyType as an int, and a slot with
        /// an empty name was skipped. With an empty selection all three arrays are null rather than
        /// empty.
        /// </summary>
        public void GetSelectedObjectProperties(out string[] strProps, out object[] values, out int[] types)
        {
            Selection selection = m_Designer.Selection;

            if (selection.Count == 0)
            {
                values = null;
                strProps = null;
                types = null;
                return;
            }

            System.Type t = selection[0].GetType();
            values = new object[t.GetProperties().GetLength(0)];
            strProps = new string[t.GetProperties().GetLength(0)];
            types = new int[t.GetProperties().GetLength(0)];

            for (int i = 0; i < t.GetProperties().GetLength(0); i++)
            {
                PropertyInfo propInfo = t.GetProperties()[i];
                // The same name classification drives reading here and writing in SetComplexProp,
                // so a name added to GetComplexPropType changes both directions.
                ReportsPropertyType propType = GetComplexPropType(propInfo.Name);
                types[i] = (int)propType;

                if (propType == ReportsPropertyType.Simple)
                {
                    GetSimpleProp(selection[0], propInfo, out values[i], out strProps[i]);
                }
                else
                {
                    GetComplexProp(selection[0], propInfo, propType, out values[i], out strProps[i]);
                }
            }
        }

        public void GetSelectedObjectFont(string strFontProp, out IARFont font)
        {
            font = null;

            Selection selection = m_Designer.Selection;

            if (selection.Count > 0)
            {

                // The lookup ignores case, so "font" finds a property named Font.
                PropertyInfo propInfo = selection[0].GetType().GetProperty(strFontProp, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);

                ReportsPropertyType propType = GetComplexPropType(propInfo.Name);

                // font stays null unless the property name classifies as Font.
                if (propType == ReportsPropertyType.Font)
                {
                    GetFontProp(selection[0], propInfo, propType, out font);
                }
            }
        }

        /// <summary>
        /// Only ARControl selections have a name here; sections, the report itself and an empty
        /// selection all return an empty string.
        /// </summary>
        public string GetSelectedObjectName()
        {
            Selection selection = m_Designer.Selection;

            if (selection.Count > 0)
            {
                if (selection[0] is ARControl)
                {
                    ARControl arControl = (ARControl)selection[0];
                    return arControl.Name;
                }
            }

            return "";
        }

        /// <summary>
        /// Matching lowercases the name first, so "BackColor2" gives Color, "PrintWidth" gives Size
        /// and "Text" falls through to Simple.
        /// </summary>
        private ReportsPropertyType GetComplexPropType(string strProp)
        {
            if (strProp.ToLower() == "image" || strProp.ToLower() == "watermark")
            {
                return ReportsPropertyType.Image;
            }
            else if (strProp.ToLower() == "linecolor" || strProp.ToLower() == "backcolor" || strProp.ToLower() == "forecolor" || strProp.ToLower() == "backcolor2")
            {
                return ReportsPropertyType.Color;
            }
            else if (strProp.ToLower() == "roundingradius")
            {
                return ReportsPropertyType.Radius;
            }
            else if (strProp.ToLower() == "font")
            {
                return ReportsPropertyType.Font;
            }
            else if (strProp.ToLower() == "top" || strProp.ToLower() == "bottom" || strProp.ToLower() == "height" || strProp.ToLower() == "width" || strProp.ToLower() == "printwidth" || strProp.ToLower() == "left" || strProp.ToLower() == "right")
            {
                return ReportsPropertyType.Size;
            }

            return ReportsPropertyType.Simple;
        }

        /// <summary>
        /// Builds a Color from an int or uint laid out as ToABGR writes it, red in the low byte,
        /// and gives it the alpha passed in: 0x00563412 with alpha 255 becomes A=0xFF, R=0x12,
        /// G=0x34, B=0x56. Any other input type yields Color.Black.
        /// </summary>
        private Color ColorFromUInt(object vtProp, byte alpha)
        {
            uint abgr = 0;

            if (vtProp is int valueInt)
            {
                // The int is reinterpreted bit for bit, so -1 becomes 0xFFFFFFFF and yields white.
                // The top byte of the input is always ignored in favour of the alpha argument.
                abgr = (uint)valueInt;
            }
            else if (vtProp is uint valueUInt)
            {
                abgr = valueUInt;
            }
            else
            {
                return Color.Black;
            }

            return Color.FromArgb(alpha, (int)(abgr & 0xFF), (int)((abgr >> 8) & 0xFF), (int)((abgr >> 16) & 0xFF));
        }

        /// <summary>
        /// Returns true when it handled the name itself. False means the name is simple, the
        /// property does not exist, or the value has the wrong type for its kind. The caller then
        /// tries to set the raw value by reflection.
        /// </summary>
        private bool SetComplexProp(object objTarget, string strProp, object vtProp)
        {
            ReportsPropertyType propType = GetComplexPropType(strProp);

            if (propType == ReportsPropertyType.Simple)
            {
                return false;
            }

            Type type = vtProp.GetType();
            PropertyInfo propInfo = objTarget.GetType().GetProperty(strProp, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);

            if (propInfo == null)
            {
                return false;
            }

            if (propType == ReportsPropertyType.Image)
            {
                if (vtProp is string)
                {
                    System.Drawing.Image image = null;

                    // A path that fails to load does not throw here; the property is then set from
                    // a null image.
                    try
                    {
                        image = System.Drawing.Image.FromFile((string)vtProp);
                    }
                    catch
                    {
                        image = null;
                    }

                    GrapeCity.ActiveReports.Document.Drawing.Image img = (GrapeCity.ActiveReports.Document.Drawing.Image)image;
                    SetSimpleObjectProp(objTarget, propInfo, img);
                    return true;
                }

                return false;
            }
            else if (propType == ReportsPropertyType.Color)
            {
                // Any primitive passes this test, but ColorFromUInt converts only int and uint, so
                // a short or double becomes black.
                if (!type.IsPrimitive)
                {
                    return false;
                }

                // Alpha is forced to 255, so a value read as ABGR and written back returns opaque.
                // Color.Transparent reads as 0x00FFFFFF and is written back as opaque white.
                Color theColor = ColorFromUInt(vtProp, 255);

                SetSimpleObjectProp(objTarget, propInfo, theColor);
                return true;
            }
            else if (propType == ReportsPropertyType.Radius)
            {
                // Only a boxed float is accepted; an int or double radius makes this return false.
                if (vtProp is float)
                {
                    var radius = new CornersRadius((float)vtProp);
                    SetSimpleObjectProp(objTarget, propInfo, radius);
                    return true;
                }

                return false;
            }
            else if (propType == ReportsPropertyType.Font)
            {
                IARFont pFont = null;

                if (vtProp is IARFont)
                {
                    pFont = (IARFont)vtProp;
                }
                else
                {
                    return false;
                }

                GrapeCity.ActiveReports.Document.Drawing.FontStyle theStyle = GrapeCity.ActiveReports.Document.Drawing.FontStyle.Regular;

                if (pFont.Bold())
                {
                    theStyle = theStyle | GrapeCity.ActiveReports.Document.Drawing.FontStyle.Bold;
                }

                if (pFont.Underline())
                {
                    theStyle = theStyle | GrapeCity.ActiveReports.Document.Drawing.FontStyle.Underline;
                }

                if (pFont.Italic())
                {
                    theStyle = theStyle | GrapeCity.ActiveReports.Document.Drawing.FontStyle.Italic;
                }

                if (pFont.Strikethrough())
                {
                    theStyle = theStyle | GrapeCity.ActiveReports.Document.Drawing.FontStyle.Strikeout;
                }

                // The name and size come from the IARFont, with the size taken as points and the
                // four style flags combined above.
                GrapeCity.ActiveReports.Document.Drawing.Font reportFont = new GrapeCity.ActiveReports.Document.Drawing.Font(pFont.Name(), pFont.Size(), theStyle, GrapeCity.ActiveReports.Document.Drawing.GraphicsUnit.Point, 1);

                // bRefresh is false, so no refresh happens here; SetSelectedObjectProperty
                // refreshes and raises ReportChanged once after this returns true. The other
                // branches refresh inside SetSimpleObjectProp and then again in the caller.
                SetSimpleObjectProp(objTarget, propInfo, reportFont, false);
                return true;
            }
            else if (propType == ReportsPropertyType.Size)
            {
                if (vtProp is float valueFloat)
                {
                    // Sizes arrive in centimetres; 2.54f becomes 1.0 inch before it is stored.
                    float calcValue = SectionReport.CmToInch(valueFloat);

                    SetSimpleObjectProp(objTarget, propInfo, calcValue);
                    return true;
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Writes one property of the first selected object. It tries the dedicated converters
        /// first and otherwise sets the value by a case-insensitive reflection lookup; an unknown
        /// name does nothing.
        /// </summary>
        public void SetSelectedObjectProperty(string strProp, object vtProp)
        {
            Selection selection = m_Designer.Selection;

            if (selection.Count > 0)
            {
                if (SetComplexProp(selection[0], strProp, vtProp))
                {
                    m_Designer.Refresh();
                    m_evHandler.ReportChanged(null, null);
                }
                else
                {
                    PropertyInfo propInfo = selection[0].GetType().GetProperty(strProp, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);

                    if (propInfo != null)
                    {
                        SetSimpleObjectProp(selection[0], propInfo, vtProp);

                        // Setting DataField on a TextBox also copies the same value into its Text
                        // property.
                        bool bSetText = selection[0] is GrapeCity.ActiveReports.SectionReportModel.TextBox && string.Equals(strProp, "DataField", StringComparison.OrdinalIgnoreCase);
                        if (bSetText)
                        {
                            propInfo = selection[0].GetType().GetProperty("Text", BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);
                            SetSimpleObjectProp(selection[0], propInfo, vtProp);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opaque keeps the color's RGB and sets alpha to 255. Transparent replaces the whole color
        /// with Color.Transparent, whose RGB is white, so a later Opaque yields opaque white rather
        /// than the earlier color. Other style values, and properties that do not hold a Color,
        /// change nothing.
        /// </summary>
        public void SetSelectedObjectBackgroundOpacity(string strProp, SectionReportBackgroundOpacity style)
        {
            Selection selection = m_Designer.Selection;

            if (selection.Count > 0)
            {
                PropertyInfo propInfo = selection[0].GetType().GetProperty(strProp, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);

                if (propInfo != null)
                {
                    object objColor = propInfo.GetValue(selection[0]);

                    if (objColor != null && objColor is System.Drawing.Color)
                    {
                        Color newColor = Color.Empty;

                        switch (style)
                        {
                            case SectionReportBackgroundOpacity.Opaque:
                                byte r = ((Color)objColor).R;
                                byte g = ((Color)objColor).G;
                                byte b = ((Color)objColor).B;
                                newColor = Color.FromArgb(255, r, g, b);

                                SetSimpleObjectProp(selection[0], propInfo, newColor);
                                break;

                            case SectionReportBackgroundOpacity.Transparent:
                                newColor = Color.Transparent;

                                SetSimpleObjectProp(selection[0], propInfo, newColor);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets one property by reflection. A primitive aimed at an enum property is first
        /// converted by Enum.ToObject, so 2 becomes the member whose value is 2. Every exception is
        /// swallowed, so a failed set leaves the property unchanged and raises no notification.
        /// </summary>
        private void SetSimpleObjectProp(object objTarget, PropertyInfo propInfo, object vtProp, bool bRefresh = true)
        {
            try
            {
                Type type = propInfo.PropertyType;

                if (type.IsEnum)
                {
                    if (vtProp.GetType().IsPrimitive)
                    {
                        vtProp = Enum.ToObject(type, vtProp);
                    }
                }

                propInfo.SetValue(objTarget, vtProp);

                if (bRefresh)
                {
                    m_evHandler.ReportChanged(null, null);
                    m_Designer.Refresh();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs one designer action per selected object, each with that object as the target.
        /// </summary>
        public void SendToBack()
        {
            foreach (Object obj in m_Designer.Selection)
            {
                m_Designer.ExecuteAction(DesignerAction.SendToBack, obj);
            }
        }

        /// <summary>
        /// Same per-object pattern as SendToBack, using BringToFront.
        /// </summary>
        public void SendToFront()
        {
            foreach (Object obj in m_Designer.Selection)
            {
                m_Designer.ExecuteAction(DesignerAction.BringToFront, obj);
            }
        }

        public void ExecuteAction(DesignerAction action)
        {
            m_Designer.ExecuteAction(action);
        }

        /// <summary>
        /// Reports the mode of the selected toolbox item. Returns Select when no item is selected or
        /// the item is not in the map.
        /// </summary>
        public SectionReportMouseMode GetCurrentMouseMode()
        {
            // Either map's count triggers the shared fill, so this also makes SetMode's map ready.
            if (m_dicToolboxClassToMouseMode.Count == 0)
            {
                FillToolboxClassToMouseMode();
            }

            ToolboxItem toolboxItem = m_Designer.Toolbox.GetSelectedToolboxItem();

            if (toolboxItem != null)
            {
                SectionReportMouseMode result = SectionReportMouseMode.Select;

                // The key is the selected item's full type name; tools outside the map, including
                // the report's own chart tool type if absent, fall back to Select.
                if (m_dicToolboxClassToMouseMode.TryGetValue(toolboxItem.TypeName, out result))
                {
                    // The Shape tool is reported as Ellipse or RoundRect when SetMode chose it
                    // on behalf of one of those modes.
                    if (result == SectionReportMouseMode.Shape)
                    {
                        if (m_evHandler.m_eNextShape == SectionReportMouseMode.Ellipse || m_evHandler.m_eNextShape == SectionReportMouseMode.RoundRect)
                        {
                            result = m_evHandler.m_eNextShape;
                        }
                    }

                    return result;
                }

                return SectionReportMouseMode.Select;
            }
            
            return SectionReportMouseMode.Select;
        }

        /// <summary>
        /// Any tab other than Script or Preview is reported as Editor.
        /// </summary>
        public SectionReportTabs GetCurrentTab()
        {
            switch (m_Designer.ActiveTab)
            {
                case DesignerTab.Layout:
                    return SectionReportTabs.Editor;

                case DesignerTab.Script:
                    return SectionReportTabs.Script;

                case DesignerTab.Preview:
                    return SectionReportTabs.Preview;
            }

            return SectionReportTabs.Editor;
        }

        /// <summary>
        /// This is routed through SetSelectedObjectProperty, so strProp must name a Font property
        /// and pFont must be an IARFont for the converter to run. Otherwise the raw object is tried
        /// by reflection.
        /// </summary>
        public void SetSelectedObjectFont(string strProp, IARFont pFont)
        {
            SetSelectedObjectProperty(strProp, pFont);
        }

        /// <summary>
        /// Clipboard actions and select-all are queried on any tab, all other actions only on the
        /// layout tab. Otherwise both flags stay false.
        /// </summary>
        public void QueryEditorAction(SectionReportDesignerAction action, out bool bEnabled, out bool bChecked)
        {
            bEnabled = false;
            bChecked = false;
            bool isCorrectTab = false;

            if (action == SectionReportDesignerAction.EditCut || action == SectionReportDesignerAction.EditCopy || action == SectionReportDesignerAction.EditPaste || action == SectionReportDesignerAction.EditSelectAll)
            {
                isCorrectTab = true;
            }
            else if (m_Designer.ActiveTab == DesignerTab.Layout)
            {
                isCorrectTab = true;
            }

            if (isCorrectTab)
            {
                // Enum.ToObject maps by numeric value, so each SectionReportDesignerAction member
                // must share its number with the intended DesignerAction member.
                DesignerAction designerAction = (DesignerAction)Enum.ToObject(typeof(DesignerAction), action);
                bEnabled = m_Designer.QueryActionEnabled(designerAction);
                bChecked = m_Designer.QueryActionChecked(designerAction);
            }
        }

        public void ExecuteEditorAction(SectionReportDesignerAction action)
        {
            // Same numeric mapping as in QueryEditorAction.
            DesignerAction designerAction = (DesignerAction)Enum.ToObject(typeof(DesignerAction), action);

            // The chart's name is handed over before the cut or copy runs, while the control is
            // still selected.
            if ((designerAction == DesignerAction.EditCut || designerAction == DesignerAction.EditCopy) && m_Designer.Selection.Count > 0)
            {
                // Only the first selected object is checked for a chart.
                Selection selection = m_Designer.Selection;

                if (selection[0] is CustomControl && (selection[0] as CustomControl).Control is E3ChartWrapper)
                {
                    m_evHandler.SetCopiedChart(((CustomControl)selection[0]).Name);
                }
            }

            m_Designer.ExecuteAction(designerAction);
        }

        /// <summary>
        /// A null listener leaves m_evHandler null, and members that use it then need
        /// InitEventHandler to have been given a listener.
        /// </summary>
        public SectionReportDesignerIntegration(IReportDesignerListener listener)
        {
            m_Designer = new Designer();
            InitEventHandler(listener);
        }

        /// <summary>
        /// A null listener leaves the current handler in place.
        /// </summary>
        public void InitEventHandler(IReportDesignerListener listener)
        {
            if (listener != null)
            {
                m_evHandler = new DesignerEventHandlers(m_Designer, listener);
            }
        }

        /// <summary>
        /// Sets the handler to null after closing it, so a second call finds nothing to close.
        /// </summary>
        public void CloseDesigner()
        {
            if (m_evHandler != null)
            {
                m_evHandler.CloseDesigner();
            }
            
            m_evHandler = null;
        }

        /// <summary>
        /// Closes the event handlers while the Designer still exists, then disposes the Designer
        /// and sets the field to null.
        /// </summary>
        public void CloseReport()
        {
            CloseDesigner();

            if (m_Designer != null)
            {
                m_Designer.Dispose();
            }

            m_Designer = null;
        }

        /// <summary>
        /// Repackages the raw window message as a WinForms Message and passes it to the control
        /// under the active tab whose handle equals hWnd. It returns that control's
        /// PreProcessMessage result, or false when no control matches.
        /// </summary>
        public bool PreProcessMessage(System.IntPtr msgCode, System.IntPtr wParam, System.IntPtr lParam, System.IntPtr hWnd)
        {
            SectionReportTabs currentTab = GetCurrentTab();

            GetMessageDestinationControl(currentTab, hWnd, out System.Windows.Forms.Control pControl);

            if (pControl != null)
            {

                System.Windows.Forms.Message m = new System.Windows.Forms.Message();
                m.Msg = (int)msgCode;
                m.WParam = wParam;
                m.LParam = lParam;
                m.HWnd = hWnd;

                return pControl.PreProcessMessage(ref m);
            }

            return false;
        }

        public void PageSetup()
        {
            m_Designer.ExecuteAction(DesignerAction.PageSetup);
        }

        /// <summary>
        /// Packs red into the low byte and alpha into the high byte: A=0xFF, R=0x12, G=0x34, B=0x56
        /// gives 0xFF563412. ColorFromUInt reverses this except for alpha.
        /// </summary>
        private uint ToABGR(Color color)
        {
            uint alpha = color.A;
            uint red = color.R;
            uint green = color.G;
            uint blue = color.B;

            uint abgr = 0;

            abgr |= red;
            abgr |= green << 8;
            abgr |= blue << 16;
            abgr |= alpha << 24;

            return abgr;
        }

        /// <summary>
        /// Depth-first search of origin and its descendants for a control with the given window
        /// handle. Reading Handle creates the native window for any control that lacks one.
        /// </summary>
        private bool GetChildWithHandle(System.Windows.Forms.Control origin, System.IntPtr handleDest, out System.Windows.Forms.Control controlDest)
        {
            controlDest = null;

            if (origin.Handle == handleDest)
            {
                controlDest = origin;
                return true;
            }

            foreach (var child in origin.Controls)
            {
                if (GetChildWithHandle((System.Windows.Forms.Control)child, handleDest, out controlDest))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Expects the Designer's first child to be a control whose type name is
        /// ReportDesignerMain. It picks that control's child whose Text matches the tab and
        /// searches only that subtree. Only the first matching child is searched, and controlDest
        /// stays null when any step fails.
        /// </summary>
        private void GetMessageDestinationControl(SectionReportTabs currentTab, System.IntPtr handleDest, out System.Windows.Forms.Control controlDest)
        {
            controlDest = null;

            if (m_Designer.Controls.Count > 0)
            {
                System.Windows.Forms.Control pReportDesignerMain = m_Designer.Controls[0];

                if (pReportDesignerMain.GetType().Name == "ReportDesignerMain" && pReportDesignerMain.Controls.Count > 0)
                {
                    string tabText = String.Empty;

                    switch (currentTab)
                    {
                        case SectionReportTabs.Editor:
                            tabText = "Designer";
                            break;

                        case SectionReportTabs.Script:
                            tabText = "Script";
                            break;

                        case SectionReportTabs.Preview:
                            tabText = "Preview";
                            break;
                    }

                    foreach (System.Windows.Forms.Control control in pReportDesignerMain.Controls)
                    {
                        if (control.Text == tabText)
                        {
                            GetChildWithHandle(control, handleDest, out controlDest);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registers the nine mouse modes with their toolbox type names in both directions. Select,
        /// Ellipse and RoundRect have no entries; SetMode maps the last two onto Shape first.
        /// </summary>
        private void FillToolboxClassToMouseMode()
        {
            m_dicToolboxClassToMouseMode.Add("GrapeCity.ActiveReports.SectionReportModel.TextBox", SectionReportMouseMode.Field);
            m_dicToolboxClassToMouseMode.Add("GrapeCity.ActiveReports.SectionReportModel.Line", SectionReportMouseMode.Line);
            m_dicToolboxClassToMouseMode.Add("GrapeCity.ActiveReports.SectionReportModel.Label", SectionReportMouseMode.Label);
            m_dicToolboxClassToMouseMode.Add("GrapeCity.ActiveReports.SectionReportModel.PageBreak", SectionReportMouseMode.Pagebreak);
            m_dicToolboxClassToMouseMode.Add("GrapeCity.ActiveReports.SectionReportModel.Shape", SectionReportMouseMode.Shape);
            m_dicToolboxClassToMouseMode.Add("GrapeCity.ActiveReports.SectionReportModel.Barcode", SectionReportMouseMode.Barcode);
            m_dicToolboxClassToMouseMode.Add("GrapeCity.ActiveReports.SectionReportModel.CheckBox", SectionReportMouseMode.Checkbox);
            m_dicToolboxClassToMouseMode.Add("GrapeCity.ActiveReports.SectionReportModel.Picture", SectionReportMouseMode.Picture);
            m_dicToolboxClassToMouseMode.Add("GrapeCity.ActiveReports.SectionReportModel.ChartControl", SectionReportMouseMode.Chart);

            m_dicMouseModeToToolboxClass.Add(SectionReportMouseMode.Field, "GrapeCity.ActiveReports.SectionReportModel.TextBox");
            m_dicMouseModeToToolboxClass.Add(SectionReportMouseMode.Line, "GrapeCity.ActiveReports.SectionReportModel.Line");
            m_dicMouseModeToToolboxClass.Add(SectionReportMouseMode.Label, "GrapeCity.ActiveReports.SectionReportModel.Label");
            m_dicMouseModeToToolboxClass.Add(SectionReportMouseMode.Pagebreak, "GrapeCity.ActiveReports.SectionReportModel.PageBreak");
            m_dicMouseModeToToolboxClass.Add(SectionReportMouseMode.Shape, "GrapeCity.ActiveReports.SectionReportModel.Shape");
            m_dicMouseModeToToolboxClass.Add(SectionReportMouseMode.Barcode, "GrapeCity.ActiveReports.SectionReportModel.Barcode");
            m_dicMouseModeToToolboxClass.Add(SectionReportMouseMode.Checkbox, "GrapeCity.ActiveReports.SectionReportModel.CheckBox");
            m_dicMouseModeToToolboxClass.Add(SectionReportMouseMode.Picture, "GrapeCity.ActiveReports.SectionReportModel.Picture");
            m_dicMouseModeToToolboxClass.Add(SectionReportMouseMode.Chart, "GrapeCity.ActiveReports.SectionReportModel.ChartControl");
        }

        #endregion
    }
}
