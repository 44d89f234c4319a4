/*
 * Defines the kinds a command parameter value can take, and a small holder that pairs one such
 * kind with a string. Clone gives a separate copy through a shallow member copy.
 */
using System;
using System.ServiceModel;
using System.ComponentModel;

namespace Morph.CSContracts.Catalog
{
    public enum CatalogItemCommandParameterValueType {

        [Description("Column")]
        Column,

        [Description("Text")]
        Text,

        [Description("Parameter")]
        Parameter

    }
}

namespace Morph.CSContracts.Catalog.Commands
{
    public class CatalogItemCommandParameterValue
    {
        public CatalogItemCommandParameterValue()
        {}

        public CatalogItemCommandParameterValue(CatalogItemCommandParameterValueType type)
        {
            Type = type;
        }

        private CatalogItemCommandParameterValueType _type;

        /// <summary>
        /// Starts as an empty string rather than null, though the setter accepts any value, null
        /// included.
        /// </summary>
        private string _value = string.Empty;

        public CatalogItemCommandParameterValueType Type
        {
            get { return _type; }
            set
            {
                _type = value;

            }
        }
        
        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;

            }
        }

        /// <summary>
        /// MemberwiseClone copies the enum and the string reference; strings cannot change in
        /// place, so the copy behaves independently of the source.
        /// </summary>
        public CatalogItemCommandParameterValue Clone()
        {
            return (CatalogItemCommandParameterValue)this.MemberwiseClone();
        }
    }


}
