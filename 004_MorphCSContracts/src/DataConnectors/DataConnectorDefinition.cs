/*
 * Resolves a data connector reference, which holds either the connector's own name or the name of
 * a parameter whose evaluated value is that name, against the shared or embedded collection passed
 * in. It also validates the reference, reads and writes it as XML, and writes it into
 * documentation paragraphs. The strict path is GetDataConnector(shared, embedded, parameters). The
 * typed overloads, the F# choice variants and the class-name check all call it, then cast its
 * result or throw. GetDataConnectorOrNull is the lenient path: it returns null instead of throwing
 * for an unresolved parameter, a missing connector or a wrong type. Both paths look connectors up
 * through DataConnectorCollection.FindByKey, so a runtime-guarded collection can still throw for a
 * connector whose credentials are unavailable.
 */
using System;
using System.Collections.Generic;
using Morph.CSContracts.Util;
using Morph.CSContracts.Errors;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Documentation;
using Morph.Contracts.Resources;

namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// Defines or points to a data connector.
    /// </summary>
    public partial class DataConnectorDefinition
    {
        /// <summary>
        /// Chooses which collection resolution searches: the shared one when true, the embedded one
        /// when false.
        /// </summary>
        private bool _isShared;
        private DataConnectorDefinitionType _type;

        public DataConnectorDefinition()
        {
        }

        /// <summary>
        /// Only DataConnectorDefinitionType.Parameter is treated specially anywhere in this class.
        /// Any other type, including the default List, uses Name directly as the connector name.
        /// </summary>
        public DataConnectorDefinition(string name, bool isShared, DataConnectorDefinitionType type = DataConnectorDefinitionType.List)
        {
            this.Name = name;
            this.IsShared = isShared;
            this.Type = type;
        }

        /// <summary>
        /// Starts empty, so a new definition counts as IsEmpty, resolves to null and has an empty
        /// Description. The setter accepts null, which those checks treat the same as empty.
        /// </summary>
        private string _name = string.Empty;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>True if the data connector is shared with other actions in the project, false if the data connector is embedded within this action</summary>
        public bool IsShared
        {
            get { return _isShared; }
            set { _isShared = value; }
        }

        /// <summary>Location of the definition of a the data connector</summary>
        public DataConnectorDefinitionType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// True if the definition is a not yet defined.
        /// </summary>
        public bool IsEmpty
        {
            // Only Name is checked. A Parameter-type definition with no parameter name is empty
            // too.
            get { return (string.IsNullOrEmpty(Name)); }
        }


        /// <summary>
        /// Points the definition at the connector of the given name, shared or embedded in the action.
        /// </summary>
        public void SetReference(string name, bool isShared)
        {
            // Type is left unchanged, so a definition that is bound to a parameter stays
            // parameter-based after being repointed.
            Name = name;
            IsShared = isShared;
        }

        /// <summary>
        /// The same on a given definition, in the form the Airtable export calls it.
        /// </summary>
        public static void SetReference(DataConnectorDefinition dataConnectorDefinition, string name, bool isShared)
        {
            dataConnectorDefinition.SetReference(name, isShared);
        }

        /// <summary>
        /// Collect parameter names on this definition. Some DataConnectors are based on parameters.
        /// </summary>
        public void CollectParameterNames(List<string> names)
        {
            // Names are appended without checking for duplicates, so the caller's list may collect
            // the same parameter name more than once.
            if (Type == DataConnectorDefinitionType.Parameter) names.Add(Name);
        }

        /// <summary>
        /// propertyName only labels the error messages. Each failure below adds exactly one error
        /// and returns, so a call reports at most one problem.
        /// </summary>
        public void ValidateProperties(ErrorCollection res, ParameterCollection parameters, string propertyName = "Connector name")
        {
            if (Type == DataConnectorDefinitionType.Parameter)
            {
                // A whitespace-only name fails here, although GetDataConnector would still try to
                // look it up as a parameter name.
                if (String.IsNullOrWhiteSpace(Name))
                {
                    res.AddError(new MissingPropertyValueError(TxtResources.data_connector_definition_defined_by_a_parameter_must_have_an_associated_parameter_defined_ + propertyName));
                    return; // nothing else is valid so just quit
                }

                var param = parameters.FindByName(Name);
                if (param == null)
                {
                    res.AddError(new MissingParameterError(Name, propertyName));
                    return; // nothing else is valid so just quit
                }
                else
                {
                    // An unevaluated parameter is an error. An evaluated one must either have a
                    // non-empty Value or carry a ResultOverride that is Some, which is checked
                    // through the F# OptionModule.
                    if (!param.IsEvaluated) { res.AddError(new Error(TxtResources.project_must_be_evaluated_before_you_can_save_it_ + Name)); return; }
                    if (string.IsNullOrEmpty(param.Value) && OptionModule.IsNone(param.ResultOverride)) { res.AddError(new MissingPropertyValueError(propertyName)); return; }
                }
            }
            else
            {
                // A non-parameter definition only needs a non-empty Name. Whether that connector
                // exists is not checked here.
                ValidationUtil.ValidateRequiredStringProperty(res, Name, propertyName);
            }
        }

        public bool ArePropertiesValid(ParameterCollection parameters)
        {
            // A throwaway collection is used and its messages are discarded, so callers learn only
            // pass or fail.
            var err = new ErrorCollection();
            this.ValidateProperties(err, parameters, TxtResources.DataDefinitions);
            return err.IsSuccess;
        }

        /// <summary>
        /// Returns data connector associated with data connector definition
        /// </summary>
        public DataConnectorBase GetDataConnector(DataConnectorCollection shared, DataConnectorCollection embedded, ParameterCollection parameters)
        {
            // An empty Name returns null instead of throwing, so an unset definition simply
            // resolves to no connector.
            DataConnectorBase res = null;
            if (!String.IsNullOrEmpty(Name))
            {
                string dataConnectorName = string.Empty;
                if (Type == DataConnectorDefinitionType.Parameter)
                {
                    // definition is based on a parameter so replace the name value with the parameter value

                    var param = parameters.FindByName(Name);
                    if (param == null)
                    {
                        throw new Exception(TxtResources.parameter_ + Name + TxtResources.is_not_defined_in_this_entity_);
                    }
                    if (!param.IsEvaluated)
                    {
                        throw new Exception(TxtResources.unevaluated_parameter_ + Name + TxtResources.is_not_defined_in_this_entity_);
                    }

                    // Text-valued parameters use their text value directly. The else branch below
                    // always holds by this point, because an unevaluated parameter has already
                    // thrown.
                    if (param.IsEvaluatedText){
                        dataConnectorName = param.EvaluatedTextValue;
                    }
                    else if (param.IsEvaluated)
                    {
                        dataConnectorName = param.EvaluatedValueToString();
                    }

                }
                else
                {
                    dataConnectorName = Name;
                }

                // An empty resolved name throws, unlike an empty Name above. For example, a
                // parameter that evaluates to empty text ends up here.
                if (!String.IsNullOrEmpty(dataConnectorName))
                {
                    if (IsShared)
                    {
                        // FindByKey returns null for an unknown name, and ?? turns that into a
                        // not-defined error. A guarded collection may throw its own credential
                        // exception first.
                        res = shared.FindByKey(dataConnectorName) ?? throw new Exception(TxtResources.data_connector_ + dataConnectorName + TxtResources.is_not_defined_in_this_project_);
                    }
                    else
                    {
                        res = embedded.FindByKey(dataConnectorName) ?? throw new Exception(TxtResources.data_connector_ + dataConnectorName + TxtResources.is_not_defined_in_this_action_);
                    }
                }
                else
                {
                    throw new Exception(TxtResources.data_connector_name_not_provided_);
                }
            }

            return res;
        }

        public T GetDataConnector<T>(DataConnectorCollection shared, DataConnectorCollection embedded, ParameterCollection parameters) where T : DataConnectorBase
        {
            // A null result, meaning an empty definition, is passed through as null instead of
            // being treated as a type mismatch.
            DataConnectorBase conn = GetDataConnector(shared, embedded, parameters);
            if (conn != null)
            {
                T typedConn = conn as T;
                if (typedConn == null)
                {
                    throw new Exception(TxtResources.data_connector_ + conn.Name + TxtResources.is_not_of_the_specified_type);
                }
                return typedConn;
            }
            return null;
        }

        /// <summary>
        /// The action argument is never read in the body. Its interface type lets the compiler
        /// infer T1 and T2 at the call site.
        /// </summary>
        public FSharpChoice<T1, T2> GetDataConnectorForActionType<T1, T2>(IActionWithDataConnector<T1, T2> action, DataConnectorCollection shared, DataConnectorCollection embedded, ParameterCollection parameters)
            where T1 : DataConnectorBase
            where T2 : DataConnectorBase
        {
            DataConnectorBase conn = GetDataConnector(shared, embedded, parameters);
            if (conn != null)
            {
                // T1 is tested first. A connector that is both T1 and T2, for example when T2
                // derives from T1, therefore becomes Choice1Of2.
                T1 f = conn as T1;
                if (f != null) return FSharpChoice<T1, T2>.NewChoice1Of2(f);
                T2 s = conn as T2;
                if (s != null) return FSharpChoice<T1, T2>.NewChoice2Of2(s);
                throw new Exception(TxtResources.data_connector_ + conn.Name + TxtResources.has_type + conn.GetType().Name + TxtResources.type_separator + TxtResources.but_was_expecting_types + typeof(T1).Name + TxtResources.or + typeof(T2).Name + TxtResources.type_list_end);
            }

            // An empty definition yields a null choice, not an exception.
            return null;
        }

        public FSharpChoice<T1, T2, T3> GetDataConnectorForActionType<T1, T2, T3>(IActionWithDataConnector<T1, T2, T3> action, DataConnectorCollection shared, DataConnectorCollection embedded, ParameterCollection parameters)
            where T1 : DataConnectorBase
            where T2 : DataConnectorBase
            where T3 : DataConnectorBase
        {
            DataConnectorBase conn = GetDataConnector(shared, embedded, parameters);
            if (conn != null)
            {
                // The same order applies here: T1, then T2, then T3. The first cast that succeeds
                // wins.
                T1 f = conn as T1;
                if (f != null) return FSharpChoice<T1, T2, T3>.NewChoice1Of3(f);
                T2 s = conn as T2;
                if (s != null) return FSharpChoice<T1, T2, T3>.NewChoice2Of3(s);
                T3 t = conn as T3;
                if (t != null) return FSharpChoice<T1, T2, T3>.NewChoice3Of3(t);
                throw new Exception(TxtResources.data_connector_ + conn.Name + TxtResources.has_type + conn.GetType().Name + TxtResources.type_separator + TxtResources.but_was_expecting_types + typeof(T1).Name + TxtResources.type_separator + typeof(T2).Name + TxtResources.or + typeof(T3).Name + TxtResources.type_list_end);
            }

            return null;
        }


        /// <summary>
        /// Never throws for a missing parameter, an empty resolved name or a wrong connector type,
        /// because the "as" cast yields null. FindByKey on a guarded collection can still throw.
        /// </summary>
        public TConnector GetDataConnectorOrNull<TConnector>(DataConnectorCollection shared, DataConnectorCollection embedded, ParameterCollection parameters)
            where TConnector : DataConnectorBase
        {
            if (string.IsNullOrEmpty(Name)) return null;
            var connectorName = GetConnectorNameOrNull(parameters);
            if (string.IsNullOrEmpty(connectorName)) return null;

            // The collection is chosen by IsShared, the same way as in GetDataConnector.
            if (!IsShared) return embedded.FindByKey(connectorName) as TConnector;
            else return shared.FindByKey(connectorName) as TConnector;
        }

        /// <summary>Resolved connector name; null when unbound (parameter unset) so callers can present an unbound state.</summary>
        private string GetConnectorNameOrNull(ParameterCollection parameters)
        {
            if (Type != DataConnectorDefinitionType.Parameter) return Name;
            var param = parameters.FindByName(Name);
            if (param == null) return null;
            // Unlike GetDataConnector, this does not check IsEvaluated and does not prefer
            // EvaluatedTextValue. It always uses EvaluatedValueToString.
            return param.EvaluatedValueToString();
        }

        /// <summary>
        /// Returns data connector associated with data connector definition
        /// </summary>
        public DataConnectorBase GetDataConnector(string className, DataConnectorCollection shared, DataConnectorCollection embedded, ParameterCollection parameters)
        {
            DataConnectorBase res = GetDataConnector(shared, embedded, parameters);
            if (res != null)
            {
                // Compares class name strings rather than CLR types, so subclasses do not match; the kind is named
                // by the connector's class or by its type name (nameof, as the desktop's command hosts pass it).
                if (res.Class != className && res.GetType().Name != className)
                {
                    throw new Exception(TxtResources.data_connector_ + res.Name + TxtResources.is_not_of_the_specified_type);
                }
                return res;
            }
            return null;
        }

        /// <summary>
        /// Reads a Data Connector Definition from XML.
        /// </summary>
        public void Read(XElement data)
        {
            // When the attributes are absent, IsShared defaults to false and Type defaults to
            // List.
            Name = XmlUtil.GetXAttributeValue(data, TxtResources.Name, true, false);
            IsShared = XmlUtil.GetXAttributeBoolValue(data, TxtResources.IsShared, false);
            Type = XmlUtil.GetXAttributeEnumValue<DataConnectorDefinitionType>(data, TxtResources.Type, DataConnectorDefinitionType.List);
        }

        /// <summary>
        /// Saves a Data Connector Definition to XML.
        /// </summary>
        public XElement Save(string name)
        {
            // IsShared and Type are always written. Name is added only when it is non-empty, so an
            // empty definition saves without a Name attribute.
            XElement elem = new XElement(name,
                    XmlUtil.CreateAttribute(TxtResources.IsShared, IsShared),
                    XmlUtil.CreateAttribute(TxtResources.Type, Type));

            XmlUtil.AddStringAttributeIfNotEmpty(elem, TxtResources.Name, Name, false);
            return elem;
        }

        /// <summary>
        /// Clones the definition with all attributes
        /// </summary>
        public DataConnectorDefinition Clone()
        {
            // A shallow copy is enough here, because the fields are strings, a bool and an enum.
            return (DataConnectorDefinition)MemberwiseClone();
        }

        public bool Equals(DataConnectorDefinition other)
        {
            if (other == null) return false;
            // Compares all three stored values. String equality here is ordinal and
            // case-sensitive, so "Orders" and "orders" differ.
            return Name == other.Name && IsShared == other.IsShared && Type == other.Type;
        }

        public string Description
        {
            get
            {
                if (string.IsNullOrEmpty(Name)) return string.Empty;
                switch (Type)
                {
                    // A List definition is shown as the quoted connector name. Any other type is
                    // shown in parameter-name form.
                    case DataConnectorDefinitionType.List: return StringUtil.InDoubleQuotes(Name);
                    default: return ContractsUtil.ParameterName(Name);
                }
            }
        }

        public void GenerateDocumentation<T>(Paragraph p, Project proj, DataConnectorCollection sharedDataConnectors, ParameterCollection parameters, string prepend = "", string append = "") where T : DataConnectorBase
        {
            GenerateDocumentation(typeof(T), p, proj, sharedDataConnectors, parameters, prepend, append);
        }

        /// <summary>
        /// Builds the paragraph from these pieces in order: the optional prepend, the shared or
        /// embedded word, the data source type of t, then the connector name. For a Parameter
        /// definition it then adds a note naming the defining parameter.
        /// </summary>
        public void GenerateDocumentation(Type t, Paragraph p, Project proj, DataConnectorCollection sharedDataConnectors, ParameterCollection parameters, string prepend = "", string append = "")
        {
            string start = string.Empty;
            if (!string.IsNullOrEmpty(prepend))
            {
                // Adds a trailing space only when prepend lacks one, so the next word is not run
                // together with it.
                start = prepend.AppendIfNotEndsWith(TxtResources.space_);
            }
            var embeddedOrShared = IsShared ? TxtResources.shared_ : TxtResources.embedded_;
            start += embeddedOrShared + TxtResources.space_;

            start += ContractsUtil.GetDataConnectorClass(t).DataSourceType;

            if (Type == DataConnectorDefinitionType.Parameter)
            {
                // Resolves through the strict path, so an unset or unevaluated parameter or a
                // missing connector throws out of documentation generation. proj.DataConnectors is
                // passed as the embedded collection.
                var dc = GetDataConnector(sharedDataConnectors, proj.DataConnectors, parameters);

                start += TxtResources.space_;

                p.AddText(start);
                // The null-conditional operators cover an empty Name, for which GetDataConnector
                // returns null. The first text then becomes empty.
                p.AddText(dc?.Name ?? string.Empty, embeddedOrShared + TxtResources._space + dc?.Name);
                p.AddText(TxtResources._defined_by_ + ContractsUtil.ParameterName(Name) + append);
            }
            else
            {
                p.AddText(start + TxtResources.space_);
                p.AddText(Name, embeddedOrShared + TxtResources._space + Name);

                // Here append is only added when non-empty, whereas the Parameter branch always
                // concatenates it onto the parameter note.
                if (!string.IsNullOrEmpty(append)) p.AddText(append);
            }
        }
    }
}
