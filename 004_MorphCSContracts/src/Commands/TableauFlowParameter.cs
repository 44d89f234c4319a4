/*
 * A named flow call parameter whose TypifiedText value is checked according to its type, with
 * construction, storage and cloning inherited from CallParameterBase.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Commands
{
    public class TableauFlowParameter : CallParameterBase
    {
        public TableauFlowParameter()
            : base()
        {
        }


        public TableauFlowParameter(string parameterName, TypifiedText value)
            : base(parameterName, value)
        {
        }


        public TableauFlowParameter(TypifiedTextType type)
            : base(type)
        {
        }


        /// <summary>
        /// Label the base class and the name check below use in validation messages.
        /// </summary>
        protected override string ValidationParameterName => "Flow Parameter";


        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters, MetaDataset metaDataset)
        {
            // The name is required whatever the value type.
            ValidationUtil.ValidateRequiredStringProperty(res, ParameterName, ValidationParameterName, false);
            // Literal and first-column values are checked under a label built from the parameter
            // name; a parameter reference gets a fixed label, and any other type gets no value
            // check.
            if (Value.Type == TypifiedTextType.Text || Value.Type == TypifiedTextType.FirstValue)
            {
                var txt = string.IsNullOrEmpty(ParameterName) ? "Flow" : "Flow Parameter '" + ContractsUtil.ParameterName(ParameterName);
                Value.ValidateProperties(res, txt, true, parameters, metaDataset);
            }
            else if (Value.Type == TypifiedTextType.Parameter)
            {
                Value.ValidateProperties(res, "Flow Parameter", true, parameters, metaDataset);
            }
        }


        public TableauFlowParameter Clone()
        {
            // Uses the generic base Clone so the copy comes back typed as this class.
            return base.Clone<TableauFlowParameter>();
        }
    }
}
