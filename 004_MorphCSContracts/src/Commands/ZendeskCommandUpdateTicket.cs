/*
 * Defines the "update ticket" command of a Zendesk command action. It has a required ticket id and
 * five optional changes: comment, status, priority, due date and agent, each switched on by its
 * own Use flag. Validation always checks the ticket id, but checks the due date and agent only
 * when their flags are set. Save writes every flag as an attribute and writes an optional value
 * only when its flag is set, so Read must read the flags before the values. Clone deep-copies the
 * typified values, and GenerateDocumentation builds one paragraph that names only the enabled
 * changes.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Properties;
using Resources = Morph.CSContracts.Properties.Resources;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Commands;

[HelpTopic("zendeskcommand-updateticket")]
[ActionCapability(ActionCapability.UpdateTicket)]
public class ZendeskCommandUpdateTicket : ZendeskCommandBase
{
	private TypifiedText ticketId = new TypifiedText(TypifiedTextType.Text);

	private string comment = string.Empty;

	/// <summary>
	/// Each Use flag below controls whether its paired value is saved, read back and documented. A
	/// value set while its flag is off is not written by Save.
	/// </summary>
	private bool useComment;

	private ZendeskTicketStatus ticketStatus;

	private bool useTicketStatus;

	private ZendeskTicketPriority ticketPriority;

	private bool useTicketPriority;

	private TypifiedDate dueDate = new TypifiedDate(TypifiedDateType.Date);

	private bool useDueDate;

	private TypifiedText agent = new TypifiedText(TypifiedTextType.Text);

	private bool useAgent;

	public TypifiedText TicketId
	{
		get
		{
			return ticketId;
		}
		set
		{
			ticketId = value;
		}
	}

	public string Comment
	{
		get
		{
			return comment;
		}
		set
		{
			comment = value;
		}
	}

	public bool UseComment
	{
		get
		{
			return useComment;
		}
		set
		{
			useComment = value;
		}
	}

	public ZendeskTicketStatus TicketStatus
	{
		get
		{
			return ticketStatus;
		}
		set
		{
			ticketStatus = value;
		}
	}

	public bool UseTicketStatus
	{
		get
		{
			return useTicketStatus;
		}
		set
		{
			useTicketStatus = value;
		}
	}

	public ZendeskTicketPriority TicketPriority
	{
		get
		{
			return ticketPriority;
		}
		set
		{
			ticketPriority = value;
		}
	}

	public bool UseTicketPriority
	{
		get
		{
			return useTicketPriority;
		}
		set
		{
			useTicketPriority = value;
		}
	}

	public TypifiedDate DueDate
	{
		get
		{
			return dueDate;
		}
		set
		{
			dueDate = value;
		}
	}

	public bool UseDueDate
	{
		get
		{
			return useDueDate;
		}
		set
		{
			useDueDate = value;
		}
	}

	public TypifiedText Agent
	{
		get
		{
			return agent;
		}
		set
		{
			agent = value;
		}
	}

	public bool UseAgent
	{
		get
		{
			return useAgent;
		}
		set
		{
			useAgent = value;
		}
	}

	public ZendeskCommandUpdateTicket(ZendeskCommandAction action)
		: base(action)
	{
	}

	public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
	{
		base.ValidateProperties(res, parameters);
		// The ticket id is required in every case, whatever the flags are.
		TicketId.ValidateProperties(res, Resources.IDProperty, isRequired: true, parameters, FirstInput);
		if (UseDueDate)
		{
			// The due date is validated only when it is enabled, so a disabled, invalid due date
			// causes no error.
			DueDate.ValidateProperties(res, Resources.DueDateProperty, isRequired: true, parameters, FirstInput);
		}
		if (UseAgent)
		{
			Agent.ValidateProperties(res, Resources.AgentOptionalProperty, isRequired: true, parameters, FirstInput);
		}
	}

	public override string GetDescription()
	{
		return Resources.ZendeskCmdUpdateTicketDesc;
	}

	/// <summary>
	/// Names are collected from all three typified values regardless of their Use flags.
	/// </summary>
	public override void CollectParameterNames(List<string> refParameterNames)
	{
		TicketId.CollectParameterNames(refParameterNames);
		DueDate.CollectParameterNames(refParameterNames);
		Agent.CollectParameterNames(refParameterNames);
	}

	public override void CollectColumnNames(List<string> refColumnNames)
	{
		TicketId.CollectColumnNames(refColumnNames);
		DueDate.CollectColumnNames(refColumnNames);
		Agent.CollectColumnNames(refColumnNames);
	}

	public override void Read(XElement data)
	{
		// TicketId is read unconditionally, matching Save, which always writes it.
		TicketId.Read(data.Element("TicketId"));
		// Missing flag attributes default to false, so XML without them reads as "no optional
		// changes".
		UseComment = XmlUtil.GetXAttributeBoolValue(data, "UseComment", false);
		UseTicketStatus = XmlUtil.GetXAttributeBoolValue(data, "UseTicketStatus", false);
		UseTicketPriority = XmlUtil.GetXAttributeBoolValue(data, "UseTicketPriority", false);
		UseDueDate = XmlUtil.GetXAttributeBoolValue(data, "UseDueDate", false);
		UseAgent = XmlUtil.GetXAttributeBoolValue(data, "UseAgent", false);
		// A value is read only when its flag is on. Otherwise the property keeps its current
		// value, which on a new instance is the field initializer.
		if (UseComment)
		{
			Comment = XmlUtil.GetXElementValue(data, "Comment", string.Empty);
		}
		if (UseTicketStatus)
		{
			// If the Status attribute is absent, the status defaults to New.
			TicketStatus = XmlUtil.GetXAttributeEnumValue<ZendeskTicketStatus>(data, "Status", ZendeskTicketStatus.New);
		}
		if (UseTicketPriority)
		{
			// If the Priority attribute is absent, the priority defaults to Urgent.
			TicketPriority = XmlUtil.GetXAttributeEnumValue<ZendeskTicketPriority>(data, "Priority", ZendeskTicketPriority.Urgent);
		}
		if (UseDueDate)
		{
			DueDate.Read(data.Element("DueDate"));
		}
		if (UseAgent)
		{
			Agent.Read(data.Element("Agent"));
		}
	}

	public override XElement Save(string name)
	{
		// The ticket id and the first four flags go in through the constructor, and UseAgent is
		// added next. Conditional values are appended after all the flags.
		XElement xElement = new XElement(name, new object[5] { TicketId.Save("TicketId"), XmlUtil.CreateAttribute("UseComment", UseComment), XmlUtil.CreateAttribute("UseTicketStatus", UseTicketStatus), XmlUtil.CreateAttribute("UseTicketPriority", UseTicketPriority), XmlUtil.CreateAttribute("UseDueDate", UseDueDate) });
		xElement.Add(XmlUtil.CreateAttribute("UseAgent", UseAgent));
		if (UseComment)
		{
			// A comment is written as a CDATA element only when it is not empty. An empty comment
			// with UseComment on therefore reads back as Read's default, an empty string.
			XmlUtil.AddCDataElementIfNotEmpty(xElement, "Comment", Comment);
		}
		if (UseTicketStatus)
		{
			xElement.Add(XmlUtil.CreateAttribute("Status", TicketStatus));
		}
		if (UseTicketPriority)
		{
			xElement.Add(XmlUtil.CreateAttribute("Priority", TicketPriority));
		}
		if (UseDueDate)
		{
			xElement.Add(DueDate.Save("DueDate"));
		}
		if (UseAgent)
		{
			xElement.Add(Agent.Save("Agent"));
		}
		return xElement;
	}

	/// <summary>
	/// The typified values are cloned, so the copy does not share them with this instance. Strings,
	/// enums and flags are assigned directly.
	/// </summary>
	public override ZendeskCommandBase Clone(ZendeskCommandAction action)
	{
		return new ZendeskCommandUpdateTicket(action)
		{
			TicketId = TicketId.Clone(),
			Comment = Comment,
			UseComment = UseComment,
			TicketStatus = TicketStatus,
			UseTicketStatus = UseTicketStatus,
			TicketPriority = TicketPriority,
			UseTicketPriority = UseTicketPriority,
			DueDate = DueDate.Clone(),
			UseDueDate = UseDueDate,
			Agent = Agent.Clone(),
			UseAgent = UseAgent
		};
	}

	public override void GenerateDocumentation(Step step, Project proj)
	{
		// The paragraph starts with the resource text, joined directly to the ticket id's raw
		// Value.
		Paragraph paragraph = new Paragraph(Resources.ZendeskCmdUpdateTicketUpdate + TicketId.Value);
		paragraph.AddText(Resources.UsingSharedDataConnector, null);
		paragraph.AddFileName("'" + Action.DataConnectorDefinition.Name + "'");
		paragraph.AddText(".", null);
		if (UseComment)
		{
			paragraph.AddText(Resources.DescriptionZendeskCommandWithCommentAndInternalNote + Comment + "'.", null);
		}
		if (UseTicketStatus)
		{
			paragraph.AddText(Resources.DescriptionZendeskCommandWithStatus + TicketStatus.ToString() + "'.", null);
		}
		if (UseTicketPriority)
		{
			paragraph.AddText(Resources.DescriptionZendeskCommandWithPriority + TicketPriority.ToString() + "'.", null);
		}
		// Due-date text needs both the flag and a value. The date is resolved with the module
		// parameters and the first input.
		if (UseDueDate && DueDate.HasValue)
		{
			paragraph.AddText(Resources.DescriptionZendeskCommandWithDueDate + DueDate.GetDateValue(Action.Module.Parameters, FirstInput) + ".", null);
		}
		if (UseAgent)
		{
			// Agent is joined by string concatenation, so its text comes from its ToString.
			paragraph.AddText(Resources.DescriptionZendeskCommandWithAssignee + Agent + ".", null);
		}
		step.AddParagraph(paragraph);
	}
}
