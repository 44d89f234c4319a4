/*
 * A title report element whose text is a TypifiedExpression instead of a plain string, with font
 * size, color and alignment. It is read from and saved to XML on top of the base ReportObject
 * element.
 */
using System.Xml.Linq;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.CSContracts.PdfReporting
{
    public class ReportTitle : ReportObject
    {
        public const int MaxLength = 4000;

        private TextAlignmentModel _textAlignment;
        /// <summary>
        /// Starts as a constant expression holding the resource title text, with its length limited
        /// to MaxLength through TextMaxLength.
        /// </summary>
        private TypifiedExpression _text = new TypifiedExpression(Resources.ReportTitle, TypifiedExpressionType.Constant)
        {
            TextMaxLength = ReportTitle.MaxLength
        };
        private FontSize _fontSize = Morph.CSContracts.FontSize.Large;
        private ColorStruct _textColor = Colors.KnownColors.Black;

        public ReportTitle()
        {
            // New titles are 120 by 70, larger than the 100 by 35 of a new ReportText.
            this.Width = 120;
            this.Height = 70;
        }

        public TypifiedExpression Text
        {
            get => this._text;
            set => this._text = value;
        }

        public FontSize FontSize
        {
            get => this._fontSize;
            set => this._fontSize = value;
        }

        public ColorStruct Color
        {
            get => this._textColor;
            set => this._textColor = value;
        }

        public TextAlignmentModel Alignment
        {
            get => this._textAlignment;
            set => this._textAlignment = value;
        }

        public override string DisplayName
        {
            get => Resources.ReportTitle;
        }

        public override void Read(XElement data)
        {
            base.Read(data);

            // The text lives in a child element that the existing expression reads itself, while
            // the other settings are attributes. A missing fontSize reads as Small, although new
            // titles start as Large.
            this.Text.Read(data.Element("text"));
            this.FontSize = XmlUtil.GetXAttributeEnumValue(data, "fontSize", Morph.CSContracts.FontSize.Small);
            this.Color = ColorStruct.Deserialize(XmlUtil.GetXAttributeValue(data, "color"));
            this.Alignment = XmlUtil.GetXAttributeEnumValue(data, "alignment", TextAlignmentModel.Left);
        }

        public override XElement Save(string name)
        {
            // Adds the text child element and the attributes to the base element, in the shape
            // Read takes back.
            XElement a = base.Save(name);

            a.Add(new object[]
            {
                this.Text.Save("text"),
                XmlUtil.CreateAttribute("fontSize", this.FontSize),
                XmlUtil.CreateAttribute("color", this.Color.Serialize()),
                XmlUtil.CreateAttribute("alignment", this.Alignment)
            });

            return a;
        }
    }
}
