using System;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Encapsulates asset parameters - run-time parameters that are assigned in an action context, to be applied on the Catalog database server when executing a Catalog custom action
    /// </summary>
    public class AssetParameter : IXmlPersistable
    {
        /// <summary>
        /// With no initializer this starts at the enum's default value, not necessarily Explicit,
        /// which is the Read fallback.
        /// </summary>
        private AssetParameterType _type;
        private string _name = string.Empty;
        private string _label = string.Empty;
        private string _note = string.Empty;
        private string _value = string.Empty;

        /// <summary>
        /// Default constructor
        /// </summary>
        public AssetParameter()
        {
        }

        /// <summary>
        /// Parameter name (as it is stored in the database)
        /// </summary>
        public string Name { get => _name; set => _name = value; }

        /// <summary>
        /// User-friendly display name for the asset parameter (if specified, takes precedence over the technical name for display purposes)
        /// </summary>
        public string Label { get => _label; set => _label = value; }

        /// <summary>
        /// User-friendly, free-form note for the parameter (for display/documentation purposes only)
        /// </summary>
        public string Note { get => _note; set => _note = value; }

        /// <summary>
        /// Parameter type (explicit, parameter value or first value from a column inside the action)
        /// </summary>
        public AssetParameterType Type { get => _type; set => _type = value; }

        /// <summary>
        /// Run-time/design-time value assigned to the asset
        /// </summary>
        public string Value { get => _value; set => _value = value; }

        /// <summary>
        /// Properties validation
        /// </summary>
        public void ValidateProperties(ErrorCollection res, ParameterCollection parameters, MetaDataset metaDataset = null)
        {
            // Without a name nothing else is checked, so at most one error is reported for a
            // nameless parameter.
            if (!ValidationUtil.ValidateRequiredStringProperty(res, Name, "asset parameter name"))
            {
                return;
            }

            if (Type == AssetParameterType.Parameter)
            {
                // For Parameter type, Value holds a workflow parameter name that must exist in
                // parameters.
                ValidationUtil.ValidateRequiredParameterProperty(res, Value, "market backup value", parameters);
            }
            else if (Type == AssetParameterType.FirstValue)
            {
                // For FirstValue, Value holds a column name; an empty one stops here.
                if (!ValidationUtil.ValidateRequiredStringProperty(res, Value, "first value from column"))
                {
                    return;
                }

                // Column existence is only checked once the input metadata is calculated;
                // otherwise the name is accepted as is.
                if (MetaDataset.IsCalculated(metaDataset))
                {
                    ValidationUtil.ValidateColumnExistence(res, metaDataset.Dataset, Value);
                }
            }
        }

        /// <summary>
        /// XML reading
        /// </summary>
        /// <param name="data">XML node containing asset parameter info</param>
        public virtual void Read(XElement data)
        {
            Name = XmlUtil.GetXAttributeValue(data, "name", true);
            Label = XmlUtil.GetXAttributeValue(data, "label", true);
            Note = XmlUtil.GetXAttributeValue(data, "note", true);
            // A missing type reads as Explicit, meaning Value is used literally.
            Type = XmlUtil.GetXAttributeEnumValue(data, "type", AssetParameterType.Explicit);
            Value = XmlUtil.GetXAttributeValue(data, "value", true);
        }

        /// <summary>
        /// XML writing
        /// </summary>
        /// <param name="name">The name for the main, storing XML tag for this information</param>
        public virtual XElement Save(string name)
        {
            // Name, type and value are always written, even when empty, because Read treats them
            // as optional; label and note are dropped when empty.
            var res = new XElement(name, XmlUtil.CreateAttribute("name", Name), XmlUtil.CreateAttribute("type", Type), XmlUtil.CreateAttribute("value", Value));
            XmlUtil.AddStringAttributeIfNotEmpty(res, "label", Label);
            XmlUtil.AddStringAttributeIfNotEmpty(res, "note", Note);
            return res;
        }

        /// <summary>
        /// User-friendly display name, for both designer and documentation purposes
        /// </summary>
        public string DisplayName => !string.IsNullOrWhiteSpace(Label) ? Label : Name;

        /// <summary>
        /// User-friendly display value, for both designer and documentation purposes
        /// </summary>
        public string DisplayValue => Type == AssetParameterType.Explicit ? Value
                : Type == AssetParameterType.Parameter ? (string.IsNullOrEmpty(Value) ? string.Empty : ContractsUtil.ParameterName(Value))
                : Type == AssetParameterType.FirstValue ? (string.IsNullOrEmpty(Value) ? string.Empty : ContractsUtil.ColumnName(Value))
                : string.Empty;

        /// <summary>
        /// Produces a shallow copy of this asset parameter
        /// </summary>
        public AssetParameter Clone() => (AssetParameter)MemberwiseClone();

        /// <summary>
        /// Provides a meaningful debug string for this object
        /// </summary>
        public override string ToString() => Name + "='" + Value;

        /// <summary>
        /// Generates the textual value representation of this asset parameter, for the selected parameters
        /// </summary>
        /// <param name="parameters">Runtime parameters to use for correct type conversion where needed - this needs to be the same parameters as on the Catalog server</param>
        /// <returns>String representation of the asset parameter value</returns>
        public string GetTextValue(ParameterCollection parameters, MetaDataset metaDataset = null)
        {
            string strValue = null;

            if (Type == AssetParameterType.Parameter)
            {
                // An unknown parameter name throws rather than returning null.
                var p = parameters.FindByName(Value) ?? throw new Exception("Asset action parameter reference '" + Value);
                // Evaluated text takes precedence over other evaluated values; a parameter that is
                // neither leaves the result null.
                if (p.IsEvaluatedText)
                {
                    strValue = p.EvaluatedTextValue;
                }
                else if (p.IsEvaluated)
                {
                    strValue = p.EvaluatedValueToString();
                }
            }
            else if (Type == AssetParameterType.FirstValue)
            {
                var cell = MetaDataset.GetFirstValue(metaDataset, Value);
                // An empty first cell gives empty text instead of null.
                strValue = cell.IsNothing ? string.Empty : cell.ToString();
            }
            else
            {
                strValue = Value;
            }

            return strValue;
        }
    }
}
