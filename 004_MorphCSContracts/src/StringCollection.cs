using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts
{
    /// <summary>
    /// A list of strings (column names, values, tags) that notifies its changes. Duplicates are kept. It is saved
    /// as one element holding one child element per string, named ElementName ("Item" unless set).
    /// </summary>
    public class StringCollection : ObservableCollection<string>, IXmlPersistable
    {
        public const string DefaultElementName = "Item";

        private string elementName = DefaultElementName;

        public StringCollection()
        {
        }

        public StringCollection(params string[] items)
        {
            AddRange(items);
        }

        public StringCollection(IEnumerable<string> items)
        {
            AddRange(items);
        }

        /// <summary>
        /// The name of each string's element when saved and read.
        /// </summary>
        public string ElementName
        {
            get { return elementName; }
            set { elementName = string.IsNullOrEmpty(value) ? DefaultElementName : value; }
        }

        public void AddRange(IEnumerable<string> items)
        {
            if (items == null)
            {
                return;
            }

            foreach (string item in items.ToList())
            {
                Add(item);
            }
        }

        /// <summary>
        /// Adds the string unless it is already in the list; returns whether it was added.
        /// </summary>
        public bool AddIfNotExists(string item)
        {
            if (Contains(item))
            {
                return false;
            }

            Add(item);
            return true;
        }

        public IEnumerable<string> ToStrings()
        {
            return this.ToList();
        }

        /// <summary>
        /// The strings as column names, each in square brackets.
        /// </summary>
        public IEnumerable<string> ToColumnNames()
        {
            return this.Select(name => "[" + name + "]");
        }

        #region IXmlPersistable

        public void Read(XElement data)
        {
            Clear();

            if (data == null)
            {
                return;
            }

            foreach (XElement element in data.Elements(ElementName))
            {
                Add(element.Value);
            }
        }

        public XElement Save(string name)
        {
            XElement result = new XElement(name);

            foreach (string item in this)
            {
                result.Add(new XElement(ElementName, item ?? string.Empty));
            }

            return result;
        }

        #endregion

        /// <summary>
        /// The cells as the strings a list editor shows, one per cell (its content; Nothing gives an empty string).
        /// </summary>
        public static StringCollection FromCellSet(CellSet cells)
        {
            return new StringCollection(cells?.ToStrings());
        }

        /// <summary>
        /// The typed-in strings as a cell set (the values of a manual "in" list). For a text column each string is
        /// kept as text; otherwise each is read as Cell.New reads a typed-in value ("12.5" a Number, "" Nothing,
        /// anything else Text), so number columns get number literals.
        /// </summary>
        public CellSet ToCellSet(bool asText)
        {
            return new CellSet(this.Select(item => asText ? Morph.FSContracts.Cell.ToText(item) : Morph.FSContracts.Cell.New(item)));
        }

        /// <summary>
        /// A copy of the strings with the same element name; handlers of this collection are not carried over.
        /// </summary>
        public StringCollection Clone()
        {
            return new StringCollection(this) { ElementName = ElementName };
        }
    }
}
