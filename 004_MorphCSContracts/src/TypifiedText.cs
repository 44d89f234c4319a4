using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.FSContracts;

namespace Morph.CSContracts
{
    /// <summary>
    /// A text given literally (Text, or List: one of a set of choices), by a parameter, or as the first value of a
    /// column. Value holds the text, the parameter name or the column name, depending on Type. Saved as an element
    /// with the attributes Value and Type.
    /// </summary>
    public partial class TypifiedText : IXmlPersistable, IEquatable<TypifiedText>
    {
        public const string FirstValueText = "first value in ";
        public const string FirstValueSpecifiedByText = "specified by the first value in ";

        /// <summary>
        /// The literal texts a yes/no setting is stored as.
        /// </summary>
        public const string True = "True";
        public const string False = "False";

        private string fValue = string.Empty;
        private TypifiedTextType fType = TypifiedTextType.Text;

        public TypifiedText()
        {
        }

        public TypifiedText(TypifiedTextType type)
        {
            Type = type;
        }

        public TypifiedText(string value)
        {
            Value = value ?? string.Empty;
        }

        public TypifiedText(string value, TypifiedTextType type) : this(type)
        {
            Value = value ?? string.Empty;
        }

        public string Value
        {
            get { return fValue; }
            set { fValue = value; }
        }

        public TypifiedTextType Type
        {
            get { return fType; }
            set { fType = value; }
        }

        public bool HasValue => !string.IsNullOrEmpty(Value);

        #region Get methods

        /// <summary>
        /// The text the setting stands for: the literal text, the parameter's evaluated value as text, or the
        /// first cell of the column as text. Throws for an unknown parameter or a missing column; trim removes
        /// leading and trailing white space from the result.
        /// </summary>
        public string GetTextValue(ParameterCollection parameters, MetaDataset metaDataset = null, bool trim = true)
        {
            string txt;
            switch (Type)
            {
                case TypifiedTextType.Parameter:
                    {
                        ParameterBase param = parameters?.FindByName(Value);
                        if (param == null)
                        {
                            throw new Exception("Parameter " + Value + " is not defined.");
                        }
                        txt = param.IsEvaluatedText ? param.EvaluatedTextValue : param.EvaluatedValueToString();
                        break;
                    }
                case TypifiedTextType.FirstValue:
                    {
                        Cell cell = MetaDataset.GetFirstValue(metaDataset, Value);
                        txt = cell.IsNothing ? string.Empty : cell.ToString();
                        break;
                    }
                default:
                    txt = Value;
                    break;
            }

            if (trim && txt != null)
            {
                txt = txt.Trim();
            }
            return txt;
        }

        public string GetTextValue(Actions.ActionBase action)
        {
            return GetTextValue(action.Module.Parameters, action.FirstInput);
        }

        /// <summary>
        /// Like GetTextValue, but any failure gives null.
        /// </summary>
        public string SafeGetTextValue(ParameterCollection parameters, MetaDataset metaDataset = null, bool trim = true)
        {
            try
            {
                return GetTextValue(parameters, metaDataset, trim);
            }
            catch
            {
                return null;
            }
        }

        #endregion

        #region Validation and references

        /// <summary>
        /// Reports a missing required value, an unknown parameter, and (once the input is calculated) a missing
        /// column; true when it reported nothing.
        /// </summary>
        public bool ValidateProperties(ErrorCollection res, string propertyName, bool isRequired, ParameterCollection parameters, MetaDataset metaDataset = null)
        {
            int errorCount = res.Count;
            ValidateValue(res, propertyName, isRequired, parameters, metaDataset);
            return res.Count == errorCount;
        }

        private void ValidateValue(ErrorCollection res, string propertyName, bool isRequired, ParameterCollection parameters, MetaDataset metaDataset)
        {
            if (string.IsNullOrWhiteSpace(Value))
            {
                // A blank parameter or column name is an error even for an optional setting; a blank optional
                // literal is not.
                if (isRequired || Type == TypifiedTextType.Parameter || Type == TypifiedTextType.FirstValue || Type == TypifiedTextType.Column)
                {
                    res.AddError(new MissingPropertyValueError(propertyName));
                }
                return;
            }

            if (Type == TypifiedTextType.Parameter)
            {
                if (parameters == null || parameters.FindByName(Value) == null)
                {
                    res.AddError(new MissingParameterError(Value, propertyName));
                }
            }
            else if (Type == TypifiedTextType.FirstValue || Type == TypifiedTextType.Column)
            {
                if (MetaDataset.IsCalculated(metaDataset) && metaDataset.Dataset.FindFieldIndex(Value) == null)
                {
                    res.AddError(new MissingColumnError(Value, null));
                }
            }
        }

        public void CollectParameterNames(List<string> names)
        {
            if (Type == TypifiedTextType.Parameter)
            {
                names.Add(Value);
            }
        }

        public void CollectColumnNames(List<string> names)
        {
            if (Type == TypifiedTextType.FirstValue || Type == TypifiedTextType.Column)
            {
                names.Add(Value);
            }
        }

        #endregion

        #region Documentation

        /// <summary>
        /// Adds the setting to a paragraph: prefix, then the literal text in quotes, the parameter name in curly
        /// braces or the column's first value, then suffix.
        /// </summary>
        public void AddToDocumentation(Paragraph p, string prefix = null, string suffix = null)
        {
            if (!string.IsNullOrEmpty(prefix))
            {
                p.AddText(prefix);
            }
            p.AddText(ToString(true));
            if (!string.IsNullOrEmpty(suffix))
            {
                p.AddText(suffix);
            }
        }

        /// <summary>
        /// Adds the setting as a path: a literal path as a file name (in quotes when encloseInQuotes), a parameter
        /// after prefix, a column's first value as text, then suffix.
        /// </summary>
        public void AddAsPathToDocumentation(Paragraph p, string prefix = "", string suffix = "", bool encloseInQuotes = true)
        {
            switch (Type)
            {
                case TypifiedTextType.Parameter:
                    p.AddText((prefix ?? string.Empty) + "{" + Value + "}");
                    break;
                case TypifiedTextType.FirstValue:
                    p.AddText(FirstValueText + "[" + Value + "]");
                    break;
                default:
                    p.AddFileName(encloseInQuotes ? "\"" + Value + "\"" : Value);
                    break;
            }
            if (!string.IsNullOrEmpty(suffix))
            {
                p.AddText(suffix);
            }
        }

        #endregion

        #region IXmlPersistable

        public void Read(XElement data)
        {
            if (data != null)
            {
                Value = (string)data.Attribute("Value") ?? string.Empty;
                // A missing or unknown type attribute means Text.
                Type = Enum.TryParse((string)data.Attribute("Type"), out TypifiedTextType type) ? type : TypifiedTextType.Text;
            }
        }

        public XElement Save(string name)
        {
            return new XElement(name, new XAttribute("Value", Value ?? string.Empty), new XAttribute("Type", Type));
        }

        #endregion

        /// <summary>
        /// Returns non-deep copy (clone)
        /// </summary>
        public TypifiedText Clone()
        {
            return (TypifiedText)MemberwiseClone();
        }

        #region Equals

        public bool Equals(TypifiedText other)
        {
            if (other == null)
                return false;

            return Value == other.Value && Type == other.Type;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as TypifiedText);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Value, Type);
        }

        #endregion

        #region ToString

        /// <summary>
        /// The literal text (in double quotes when quoted), the parameter name in curly braces, or "first value in"
        /// and the column name in brackets; prefix comes before a parameter name.
        /// </summary>
        public string ToString(bool quoted, string prefix = "")
        {
            switch (Type)
            {
                case TypifiedTextType.Parameter:
                    return (prefix ?? string.Empty) + "{" + Value + "}";
                case TypifiedTextType.FirstValue:
                    return FirstValueText + "[" + Value + "]";
                default:
                    return quoted ? "\"" + Value + "\"" : Value;
            }
        }

        /// <summary>
        /// As ToString(quoted), with emptyText in place of a value not set (as ExportPowerBiAction's NameNotSet),
        /// firstValueText before the column of a first value (as ToString(emptyText, firstValueText) takes both), and
        /// parameterText, when given, for a parameter with {0} standing for its name ("the value of parameter {0}").
        /// </summary>
        public string ToString(string emptyText, string firstValueText = FirstValueText, bool quoted = false, string parameterText = "")
        {
            return string.IsNullOrEmpty(Value) ? emptyText ?? string.Empty
                : Type == TypifiedTextType.FirstValue ? (firstValueText ?? string.Empty) + "[" + Value + "]"
                : Type == TypifiedTextType.Parameter && !string.IsNullOrEmpty(parameterText) ? string.Format(parameterText, Value)
                : ToString(quoted);
        }

        public override string ToString()
        {
            return ToString(false);
        }

        #endregion
    }
}
