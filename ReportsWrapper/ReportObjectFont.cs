/*
 * Stores a font's size, style flags, charset, name and weight so they can be read back through
 * IARFont. SetFont writes all eight values at once, and each getter returns one of them unchanged.
 * No value is checked or converted on the way in.
 */
namespace ReportsWrapper
{
    using System.Drawing;
    using System.Runtime.InteropServices;

    [ClassInterface(ClassInterfaceType.None), ProgId("ActiveReportsWrapper.ReportObjFont")]
    public class ReportObjectFont : IARFont
    {
        private float m_size;
        private bool m_bold;
        private short m_charset;
        private bool m_italic;
        private string m_name;
        private bool m_strikeout;
        private bool m_underline;
        private short m_weight;

        /// <summary>
        /// Before SetFont is called, Bold and the other flag getters return false, Size, Charset
        /// and Weight return 0, and Name returns null.
        /// </summary>
        public bool Bold()
        {
            return this.m_bold;
        }

        public short Charset()
        {
            return this.m_charset;
        }

        public bool Italic()
        {
            return this.m_italic;
        }

        public string Name()
        {
            return this.m_name;
        }

        /// <summary>
        /// strikeout is returned by Strikethrough; weight is returned by Weight.
        /// </summary>
        public void SetFont(float size, bool bold, short charset, bool italic, string name, bool strikeout, bool underline, short weight)
        {
            this.m_size = size;
            this.m_bold = bold;
            this.m_charset = charset;
            this.m_italic = italic;
            this.m_name = name;
            this.m_strikeout = strikeout;
            this.m_underline = underline;
            this.m_weight = weight;
        }

        public float Size()
        {
            return this.m_size;
        }

        public bool Strikethrough()
        {
            return this.m_strikeout;
        }

        public bool Underline()
        {
            return this.m_underline;
        }

        /// <summary>
        /// Returns the weight that SetFont received.
        /// </summary>
        public short Weight()
        {
            return this.m_weight;
        }
    }
}
