using System.Collections.Generic;
using Morph.CSContracts.Errors;
using Morph.DataServices.Expressions;

namespace Morph.CSContracts.Actions
{
    public partial class RuleCollection
    {
        /// <summary>
        /// The column names the rules' conditions and results refer to.
        /// </summary>
        public void CollectColumnNames(List<string> names)
        {
            foreach (Rule rule in this)
            {
                names.AddRange(FormulaModule.CollectFieldNames(rule.If));
                rule.Then.CollectColumnNames(names);
            }
        }

        /// <summary>
        /// The parameter names the rules' conditions and results refer to.
        /// </summary>
        public void CollectParameterNames(List<string> names)
        {
            foreach (Rule rule in this)
            {
                names.AddRange(FormulaModule.CollectParamNames(rule.If));
                rule.Then.CollectParameterNames(names);
            }
        }

        /// <summary>
        /// Moves the rule one place up; false when it is first or not in the list (nothing moved).
        /// </summary>
        public bool MoveUp(Rule rule)
        {
            int index = IndexOf(rule);
            if (index <= 0)
            {
                return false;
            }
            Move(index, index - 1);
            return true;
        }

        /// <summary>
        /// Moves the rule one place down; false when it is last or not in the list (nothing moved).
        /// </summary>
        public bool MoveDown(Rule rule)
        {
            int index = IndexOf(rule);
            if (index < 0 || index >= Count - 1)
            {
                return false;
            }
            Move(index, index + 1);
            return true;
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
