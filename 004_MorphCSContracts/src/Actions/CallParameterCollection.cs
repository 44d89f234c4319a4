using System.Collections.Generic;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Util;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.DataConnectors;
namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Holds a collection of parameters for an [Call] export action.
    /// </summary>
    public class CallParameterCollection : CallParameterCollectionBase<CallParameter>
    {
        /// <summary>
        /// Initializes a new instance. 
        /// </summary>
        public CallParameterCollection() { }

        /// <summary>
        /// allowColumns becomes AllowColumnsOrList. When it is false, Read throws on any List-typed
        /// parameter.
        /// </summary>
        public CallParameterCollection(bool allowColumns) : base(allowColumns) { }

        public CallParameterCollection(bool allowColumns, IEnumerable<CallParameter> items) : base(allowColumns, items) { }

        /// <summary>
        /// Returns the element name to use for individual parameters when reading/writing the XML.
        /// </summary>
        protected override string ElementName
        {
            // Each parameter is written and read as a child element named "Parameter".
            get { return "Parameter"; }
        }

        /// <summary>
        /// The copy keeps AllowColumnsOrList and holds clones of every parameter, in the same
        /// order.
        /// </summary>
        public CallParameterCollection Clone()
        {
            return this.Clone<CallParameterCollection>();
        }
    }
}
