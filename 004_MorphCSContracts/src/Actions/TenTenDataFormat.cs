/*
 * Holds the display format of one TenTenData column. It is either a free custom format string or a
 * structured combination of type, width and decimals, and IsCustomFormat chooses which half is in
 * effect. Read, Save, Equals and ToString each use only the active half. Read throws when a width
 * or decimal count is out of its range.
 */
using System;
using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    public class TenTenDataFormat
    {
        #region Private Fields

        /// <summary>
        /// When true, only CustomFormat is saved, compared and shown; when false, Type, Width and
        /// Decimals are.
        /// </summary>
        private bool _isCustomFormat;
        private string _customFormat = string.Empty;
        private string _type;
        /// <summary>
        /// Null means unset, and unset width and decimals are left out of the XML and of ToString.
        /// </summary>
        private int? _width;
        private int? _decimals;

        #endregion
        #region Constructors

        public TenTenDataFormat()
        {
        }

        #endregion
        #region Public Properties
        
        public bool IsCustomFormat
        {
            get { return _isCustomFormat; }
            set { _isCustomFormat = value; }
        }

        public string CustomFormat
        {
            get { return _customFormat; }
            set { _customFormat = value; }
        }
        
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public int? Width
        {
            get { return _width; }
            set { _width = value; }
        }

        public int? Decimals
        {
            get { return _decimals; }
            set { _decimals = value; }
        }
        
        #endregion
        #region Xml Persistance
        
        public void Read(XElement data)
        {
            // The custom flag defaults to false when missing. Only the fields of the chosen half
            // are assigned, so the other half keeps whatever values this instance already held.
            IsCustomFormat = XmlUtil.GetXAttributeBoolValue(data, "custom", false);
            if (IsCustomFormat)
            {
                CustomFormat = XmlUtil.GetXAttributeValue(data, "format", true, false);
            }
            else
            {
                Type = XmlUtil.GetXAttributeValue(data, "type", true, false);
                Width = XmlUtil.GetXAttributeNullableIntValue(data, "width");
                // Width must pass NumberUtil.IsBetween with bounds 1 and 100, and decimals with
                // bounds 0 and 9. A set value outside these bounds throws, while a missing
                // attribute stays null and is accepted.
                if (Width.HasValue && !NumberUtil.IsBetween(Width.Value, 1, 100))
                {
                    throw new Exception("The width format attribute must be between 1 and 100.");
                }
                Decimals = XmlUtil.GetXAttributeNullableIntValue(data, "decimals");
                if (Decimals.HasValue && !NumberUtil.IsBetween(Decimals.Value, 0, 9))
                {
                    throw new Exception("The decimals format attribute must be between 0 and 9.");
                }
            }
        }

        public XElement Save(string name)
        {
            var res = new XElement(name,
                new XAttribute("custom", IsCustomFormat));
            if (IsCustomFormat)
            {
                res.Add(new XAttribute("format", CustomFormat));
            }
            else
            {
                // Type is written only when non-empty, and width and decimals only when set, so
                // reading the element back leaves each omitted one unset.
                res.AddStringAttributeIfNotEmpty("type", Type);
                if (Width.HasValue)
                {
                    res.Add(new XAttribute("width", Width));
                }
                if (Decimals.HasValue)
                {
                    res.Add(new XAttribute("decimals", Decimals));
                }
            }
            return res;
        }
                
        #endregion
        #region Public Methods
        
        public bool Equals(TenTenDataFormat other)
        {
            if (other == null)
            {
                return false;
            }
            // The flags must match first. Custom formats then compare only the string, and
            // structured ones compare type, width and decimals, so leftover values in the inactive
            // half never affect equality.
            return (IsCustomFormat == other.IsCustomFormat)
                && (IsCustomFormat
                        ? CustomFormat == other.CustomFormat
                        : ((Type == other.Type) && (Width == other.Width) && (Decimals == other.Decimals))
                );
        }

        public TenTenDataFormat Clone()
        {
            // A shallow copy is enough because every field is a bool, a nullable int or an
            // immutable string.
            return (TenTenDataFormat)MemberwiseClone();
        }

        public override string ToString()
        {
            if (IsCustomFormat)
            {
                return CustomFormat;
            }
            // Example: Type ISO with Width 10 and no decimals gives "type ISO", then the separator
            // added by StringUtil.AppendIfNotEmpty, then "width 10". With nothing set, the result
            // is empty.
            var res = string.Empty;
            if (!string.IsNullOrEmpty(Type))
            {
                res += "type " + Type;
            }
            if (Width.HasValue)
            {
                res = StringUtil.AppendIfNotEmpty(res, ", ") + "width " + Width;
            }
            if (Decimals.HasValue)
            {
                res = StringUtil.AppendIfNotEmpty(res, ", ") + "decimals " + Decimals;
            }
            return res;
        }

        #endregion
    }

}
