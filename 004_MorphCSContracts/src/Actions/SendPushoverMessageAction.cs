/*
 * Holds the settings of a workflow action that sends a message to Pushover through a data
 * connector: recipient, priority, an optional title and how the message body is formed. Two
 * switches gate related members. UseTitle decides whether Title is validated, scanned for names,
 * read, saved and documented. ContentType decides whether ParameterizedText is scanned, read and
 * saved. Read and Save use the same element and attribute names, so a saved action reads back with
 * the same values, and Clone copies every setting into a new instance.
 */
using System;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.DataServices;

namespace Morph.CSContracts.Actions
{
	/// <summary>
	/// Compose and send a message to Pushover.
	/// </summary>
	[LogicOwner(CodeOwners.Prileren_Zaltezo)]
	[DisplayName("Send message to Pushover")]
	[HelpTopic("sendpushovermessage")]
	[MiniHelp("Send a message to Pushover.")]
	[ActionCategory("Workflow", "App/Cloud")]
	[ActionCapability(ActionCapability.SendMessage)]
	public class SendPushoverMessageAction : ActionBase, IActionWithDataConnector<PushoverDataConnector>
	{
		/// <summary>
		/// Identifies which connector the message goes through. SetDataConnectorReference repoints
		/// it by name and shared flag, while the property setter replaces it outright, as Clone
		/// does.
		/// </summary>
		DataConnectorDefinition dataConnectorDefinition = new DataConnectorDefinition();

		public SendPushoverMessageAction() : base(1, 1)
		{
		}

		public DataConnectorDefinition DataConnectorDefinition
		{
			get { return dataConnectorDefinition; }
			set { dataConnectorDefinition = value; }
		}

		public void SetDataConnectorReference(string name, bool isShared)
		{
			DataConnectorDefinition.SetReference(name, isShared);
		}

		public DependencyKind DependencyKind => DependencyKind.Outbound;

		TypifiedText recipient = new TypifiedText(TypifiedTextType.Text);
		public TypifiedText Recipient
		{
			get { return recipient; }
			set { recipient = value; }
		}

		/// <summary>
		/// Normal is also the fallback ReadOverride uses when the Priority attribute is missing.
		/// </summary>
		PushoverMessagePriority priority = PushoverMessagePriority.Normal;
		public PushoverMessagePriority Priority
		{
			get { return priority; }
			set { priority = value; }
		}

		bool useTitle;
		public bool UseTitle
		{
			get { return useTitle; }
			set { useTitle = value; }
		}

		private TypifiedText title = new TypifiedText(TypifiedTextType.Text);
		public TypifiedText Title
		{
			get { return title; }
			set { title = value; }
		}

		/// <summary>
		/// ReadOverride falls back to FirstRow when the ContentType attribute is missing. Only
		/// ParameterizedText brings the ParameterizedText string into play.
		/// </summary>
		private PushoverMessageContentType contentType;
		public PushoverMessageContentType ContentType
		{
			get { return contentType; }
			set { contentType = value; }
		}

		/// <summary>
		/// Kept even when ContentType changes, but only saved and scanned for parameter names while
		/// ContentType is ParameterizedText.
		/// </summary>
		private string parameterizedText = string.Empty;

		public string ParameterizedText
		{
			get { return parameterizedText; }
			set { parameterizedText = value; }
		}

		protected override void ValidatePropertiesOverride(ErrorCollection res)
		{
			// Each check runs in turn against the same res, so the connector, recipient and title
			// can all report errors in one pass.
			DataConnectorDefinition.ValidateProperties(res, Module.Parameters, "data connector");
			Recipient.ValidateProperties(res, "Recipient", true, Module.Parameters, FirstInput);
			// A blank title raises no error while UseTitle is off.
			if (UseTitle)
			{
				Title.ValidateProperties(res, "Notification title", true, Module.Parameters, FirstInput);
			}
		}

		/// <summary>
		/// Null while any property is invalid, so a half-configured action shows no description.
		/// </summary>
		public override string Description => ArePropertiesValid ? $"Send a message to Pushover." : null;

		public override bool CausesSideEffects => true;

		public override void CollectColumnNames()
		{
			Recipient.CollectColumnNames(RefColumnNames);
			if (UseTitle)
			{
				Title.CollectColumnNames(RefColumnNames);
			}
		}

		public override void CollectParameterNames()
		{
			DataConnectorDefinition.CollectParameterNames(RefParameterNames);
			Recipient.CollectParameterNames(RefParameterNames);
			if (UseTitle)
			{
				Title.CollectParameterNames(RefParameterNames);
			}

			// Parameter names embedded in the template text are extracted and added as well, but
			// only in ParameterizedText mode, matching when the text is saved.
			if (ContentType == PushoverMessageContentType.ParameterizedText)
			{
				CollectParameterNames(ParameterTextTemplate.CollectParamNamesFromText(ParameterizedText));
			}
		}

		public override void ReadOverride(XElement data)
		{
			DataConnectorDefinition.Read(data.Element("Connection"));
			Recipient.Read(data.Element("Recipient"));
			Priority = data.GetXAttributeEnumValue("Priority", PushoverMessagePriority.Normal);
			UseTitle = data.GetXAttributeBoolValue("UseTitle");
			// With UseTitle off the Title element is not read, so Title keeps whatever value it
			// held before.
			if (UseTitle)
			{
				Title.Read(data.Element("Title"));
			}
			ContentType = data.GetXAttributeEnumValue("ContentType", PushoverMessageContentType.FirstRow);
			if (ContentType == PushoverMessageContentType.ParameterizedText)
			{
				ParameterizedText = data.GetXElementValue("ParameterizedText");
			}
		}

		public override XElement Save(string name)
		{
			XElement e = base.Save(name);
			e.Add(DataConnectorDefinition.Save("Connection"), Recipient.Save("Recipient"),
					XmlUtil.CreateAttribute("Priority", Priority), XmlUtil.CreateAttribute("UseTitle", UseTitle),
					XmlUtil.CreateAttribute("ContentType", ContentType));
			if (UseTitle)
			{
				e.Add(Title.Save("Title"));
			}
			if (ContentType == PushoverMessageContentType.ParameterizedText)
			{
				// An empty template writes no element at all.
				e.AddCDataElementIfNotEmpty("ParameterizedText", ParameterizedText);
			}
			return e;
		}

		public override ActionBase Clone()
		{
			var clone = CloneBaseForType<SendPushoverMessageAction>();
			clone.DataConnectorDefinition = DataConnectorDefinition.Clone();
			clone.Recipient = Recipient.Clone();
			clone.Priority = Priority;
			clone.UseTitle = UseTitle;
			// Title is cloned even when unused, so turning UseTitle back on in the copy brings
			// back the same title.
			clone.Title = Title.Clone();
			clone.ContentType = ContentType;
			clone.ParameterizedText = ParameterizedText;
			return clone;
		}

		public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectors.DataConnectorCollection sharedDataConnectors)
		{
			step.Description.AddText($"Compose a message off of {Recipient.ToString("", "**", false)} and send it to Pushover." +
				$"");
			if (UseTitle)
			{
				step.Description.AddText("The notification title is set to the combination of " +
					$"{Title.ToString("", "**", false)}.");
			}
			// The priority appears as its enum description in lower case.
			step.Description.AddText("The message is sent with the " + $"{Priority.GetEnumDescription().ToLower()}" + " priority.");

			// Any content type other than FirstRow and ParameterizedText adds no sentence about
			// how the message is built.
			if (ContentType == PushoverMessageContentType.FirstRow)
			{
				step.Description.AddText("The message is constructed from the first row of the data set.");
			}
			else if (ContentType == PushoverMessageContentType.ParameterizedText)
			{
				step.Description.AddText("The message is constructed from the following parameterized text:");
				// The template text is added to the step, with the project's appendix threshold
				// passed along to AddToDocumentation.
				ParameterizedText.AddToDocumentation(step, appendices,
					 Table.Group.Project.DocumentationAppendixThreshold);
			}
		}
	}
}
