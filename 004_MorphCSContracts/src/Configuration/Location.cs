/*
 * Stores an optional left and top position that can be written to and read from child elements of
 * an XML element. Each coordinate is nullable, and only set coordinates are written. Element names
 * are NamePrefix plus a suffix, so constructors without a prefix give unprefixed names.
 */
using System.Xml.Linq;
using Morph.CSContracts.Util;
namespace Morph.CSContracts.Configuration {
    public class Location {
        private string namePrefix = string.Empty;
        private int? left;
        private int? top;
        public Location() {
        }
        public Location(string namePrefix) {
            NamePrefix = namePrefix;
        }
        /// <summary>
        /// Leaves NamePrefix empty, so the element names are the bare suffixes.
        /// </summary>
        public Location(int left, int top) {
            Left = left;
            Top = top;
        }
        public Location(string namePrefix, int left, int top) : this(namePrefix) {
            Left = left;
            Top = top;
        }
        public string NamePrefix {
            get {
                return namePrefix;
            }
            set {
                namePrefix = value;
            }
        }
        public int? Left {
            get {
                return left;
            }
            set {
                left = value;
            }
        }
        public int? Top {
            get {
                return top;
            }
            set {
                top = value;
            }
        }
        /// <summary>
        /// Read and Save both build the element name here, which keeps the names they look up and
        /// write in step.
        /// </summary>
        private string LeftElementName() {
            return NamePrefix + dw.alr(14713003);
        }
        private string TopElementName() {
            return NamePrefix + dw.alr(14713014);
        }
        /// <summary>
        /// True only when both coordinates are unset; a single set coordinate makes it non-empty.
        /// </summary>
        public bool IsEmpty {
            get {
                if (Left == null) {
                    return Top == null;
                }
                return false;
            }
        }
        /// <summary>
        /// Passes the current value as the default, so a missing element can leave that coordinate
        /// as it was instead of clearing it.
        /// </summary>
        public void Read(XElement data) {
            Left = XmlUtil.GetXElementNullableIntValue(data, LeftElementName(), Left);
            Top = XmlUtil.GetXElementNullableIntValue(data, TopElementName(), Top);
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
        /// Null coordinates add nothing, so an empty instance leaves data untouched.
        /// </summary>
        public void Save(XElement data) {
            if (Left != null) {
                data.Add(new XElement(LeftElementName(), Left));
            }
            if (Top != null) {
                data.Add(new XElement(TopElementName(), Top));
            }
        }
        /// <summary>
        /// A shallow copy is enough here because the fields are a string and nullable integers.
        /// </summary>
        public Location Clone() {
            return (Location)MemberwiseClone();
        }
    }
}
