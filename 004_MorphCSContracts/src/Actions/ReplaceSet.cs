/*
 * Maps cells to their replacement text and stores that map as XML. Keys are compared with
 * CellEqualityComparer.Instance in every constructor, so cells that comparer treats as equal share
 * one entry. Read clears the set and rebuilds it from child elements that each hold a cell element
 * and a value attribute, which is the shape Save writes. Clone copies every pair into a new set
 * that uses the same comparer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// set of cells and their replace content
    /// </summary>
    public class ReplaceSet : Dictionary<Cell, string>, IXmlPersistable
    {
        /// <summary>
        /// constructor
        /// </summary>
        public ReplaceSet()
            : base(CellEqualityComparer.Instance)
        { }

        /// <summary>
        /// constructor
        /// </summary>
        public ReplaceSet(Cell cell, string value)
            : base(CellEqualityComparer.Instance)
        {
            // A new set is empty, so this first Add cannot hit a duplicate key.
            Add(cell, value);
        }

        /// <summary>
        /// constructor
        /// </summary>
        public ReplaceSet(IDictionary<Cell, string> dict)
            : base(dict, CellEqualityComparer.Instance)
        { }

        #region IXmlPersistable Members

        /// <summary>
        /// call me to initialize from xml
        /// </summary>
        public void Read(XElement data)
        {
            // The set is cleared first, so reading replaces any existing pairs instead of merging
            // with them.
            Clear();
            foreach (XElement pair in data.Elements(MorphText.CellSetCell))
            {
                // Dictionary.Add throws when a key is already present, so two cells in the XML
                // that the comparer treats as equal make the read fail; the later one does not
                // overwrite the earlier one.
                Add(CellSet.ReadCell(pair.Element(MorphText.PropCell)),XmlUtil.GetXAttributeValue(pair,MorphText.PropValue, true, false));
            }
        }

        /// <summary>
        /// call me to save to xml
        /// </summary>
        public XElement Save(string name)
        {
            XElement res=new XElement(name);
            foreach (KeyValuePair<Cell, string> pair in this)
            {
                res.Add(new XElement(MorphText.CellSetCell, XmlUtil.CreateAttribute(MorphText.PropValue, pair.Value), CellSet.SaveCell(pair.Key, MorphText.PropCell)));
            }

            return res;
        }

        /// <summary>
        /// clone this object
        /// </summary>
        /// <returns></returns>
        public ReplaceSet Clone()
        {
            // The parameterless constructor gives the copy the same comparer. The keys are added
            // as they are and are not cloned here.
            ReplaceSet res = new ReplaceSet();
            foreach (KeyValuePair<Cell, string> pair in this)
            {
                res.Add(pair.Key, pair.Value);
            }

            return res;
        }
        #endregion
    }
}
