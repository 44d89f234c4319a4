/*
 * Models a command that runs a named Tableau flow with an optional list of flow parameters.
 * Validation requires a flow name and checks the parameters against the owning module's parameters
 * and the action's first input. The parameters element is written only when the list is non-empty,
 * and it is read only when present. The documentation builds a two-column table showing how each
 * value is sourced.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Commands
{
    using Table = Morph.CSContracts.Documentation.Table;
    [ActionCapability(ActionCapability.RunFlow)]
	[HelpTopic("tableaucommand-runflow")]
	public class TableauCommandRunFlow : TableauCommandBase
    {
        #region Private Properties

        private string flowName = string.Empty;
    	/// <summary>
    	/// Starts empty, which is also what Save omits and Read leaves untouched when the element
    	/// is absent.
    	/// </summary>
    	private TableauFlowParameterCollection parameters = new TableauFlowParameterCollection();    	
    	#endregion

        #region Constructor

        public TableauCommandRunFlow(TableauCommandAction action)
            : base(action)
        {
        }

        #endregion

        #region Public Properties

        public string FlowName
        {
			get { return this.flowName; }
            set { this.flowName = value; }
        }

        public TableauFlowParameterCollection Parameters
    	{
			get { return this.parameters; }
			set { this.parameters = value; }
    	}
        #endregion

        #region Methods

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
			ValidationUtil.ValidateRequiredStringProperty(res, this.FlowName, Resource.FlowName, false);
            // Checks against Action.Module.Parameters rather than the parameters argument. Action
            // and its Module must be non-null here, since no null-conditional is used.
            this.Parameters.ValidateProperties(res, Action.Module.Parameters, Action.FirstInput);
        }

        public override string GetDescription()
        {
            return "Tableau flow \"" + this.FlowName + "\" is run.";
        }

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            this.Parameters.CollectColumnNames(refColumnNames);
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            this.Parameters.CollectParameterNames(refParameterNames);
        }

        public override void Read(XElement data)
        {
            FlowName = data.GetXAttributeValue(Resource.FlowName, true);

            // When the element is missing, the current collection is kept as it is.
            if (data.Element(Resource.Parameters) != null)
            {
                this.Parameters.Read(data.Element(Resource.Parameters));
            }
        }

        public override XElement Save(string name)
        {
            var xml = new XElement(name, XmlUtil.CreateAttribute(Resource.FlowName, FlowName));

            // An empty list writes no element, which matches the null check in Read.
            if (!this.Parameters.IsListNullOrEmpty())
            {
                xml.Add(this.Parameters.Save(Resource.Parameters));
            }

            return xml;
        }

        public override TableauCommandBase Clone(TableauCommandAction action)
        {
            // The parameters are cloned so the copy does not share the collection with the
            // original.
            return new TableauCommandRunFlow(action)
                {
                    FlowName = this.FlowName,
                    Parameters = this.Parameters.Clone()
                };
        }

        public override void GenerateDocumentation(Step step)
        {
            step.AddParagraph("Tableau flow \"" + FlowName + "\" is executed.");

            if (!this.Parameters.IsListNullOrEmpty())
            {
                // Two columns, with the first row used as the header.
                var table = new Table(2);
                step.AddParagraph("The following parameters are passed to the flow:");
                table.AddRow("Parameter Name", "Value");

                foreach (TableauFlowParameter parameter in this.Parameters)
                {
                    string valueMsg = string.Empty;

                    // Parameter values name the parameter, List values name a column, and Text
                    // values show the literal. Any other type leaves the cell empty.
                    switch (parameter.Value.Type)
                    {
                        case TypifiedTextType.Parameter:
                            valueMsg = "value of " + ContractsUtil.ParameterName(parameter.Value.Value);
                            break;

                        case TypifiedTextType.List:
                            valueMsg = "value of " + ContractsUtil.ColumnName(parameter.Value.Value);
                            break;

                        case TypifiedTextType.Text:
							// An empty literal is spelled out; for example, abc is shown in angle
							// brackets as <abc>.
							valueMsg = string.IsNullOrEmpty(parameter.Value.Value) ? "empty string" : parameter.Value.Value.InAngleBrackets();
                            break;
                    }

                    table.AddRow(parameter.ParameterName, valueMsg);
                }

                // The table is added after the heading paragraph, so it appears below it.
                step.Items.Add(table);
            }
        }

        #endregion
    }
}
