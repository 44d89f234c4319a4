/*
 * Defines a workflow action that runs PowerShell commands. It can feed the values of one column,
 * or the whole table, into the first command, and it can keep the output. The state is the command
 * text, the input pipeline kind, the column name and the capture flag. Each of these is validated,
 * collected for references, read from and saved to XML, cloned and described in documentation.
 * ColumnName matters only when the pipeline kind is Column, and every method that uses it checks
 * that first.
 */
namespace Morph.CSContracts.Actions
{
	using System;
	using System.Xml.Linq;
	using Morph.CSContracts.Attributes;
	using Morph.CSContracts.Capabilities;
	using Morph.CSContracts.Documentation;
	using Morph.CSContracts.Errors;
	using Morph.CSContracts.Util;

	[DisplayName("PowerShell")]
	[HelpTopic("powershell")]
	[MiniHelp("Execute one or more PowerShell commands.")]
	[ActionCategory("Workflow", "External")]
	[ActionCapability(ActionCapability.ExecuteCommandOrScript)]
	[SystemAttribute(KnownSystem.PowerShell)]
	[UnavailableInFreeVersion]
	[LogicOwner(CodeOwners.Andrew_Wellazo)]
	public class PowerShellAction : ActionBase
	{
		#region Constructors

		public PowerShellAction() : base(1, 1)
		{
		}

		#endregion

		#region Properties

		private string commands = String.Empty;

		public string Commands
		{
			get
			{
				return commands;
			}

			set
			{
				commands = value;
			}
		}

		/// <summary>
		/// Holds the enum's zero value until it is set; reading falls back to None when the
		/// attribute is absent.
		/// </summary>
		private PowerShellInputPipelineType inputPipelineType;

		public PowerShellInputPipelineType InputPipelineType
		{
			get
			{
				return this.inputPipelineType;
			}

			set
			{
				this.inputPipelineType = value;
			}
		}

		private string columnName = String.Empty;

		public string ColumnName
		{
			get
			{
				return this.columnName;
			}

			set
			{
				this.columnName = value;
			}
		}

		private bool captureOutput;

		public bool CaptureOutput
		{
			get
			{
				return this.captureOutput;
			}

			set
			{
				this.captureOutput = value;
			}
		}

		protected override void ValidatePropertiesOverride(ErrorCollection res)
		{
			// The column is required only for the Column pipeline, while Commands is required for
			// every pipeline kind.
			if (InputPipelineType == PowerShellInputPipelineType.Column)
			{
				ValidationUtil.ValidateRequiredStringProperty(res, ColumnName, Strings.ColumnName, false);
			}

			ValidationUtil.ValidateRequiredStringProperty(res, Commands, Strings.Commands, false);
		}

		public override string Description
		{
			get
			{
				// Returns null while any property is invalid, so callers must handle a missing
				// description.
				if (ArePropertiesValid)
				{
					return Strings.ExecuteZeroOrMorePowerShellCommandsFromParametersAndFile;
				}
				else
				{
					return null;
				}
			}
		}

		public override bool CausesSideEffects
		{
			get
			{
				//Because it executes an external program
				return true;
			}
		}

		public override void CollectColumnNames()
		{
			if (InputPipelineType == PowerShellInputPipelineType.Column)
			{
				// Registers the input column as a referenced column only when the pipeline
				// actually reads it.
				CollectColumnNames(new []{ColumnName});
			}
		}


		public override void CollectParameterNames()
		{
			// Parameter references are found by scanning the command text, so every placeholder
			// written in Commands is counted.
			CollectParameterNames(Morph.DataServices.ParameterTextTemplate.CollectParamNamesFromText(Commands));
		}
		#endregion Properties

		#region Overrides

		#region Reading and Writing

		public override void ReadOverride(XElement data)
		{
			this.Commands = XmlUtil.GetXElementValue(data, "Commands", String.Empty);
			this.InputPipelineType = XmlUtil.GetXAttributeEnumValue<PowerShellInputPipelineType>(data, "InputType", PowerShellInputPipelineType.None);
			// When the pipeline is not Column, ColumnName keeps its prior value, which is empty on
			// a new action.
			if (this.InputPipelineType == PowerShellInputPipelineType.Column)
			{
				this.ColumnName = XmlUtil.GetXAttributeValue(data, "ColumnName", true, false);
			}
			this.CaptureOutput = XmlUtil.GetXAttributeBoolValue(data, "CaptureOutput", false);
		}

		public override XElement Save(string name)
		{
			var res = base.Save(name);
			// Empty commands produce no element, and Read turns a missing element back into an
			// empty string through its default.
			XmlUtil.AddCDataElementIfNotEmpty(res, "Commands", this.Commands);
			res.Add(XmlUtil.CreateAttribute("InputType", this.InputPipelineType));
			res.Add(XmlUtil.CreateAttribute("CaptureOutput", this.CaptureOutput));
			if (this.InputPipelineType == PowerShellInputPipelineType.Column)
			{
				XmlUtil.AddStringAttributeIfNotEmpty(res, "ColumnName", this.ColumnName, false);
			}
			return res;
		}

		#endregion

		#region Cloning

		public override ActionBase Clone()
		{
			// The generic base clone produces the new instance, and the four settings are then
			// copied onto it. They are strings, an enum and a bool, so plain assignment is enough.
			var res = Clone<PowerShellAction>();
			res.Commands = Commands;
			res.InputPipelineType = InputPipelineType;
			res.ColumnName = ColumnName;
			res.CaptureOutput = CaptureOutput;
			return res;
		}

		#endregion

		#region Documentation

		public override void GenerateDocumentation(Step step, 
			Appendices appendices, 
			DataConnectors.DataConnectorCollection sharedDataConnectors)
		{
			step.Description.AddText("Execute a series of Microsoft PowerShell commands");

			// Column and Table each add a phrase about the pipeline input; any other kind, such as
			// None, adds nothing.
			switch (this.InputPipelineType)
			{
				case PowerShellInputPipelineType.Column:
				{
					step.Description.AddText(" passing the values of column " + ContractsUtil.ColumnName(ColumnName) + " into the first command");
				}
				break;
				case PowerShellInputPipelineType.Table:
				{
					step.Description.AddText(" passing the entire table into the first command");
				}
				break;
			}

			if (this.CaptureOutput == true)
			{
				step.Description.AddText(" and store the output of the command into memory");
			}
			else
			{
				step.Description.AddText(" and not store the output of the command into memory");
			}

			// Hands the command text to the shared helper together with the project's appendix
			// threshold, which the helper uses when placing the text in the documentation.
			StepUtil.HandleExternalText(this.Commands, step, appendices, this.Table.Group.Project.DocumentationAppendixThreshold);
		}

		#endregion

		#endregion
	}
}
