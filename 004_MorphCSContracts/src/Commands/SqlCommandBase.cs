/*
 * Abstract base for the commands of a SQL command action: it keeps the owning SqlCommandAction and
 * declares the describe, document, read, save and clone members that each concrete command
 * supplies.
 */
using Morph.CSContracts.Errors;
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using Morph.CSContracts.Documentation;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.Util;
using Morph.DataServices;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.DataConnectors;

namespace Morph.CSContracts.Commands
{
    public abstract class SqlCommandBase : IActionCommand
    {
        public SqlCommandBase(SqlCommandAction action)
        {
            this.Action = action;
        }

        public SqlCommandAction Action { get; set; }

        public abstract string GetDescription(DataConnectorDefinition dataConnectorDefinition);

        public abstract void GenerateDocumentation(Step step, Appendices appendices);

        public abstract void Read(XElement data);

        public abstract XElement Save(string name);

        /// <summary>
        /// The collect and validate members default to doing nothing, so a command overrides only
        /// those that apply to it.
        /// </summary>
        public virtual void CollectColumnNames(List<string> refColumnNames)
        {
        }

        public virtual void CollectParameterNames(List<string> refParameterNames)
        {
        }

        /// <summary>
        /// Cloning takes the target action so a copy can be attached to a different action than the
        /// original.
        /// </summary>
        public abstract SqlCommandBase Clone(SqlCommandAction action);

        public virtual void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
        }

        /// <summary>
        /// Explicit interface member exposing the typed Action as ActionBase to callers that only
        /// know IActionCommand.
        /// </summary>
        ActionBase IActionCommand.Action
        {
            get
            {
                return this.Action;
            }
        }
    }
}
