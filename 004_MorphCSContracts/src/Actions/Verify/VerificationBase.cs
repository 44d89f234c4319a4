/*
 * Sets the base for verification steps of a VerifyAction. Every hook here is a virtual no-op or an
 * empty result, so a subclass overrides only what it needs. It also writes the closing paragraph
 * about empty and error values that subclasses share.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;

namespace Morph.CSContracts.Actions.Verify
{
    public abstract class VerificationBase : IActionCommand
    {
        public VerificationBase(VerifyAction action)
        {
            Action = action;
        }

        public VerifyAction Action { get; set; }

        public virtual void CollectParameterNames(List<string> refParameterNames)
        {
        }

        public virtual void CollectColumnNames(List<string> refColumnNames)
        {
        }

        public virtual void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
        }

        public virtual string GetDescription()
        {
            return string.Empty;
        }

        public virtual void Read(XElement data)
        {
        }

        public virtual XElement Save(string name)
        {
            return new XElement(name);
        }

        public virtual void GenerateDocumentation(Step step)
        {
        }

        /// <summary>
        /// Returns null unless a subclass overrides it, so only subclasses that override Clone
        /// produce a copy.
        /// </summary>
        public virtual VerificationBase Clone(VerifyAction action)
        {
            return null;
        }

        /// <summary>
        /// Adds at most one paragraph. When both flags are false, nothing is added.
        /// </summary>
        protected virtual void AddAllowEmptyAndErrorValuesToDocumentation(Step step, bool allowEmptyValues, bool allowErrorValues)
        {
            if (allowEmptyValues && allowErrorValues)
            {
                step.AddParagraph("These conditions only apply for non-empty values and values without errors.");
            }
            else if (allowEmptyValues)
            {
                step.AddParagraph("These conditions only apply for non-empty values.");
            }
            else if (allowErrorValues)
            {
                step.AddParagraph("These conditions only apply for values without errors.");
            }
        }

        /// <summary>
        /// This explicit implementation returns the typed Action as the interface's ActionBase.
        /// Callers that go through IActionCommand therefore get the same object.
        /// </summary>
        ActionBase IActionCommand.Action
        {
            get
            {
                return Action;
            }
        }
    }
}
