/*
 * Holds an optional text encoding choice: a flag saying whether a charset is used, plus the
 * TextEncoding itself. The two are read, saved, compared, copied and documented together. The flag
 * decides whether the encoding is written to XML and which sentence the documentation gets.
 */
using System.Xml.Linq;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    public class CharsetDefinition
    {
        private bool _UseCharset;
        private TextEncoding _Charset = new TextEncoding();

        public CharsetDefinition() {}

        public bool UseCharset
        {
            get => _UseCharset;
            set => _UseCharset = value;
        }

        public TextEncoding Charset
        {
            get => _Charset;
            set => _Charset = value;
        }

        /// <summary>
        /// A null element leaves both values untouched; when the flag is false, the charset child
        /// is not read and Charset keeps its current value.
        /// </summary>
        public void Read(XElement data)
        {
            if( data != null)
            {
                this.UseCharset = XmlUtil.GetXAttributeBoolValue( data, dw.alr(14770484), false );
                if( this.UseCharset )
                {
                    this.Charset.Read( data.Element( dw.alr(14770437) ) );
                }
            }
        }

        /// <summary>
        /// The charset child is written only when UseCharset is true, which matches the condition
        /// under which Read looks for it.
        /// </summary>
        public XElement Save(string name)
        {
            var res = new XElement(name);
            res.Add(
                XmlUtil.CreateAttribute( dw.alr(14770484), this.UseCharset ) );
            if( this.UseCharset )
            {
                res.Add( this.Charset.Save( dw.alr(14770437) ) );
            }
            return res;
        }

        /// <summary>
        /// Charset is compared even when UseCharset is false, so two disabled definitions that hold
        /// different encodings are not equal.
        /// </summary>
        public bool Equals( CharsetDefinition other )
        {
            if( other == null )
            {
                return false;
            }
            return this.UseCharset == other.UseCharset
                && this.Charset.Equals( other.Charset );
        }
        /// <summary>
        /// The encoding is passed through TextEncoding.Clone rather than assigned directly.
        /// </summary>
        public CharsetDefinition Clone()
        {
            return new CharsetDefinition
                {
                    UseCharset = this.UseCharset,
                    Charset = this.Charset.Clone()
                };
        }

        public void GenerateDocumentation(Step step)
        {
            if (this.UseCharset == false)
            {
                step.AddParagraph(dw.alr(14770451));
            }
            else
            {
                step.AddParagraph(this.Charset.GenerateDocumentation(dw.alr(14770543)) + dw.alr(14763319));
            }
        }

        /// <summary>
        /// An empty paragraph gets string.Empty as its prefix; otherwise the text from the dw.alr
        /// call is put in front of the added sentence.
        /// </summary>
        public void GenerateDocumentation(Paragraph p)
        {
            string start = p.IsEmpty
                               ? string.Empty
                               : dw.alr(14774246);
            if (this.UseCharset == false)
            {
                p.AddText(start + dw.alr(14770451), null);
            }
            else
            {
                p.AddText(this.Charset.GenerateDocumentation(start + dw.alr(14770543)) + dw.alr(14763319), null);
            }
        }
    }
}
