using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.CSContracts
{
    /// <summary>
    /// Unordered set of cells (the selected values of a filter, group or clean-up action). Saved as one element
    /// holding a "Cell" child per cell, each with its Type and Value; duplicates collapse under the cell's own
    /// equality.
    /// </summary>
    public class CellSet : HashSet<Cell>, IXmlPersistable
    {
        public const string CellElementName = "Cell";

        public const string TextCellType = "Text";
        public const string NumberCellType = "Number";
        public const string BooleanCellType = "Boolean";
        public const string ErrorCellType = "Error";
        public const string NothingCellType = "Nothing";

        public CellSet()
        {
        }

        public CellSet(IEnumerable<Cell> cells)
            : base(cells)
        {
        }

        /// <summary>The set of one cell (the selection filter of a single value).</summary>
        public CellSet(Cell cell)
            : base(new[] { cell })
        {
        }

        /// <summary>
        /// Replaces the contents with the cells saved under data; a null element leaves the set empty.
        /// </summary>
        public void Read(XElement data)
        {
            Clear();
            if (data == null)
            {
                return;
            }
            foreach (XElement cellXml in data.Elements(CellElementName))
            {
                var cell = ReadCell(cellXml);
                if (cell != null)
                {
                    Add(cell);
                }
            }
        }

        public XElement Save(string name)
        {
            var xml = new XElement(name);
            foreach (Cell cell in this)
            {
                xml.Add(SaveCell(cell, CellElementName));
            }
            return xml;
        }

        /// <summary>
        /// Cells are immutable, so the copy holds the same cells in a set of its own.
        /// </summary>
        public CellSet Clone()
        {
            return new CellSet(this);
        }

        public IEnumerable<string> ToStrings()
        {
            return this.Select(cell => cell.ToString());
        }

        /// <summary>
        /// Reads a cell written by SaveCell. An unknown or missing type gives null.
        /// </summary>
        public static Cell ReadCell(XElement data)
        {
            if (data == null)
            {
                return null;
            }
            string value = XmlUtil.GetXAttributeValue(data, "Value", false);
            string type = XmlUtil.GetXAttributeValue(data, "Type", false);

            // Text and error values that XML cannot hold are stored as base64 of their UTF-8 bytes.
            if ((type == TextCellType || type == ErrorCellType) && XmlUtil.GetXAttributeValue(data, "base64", false) == "1")
            {
                value = Encoding.UTF8.GetString(Convert.FromBase64String(value));
            }

            switch (type)
            {
                case TextCellType:
                    return Cell.NewText(value);
                case NumberCellType:
                    return Cell.NewNumber(Convert.ToDecimal(value, CultureInfo.InvariantCulture));
                case BooleanCellType:
                    return Cell.NewBoolean(Convert.ToBoolean(value, CultureInfo.InvariantCulture));
                case ErrorCellType:
                    return Cell.NewError(value);
                case NothingCellType:
                    return Cell.Nothing;
                default:
                    return null;
            }
        }

        public static XElement SaveCell(Cell cell, string name)
        {
            string type;
            string value;
            switch (cell)
            {
                case Cell.Text t:
                    type = TextCellType;
                    value = t.Item;
                    break;
                case Cell.Number n:
                    type = NumberCellType;
                    value = n.Item.ToString(CultureInfo.InvariantCulture);
                    break;
                case Cell.Boolean b:
                    type = BooleanCellType;
                    value = b.Item.ToString(CultureInfo.InvariantCulture);
                    break;
                case Cell.Error e:
                    type = ErrorCellType;
                    value = e.Item;
                    break;
                default:
                    type = NothingCellType;
                    value = string.Empty;
                    break;
            }

            bool base64 = (cell.IsText || cell.IsError) && XmlUtil.HasInvalidXmlChars(value);
            if (base64)
            {
                value = Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
            }

            var xml = new XElement(name, new XAttribute("Type", type), new XAttribute("Value", value));
            if (base64)
            {
                xml.Add(new XAttribute("base64", "1"));
            }
            return xml;
        }
    }
}
