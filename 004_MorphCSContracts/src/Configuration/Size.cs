/*
 * Stores an optional width and height that can be written to and read from child elements of an
 * XML element. Each element is named NamePrefix plus a per-field suffix. Unset dimensions are not
 * written, and Read passes the current value as the default, so a missing element can leave a
 * dimension as it was.
 */
using System.Xml.Linq;
using Morph.CSContracts.Util;
namespace Morph.CSContracts.Configuration {
    public class Size {
        private string namePrefix = string.Empty;
        private int? width;
        private int? height;
        public Size() {
        }
        public Size(string namePrefix) {
            NamePrefix = namePrefix;
        }
        /// <summary>
        /// Leaves NamePrefix empty, so the element names are the bare suffixes.
        /// </summary>
        public Size(int width, int height) {
            Width = width;
            Height = height;
        }
        public Size(string namePrefix, int width, int height) : this(namePrefix) {
            Width = width;
            Height = height;
        }
        public string NamePrefix {
            get {
                return namePrefix;
            }
            set {
                namePrefix = value;
            }
        }
        public int? Width {
            get {
                return width;
            }
            set {
                width = value;
            }
        }
        public int? Height {
            get {
                return height;
            }
            set {
                height = value;
            }
        }
        private string WidthElementName() {
            return NamePrefix + dw.alr(14759374);
        }
        private string HeightElementName() {
            return NamePrefix + dw.alr(14712960);
        }
        /// <summary>
        /// True only when both dimensions are unset.
        /// </summary>
        public bool IsEmpty {
            get {
                if (Width == null) {
                    return Height == null;
                }
                return false;
            }
        }
        /// <summary>
        /// The current Width and Height are passed as defaults, so reading an element without these
        /// children can keep the previous size.
        /// </summary>
        public void Read(XElement data) {
            Width = XmlUtil.GetXElementNullableIntValue(data, WidthElementName(), Width);
            Height = XmlUtil.GetXElementNullableIntValue(data, HeightElementName(), Height);
        }
        /// <summary>
        /// Creates a new element with the given name and fills it through Save(XElement).
        /// </summary>
        public XElement Save(string name) {
            XElement xelement = new XElement(name);
            Save(xelement);
            return xelement;
        }
        /// <summary>
        /// Null dimensions add nothing, so an empty Size leaves data untouched.
        /// </summary>
        public void Save(XElement data) {
            if (Width != null) {
                data.Add(new XElement(WidthElementName(), Width));
            }
            if (Height != null) {
                data.Add(new XElement(HeightElementName(), Height));
            }
        }
        /// <summary>
        /// A shallow copy is enough because the fields are a string and nullable integers.
        /// </summary>
        public Size Clone() {
            return (Size)MemberwiseClone();
        }
    }
}
