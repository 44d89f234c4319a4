/*
 * Collection of TableauFlowParameter items that gives the base collection the wording it uses when
 * it reports duplicate names or refers to its elements, plus a typed Clone.
 */
using System.Collections.Generic;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;

namespace Morph.CSContracts.Commands
{
    public class TableauFlowParameterCollection : CallParameterCollectionBase<TableauFlowParameter>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public TableauFlowParameterCollection()
            : base(true)
        {
        }


        public TableauFlowParameterCollection(IEnumerable<TableauFlowParameter> items)
            : base(true, items)
        {
        }


        /// <summary>
        /// Hides the base Clone so callers get the concrete collection type without a cast.
        /// </summary>
        public new TableauFlowParameterCollection Clone()
        {
            return this.Clone<TableauFlowParameterCollection>();
        }


        protected override string DuplicateParameterNamesText => "Flow parameters must be unique: ";


        protected override string ElementName => "flow parameter";
    }
}
