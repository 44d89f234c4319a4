/*
 * A free-text report element with font size, color and alignment, saved as XML attributes on top
 * of the base ReportObject element. Text is passed through a MaxLength limit on every assignment,
 * and all instances share one list of standard colors.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.CSContracts.PdfReporting
{
    public class ReportText : ReportObject
    {
        /// <summary>
        /// Applied in the Text setter, so the constructor default and text read from XML both go
        /// through StringUtil.Left with this limit.
        /// </summary>
        public const int MaxLength = 4000;

        private string _text = string.Empty;
        private FontSize _fontSize = Morph.CSContracts.FontSize.Medium; // Defaults to medium.
        private ColorStruct _textColor = Colors.KnownColors.Black; // Defaults to black.
        private TextAlignmentModel _textAlignment;
        /// <summary>
        /// Static and filled once in the static constructor; every instance and caller gets the
        /// same list object through StandardColors.
        /// </summary>
        private static List<ColorStruct> _standardColors;

        static ReportText()
        {
            StandardColors = new List<ColorStruct>
            {
                Colors.KnownColors.Black,
                new ColorStruct(255, 150, 150, 150), // gray
                new ColorStruct(255, 0, 100, 200), // dark blue
                new ColorStruct(255, 200, 50, 50) // red
            };
        }
        /// <summary>
        /// A new element starts with the resource placeholder text and a size of 100 by 35.
        /// </summary>
        public ReportText()
        {
            this.Text = Resources.StandardTextWrite;
            this.Width = 100;
            this.Height = 35;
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
            get => "Text";
        }

        public string Text
        {
            get => this._text;
            set => this._text = StringUtil.Left(value, MaxLength);
        }

        /// <summary>
        /// Base attributes are read first. A missing fontSize reads as Small, not the Medium field
        /// default, and a missing alignment reads as Left.
        /// </summary>
        public override void Read(XElement data)
        {
            base.Read(data);

            this.Text = XmlUtil.GetXAttributeValue(data, "text");
            this.FontSize = XmlUtil.GetXAttributeEnumValue(data, "fontSize", Morph.CSContracts.FontSize.Small);
            this.Color = ColorStruct.Deserialize(XmlUtil.GetXAttributeValue(data, "color"));
            this.Alignment = XmlUtil.GetXAttributeEnumValue(data, "alignment", TextAlignmentModel.Left);
        }

        /// <summary>
        /// Extends the element made by base.Save, so the base and text attributes share one
        /// element, as Read expects.
        /// </summary>
        public override XElement Save(string name)
        {
            XElement a = base.Save(name);

            a.Add(new[]
            {
                XmlUtil.CreateAttribute("text", this.Text),
                XmlUtil.CreateAttribute("fontSize", this.FontSize),
                XmlUtil.CreateAttribute("color", this.Color.Serialize()),
                XmlUtil.CreateAttribute("alignment", this.Alignment)
            });

            return a;
        }

        public static List<ColorStruct> StandardColors
        {
            get => _standardColors;
            private set => _standardColors = value;
        }
    }
}
