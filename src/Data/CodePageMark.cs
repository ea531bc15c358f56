/*
 * A language driver id (byte 29 of a table header) with its code page and display name.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace RendaTro.Excel.DbfMate.Data
{
    /// <summary>
    /// Code page mark of a table.
    /// </summary>
    [Serializable]
    public class CodePageMark
    {
        [XmlAttribute]
        public byte Id { get; set; }
        [XmlAttribute]
        public int CodePage { get; set; }
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// True when .NET cannot encode this code page here.
        /// </summary>
        [XmlIgnore]
        public bool IsInvalid
        {
            get
            {
                try
                {
                    return Encoding.GetEncoding(CodePage) == null;
                }
                catch (Exception)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// The encoding that reads and writes the table's text.
        /// </summary>
        [XmlIgnore]
        public Encoding Encoding
        {
            get { return Encoding.GetEncoding(CodePage); }
        }

        public CodePageMark() { }

        public CodePageMark(byte id, int codePage, string name)
        {
            Id = id;
            CodePage = codePage;
            Name = name;
        }

        public CodePageMark(CodePageMark mark) : this(mark.Id, mark.CodePage, mark.Name) { }

        /// <summary>
        /// The known mark for a header byte; an unknown byte reads as Windows ANSI.
        /// </summary>
        public CodePageMark(byte id)
            : this(DataCommon.CodePageMarks.FirstOrDefault(m => m.Id == id) ?? new CodePageMark(id, 1252, "Windows ANSI"))
        {
        }

        public override string ToString()
        {
            return string.Format("{0} {1}", CodePage, Name);
        }
    }
}
