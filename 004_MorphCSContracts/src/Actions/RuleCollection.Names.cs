using System.Collections.Generic;
using Morph.CSContracts.Errors;

namespace Morph.CSContracts.Actions
{
    public partial class RuleCollection
    {
        /// <summary>
        /// The column names the rules' results refer to.
        /// </summary>
        public void CollectColumnNames(List<string> names)
        {
            foreach (Rule rule in this)
            {
                rule.Then.CollectColumnNames(names);
            }
        }

        /// <summary>
        /// The parameter names the rules' results refer to.
        /// </summary>
        public void CollectParameterNames(List<string> names)
        {
            foreach (Rule rule in this)
            {
                rule.Then.CollectParameterNames(names);
            }
        }

        /// <summary>
        /// ValidateProperties in the form the steps call it, with the label of their rules property; the rules'
        /// own messages name what is wrong, so the label is not added to them.
        /// </summary>
        public void ValidateProperties(ErrorCollection res, string propertyName)
        {
            ValidateProperties(res);
        }
    }
}
