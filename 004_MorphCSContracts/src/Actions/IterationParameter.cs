/*
 * Binds a named iteration parameter to a TypifiedText value that is meant to be a List-type column
 * reference. Save writes a 'name' attribute and a 'value' child, and Read consumes that same
 * shape. ValidateProperties reports problems into an ErrorCollection rather than throwing.
 */
using System.Xml.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    public class IterationParameter : IXmlPersistable
    {
        #region Fields
        private string _parameterName = string.Empty;
        /// <summary>
        /// Every constructor replaces this initial value, because both constructors end in the
        /// two-argument one, which sets Value.
        /// </summary>
        private TypifiedText _typifiedText = new TypifiedText(TypifiedTextType.List);
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Chains with empty strings, which gives an empty name and an empty List-type column
        /// value.
        /// </summary>
        public IterationParameter()
            : this(string.Empty, string.Empty)
        { }

        public IterationParameter(string parameterName, string columnName)
        {
            ParameterName = parameterName;
            Value = new TypifiedText(columnName, TypifiedTextType.List);
        }
        #endregion Constructors

        #region Properies

        public string ParameterName
        {
            get { return _parameterName; }
            set { _parameterName = value; }
        }

        public TypifiedText Value
        {
            get { return _typifiedText; }
            set { _typifiedText = value; }
        }
        #endregion Properies


        #region Methods

        #region Public

        /// <summary>
        /// Appends errors to res. The name is checked as a required string. Text and Parameter
        /// values are each passed to TypifiedText.ValidateProperties with a message naming the
        /// rejected type. A List value gets no further check here.
        /// </summary>
        public void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            Util.ValidationUtil.ValidateRequiredStringProperty(res, ParameterName, "ParameterName", false);
            if (Value.Type == TypifiedTextType.Text)
                Value.ValidateProperties(res, "Only parameters are allowed.", true, parameters);
            else if (Value.Type == TypifiedTextType.Parameter)
                Value.ValidateProperties(res, "Value was specified as 'Parameter', however only list columns are supported.", true, parameters);
        }

        #endregion Public

        #region IPersistable<IterationParameter> Members

        public virtual void Read(XElement data)
        {
            ParameterName = XmlUtil.GetXAttributeValue(data, "name", true);
            // Unlike CallParameterPair.Read, no type check follows, so whatever type the 'value'
            // element holds is kept.
            Value.Read(data.Element("value"));
        }

        public virtual XElement Save(string name)
        {
            return new XElement(name,
                                new XAttribute("name", ParameterName),
                                Value.Save("value"));
        }

        #endregion
        #endregion Methods

        public IterationParameter Clone()
        {
            var result = new IterationParameter();
            result.ParameterName = ParameterName;
            // The value is cloned through TypifiedText.Clone rather than shared with the source.
            result.Value = Value.Clone();

            return result;
        }

    }
}
