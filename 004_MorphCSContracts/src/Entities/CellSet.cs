/*
 * Holds a set of cell values and persists it to XML. Read clears the set and refills it from child
 * elements through ReadCell, and Save writes each cell through SaveCell under one named element.
 * Text and error values that XmlUtil reports as holding invalid XML characters are stored as
 * base64 of their UTF-8 bytes, together with a base64 flag. ReadCell decodes them back, so such
 * values survive a round trip. Clone copies every cell through its Clone member.
 */
using System;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using Morph.FSContracts;

namespace Morph.CSContracts.Entities
{
    public class CellSet : HashSet<Cell>, IXmlPersistable
    {    public CellSet()
            : base() { }

         public CellSet(IEnumerable<Cell> collection)
             : base(collection) { }

         /// <summary>
         /// Items are added by index, and entries that are equal under the set's comparer collapse
         /// into one.
         /// </summary>
         public CellSet(IList<Cell> list)
         {    for (int i = 0; i <= list.Count - 1; i++)
                 Add(list[i]);
         }

         public void Read(XElement data)
         {
             // Clearing first makes Read replace the contents rather than merge new cells into old
             // ones.
             Clear();

             foreach (XElement cellXml in data.Elements(string.Empty))
                 this.Add(ReadCell(cellXml));
         }

         public void ReadReferences(XElement data, Project proj)
         { }

         public XElement Save(string name)
         {
             XElement xml = new XElement(name);

             foreach (Cell cell in this)
                 xml.Add(SaveCell(cell, string.Empty));

             return xml;
         }

        #region cell persistence methods

         public Cell ReadCell(XElement data)
         {
             Cell c = null;

             string value = XmlUtil.GetXAttributeValue(data, "Value", false);
             string type = XmlUtil.GetXAttributeValue(data, "Type", false);

             // Decoding happens before the switch so the cell is built from the original text;
             // only Text or Error entries marked base64 are decoded.
             if (Util.IsOneOf(type, "Text", "Error") && XmlUtil.GetXAttributeBoolValue(data, "base64", false))
             {   byte[] bytes = Convert.FromBase64String(value);
                 value = Encoding.UTF8.GetString(bytes);
             }

             switch (type)
             {
                 case Cell.TEXT_CELL_TYPE: c = Cell.NewText(value);
                                           break;

                 // Invariant culture makes the stored number independent of the machine's locale,
                 // so "1.5" reads as 1.5 everywhere.
                 case Cell.NUM_CELL_TYPE: c = Cell.NewNumber(Convert.ToDecimal(value, CultureInfo.InvariantCulture));
                                          break;

                 case Cell.BOOL_CELL_TYPE: c = Cell.NewBoolean(Convert.ToBoolean(value, CultureInfo.InvariantCulture));
                                           break;

                 case Cell.ERROR_CELL_TYPE: c = Cell.NewError(value);
                                           break;

                 // A type that matches no case leaves c null, and null is returned.
                 case Cell.NOTHING_CELL_TYPE: c = Cell.Nothing;
                                              break;
             }

             return c;
         }

        public XElement SaveCell(Cell cell, string name)
         {
             string type = string.Empty;
             if (cell.IsText)
                 type = Cell.TEXT_CELL_TYPE;
             else if (cell.IsNumber)
                 type = Cell.NUM_CELL_TYPE;
             else if (cell.IsBoolean)
                 type = Cell.BOOL_CELL_TYPE;
             else if (cell.IsError)
                 type = Cell.ERROR_CELL_TYPE;
             else if (cell.IsNothing)
                 type = Cell.NOTHING_CELL_TYPE;

             string value = string.Empty;
             // Error cells store their Item text, while every other cell stores its ToString form.
             if (cell.IsError)
                 value = (cell as Cell.Error).Item;
             else
                 value = cell.ToString();

             bool base64 = false;

             if (cell.IsText || cell.IsError)
             {
                 // The check runs on the final value, so SaveCell and ReadCell agree on which
                 // entries are encoded.
                 base64 = XmlUtil.HasInvalidXmlChars(value);

                 if (base64)
                    value = Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
             }

             XElement xml = new XElement(name, new XAttribute("Type", type),
                                               new XAttribute("Value", value));

             if (base64)
                 xml.Add(new XAttribute("base64", "1"));

             return xml;
         }

        #endregion  //  cell persistence methods

        #region clone methods

         public CellSet Clone()
         {
             CellSet clone = new CellSet();

             foreach (Cell cell in this)
                 clone.Add(cell.Clone);

             return clone;
         }

        #endregion  //  clone methods
     }
}
