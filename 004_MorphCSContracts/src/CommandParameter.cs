/*
 * Models a named command parameter and its typed value, and persists both to XML. A parameter
 * element carries the name as an attribute and nests its value as a child element. The value
 * element carries the type and the text as two attributes. CommandParameterCollection holds
 * parameters for the shared collection persistence and supplies their container element name.
 * Clone at each level produces independent copies, so editing a clone leaves the original
 * untouched.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;
using System;
using static Morph.CSContracts.CommandParameters.CommandParameterXml;

namespace Morph.CSContracts
{
    namespace CommandParameters
    {
        public partial class CommandParameter : IXmlPersistable
        {
            /// <summary>
            /// Both constructors create Value, which Read depends on because it fills the existing
            /// object instead of replacing it.
            /// </summary>
            public CommandParameter()
            {
                this.Value = new CommandParameterValue();
            }
            
            public CommandParameter(CommandParameterValueType type)
            {
                this.Value = new CommandParameterValue(type);
            }
            
            public string ParameterName { get; set; } = string.Empty;
            public CommandParameterValue Value { get; set; }

            public void Read(XElement data)
            {
                this.ParameterName = Util.XmlUtil.GetXAttributeValue(data, XML_ATTR_COMMANDPARAMETER_PARAMETERNAME, data.Value);
                // Expects the value child under the same element name that Save writes.
                this.Value.Read(data.Element(XML_ELEK_COMMANDPARAMETER_VALUE));
            }

            public XElement Save(string name)
            {
                return new XElement(
                    name,
                    Util.XmlUtil.CreateAttribute(XML_ATTR_COMMANDPARAMETER_PARAMETERNAME, this.ParameterName),
                    this.Value.Save(XML_ELEK_COMMANDPARAMETER_VALUE)
                );
            }
            
            public CommandParameter Clone()
            {
                // The parameterless constructor builds a Value that is immediately replaced by a
                // clone of this one.
                return new CommandParameter()
                {
                    ParameterName = this.ParameterName,
                    Value = this.Value.Clone()
                };
            }
        }

        public class CommandParameterCollection : XmlPersistableCollection<CommandParameter>
        {
            public CommandParameterCollection()
            {
            }

            /// <summary>
            /// Adds items in enumeration order, so a cloned collection keeps the original parameter
            /// order.
            /// </summary>
            public CommandParameterCollection(IEnumerable<CommandParameter> items)
            {
                foreach (var item in items)
                {
                    this.Add(item);
                }
            }

            /// <summary>
            /// Supplies the container element name to the base collection.
            /// </summary>
            protected override string ElementName => XML_ELEK_COMMANDPARAMETER_COMMANDPARAMETERS;
            
            public CommandParameterCollection Clone()
            {
                return new CommandParameterCollection(this.Select(x => x.Clone()));
            }
        }

        public class CommandParameterValue
        {
            public CommandParameterValue()
            {
            }

            public CommandParameterValue(CommandParameterValueType type)
            {
                this.Type = type;
            }
            
            public CommandParameterValueType Type { get; set; }
            public string Value { get; set; } = string.Empty;

            public void Read(XElement data)
            {
                // Column is the fallback type handed to the helper for this attribute.
                this.Type = Util.XmlUtil.GetXAttributeEnumValue(data, XML_ATTR_COMMANDPARAMETERVALUE_TYPE, CommandParameterValueType.Column);
                this.Value = Util.XmlUtil.GetXAttributeValue(data, XML_ATTR_COMMANDPARAMETERVALUE_VALUE, data.Value);
            }

            public XElement Save(string name)
            {
                // TypeName uses First, which throws if Type holds a value with no declared enum
                // field, so Save fails for such a value.
                return new XElement(
                    name,
                    Util.XmlUtil.CreateAttribute(XML_ATTR_COMMANDPARAMETERVALUE_TYPE, TypeName(this.Type)),
                    Util.XmlUtil.CreateAttribute(XML_ATTR_COMMANDPARAMETERVALUE_VALUE, this.Value)
                );
            }

            // The enum holds aliases (the names of the editors' copies), and ToString may give any name of a
            // value: the type is saved under the first name declared for it, as before the aliases.
            private static string TypeName(CommandParameterValueType type) =>
                typeof(CommandParameterValueType).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
                    .First(field => (CommandParameterValueType)field.GetValue(null)! == type).Name;

            public CommandParameterValue Clone()
            {
                // A shallow copy is enough here because the only state is an enum and an immutable
                // string.
                return (CommandParameterValue)this.MemberwiseClone();
            }
        }
    }
}
