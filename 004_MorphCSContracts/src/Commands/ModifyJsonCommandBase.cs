/*
 * Base for JSON modify commands, which hold the ModifyJsonAction they belong to and take the
 * target column name when describing or documenting themselves. The action is set once in the
 * constructor, and FirstInput passes through to the action's input, or null when there is no
 * action. Parameter, column and validation hooks default to doing nothing.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Newtonsoft.Json.Linq;

namespace Morph.CSContracts.Commands
{
    public abstract class ModifyJsonCommandBase : IActionCommand
    {
        public abstract string GetDescription(string columnName);

        public abstract void GenerateDocumentation(Step step, string columnName);
        public abstract void Read(XElement data);
        public abstract XElement Save(string name);
        public abstract ModifyJsonCommandBase Clone(ModifyJsonAction action);

        public ModifyJsonCommandBase(ModifyJsonAction action)
        {
            SetAction(action);
        }

        public ModifyJsonAction Action { get; private set; }

        private void SetAction(ModifyJsonAction a)
        {
            Action = a;
        }

        public MetaDataset FirstInput => Action?.FirstInput;

        public virtual void CollectColumnNames(List<string> refColumnNames) { }

        public virtual void CollectParameterNames(List<string> refParameterNames) { }

        public virtual void ValidateProperties(ErrorCollection res, ParameterCollection parameters) { }

        /// <summary>
        /// Exposes the action as ActionBase to code using IActionCommand.
        /// </summary>
        ActionBase IActionCommand.Action => Action;
    }
}
