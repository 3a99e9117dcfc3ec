/*
 * Wraps one ActiveReports SectionReport for COM callers. It loads and saves layouts as RPX files
 * or XML strings, builds an in-memory DataTable as the report's data source, links named chart
 * custom controls to outside chart objects, and runs the report to export or print it. A static
 * AssemblyResolve handler, attached in the constructor, loads report engine assemblies from a
 * subfolder of the application directory. Data goes in through three calls in order:
 * PrepareDataTable defines the columns, AddDataTableRecord adds each row, and FinishDataTable
 * hands the table to the report. Load, save, data, export and print failures are written to the
 * logger that only InitReport sets, and are then rethrown.
 */
using System;
using System.IO;
using System.Xml;
using System.Data;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Linq;

using GrapeCity.ActiveReports;
using GrapeCity.ActiveReports.Export;
using GrapeCity.ActiveReports.Export.Word;
using GrapeCity.ActiveReports.Export.Excel;
using GrapeCity.ActiveReports.Export.Xml.Section;
using System.Windows.Forms;


namespace ReportsWrapper
{
	//*****************************************************************************
	// Wrapper Class for a ReportObject
	//*****************************************************************************
	[ProgId("ActiveReportsWrapper.ReportObjWrapper")]
	[ClassInterface(ClassInterfaceType.None)]
	public class SectionReportObjectWrapper : IARSectionReport
	{
		/// <summary>
		/// Subfolder, relative to the application base directory, from which
		/// CurrentDomain_AssemblyResolve loads engine assemblies.
		/// </summary>
		private static string st_strActiveReportsSubfolder = "ActiveReports";

		/// <summary>
		/// Substrings tested with a case-sensitive Contains against the full requested assembly
		/// name; only requests that match one of them are resolved from the subfolder.
		/// </summary>
		private static List<string> st_assemblies = new List<string>() { "GrapeCity", "Gcef", "Mescius" };

		/// <summary>
		/// Script text of older default layouts; LoadFromRPXFile swaps a loaded script equal to
		/// this, ignoring case, for the current default script.
		/// </summary>
		private static string st_strOldReportDefaultScript = "\r\nSub ActiveReport_ReportStart\r\n\r\nEnd Sub\r\n";

		/// <summary>
		/// Set to null by CloseReport; after that GetOrSaveReport returns an empty string, while
		/// the methods that dereference it directly throw.
		/// </summary>
		private SectionReport m_Report;
		/// <summary>
		/// Table being filled between PrepareDataTable and FinishDataTable; FinishDataTable hands
		/// it to the report and clears this field, so rows can only be added in between.
		/// </summary>
		private DataTable m_dataTable;
		/// <summary>
		/// Logger used by UnhandledException; assigned only in InitReport and cleared in
		/// CloseReport.
		/// </summary>
		private IEcoLogWrapper m_ecoLogWrapper;
		/// <summary>
		/// Chooses the language of the default script text; it stays PTB from the constructor until
		/// InitReport receives a non-empty language code.
		/// </summary>
		private E3Language m_e3Language;

		/// <summary>
		/// Direct access to the wrapped report; the setter swaps it without disposing the previous
		/// report or releasing its chart references.
		/// </summary>
		public SectionReport Report
		{
			get
			{
				return this.m_Report;
			}
			set
			{
				this.m_Report = value;
			}
		}

		/// <summary>
		/// Resolves a failed assembly load only when the requested name contains one of
		/// st_assemblies, by taking the simple name before the first comma and loading that file
		/// from the subfolder. For example, a request for "GrapeCity.ActiveReports, Version=...,
		/// Culture=neutral" is looked up as &lt;base&gt;\ActiveReports\GrapeCity.ActiveReports.dll.
		/// Any other name returns null at once, leaving the runtime to report the failure.
		/// </summary>
		private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			Assembly assembly;
			if (st_assemblies.Any(p => args.Name.Contains(p)))
			{
				var strName = args.Name.Split(',')[0];
				var extendedPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, st_strActiveReportsSubfolder, strName + ".dll");
				try
				{
					// LoadFile takes the exact path; a missing or unloadable file throws, which is
					// swallowed here so the handler returns null instead.
					assembly = Assembly.LoadFile(extendedPath);
				}
				catch
				{
					assembly = null;
				}
			}
			else
			{
				return null;
			}
			return assembly;
		}
		//*****************************************************************************
		// Constructor
		//*****************************************************************************
		public SectionReportObjectWrapper()
		{
			// The handler has to be attached before the SectionReport is constructed, because
			// creating it is what first pulls in the report engine assemblies that may live in the
			// subfolder. The handler is static and removed before it is added, so the app domain
			// holds it once and keeps no wrapper alive.
			AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
			AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

			this.m_Report = new SectionReport();
			this.m_e3Language = E3Language.PTB; // default is Portuguese
		}

		/// <summary>
		/// Forwards the link object to E3InternalLink; CloseReport later calls
		/// E3InternalLink.CloseReport.
		/// </summary>
		public void SetE3Link(IE3Link ie3Link)
		{
			E3InternalLink.SetIE3Link(ie3Link);
		}

		/// <summary>
		/// Stores the caller's cookie in the report's UserData, where any code holding the report
		/// object can read it back.
		/// </summary>
		public void SyncronizeReportCookie(UInt32 uiCookie)
		{
			this.m_Report.UserData = uiCookie;
		}

		/// <summary>
		/// Renames a chart custom control. The lookup ignores case, but the name changes only when
		/// the found control wraps an E3ChartWrapper and its name equals strOldName exactly. For
		/// example, with strOldName "Chart1" a control named "chart1" is found but left unchanged.
		/// </summary>
		public void SyncronizeChartName(string strOldName, string strNewName)
		{
			GrapeCity.ActiveReports.SectionReportModel.Section section;
			var customControl = FindE3ChartCustomControl(strOldName, out section);
			if (customControl != null && customControl.Control is E3ChartWrapper && customControl.Name == strOldName)
			{
				customControl.Name = strNewName;
			}
		}

		//*****************************************************************************
		// Methods to link a custom-control chart with an iUnknown chart; and to remove a chart
		//*****************************************************************************
		public void LinkChartObject(object iUnkChart, string strChartName, out bool bFound)
		{
			// bFound only says that a custom control with this name exists, ignoring case; it is
			// true even when that control holds no E3ChartWrapper and nothing gets linked.
			bFound = false;

			// Search in the entire report for a custom-control whose name matches
			GrapeCity.ActiveReports.SectionReportModel.Section section;
			var customControl = FindE3ChartCustomControl(strChartName, out section);
			if (customControl != null)
			{
				bFound = true;
				// Here we find a custom control that either has an internal chart object or not, it doesn't matter, because all we want is to link it with an iUnknown chart
				object chart = customControl.Control;
				if (chart is E3ChartWrapper)
				{
					((E3ChartWrapper)chart).SetChartUnknown(iUnkChart);
				}
			}
		}

		/// <summary>
		/// Releases the chart's references when the control wraps an E3ChartWrapper, then removes
		/// the named custom control whatever it contains; an unknown name does nothing.
		/// </summary>
		public void RemoveChart(String strName)
		{
			// Search in the entire report for a custom-control whose name matches
			GrapeCity.ActiveReports.SectionReportModel.Section section;
			var customControl = FindE3ChartCustomControl(strName, out section);
			if (customControl != null)
			{
				// Here we find a custom control that either has an internal chart object or not
				object chart = customControl.Control;
				if (chart is E3ChartWrapper)
				{
					((E3ChartWrapper)chart).ReleaseRefs();
				}

				// The section from FindE3ChartCustomControl is the one holding the match, which is
				// the only case that reaches this removal.
				section.Controls.Remove(customControl);
			}
		}

		//*****************************************************************************
		// Method to get the chart list in the report
		//*****************************************************************************
		public void GetChartList(out string[] strFields)
		{
			// Gathers the names of custom controls wrapping an E3ChartWrapper across all sections
			// in section order; when there are none the result is an empty array, not null.
			strFields = null;

			List<string> listNames = new List<string>();

			// Search only for CustomControls that contain E3Charts
			foreach (GrapeCity.ActiveReports.SectionReportModel.Section s in this.m_Report.Sections)
			{
				foreach (GrapeCity.ActiveReports.SectionReportModel.ARControl arcontrol in s.Controls)
				{
					if (arcontrol is GrapeCity.ActiveReports.SectionReportModel.CustomControl && ((GrapeCity.ActiveReports.SectionReportModel.CustomControl)arcontrol).Control is E3ChartWrapper)
					{
						listNames.Add(arcontrol.Name);
					}
				}
			}

			strFields = listNames.ToArray();
		}

		//*****************************************************************************
		// Method to request report to stop
		//*****************************************************************************
		public void StopProcessing()
		{
			// Forwards a stop request to the report; Run is started by ExportReport and
			// PrintReport.
			this.m_Report.Stop();
		}

		// Methods for initialization, loading report from RPX file or XML string, getting XML, working with datasource
		public void InitReport(IEcoLogWrapper ecoLogWrapper, string strLanguage, bool bLoadDefaultReport)
		{
			// Must come before any call that can fail, since UnhandledException writes through
			// this logger.
			this.m_ecoLogWrapper = ecoLogWrapper;

			// Receive the report language from the app.
			if (!string.IsNullOrEmpty(strLanguage))
			{
				// PTB, ENU and ESN are taken as given, any other non-empty code becomes ENU, and a
				// null or empty code keeps the current value, which is PTB after construction.
				if (strLanguage == "PTB")
				{
					this.m_e3Language = E3Language.PTB;
				}
				else if (strLanguage == "ENU")
				{
					this.m_e3Language = E3Language.ENU;
				}
				else if (strLanguage == "ESN")
				{
					this.m_e3Language = E3Language.ESN;
				}
				else
				{
					this.m_e3Language = E3Language.ENU;
				}
			}

			// Create default report
			if (bLoadDefaultReport)
			{
				// Builds a minimal layout with page header, detail and page footer sections and a
				// ReportStart script that creates the Reports.E3ApplicationLink COM object and
				// calls LinkWithApplication with the report. The script's comment lines are
				// Portuguese for PTB and English otherwise, ESN included. Loading it replaces
				// whatever layout the report held.
				String strReport = "<?xml version=\"1.0\" encoding=\"utf-16\"?>" +
								  "<ActiveReportsLayout Version=\"3.4\" PrintWidth=\"9360\" DocumentName=\"ActiveReports Document\" ScriptLang=\"VB.NET\" MasterReport=\"0\">" +
								  "  <StyleSheet>" +
								  "    <Style Name=\"Normal\" Value=\"font-family: Arial; font-style: normal; text-decoration: none; font-weight: normal; font-size: 10pt; background-color: transparent; color: Black; text-align: left; vertical-align: top; ddo-char-set: 1\" />" +
								  "    <Style Name=\"Heading1\" Value=\"font-family: Arial; font-size: 16pt; font-style: normal; font-weight: bold\" />" +
								  "    <Style Name=\"Heading2\" Value=\"font-family: Times New Roman; font-size: 14pt; font-style: italic; font-weight: bold\" />" +
								  "    <Style Name=\"Heading3\" Value=\"font-family: Arial; font-size: 13pt; font-style: normal; font-weight: bold\" />" +
								  "  </StyleSheet>" +
								  "  <Sections>" +
								  "    <Section Type=\"PageHeader\" Name=\"PageHeader\" Height=\"360\" BackColor=\"16777215\" />" +
								  "    <Section Type=\"Detail\" Name=\"Detail\" Height=\"2880\" BackColor=\"16777215\" />" +
								  "    <Section Type=\"PageFooter\" Name=\"PageFooter\" Height=\"360\" BackColor=\"16777215\" />" +
								  "  </Sections>" +
								  "  <ReportComponentTray />" +
								  "  <Script><![CDATA["
                                  + (m_e3Language == E3Language.PTB ? "Sub ActiveReport_ReportStart\r\n" +
                                  "'Esse script é necessário para o correto funcionamento de controles E3Chart\r\n" +
                                  "'Caso deseje acessar dados da aplicação, é possível utilizar o objeto 'Application' criado abaixo\r\n" +
                                  "dim Application = Activator.CreateInstance(Type.GetTypeFromProgID(\"Reports.E3ApplicationLink\"))\r\n" +
                                  "Application.LinkWithApplication(rpt)\r\n" +
                                  "End Sub" : (m_e3Language == E3Language.ENU || m_e3Language == E3Language.ESN) ? "Sub ActiveReport_ReportStart\r\n" +
                                  "'This script is needed for E3Chart controls to work correctly\r\n" +
                                  "'If you want to use data from the E3 application, you can use the 'Application' object created below\r\n" +
                                  "dim Application = Activator.CreateInstance(Type.GetTypeFromProgID(\"Reports.E3ApplicationLink\"))\r\n" +
                                  "Application.LinkWithApplication(rpt)\r\n" +
                                  "End Sub" : "Sub ActiveReport_ReportStart\r\n" +
                                  "'This script is needed for E3Chart controls to work correctly\r\n" +
                                  "'If you want to use data from the E3 application, you can use the 'Application' object created below\r\n" +
                                  "dim Application = Activator.CreateInstance(Type.GetTypeFromProgID(\"Reports.E3ApplicationLink\"))\r\n" +
                                  "Application.LinkWithApplication(rpt)\r\n" +
                                  "End Sub")
								  + "]]></Script>" +
								  "  <PageSettings />" +
								  "  <Parameters />" +
								  "</ActiveReportsLayout>";

				// Goes straight to LoadLayout rather than through LoadReportFromXMLorFile, so an
				// error here propagates without being logged.
				XmlReader xmlRdr = XmlReader.Create(new StringReader(strReport));
				this.m_Report.LoadLayout(xmlRdr);
			}
		}

		/// <summary>
		/// Loads a layout from an XML string; unlike LoadFromRPXFile it keeps the script and
		/// compatibility mode exactly as the XML gives them.
		/// </summary>
		public void LoadReportFromXML(string strReport)
		{
			using (StringReader srRdr = new StringReader(strReport))
			{
				using (XmlReader xmlRdr = XmlReader.Create(srRdr))
				{
					LoadReportFromXMLorFile(xmlRdr);
				}
			}
		}

		/// <summary>
		/// A null file name sends GetOrSaveReport down its string path; the result is an empty
		/// string after CloseReport.
		/// </summary>
		public string GetReportXML()
		{
			string strXml = null;
			GetOrSaveReport(null, out strXml);
			return strXml;
		}

		/// <summary>
		/// Sets column.DataType from a numeric type code; for example 3 gives Int32, and 129 or 130
		/// give String. Codes listed with a bare break, and any code not listed, leave the column
		/// with the String type that Columns.Add gave it.
		/// </summary>
		private void ADOTypeToColumnType(DataColumn column, [MarshalAs(UnmanagedType.U2)] UInt16 sOleDBType)
		{
			switch (sOleDBType)
			{
				case 11: column.DataType = typeof(Boolean); break;
				case 16: column.DataType = typeof(SByte); break;
				case 17: column.DataType = typeof(Byte); break;
				case 7:
				case 64:
				case 133:
				case 134:
				case 135: column.DataType = typeof(DateTime); break;
				case 6:
				case 14:
				case 131: column.DataType = typeof(decimal); break;
				case 5: column.DataType = typeof(double); break;
				case 10: column.DataType = typeof(ExternalException); break;
				case 72: column.DataType = typeof(Guid); break;
				case 2: column.DataType = typeof(Int16); break;
				case 3: column.DataType = typeof(Int32); break;
				case 20: column.DataType = typeof(Int64); break;
				case 4: column.DataType = typeof(float); break;
				case 8:
				case 129:
				case 130: column.DataType = typeof(String); break;
				case 18: column.DataType = typeof(UInt16); break;
				case 19: column.DataType = typeof(UInt32); break;
				case 21: column.DataType = typeof(UInt64); break;
				case 9:
				case 12:
				case 13:
				case 15:
				case 132: break;
			}
		}

		/// <summary>
		/// Starts a new data load: it disposes and detaches any current data source, then creates a
		/// fresh table with one column per field name, typed from the entry at the same index in
		/// values. So values needs at least as many entries as strFields, and duplicate field names
		/// make Columns.Add throw; either failure is logged and rethrown.
		/// </summary>
		public void PrepareDataTable(string[] strFields, [MarshalAs(UnmanagedType.SafeArray)] UInt16[] values)
		{
			try
			{
				// The table handed over by an earlier FinishDataTable is disposed here, so each
				// new load starts with no data source.
				if (m_Report.DataSource != null && m_Report.DataSource is IDisposable) ((IDisposable)m_Report.DataSource).Dispose();
				m_Report.DataSource = null;

				m_dataTable = new DataTable();
				for (int iCtr = 0; iCtr < strFields.Length; iCtr++)
				{
					string strName = strFields[iCtr];
					DataColumn column = m_dataTable.Columns.Add(strName);
					ADOTypeToColumnType(column, values[iCtr]);
				}
			}
			catch (Exception e)
			{
				UnhandledException(e);
				throw e;
			}
		}

		/// <summary>
		/// Writes the layout as RPX XML to the path; a null or whitespace name falls into the
		/// string path of GetOrSaveReport instead, and that string is discarded.
		/// </summary>
		public void SaveToRPXFile(string strFileName)
		{
			GetOrSaveReport(strFileName, out _);
		}

		/// <summary>
		/// The test covers the whole script text, so a single added character makes a script count
		/// as custom and be kept.
		/// </summary>
		private bool WantToOverrideScript(string strScript)
		{
			if (String.IsNullOrEmpty(strScript)) return true; // override a null script

			if (String.Equals(strScript, st_strOldReportDefaultScript, StringComparison.OrdinalIgnoreCase)) return true; // override the old default script

			return false; // don't override a custom script (and possibly unsupported) that was added by the RAD developer
		}

		/// <summary>
		/// Loads an RPX file, then sets cross-platform compatibility mode and, when
		/// WantToOverrideScript agrees, installs the default ReportStart script in the language
		/// chosen by InitReport. Both steps must follow the load, since loading sets the script
		/// from the file.
		/// </summary>
		public void LoadFromRPXFile(string strFileName)
		{
			using (XmlReader xmlRdr = XmlReader.Create(strFileName))
			{
				LoadReportFromXMLorFile(xmlRdr);

				// We use compatible mode because Core has a bug with <Fields>.
				// When a report is reloaded, with this bug the value inside each TextBox is null, so we use Compatibility mode to work around this Core bug.
				m_Report.CompatibilityMode = GrapeCity.ActiveReports.Document.CompatibilityModes.CrossPlatform;

				// We substitute the old script if it didn't happen to be custom-modified
				if (WantToOverrideScript(m_Report.Script))
				{
					// Same script text as the default layout built in InitReport; the two copies
					// have to change together.
					m_Report.Script = (m_e3Language == E3Language.PTB) ? "Sub ActiveReport_ReportStart\r\n" +
								  "'Esse script é necessário para o correto funcionamento de controles E3Chart\r\n" +
								  "'Caso deseje acessar dados da aplicação, é possível utilizar o objeto 'Application' criado abaixo\r\n" +
								  "dim Application = Activator.CreateInstance(Type.GetTypeFromProgID(\"Reports.E3ApplicationLink\"))\r\n" +
								  "Application.LinkWithApplication(rpt)\r\n" +
								  "End Sub" : (m_e3Language == E3Language.ENU || m_e3Language == E3Language.ESN) ? "Sub ActiveReport_ReportStart\r\n" +
								  "'This script is needed for E3Chart controls to work correctly\r\n" +
								  "'If you want to use data from the E3 application, you can use the 'Application' object created below\r\n" +
								  "dim Application = Activator.CreateInstance(Type.GetTypeFromProgID(\"Reports.E3ApplicationLink\"))\r\n" +
								  "Application.LinkWithApplication(rpt)\r\n" +
								  "End Sub" : "Sub ActiveReport_ReportStart\r\n" +
								  "'This script is needed for E3Chart controls to work correctly\r\n" +
								  "'If you want to use data from the E3 application, you can use the 'Application' object created below\r\n" +
								  "dim Application = Activator.CreateInstance(Type.GetTypeFromProgID(\"Reports.E3ApplicationLink\"))\r\n" +
								  "Application.LinkWithApplication(rpt)\r\n" +
								  "End Sub";
				}
			}
		}

        #region Private methods

        /// <summary>
        /// Shared by the string and file loaders, so both log a layout failure before rethrowing
        /// it.
        /// </summary>
        private void LoadReportFromXMLorFile(XmlReader xml)
		{
			try
			{
				this.m_Report.LoadLayout(xml);
			}
			catch (Exception e)
			{
				UnhandledException(e);
				throw e;
			}
		}

		/// <summary>
		/// Saves the layout to strFileName or, when that name is null, empty or whitespace, into a
		/// StringBuilder whose text comes back through strXml. strXml stays an empty string for a
		/// file save or when there is no report, and failures are logged and rethrown.
		/// </summary>
		private void GetOrSaveReport(string strFileName, out string strXml)
		{
			try
			{
				strXml = "";
				if (this.m_Report != null)
				{
					XmlWriter xmlWrt = null;
					StringBuilder sbSB = null;
					if (String.IsNullOrWhiteSpace(strFileName))
					{
						sbSB = new StringBuilder();
						xmlWrt = XmlWriter.Create(sbSB);
					}
					else
					{
						xmlWrt = XmlWriter.Create(strFileName);
					}

					m_Report.SaveLayout(xmlWrt);
					// The writer is disposed before the builder is read, which flushes its
					// buffered output; reading first could give incomplete XML.
					xmlWrt.Dispose();

					if (sbSB != null) strXml = sbSB.ToString();
				}
			}
			catch (Exception e)
			{
				UnhandledException(e);
				throw e;
			}
		}

        #endregion //Private methods

        /// <summary>
        /// AddDataTableRecord compares the day, month and year of each DateTime value against these
        /// three fields.
        /// </summary>
        static int st_Day0 = 30;
		static int st_Month0 = 12;
		static int st_Year0 = 1899;
		/// <summary>
		/// Fills one row of the table from PrepareDataTable, assigning values by position. A
		/// DateTime dated 30 Dec 1899 is stored as its ToLongTimeString text, so 1899-12-30
		/// 08:15:00 becomes the current culture's long time text for 08:15:00; every other value is
		/// stored as it comes. Called before PrepareDataTable or after FinishDataTable there is no
		/// table, and more values than columns throws.
		/// </summary>
		public void AddDataTableRecord([MarshalAs(UnmanagedType.SafeArray)] object[] values)
		{
			DataRow row = m_dataTable.NewRow();
			for (int iCtr = 0; iCtr < values.Length; iCtr++)
			{
				if (values[iCtr] != null && values[iCtr] is DateTime)
				{
					int iDia = ((DateTime)values[iCtr]).Day;
					int iMes = ((DateTime)values[iCtr]).Month;
					int iAno = ((DateTime)values[iCtr]).Year;
					if (iDia == st_Day0 && iMes == st_Month0 && iAno == st_Year0)
					{
						row[iCtr] = ((DateTime)values[iCtr]).ToLongTimeString();
						continue;
					}
				}
				row[iCtr] = values[iCtr];
			}

			m_dataTable.Rows.Add(row);
		}

		/// <summary>
		/// Hands the filled table to the report as its data source and clears the field; from then
		/// on PrepareDataTable or ClearDataTable dispose it through DataSource.
		/// </summary>
		public void FinishDataTable()
		{
			m_Report.DataSource = m_dataTable;
			m_dataTable = null;
		}

		/// <summary>
		/// Disposes both the report's data source and any table still being filled, leaving neither
		/// set, so it can be called at any point of a data load.
		/// </summary>
		public void ClearDataTable()
		{
			if (m_Report.DataSource != null && m_Report.DataSource is IDisposable) ((IDisposable)m_Report.DataSource).Dispose();
			m_Report.DataSource = null;

			if (m_dataTable != null) m_dataTable.Dispose();
			m_dataTable = null;
		}

		#region Export

        /// <summary>
        /// CLSIDs of the COM filter types whose properties GetExportFilterOptions reads through
        /// Type.GetTypeFromCLSID; the Xml export reads the text filter.
        /// </summary>
        string strExportFilterTextCLSID = "{34024545-6D76-494E-8291-3BD192102A58}";
		string strExportFilterPDFCLSID = "{1E2E2C00-B481-4F88-B63B-33BB7D09160F}";
		string strExportFilterHTMLCLSID = "{CC0ED86B-13D0-448E-8B18-97CC757387A0}";
		string strExportFilterExcelCLSID = "{9880B8D1-9801-4B3F-ACA9-000BF3FB885A}";
		string strExportFilterWordCLSID = "{748CD2B6-43B9-4F14-8E12-CB05E2C2ECE5}";
        
        /// <summary>
        /// Copies options from the caller's COM filter object onto the exporter made for the same
        /// type. Each property is read by late binding and applied only when it has the expected
        /// runtime type and, for strings, is non-empty; otherwise the exporter keeps its default. A
        /// docExport of any other class leaves everything unchanged.
        /// </summary>
        void GetExportFilterOptions(SectionReportExportType type, object docExport, object exportFilter)
		{
			switch (type)
			{
				case SectionReportExportType.PDF:
					{
						var pdfExport = docExport as GrapeCity.ActiveReports.Export.Pdf.Section.PdfExport;
						if (pdfExport != null)
						{
							Type filterType = Type.GetTypeFromCLSID(new Guid(strExportFilterPDFCLSID));
							if (filterType != null)
							{
								object passUser = filterType.InvokeMember("UserPassword", BindingFlags.NonPublic | BindingFlags.GetProperty, null, exportFilter, null);
								object passOwner = filterType.InvokeMember("OwnerPassword", BindingFlags.NonPublic | BindingFlags.GetProperty, null, exportFilter, null);

								// Nothing is encrypted without an owner password; the user
								// password, and after it the permissions, apply only when both
								// passwords are non-empty.
								if (passOwner != null && passOwner is string && ((string)passOwner).Length > 0)
								{
									pdfExport.Security.Encrypt = true;

									pdfExport.Security.OwnerPassword = (string)passOwner;
									if (passUser != null && passUser is string && ((string)passUser).Length > 0)
									{
										pdfExport.Security.UserPassword = (string)passUser;

										object permissions = filterType.InvokeMember("UserPermissions", BindingFlags.NonPublic | BindingFlags.GetProperty, null, exportFilter, null);

										//Convert long to PdfPermissions type
										if (permissions != null && permissions.GetType().IsPrimitive)
										{
											Type permissionsType = pdfExport.Security.Permissions.GetType();
											// Any primitive number is turned into PdfPermissions
											// by value, with no check that it names a defined
											// member.
											pdfExport.Security.Permissions =(GrapeCity.ActiveReports.Export.Pdf.Section.PdfPermissions)Enum.ToObject(permissionsType, permissions);
										}
									}
								}
							}
						}
					}
					break;
				case SectionReportExportType.HTML:
					{
						var htmlExport = docExport as GrapeCity.ActiveReports.Export.Html.Section.HtmlExport;
						if (htmlExport != null)
						{
							Type filterType = Type.GetTypeFromCLSID(new Guid(strExportFilterHTMLCLSID));
							if (filterType != null)
							{
								object multipage = filterType.InvokeMember("Multipage", BindingFlags.NonPublic | BindingFlags.GetProperty, null, exportFilter, null);
								object title = filterType.InvokeMember("Title", BindingFlags.NonPublic | BindingFlags.GetProperty, null, exportFilter, null);

								// An empty title leaves the exporter's title alone; Multipage and
								// TrimVerticalSpace must arrive as boxed bools to take effect.
								if (title != null && title is string && ((string)title).Length > 0)
								{
									htmlExport.Title = (string)title;
								}
								if (multipage != null && multipage is bool) htmlExport.MultiPage = (bool)multipage;

								object removeVerticalSpace = filterType.InvokeMember("TrimVerticalSpace", BindingFlags.NonPublic | BindingFlags.GetProperty, null, exportFilter, null);
								if (removeVerticalSpace != null && removeVerticalSpace is bool) htmlExport.RemoveVerticalSpace = (bool)removeVerticalSpace;
							}
						}
					}
					break;
				case SectionReportExportType.Excel:
					{
						var xlsExport = docExport as GrapeCity.ActiveReports.Export.Excel.Section.XlsExport;
						if (xlsExport != null)
						{
							Type filterType = Type.GetTypeFromCLSID(new Guid(strExportFilterExcelCLSID));
							if (filterType != null)
							{
								object passRead = filterType.InvokeMember("Password", BindingFlags.NonPublic | BindingFlags.GetProperty, null, exportFilter, null);
								object passWrite = filterType.InvokeMember("WritePassword", BindingFlags.NonPublic | BindingFlags.GetProperty, null, exportFilter, null);
								// The read password is applied only together with a non-empty
								// write password.
								if (passWrite != null && passWrite is string && ((string)passWrite).Length > 0)
								{
									xlsExport.Security.WritePassword = (string)passWrite;
									if (passRead != null && passRead is string && ((string)passRead).Length > 0)
									{
										xlsExport.Security.Password = (string)passRead;
									}
								}

								object xlsFormat = filterType.InvokeMember("XLSFileFormat", BindingFlags.NonPublic | BindingFlags.GetProperty, null, exportFilter, null);
								// Replaces the Xlsx format set in ExportReport; the number is
								// converted to FileFormat by value.
								if (xlsFormat != null && xlsFormat.GetType().IsPrimitive)
								{
									Type formatType = xlsExport.FileFormat.GetType();
									xlsExport.FileFormat = (GrapeCity.ActiveReports.Export.Excel.Section.FileFormat)Enum.ToObject(formatType, xlsFormat);
								}

								object rowHeight = filterType.InvokeMember("AutoRowHeight", BindingFlags.NonPublic | BindingFlags.GetProperty, null, exportFilter, null);
								if (rowHeight != null && rowHeight is bool) xlsExport.AutoRowHeight = (bool)rowHeight;

								object gridLines = filterType.InvokeMember("DisplayGridLines", BindingFlags.NonPublic | BindingFlags.GetProperty, null, exportFilter, null);
								if (gridLines != null && gridLines is bool) xlsExport.DisplayGridLines = (bool)gridLines;

								object multiSheet = filterType.InvokeMember("MultiSheet", BindingFlags.NonPublic | BindingFlags.GetProperty, null, exportFilter, null);
								if (multiSheet != null && multiSheet is bool) xlsExport.MultiSheet = (bool)multiSheet;

								object removeSpace = filterType.InvokeMember("TrimVerticalSpace", BindingFlags.NonPublic | BindingFlags.GetProperty, null, exportFilter, null);
								if (removeSpace != null && removeSpace is bool) xlsExport.RemoveVerticalSpace = (bool)removeSpace;

								object cellMerge = filterType.InvokeMember("CellMerging", BindingFlags.NonPublic | BindingFlags.GetProperty, null, exportFilter, null);
								if (cellMerge != null && cellMerge is bool) xlsExport.UseCellMerging = (bool)cellMerge;

								object minColWidth = filterType.InvokeMember("MinColumnWidth", BindingFlags.NonPublic | BindingFlags.GetProperty, null, exportFilter, null);
								// Both minimums apply only when the filter returns a boxed float;
								// a double or an integer is ignored.
								if (minColWidth != null && minColWidth is float) xlsExport.MinColumnWidth = (float)minColWidth;

								object minRowHeight = filterType.InvokeMember("MinRowHeight", BindingFlags.NonPublic | BindingFlags.GetProperty, null, exportFilter, null);
								if (minRowHeight != null && minRowHeight is float) xlsExport.MinRowHeight = (float)minRowHeight;
							}
						}
					}
					break;
				case SectionReportExportType.Word:
					{
						var rtfExport = docExport as GrapeCity.ActiveReports.Export.Word.Section.RtfExport;
						if (rtfExport != null)
						{
							Type filterType = Type.GetTypeFromCLSID(new Guid(strExportFilterWordCLSID));
							if (filterType != null)
							{
								// Pagination and EnableShapes are applied independently, each only
								// when it arrives as a bool.
								object pageBreakPagination = filterType.InvokeMember("Pagination", BindingFlags.NonPublic | BindingFlags.GetProperty, null, exportFilter, null);
								object enableShapes = filterType.InvokeMember("EnableShapes", BindingFlags.NonPublic | BindingFlags.GetProperty, null, exportFilter, null);

								if (pageBreakPagination != null && pageBreakPagination is bool) rtfExport.Pagination = (bool)pageBreakPagination;
								if (enableShapes != null && enableShapes is bool) rtfExport.EnableShapes = (bool)enableShapes;
							}
						}
					}
					break;
				case SectionReportExportType.Xml:
					{
						// The Xml case sets up the TextExport that ExportReport creates for this
						// type; the filter's TrimVerticalSpace maps onto SuppressEmptyLines.
						var txtExport = docExport as TextExport;
						if (txtExport != null)
						{
							Type filterType = Type.GetTypeFromCLSID(new Guid(strExportFilterTextCLSID));
							if (filterType != null)
							{
								object textDelimiter = filterType.InvokeMember("TextDelimiter", BindingFlags.NonPublic | BindingFlags.GetProperty, null, exportFilter, null);
								if (textDelimiter != null && textDelimiter is string && ((string)textDelimiter).Length > 0)
								{
									txtExport.TextDelimiter = (string)textDelimiter;
								}
								object suppressEmptyLines = filterType.InvokeMember("TrimVerticalSpace", BindingFlags.NonPublic | BindingFlags.GetProperty, null, exportFilter, null);
								if (suppressEmptyLines != null && suppressEmptyLines is bool) txtExport.SuppressEmptyLines = (bool)suppressEmptyLines;

								object pageDelimiter = filterType.InvokeMember("PageDelimiter", BindingFlags.NonPublic | BindingFlags.GetProperty, null, exportFilter, null);
								if (pageDelimiter != null && pageDelimiter is string && ((string)pageDelimiter).Length > 0)
								{
									txtExport.PageDelimiter = (string)pageDelimiter;
								}
							}
						}
					}
					break;
			}
		}

		/// <summary>
		/// Runs the report and writes it in the chosen format. Filter options are applied first,
		/// and a failure there is only logged while the export goes on with defaults. The optional
		/// save dialog can then change the file name, and cancelling it returns before the report
		/// runs. Unknown types return without doing anything, and other errors are logged and
		/// rethrown.
		/// </summary>
		public void ExportReport(SectionReportExportType type, string strFilterText, string strFileName, bool bShowSaveDlg, object exportFilter)
		{
			try
			{
                GrapeCity.ActiveReports.Export.IDocumentExport docExport;
				GrapeCity.ActiveReports.Export.Html.Section.HtmlExport htmlExport = null;
				SaveFileDialog sfd = null;

				switch (type)
				{
					case SectionReportExportType.PDF:
						{
							docExport = new GrapeCity.ActiveReports.Export.Pdf.Section.PdfExport();
						}
						break;
					case SectionReportExportType.HTML:
						{
							htmlExport = new GrapeCity.ActiveReports.Export.Html.Section.HtmlExport();
							docExport = htmlExport;
						}
						break;
					case SectionReportExportType.Excel:
						{
							// Xlsx is set before the filter options are read, so an XLSFileFormat
							// from the filter overrides it.
							docExport = new GrapeCity.ActiveReports.Export.Excel.Section.XlsExport();
							((GrapeCity.ActiveReports.Export.Excel.Section.XlsExport)docExport).FileFormat = GrapeCity.ActiveReports.Export.Excel.Section.FileFormat.Xlsx;
						}
						break;
					case SectionReportExportType.Word:
						{
							docExport = new GrapeCity.ActiveReports.Export.Word.Section.RtfExport();
						}
						break;
					case SectionReportExportType.Xml:
						{
							docExport = new GrapeCity.ActiveReports.Export.Xml.Section.TextExport();
							((GrapeCity.ActiveReports.Export.Xml.Section.TextExport)docExport).Encoding = Encoding.UTF8;
						}
						break;
					default:
						return;
				}

				if (exportFilter != null)
				{
					try
					{
						GetExportFilterOptions(type, docExport, exportFilter);
					}
					catch (Exception e)
					{
						this.UnhandledException(e);
					}
				}

				if (bShowSaveDlg)
				{
					sfd = new SaveFileDialog();
					sfd.FileName = strFileName;
					sfd.Filter = strFilterText;
				}

				// Without the dialog the caller's name is used as given; with it, the name chosen
				// in the dialog replaces it.
				string strActualFileName = strFileName;

				if (bShowSaveDlg)
				{
					if (sfd != null)
					{
						DialogResult result = sfd.ShowDialog();
						sfd.Dispose();

						if (result != DialogResult.OK) return;
						strActualFileName = sfd.FileName;
					}
					else
					{
						return;
					}
				}

                // Run has to finish before exporting, since the exporters read the generated
                // Document; each export runs the report again.
                this.m_Report.Run();

				// HTML export is given the file name, while every other format writes into a
				// FileStream opened here.
				if (htmlExport == null)
                { 
                    // The file is created or overwritten before any content is written, so a
                    // failure during export can leave a partial file.
                    using (System.IO.FileStream stream = new System.IO.FileStream(strActualFileName, System.IO.FileMode.Create))
                    {
                        docExport.Export(this.m_Report.Document, stream);
                    }

                    if (docExport != null)
                    {
                        ((IDisposable)docExport).Dispose();
                    }
                }
                else
				{
					htmlExport.Export(this.m_Report.Document, strActualFileName);
					htmlExport.Dispose();
				}

			}
			catch (Exception e)
			{
				UnhandledException(e);
				throw e;
			}
		}

		/// <summary>
		/// Runs the report and prints its document, showing the print dialog first when asked;
		/// errors are logged and rethrown.
		/// </summary>
		public void PrintReport(bool bShowPrintDialog)
		{
			try
			{
				this.m_Report.Run();
				GrapeCity.ActiveReports.PrintExtension.Print(this.m_Report.Document, bShowPrintDialog);
			}
			catch (Exception e)
			{
				UnhandledException(e);
				throw e;
			}
		}
		#endregion

		/// <summary>
		/// Tears the wrapper down: it closes the internal link, drops the logger, releases each
		/// E3ChartWrapper's references before disposing the report, then forces a garbage
		/// collection. Afterwards m_Report is null, so most other methods throw.
		/// </summary>
		public void CloseReport()
		{
			E3InternalLink.CloseReport();
			this.m_ecoLogWrapper = null;
			if (m_Report != null)
			{
				// Search in the entire report for the CustomControls.
				foreach (GrapeCity.ActiveReports.SectionReportModel.Section s in this.m_Report.Sections)
				{
					foreach (GrapeCity.ActiveReports.SectionReportModel.ARControl arcontrol in s.Controls)
					{
						if (arcontrol is GrapeCity.ActiveReports.SectionReportModel.CustomControl &&
						   ((GrapeCity.ActiveReports.SectionReportModel.CustomControl)arcontrol).Control is E3ChartWrapper)
						{
							((E3ChartWrapper)((GrapeCity.ActiveReports.SectionReportModel.CustomControl)arcontrol).Control).ReleaseRefs();
						}
					}
				}

				this.m_Report.Dispose();
			}
			this.m_Report = null;

			System.GC.Collect();
		}

		//*****************************************************************************
		// Method to provide access to the inner Report for handling DataSources from VBA
		//*****************************************************************************
		public GrapeCity.ActiveReports.SectionReport GetReport()
		{
			// Same instance as the Report property; null after CloseReport.
			return this.m_Report;
		}

		/// <summary>
		/// Logs the exception text followed by its stack trace; m_ecoLogWrapper has to have been
		/// set by InitReport.
		/// </summary>
		private void UnhandledException(Exception e)
		{
			m_ecoLogWrapper.EcoLog(e.ToString() + " " + e.StackTrace.ToString());
		}

		/// <summary>
		/// Scans the sections in order and returns the first CustomControl whose name equals
		/// strName ignoring case, whatever it wraps, with secOpt set to the section holding it.
		/// With no match it returns null, and secOpt is left at the last section scanned, or null
		/// when there are no sections.
		/// </summary>
		public GrapeCity.ActiveReports.SectionReportModel.CustomControl FindE3ChartCustomControl(String strName, out GrapeCity.ActiveReports.SectionReportModel.Section secOpt)
		{
			secOpt = null;

			// Search in the entire report for a custom-control whose name matches
			foreach (GrapeCity.ActiveReports.SectionReportModel.Section s in this.m_Report.Sections)
			{
				secOpt = s;
				foreach (GrapeCity.ActiveReports.SectionReportModel.ARControl arcontrol in s.Controls)
				{
					if (arcontrol is GrapeCity.ActiveReports.SectionReportModel.CustomControl && String.Equals(arcontrol.Name, strName, StringComparison.OrdinalIgnoreCase))
					{
						return (GrapeCity.ActiveReports.SectionReportModel.CustomControl)arcontrol;
					}
				}
			}

			return null;
		}
	}		
}
