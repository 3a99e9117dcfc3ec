/*
 * Holds a default section report layout split into two XML fragments, plus two startup scripts
 * meant to sit between them inside the Script CDATA block. Joining the Begin fragment, one script
 * and the End fragment gives a complete layout document.
 */
using System.Runtime.InteropServices;

namespace ReportsWrapper
{
    /// <summary>
    /// Not COM-visible, and a static class with no access modifier is internal, so only this
    /// assembly reads these constants.
    /// </summary>
    [ComVisible(false)]
    static class DefaultReports
    {
        /// <summary>
        /// Ends right after the opening CDATA marker, so it is not well-formed XML alone; the
        /// inserted script must not contain ]]&gt; or the CDATA block would close early. Quotes are
        /// doubled because this is a verbatim string.
        /// </summary>
        public const string strDefaultReport_Begin = @"<?xml version=""1.0"" encoding=""utf-16""?>
    <ActiveReportsLayout Version=""3.4"" PrintWidth=""9360"" DocumentName=""ActiveReports Document"" ScriptLang=""VB.NET"" MasterReport=""0"">
      <StyleSheet>
        <Style Name=""Normal"" Value=""font-family: Arial; font-style: normal; text-decoration: none; font-weight: normal; font-size: 10pt; background-color: transparent; color: Black; text-align: left; vertical-align: top; ddo-char-set: 1"" />
        <Style Name=""Heading1"" Value=""font-family: Arial; font-size: 16pt; font-style: normal; font-weight: bold"" />
        <Style Name=""Heading2"" Value=""font-family: Times New Roman; font-size: 14pt; font-style: italic; font-weight: bold"" />
        <Style Name=""Heading3"" Value=""font-family: Arial; font-size: 13pt; font-style: normal; font-weight: bold"" />
      </StyleSheet>
      <Sections>
        <Section Type=""PageHeader"" Name=""PageHeader"" Height=""360"" BackColor=""16777215"" />
        <Section Type=""Detail"" Name=""Detail"" Height=""2880"" BackColor=""16777215"" />
        <Section Type=""PageFooter"" Name=""PageFooter"" Height=""360"" BackColor=""16777215"" />
      </Sections>
      <ReportComponentTray />
      <Script><![CDATA[";

        /// <summary>
        /// Closes the CDATA and Script elements, adds empty PageSettings and Parameters, then
        /// closes the root element.
        /// </summary>
        public const string strDefaultReport_End = @"]]></Script>
      <PageSettings />
      <Parameters />
    </ActiveReportsLayout>";

        /// <summary>
        /// Written in VB.NET to match the layout's ScriptLang; at report start it creates an object
        /// by ProgID and passes it rpt.
        /// </summary>
        public const string strDefaultScript_Ptb = @"Sub ActiveReport_ReportStart
'Esse script é necessário para o correto funcionamento de controles E3Chart
'Caso deseje acessar dados da aplicação, é possível utilizar o objeto 'Application' criado abaixo
dim Application = Activator.CreateInstance(Type.GetTypeFromProgID(""Reports.E3ApplicationLink""))
Application.LinkWithApplication(rpt)
End Sub";

        /// <summary>
        /// Same code as strDefaultScript_Ptb; only the comment lines differ, so behaviour is
        /// identical whichever is chosen.
        /// </summary>
        public const string strDefaultScript_Enu = @"Sub ActiveReport_ReportStart
'This script is needed for E3Chart controls to work correctly
'If you want to use data from the E3 application, you can use the 'Application' object created below
dim Application = Activator.CreateInstance(Type.GetTypeFromProgID(""Reports.E3ApplicationLink""))
Application.LinkWithApplication(rpt)
End Sub";
    }
}
