/*
 * Represents a named value of one of three kinds selected by Type: literal text (Name plus Value),
 * a reference to a module parameter, or the first value of a dataset column. Each kind keeps its
 * data in its own field, and Read, Save, HasValue, Equals, ToString and the Get methods all branch
 * on Type to use only that field. In XML, whichever field is active is stored under the same
 * Value_ attribute, so Type must be read first to know where that attribute goes. GetTextValue
 * resolves the value at run time against a ParameterCollection and a MetaDataset and throws on
 * missing names, while SafeGetTextValue turns every failure into null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using static Morph.CSContracts.ContractsLibrary;

namespace Morph.CSContracts
{ 
    public class TypifiedNamedValue : IXmlPersistable, IEquatable<TypifiedNamedValue>
    {
        private TypifiedNamedValueType fType;

        private string fName = string.Empty;

        private string fValue = string.Empty;

        private string fParameterName = string.Empty;

        private string fColumnName = string.Empty;

        public TypifiedNamedValue() { }

        public TypifiedNamedValue(TypifiedNamedValueType type)
        {
            Type = type;
        }

        public TypifiedNamedValueType Type
        {
            get { return fType; }
            set { fType = value; }
        }

        public string Name
        {
            get { return fName; }
            set { fName = value; }
        }

        public string Value
        {
            get { return fValue; }
            set { fValue = value; }
        }

        public string ParameterName
        {
            get { return fParameterName; }
            set { fParameterName = value; }
        }

        public string ColumnName
        {
            get { return fColumnName; }
            set { fColumnName = value; }
        }

        /// <summary>
        /// Appends without checking for duplicates, so repeated column names pile up in the
        /// caller's list.
        /// </summary>
        public void CollectColumnNames(List<string> names) {
            if (Type == TypifiedNamedValueType.FirstValue) {
                names.Add(ColumnName);
            }
        }

        public void CollectParameterNames(List<string> names) {
            if (Type == TypifiedNamedValueType.Parameter)
            {
                names.Add(ParameterName);
            }
        }

        /// <summary>
        /// Returns false when the required field for the current Type is empty or, for Parameter,
        /// fails ValidateRequiredParameterProperty. Any errors are added to res.
        /// </summary>
        public bool ValidateProperties(ErrorCollection res, string fieldName, ParameterCollection parameters, MetaDataset  metaDataset = null)
        {
            if (Type == TypifiedNamedValueType.Text)
            {
                return ValidationUtil.ValidateRequiredStringProperty(res, Value, fieldName);
            }
            else if (Type == TypifiedNamedValueType.Parameter)
            {
                return ValidationUtil.ValidateRequiredParameterProperty(res, ParameterName, fieldName, parameters);
            }
            if (Type == TypifiedNamedValueType.FirstValue)
            {
                if(!ValidationUtil.ValidateRequiredStringProperty(res, ColumnName, fieldName))
                {
                    return false;
                }

                // Column existence is checked only for a calculated dataset. That check adds to
                // res but does not change the true result returned below.
                if (MetaDataset.IsCalculated(metaDataset))
                {
                    ValidationUtil.ValidateColumnExistence(res, metaDataset.Dataset, ColumnName);
                }
            }
            return true;
        }

        public void Read(XElement data)
        {
            // Type is read first because it decides which field receives the shared Value_
            // attribute. A missing type attribute gives Text.
            Type = data.GetXAttributeEnumValue(Types, TypifiedNamedValueType.Text);
            if (Type == TypifiedNamedValueType.Text)
            {
                Name = data.GetXAttributeValue(Name_);

                Value = data.GetXAttributeValue(Value_);
            }
            else if (Type == TypifiedNamedValueType.Parameter)
            {
                ParameterName = data.GetXAttributeValue(Value_);
            }
            else if(this.Type == TypifiedNamedValueType.FirstValue)
            {
                ColumnName = data.GetXAttributeValue(Value_);
            }
        }

        public XElement Save(string name)
        {
            var result = new XElement(name);
            result.Add(Type.CreateAttribute(Types));

            if (Type == TypifiedNamedValueType.Text)
            {
                result.Add(Value.CreateAttribute(Value_));
                // Name is optional in the XML: it is written only when non-empty.
                result.AddStringAttributeIfNotEmpty(Name_, Name);
            }
            else if (Type == TypifiedNamedValueType.Parameter)
            {
                result.Add(ParameterName.CreateAttribute(Value_));
            }
            else if(Type == TypifiedNamedValueType.FirstValue)
            {
                result.Add(ColumnName.CreateAttribute(Value_));
            }
            return result;
        }

        public bool HasValue
        {
            get
            {
                if (Type == TypifiedNamedValueType.Text)
                {
                    // A Text entry counts as set when either its Name or its Value is non-empty.
                    return !string.IsNullOrEmpty(Value) || !string.IsNullOrEmpty(Name);
                }
                else if (Type == TypifiedNamedValueType.Parameter)
                {
                    return !string.IsNullOrEmpty(ParameterName);
                }
                else if (Type == TypifiedNamedValueType.FirstValue)
                {
                    return !string.IsNullOrEmpty(ColumnName);
                }
                return false;
            }
        }

        public TypifiedNamedValue Clone()
        {
            // Shallow copy of all five fields, including those belonging to the inactive kinds.
            return (TypifiedNamedValue)this.MemberwiseClone();
        }

        public bool Equals(TypifiedNamedValue other)
        {
            if(other == null)
            {
                return false;
            }

            // Different kinds are never equal, even when their stored strings match.
            if(Type != other.Type)
            {
                return false;
            }

            // Only the active kind's fields are compared, so leftover values in the other fields
            // are ignored. A Type outside these three compares as unequal.
            if(Type == TypifiedNamedValueType.Text)
            {
                return Name == other.Name && Value == other.Value;
            }
            else if(Type == TypifiedNamedValueType.Parameter)
            {
                return ParameterName == other.ParameterName;
            }
            else if(Type == TypifiedNamedValueType.FirstValue)
            {
                return ColumnName == other.ColumnName;
            }

            return false;
        }

        #region

        /// <summary>
        /// Builds display text. Text shows Name (not Value) inside wrap, while Parameter and
        /// FirstValue go through the ParameterName and ColumnName string helpers. Example:
        /// FirstValue on column Price gives firstValueText, then a Space, then the formatted column
        /// name.
        /// </summary>
        public string ToString(
            string wrap = "", 
            string firstValueText = TypifiedNumber.FirstValueSpecifiedByText)
        {
            switch (Type)
            {
                case TypifiedNamedValueType.Text:
                    return wrap + Name + wrap;
                case TypifiedNamedValueType.Parameter:
                    return ParameterName.ParameterName();
                case TypifiedNamedValueType.FirstValue:
                    return firstValueText + AuxContractsLib.Space + ColumnName.ColumnName();
            }
            return string.Empty;
        }


        #endregion

        #region Get Methods

        /// <summary>
        /// Resolves the value to text. Text returns Value as stored, Parameter reads the
        /// parameter's evaluated result, and FirstValue reads the first cell of the column in
        /// metaDataset. Throws when the parameter or column name is empty or the parameter is not
        /// in parameters. Returns null for a parameter that is neither evaluated text nor
        /// evaluated, and for any other Type.
        /// </summary>
        public string GetTextValue(ParameterCollection parameters, MetaDataset metaDataset = null)
        {
            string txt = null;
            if (Type == TypifiedNamedValueType.Text)
            {
                txt = Value;
            }
            else if (Type == TypifiedNamedValueType.Parameter)
            {
                if (!string.IsNullOrEmpty(ParameterName))
                {
                    ParameterBase param = parameters.FindByName(ParameterName) ?? throw new Exception(AuxContractsLib.ParameterIsntDefinedForModuleErrorText + ParameterName);
                    // Evaluated text wins over the general evaluated value when both flags are
                    // set.
                    if (param.IsEvaluatedText)
                    {
                        txt = param.EvaluatedTextValue;
                    }
                    else if (param.IsEvaluated)
                    {
                        txt = param.EvaluatedValueToString();
                    }
                }
                else
                {
                    throw new Exception(AuxContractsLib.ParameterNameNullReferenceErrorText);
                }
            }
            else if (Type == TypifiedNamedValueType.FirstValue)
            {
                if (!string.IsNullOrEmpty(ColumnName))
                {
                    Cell res = MetaDataset.GetFirstValue(metaDataset, ColumnName);
                    // An empty (IsNothing) cell yields an empty string, not null.
                    txt = res.IsNothing ? string.Empty : res.ToString();
                }
                else
                {
                    throw new Exception(AuxContractsLib.ColumnNameNullReferenceErrorText);
                }
            }
            return txt;
        }

        public string GetTextValue(Actions.ActionBase action)
        {
            // FirstInput, a ModelMetaDataset, passes as the MetaDataset as it is.
            return GetTextValue(action.Module.Parameters, action.FirstInput);
        }

        /// <summary>
        /// Catches every exception, so null here means either a failed lookup or a parameter
        /// without an evaluated value.
        /// </summary>
        public string SafeGetTextValue(ParameterCollection parameters, MetaDataset metaDataset = null)
        {
            try
            {
                return GetTextValue(parameters, metaDataset);
            }
            catch
            {
                return null;
            }
        }

        #endregion
    }
}
