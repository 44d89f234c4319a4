/*
 * Defines a workflow action that sends a text message through a connector to a selected channel.
 * It holds a connector definition, a channel selection, a content type, the message text and an
 * Msal string. Validation checks the connector, then the channel against module parameters and the
 * first input, then requires non-empty text. Save writes the connector and channel as elements and
 * the content type as an attribute, and adds the text as CDATA only when it is non-empty. Read
 * mirrors this, with PlainText and an empty string as fallbacks. Clone copies all five values.
 */
using System;

using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Errors;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;

using Morph.DataServices;

using Morph.CSContracts.Documentation;
using System.Xml.Linq;


namespace Morph.CSContracts.Actions
{
	[DisplayName("Teams Bot")]
	[HelpTopic("teamsbot")]
	[MiniHelp("Send a message to Microsoft Teams.")]
	[ActionCategory("Workflow", new string[] { "App/Cloud" })]
	[ActionCapability(ActionCapability.SendMessage)]
	[UiOwner(CodeOwners.Prileren_Zaltezo)]
	[LogicOwner(CodeOwners.Prileren_Zaltezo)]
	public partial class TeamsBotAction : ActionBase, IActionWithDataConnector<TeamsBotDataConnector>
	{
		#region Fields

		// Initialised so that Read and validation can call into it on a freshly constructed
		// action.
		private DataConnectorDefinition dataConnectorDefinition = new DataConnectorDefinition();
		private TeamsBotChannelSelection _channel = new TeamsBotChannelSelection();
		// Left at the enum's default value until Read or a caller sets it.
		private TeamsBotContentType _contentType;
		// Starts as an empty string, not null, so the string checks and template scanning always
		// get a value.
		private string _parameterizedText = string.Empty;
		private string _msal = string.Empty;
		
		#endregion

		#region Constructors

		public TeamsBotAction() : base(1, 1)
		{

		} // constructor

		#endregion

		#region Properties

		public DataConnectorDefinition DataConnectorDefinition
		{
			get => dataConnectorDefinition;
			set => dataConnectorDefinition = value;
		}

		public void SetDataConnectorReference(string name, bool isShared)
		{
			DataConnectorDefinition.SetReference(name, isShared);
		} // method SetDataConnectorReference

		public DependencyKind DependencyKind => DependencyKind.Outbound;

		/// <summary>
		/// The target channel.
		/// </summary>
		public TeamsBotChannelSelection Channel
		{
			get => _channel;
			set => _channel = value;
		}

		/// <summary>
		/// Format of the outgoing message.
		/// </summary>
		public TeamsBotContentType ContentType
		{
			get => _contentType;
			set => _contentType = value;
		}

		/// <summary>
		/// Text of the outgoing message.
		/// </summary>
		public string ParameterizedText
		{
			get => _parameterizedText;
			set => _parameterizedText = value;
		}

		/// <summary>
		/// Microsoft Authentication Library, or a null/empty string.
		/// </summary>
		public string Msal
		{
			get => _msal;
			set => _msal = value;
		}
		
		#endregion

		#region Action's Public Interface

		protected override void ValidatePropertiesOverride(ErrorCollection res)
		{
			DataConnectorDefinition.ValidateProperties(res, Module.Parameters, ERRORS_PARAM_PREFIX);
			
			// The first input is passed so the channel selection can be checked against it as well
			// as against module parameters.
			Channel.ValidateProperties(res, this.Module.Parameters, this.FirstInput);
			
			ValidationUtil.ValidateRequiredStringProperty(res, ParameterizedText, nameof(ParameterizedText), false);
		} // method ValidatePropertiesOverride

		#endregion

		#region ActionBase Overrides

		public override string Description
		{
			get
			{
				if (this.ArePropertiesValid)
				{
					// Produces "Send message to <channel>. " with a trailing space, and only once
					// the properties are valid.
					return "Send message to " + Channel.ToString("[]") + ". ";
				}
				else
				{
					return null;
				}
			}
		} // property Description

		public override bool CausesSideEffects => true;

		public override void CollectColumnNames()
		{
			this.Channel.CollectColumnNames(this.RefColumnNames);
		} // method CollectColumnNames

		public override void CollectParameterNames()
		{
			this.DataConnectorDefinition.CollectParameterNames(this.RefParameterNames);
			
			this.Channel.CollectParameterNames(this.RefParameterNames);		
			
			// Parameter names used inside the message template are added as well, so renaming a
			// parameter also accounts for ones referenced only in the text.
			CollectParameterNames(Morph.DataServices.ParameterTextTemplate.CollectParamNamesFromText(ParameterizedText));
		} // method CollectParameterNames

		public override void ReadOverride(XElement data)
		{
			DataConnectorDefinition.Read(data.Element("DataConnectorDefinition")!);

			Channel.Read(data.Element("Channel")!);
			
			// A missing attribute gives PlainText.
			ContentType = XmlUtil.GetXAttributeEnumValue<TeamsBotContentType>(data, nameof(ContentType), TeamsBotContentType.PlainText);
			// A missing element gives an empty string, which is how the text comes back when Save
			// skipped it.
			ParameterizedText = XmlUtil.GetXElementValue(data, nameof(ParameterizedText), string.Empty);
		}

		public override XElement Save(string name)
		{
			XElement res = base.Save(name);
			res.Add(new object[]
			{
				DataConnectorDefinition.Save("DataConnectorDefinition"),
				Channel.Save("Channel"),
				XmlUtil.CreateAttribute(nameof(ContentType), ContentType),
			});
			
			// Empty text writes no element at all; the empty-string fallback in ReadOverride
			// restores it, so the round trip is consistent.
			XmlUtil.AddCDataElementIfNotEmpty(res, nameof(ParameterizedText), ParameterizedText);
			
			return res;
		}

		public override ActionBase Clone()
		{
			TeamsBotAction res = base.Clone<TeamsBotAction>();
			
			res.DataConnectorDefinition = this.DataConnectorDefinition.Clone();
			// The copy gets the result of Channel.Clone() rather than the same reference.
			res.Channel = this.Channel.Clone();
			res.ContentType = this.ContentType;
			res.ParameterizedText = this.ParameterizedText;
			res.Msal = this.Msal;
			
			return res;
		}

		public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
		{
			var res = step.Description;
			res.AddText($"Using {DataConnectorDefinition.Description} channel {Channel.GetTextValue(this.Module.Parameters, this.FirstInput, true)},");
			
			// The message text is added with the project's documentation appendix threshold taken
			// from the table's group.
			ParameterizedText.AddToDocumentation(step, appendices, this.Table.Group.Project.DocumentationAppendixThreshold);
		} // method GenerateDocumentation

		#endregion
	} // class TeamsBotAction
} // namespace Morph.CSContracts.Actions
