/*
 * Stores an optional position and size as four nullable integers that can be written to and read
 * from child elements of an XML element. Element names join NamePrefix with a per-field suffix,
 * and constructors without a prefix leave it empty, giving unprefixed names. The left and top
 * suffixes use the same dw.alr arguments as Location, and width and height the same as Size. Save
 * writes only the fields that are set. Read fills each field from its element, passing the current
 * value as the default, so missing elements can leave fields as they were.
 */
using System.Xml.Linq;
using Morph.CSContracts.Util;
namespace Morph.CSContracts.Configuration {
    public class LocationAndSize {
        private string namePrefix = string.Empty;
        private int? left;
        private int? top;
        private int? width;
        private int? height;
        public LocationAndSize() {
        }
        /// <summary>
        /// Sets only the size; position stays unset and NamePrefix stays empty.
        /// </summary>
        public LocationAndSize(int width, int height) {
            Width = width;
            Height = height;
        }
        public LocationAndSize(int left, int top, int width, int height) {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }
        /// <summary>
        /// Sets prefix and size but leaves position unset, so Save writes only the width and height
        /// elements.
        /// </summary>
        public LocationAndSize(string namePrefix, int width, int height) {
            NamePrefix = namePrefix;
            Width = width;
            Height = height;
        }
        public LocationAndSize(string namePrefix, int left, int top, int width, int height) {
            NamePrefix = namePrefix;
            Left = left;
            Top = top;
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
        private string LeftElementName() {
            return NamePrefix + dw.alr(14713003);
        }
        private string TopElementName() {
            return NamePrefix + dw.alr(14713014);
        }
        private string WidthElementName() {
            return NamePrefix + dw.alr(14759374);
        }
        private string HeightElementName() {
            return NamePrefix + dw.alr(14712960);
        }
        /// <summary>
        /// True only when all four fields are unset; any one set field makes it non-empty.
        /// </summary>
        public bool IsEmpty {
            get {
                if (Left == null && Top == null && Width == null) {
                    return Height == null;
                }
                return false;
            }
        }
        /// <summary>
        /// Each field passes its current value as the default, so a missing element can leave that
        /// field as it was.
        /// </summary>
        public void Read(XElement data) {
            Left = XmlUtil.GetXElementNullableIntValue(data, LeftElementName(), Left);
            Top = XmlUtil.GetXElementNullableIntValue(data, TopElementName(), Top);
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
        /// Writes in the order left, top, width, height, skipping null fields, so an empty instance
        /// adds nothing to data.
        /// </summary>
        public void Save(XElement data) {
            if (Left != null) {
                data.Add(new XElement(LeftElementName(), Left));
            }
            if (Top != null) {
                data.Add(new XElement(TopElementName(), Top));
            }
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
        public LocationAndSize Clone() {
            return (LocationAndSize)MemberwiseClone();
        }
    }
}
