using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Util;
using System.Xml.Linq;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.DataConnectors;
namespace Morph.CSContracts.Actions
{
	/// <summary>
	/// Represents a parameter in an action such as the [Call] action.
	/// </summary>
	public abstract class CallParameterBase : IXmlPersistable
	{
		//----------------------------------

		protected abstract String ValidationParameterName { get; }

		//----------------------------------

		private String parameterName = String.Empty;
		/// <summary>
		/// Only the constructors taking a TypifiedText store a value they did not create, and then
		/// it is whatever the caller passes. Validate, Read, Save and Clone all dereference it.
		/// </summary>
		private TypifiedText value;

		//Constructor.
		public CallParameterBase()
		{
			// Read fills the existing Value in place rather than creating one, so a parameter
			// built here must already hold an instance.
			Value = new TypifiedText();
		}

		//Constructor.
		public CallParameterBase(TypifiedTextType type)
		{
			Value = new TypifiedText(type);
		}

		//Constructor.
		public CallParameterBase(string parameterName, TypifiedText value)
		{
			ParameterName = parameterName;
			Value = value;
		}

		//Constructor.
		public CallParameterBase(string parameterName, string columnName)
		{
			ParameterName = parameterName;
			// A column name is stored as a List-typed value.
			Value = new TypifiedText(columnName, TypifiedTextType.List);
		}

		// -
		// Properties
		// --

		//Name of a parameter.
		public String ParameterName
		{
			get { return parameterName; }
			set { parameterName = value; }
		}

		//Value of the parameter.
		public TypifiedText Value
		{
			get { return value; }
			set { this.value = value; }
		}

		//Validates the properties of the object.
		public virtual void ValidateProperties(ErrorCollection res, ParameterCollection parameters, MetaDataset metaDataset)
		{
			// The name is checked for every type. The value is checked only for List, FirstValue
			// and Parameter types below, so a Text value never reaches Value.ValidateProperties.
			ValidationUtil.ValidateRequiredStringProperty(res, ParameterName, ValidationParameterName, false);

			//Only validate value for lists and first values of columns...
			if ((Value.Type == TypifiedTextType.List) || (Value.Type == TypifiedTextType.FirstValue))
			{
				// Quotes the name in the message when there is one, and falls back to "The
				// parameter" when the name is empty.
				string description = !String.IsNullOrEmpty(ParameterName) ? "The parameter " + ContractsUtil.ParameterName(ParameterName) : "The parameter";
				Value.ValidateProperties(res, description, true, parameters, metaDataset);
			}

            else if ((this.Value.Type == TypifiedTextType.Parameter))
            {
                Value.ValidateProperties(res, "The parameter Value. thus the Parameter", true, parameters, metaDataset);
            }

		}

		//Reads the object from XML.
		public virtual void Read(XElement data)
		{
			ParameterName = XmlUtil.GetXAttributeValue(data, "name", true, false);
			// Relies on Value being non-null, because the element's content is read into the
			// current instance.
			Value.Read(data.Element("Value"));
		}

		//Saves the object to XML.
		public virtual XElement Save(string name)
		{
			return new XElement(name,
				XmlUtil.CreateAttribute("name", ParameterName),
				Value.Save("Value"));
		}

		/// <summary>
		/// Clones this instance as a new object.
		/// </summary>
		public T Clone<T>() where T : CallParameterBase, new()
		{
			// Needs a parameterless constructor. Only ParameterName and Value are copied, so any
			// fields a subclass adds are left at their defaults.
			T result = new T();
			result.ParameterName = ParameterName;
			result.Value = Value.Clone();
			return result;
		}
	}
}
