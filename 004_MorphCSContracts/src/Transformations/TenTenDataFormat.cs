/*
 * Holds the display format of one 10-10 data column as either a single custom format string or a
 * type with optional width and decimals, and moves it to and from XML. IsCustomFormat picks the
 * active branch: Read, Save, Equals and ToString each look only at that branch's fields and ignore
 * the other. Read checks width and decimals as it loads them and throws on a bad value, so a
 * format that fails these checks is never built from XML. Clone relies on every field being a
 * bool, string or nullable int, so a memberwise copy shares nothing mutable with the source.
 */
using System;
using System.Linq;
using System.Xml.Linq;

using Morph.CSContracts.Util;


namespace Morph.CSContracts.Transformations
{
    /// <summary>
    /// Data format for a 10-10 data column.
    /// </summary>
    public partial class TenTenDataFormat
    {
        /// <summary>
        /// Chooses the branch: true means only CustomFormat matters, false means only Type, Width
        /// and Decimals matter.
        /// </summary>
        private bool _isCustomFormat;
        private string _customFormat = string.Empty;
        private string _type;
        /// <summary>
        /// Null means no width was given; Save then writes no attribute and ToString leaves the
        /// part out.
        /// </summary>
        private int? _width;
        private int? _decimals;

        /// <summary>
        /// Constructor.
        /// </summary>
        public TenTenDataFormat()
        {
        }

        /// <summary>
        /// Is Custom Format property.
        /// </summary>
        public bool IsCustomFormat
        {
            get { return _isCustomFormat; }
            set { _isCustomFormat = value; }
        }

        /// <summary>
        /// Custom Format property.
        /// </summary>
        public string CustomFormat
        {
            get { return _customFormat; }
            set { _customFormat = value; }
        }

        /// <summary>
        /// Type property.
        /// </summary>
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Width property.
        /// </summary>
        public int? Width
        {
            get { return _width; }
            set { _width = value; }
        }

        /// <summary>
        /// Decimals property.
        /// </summary>
        public int? Decimals
        {
            get { return _decimals; }
            set { _decimals = value; }
        }


        /// <summary>
        /// Read from an XML element.
        /// </summary>
        /// <param name="data">The element to read from.</param>
        public void Read(XElement data)
        {
            // The flag is read first because it decides which attributes are read next; a missing
            // attribute counts as false.
            IsCustomFormat = XmlUtil.GetXAttributeBoolValue(data, IsCustomFormatAttribName, false);
            if (IsCustomFormat)
            {
                // On this branch Type, Width and Decimals are not touched, so reading into an
                // existing instance keeps their earlier values.
                CustomFormat = XmlUtil.GetXAttributeValue(data, CustomFormatAttribName, true, false);
            }
            else
            {
                Type = XmlUtil.GetXAttributeValue(data, TypeAttribName, true, false);

                // A missing attribute gives null and skips the range check; a value that fails the
                // 1 to 100 check stops the whole read with an exception.
                Width = XmlUtil.GetXAttributeNullableIntValue(data, WidthAttribName);
                if (Width.HasValue)
                {
                    if (!Width.Value.IsBetween(1, 100, true, true))
                    {
                        throw new Exception(ContractsPhrases.MsgWidthMustBeInRange);
                    }
                }

                // Same pattern as Width, with a 0 to 9 check for decimals.
                Decimals = XmlUtil.GetXAttributeNullableIntValue(data, DecimalsAttributeName);
                if (Decimals.HasValue)
                {
                    if (!Decimals.Value.IsBetween(0, 9, true, true))
                    {
                        throw new Exception(ContractsPhrases.MsgDecimalsMustBeInRange);
                    }
                }
            }
        }

        /// <summary>
        /// Write to an XML element.
        /// </summary>
        /// <param name="name">The XML element name.</param>
        /// <returns>An element.</returns>
        public XElement Save(string name)
        {
            // The flag is always written so that Read can pick the same branch when it loads the
            // element again.
            XElement data = new XElement(name, new XAttribute(IsCustomFormatAttribName, IsCustomFormat));

            if (IsCustomFormat)
            {
                data.Add(new XAttribute(CustomFormatAttribName, CustomFormat));
            }
            else
            {
                // Type is written only when not empty, and Width and Decimals only when they have
                // a value, matching Read's nullable reads.
                XmlUtil.AddStringAttributeIfNotEmpty(data, TypeAttribName, Type);

                if (Width.HasValue)
                {
                    data.Add(new XAttribute(WidthAttribName, Width));
                }

                if (Decimals.HasValue)
                {
                    data.Add(new XAttribute(DecimalsAttributeName, Decimals));
                }
            }

            return data;
        }


        /// <summary>
        /// Equals for 10-10 column formats.
        /// </summary>
        public bool Equals(TenTenDataFormat other)
        {
            // criteria: non-null passed
            if (other == null)
            {
                return false;
            }

            // collect criterion
            bool b = this.IsCustomFormat == other.IsCustomFormat;

            // If the flags differ, the result is false. Otherwise only the active branch is
            // compared: for example, two custom formats with the same CustomFormat are equal even
            // if their Type values differ.
            if (b)
            {
                if (this.IsCustomFormat)
                {
                    b = this.CustomFormat == other.CustomFormat;
                }
                else
                {
                    b = this.Type == other.Type && this.Width == other.Width && this.Decimals == other.Decimals;
                }
            }

            return b;
        }

        /// <summary>
        /// Return a clone of this instance.
        /// </summary>
        public TenTenDataFormat Clone()
        {
            // A shallow copy is enough here, since the fields are value types and immutable
            // strings.
            return (TenTenDataFormat)MemberwiseClone();
        }

        /// <summary>
        /// Return a string description of this instance.
        /// </summary>
        /// <returns>A string.</returns>
        public override string ToString()
        {
            if (IsCustomFormat)
            {
                return CustomFormat;
            }
            else
            {
                // Starts empty and appends each part that is set, in the order type, width,
                // decimals. With nothing set, the result is an empty string.
                string s = string.Empty;

                if (!string.IsNullOrEmpty(Type))
                {
                    s += ContractsPhrases.Type + Type;
                }

                if (Width.HasValue)
                {
                    // AppendIfNotEmpty is applied to the text built so far before the width part
                    // is added.
                    s = s.AppendIfNotEmpty() + ContractsPhrases.WidthEquals + Width;
                }

                if (Decimals.HasValue)
                {
                    s = s.AppendIfNotEmpty() + ContractsPhrases.DecimalsEquals + Decimals;
                }

                return s;
            }
        }
    }
}
