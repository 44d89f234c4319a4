/*
 * Holds one named call argument whose value is a TypifiedText and moves it to and from XML. Save
 * writes a 'name' attribute and a 'text' child, which is the shape Read expects. Read then accepts
 * only Text or Parameter values.
 */
using Morph.CSContracts.Util;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Linq;

namespace Morph.CSContracts.Actions
{
    public class CallParameterPair : IXmlPersistable
    {

        #region Fields
        private TypifiedText _typifiedText;
        private string _parameterName = string.Empty;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Starts with a Text-typed value so that Read, which fills the existing TypifiedText in
        /// place, has an object to read into.
        /// </summary>
        public CallParameterPair()
        {
            TypifiedText = new TypifiedText(TypifiedTextType.Text);
        }

        public CallParameterPair(string parameterName, TypifiedText typifiedText)
        {
            ParameterName = parameterName;
            TypifiedText = typifiedText;
        }
        #endregion Constructors

        #region Properies

        public string ParameterName
        {
            get { return _parameterName; }
            set { _parameterName = value; }
        }

        public TypifiedText TypifiedText
        {
            get { return _typifiedText; }
            set { _typifiedText = value; }
        }
        #endregion Properies

        #region Methods
        public virtual void Read(XElement data)
        {
            ParameterName = XmlUtil.GetXAttributeValue(data, "name", true);
            // Reads into the current TypifiedText rather than replacing it, so the instance must
            // already be non-null.
            TypifiedText.Read(data.Element("text"));

            // The type is checked only after reading, so when this throws, the name and value have
            // already been overwritten.
            if (!HelperUtil.IsOneOf(TypifiedText.Type, TypifiedTextType.Text, TypifiedTextType.Parameter))
                throw new Exception("Only values and parameters are allowed.");
        }

        public virtual XElement Save(string name)
        {
            return new XElement(name,
                                new XAttribute("name", ParameterName),
                                TypifiedText.Save("text"));
        }


        public CallParameterPair Clone()
        {
            var result = new CallParameterPair();
            result.ParameterName = ParameterName;
            // Calls TypifiedText.Clone instead of sharing the source pair's value reference.
            result.TypifiedText = TypifiedText.Clone();

            return result;
        }

        #endregion Method

    }
}
