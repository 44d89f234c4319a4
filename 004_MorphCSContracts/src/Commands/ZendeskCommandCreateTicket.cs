/*
 * Zendesk command that creates a ticket from a required comment plus an optional subject, due
 * date, ticket type and assignee, each switched on by its own Use flag. The flags gate validation,
 * XML reading and writing and the documentation text, so a switched-off option is neither checked
 * nor saved even when it holds a value. Subject, due date and assignee are typed values that may
 * refer to parameters or input columns, and they are validated against the action's first input.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Commands
{
    [HelpTopic("zendeskcommand-createticket")]
    [ActionCapability(ActionCapability.CreateTicket)]
    public class ZendeskCommandCreateTicket : ZendeskCommandBase
    {
        private string _comment = string.Empty;
        /// <summary>
        /// Initialised to a text-typed value so the collection and clone methods below can call
        /// into it even while the option is switched off.
        /// </summary>
        private TypifiedText _subject = new TypifiedText(TypifiedTextType.Text);
        private bool _useSubject;
        private TypifiedDate _dueDate = new TypifiedDate(TypifiedDateType.Date);
        private bool _useDueDate;
        /// <summary>
        /// Question is the default, and Read also uses it when the ticket-type attribute is
        /// missing.
        /// </summary>
        private ZendeskTicketType _ticketType = ZendeskTicketType.Question;
        private bool _useTicketType;
        private TypifiedText _agent = new TypifiedText(TypifiedTextType.Text);
        private bool _useAgent;


        public ZendeskCommandCreateTicket(ZendeskCommandAction action)
            : base(action)
        {
        }


        public string Comment
        {
            get { return _comment; }
            set { _comment = value; }
        }


        public TypifiedText Subject
        {
            get { return _subject; }
            set { _subject = value; }
        }


        public bool UseSubject
        {
            get { return _useSubject; }
            set { _useSubject = value; }
        }


        public TypifiedDate DueDate
        {
            get { return _dueDate; }
            set { _dueDate = value; }
        }


        public bool UseDueDate
        {
            get { return _useDueDate; }
            set { _useDueDate = value; }
        }


        public ZendeskTicketType TicketType
        {
            get { return _ticketType; }
            set { _ticketType = value; }
        }


        public bool UseTicketType
        {
            get { return _useTicketType; }
            set { _useTicketType = value; }
        }


        public TypifiedText Agent
        {
            get { return _agent; }
            set { _agent = value; }
        }


        public bool UseAgent
        {
            get { return _useAgent; }
            set { _useAgent = value; }
        }


        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            base.ValidateProperties(res, parameters);

            // Comment is always required; the other fields are checked only when their flag is on.
            ValidationUtil.ValidateRequiredStringProperty(res, Comment, "Comment", false);

            if (UseSubject)
            {
                Subject.ValidateProperties(res, "Subject", true, parameters, this.FirstInput);
            }

            if (UseDueDate)
            {
                DueDate.ValidateProperties(res, "Due Date", true, parameters, this.FirstInput);
            }

            if (UseAgent)
            {
                Agent.ValidateProperties(res, "Agent", true, parameters, this.FirstInput);
            }
        }


        public override string GetDescription()
        {
            return "Create Ticket";
        }


        /// <summary>
        /// Unlike validation and saving, this ignores the Use flags, so references held by a
        /// switched-off option are still reported.
        /// </summary>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            Subject.CollectParameterNames(refParameterNames);
            DueDate.CollectParameterNames(refParameterNames);
            Agent.CollectParameterNames(refParameterNames);
        }


        public override void CollectColumnNames(List<string> refColumnNames)
        {
            Subject.CollectColumnNames(refColumnNames);
            DueDate.CollectColumnNames(refColumnNames);
            Agent.CollectColumnNames(refColumnNames);
        }


        public override void Read(XElement data)
        {
            // Comment is a child element read with an empty default; Save omits it when empty, so
            // an empty comment round-trips.
            Comment = data.GetXElementValue("Comment", string.Empty);

            // Flags are read before the optional parts because they decide which child elements
            // and attributes are looked up.
            UseSubject = data.GetXAttributeBoolValue("use-subject", false);
            UseDueDate = data.GetXAttributeBoolValue("use-due-date", false);
            UseTicketType = data.GetXAttributeBoolValue("use-ticket-type", false);
            UseAgent = data.GetXAttributeBoolValue("use-agent", false);

            if (UseSubject)
            {
                // These child element names must match the ones Save writes.
                Subject.Read(data.Element("subject"));
            }

            if (UseDueDate)
            {
                DueDate.Read(data.Element("due-date"));
            }

            if (UseTicketType)
            {
                TicketType = data.GetXAttributeEnumValue("ticket-type", ZendeskTicketType.Question);
            }

            if (UseAgent)
            {
                Agent.Read(data.Element("agent"));
            }
        }


        public override XElement Save(string name)
        {
            var el = new XElement((XName)name,
                XmlUtil.CreateAttribute("use-subject", this.UseSubject),
                XmlUtil.CreateAttribute("use-due-date", this.UseDueDate),
                XmlUtil.CreateAttribute("use-ticket-type", this.UseTicketType),
                XmlUtil.CreateAttribute("use-agent", this.UseAgent)
                );

            // Stored as CDATA so the free-text comment needs no escaping in the XML; nothing is
            // written when it is empty.
            XmlUtil.AddCDataElementIfNotEmpty(el, "Comment", this.Comment);

            if (UseSubject)
            {
                el.Add(Subject.Save("subject"));
            }
            if (UseDueDate)
            {
                el.Add(DueDate.Save("due-date"));
            }
            if (UseTicketType)
            {
                // Ticket type is an attribute of the command element; XElement.Add files an
                // XAttribute with the other attributes even though it comes after the child
                // elements.
                el.Add(XmlUtil.CreateAttribute("ticket-type", this.TicketType));
            }
            if (UseAgent)
            {
                el.Add(Agent.Save("agent"));
            }

            return el;
        }


        public override ZendeskCommandBase Clone(ZendeskCommandAction action)
        {
            // The typed values are cloned so the copy can be edited without touching this command;
            // flags, comment and ticket type are copied directly.
            return new ZendeskCommandCreateTicket(action)
            {
                Comment = Comment,
                Subject = Subject.Clone(),
                UseSubject = UseSubject,
                DueDate = DueDate.Clone(),
                UseDueDate = UseDueDate,
                TicketType = TicketType,
                UseTicketType = UseTicketType,
                Agent = Agent.Clone(),
                UseAgent = UseAgent
            };
        }


        /// <summary>
        /// Builds one paragraph: with the subject on, it reads "Once per row processed: Create
        /// ticket on Zendesk platform with subject 'X' using comment 'Y' using Zendesk connection
        /// Z."; without it, the prefix runs straight into the comment clause.
        /// </summary>
        public override void GenerateDocumentation(Morph.CSContracts.Documentation.Step step, Project proj)
        {
            var p = new Paragraph("Once per row processed: ");
            if (UseSubject)
            {
                p.AddText("Create ticket on Zendesk platform with subject '" + Subject.Value + "' using ");
            }
            p.AddText("comment '" + Comment + "'");
            p.AddText(" using Zendesk connection ");
            // Needs an action with a data connector definition; a null definition name prints as
            // empty.
            p.AddFileName(this.Action!.DataConnectorDefinition!.Name ?? string.Empty);
            p.AddText(".");
            if (UseDueDate && DueDate.HasValue)
            {
                // The due date is resolved with the module's parameters and the first input, so
                // the action's module must be set here.
                p.AddText(" Ticket due date is set to " + DueDate.GetDateValue(this.Action!.Module!.Parameters, this.FirstInput) + ".");
            }
            if (UseTicketType)
            {
                p.AddText(" Ticket type is set to " + TicketType + ".");
            }
            if (UseAgent)
            {
                // Agent is concatenated directly, so the text shows its string conversion.
                p.AddText(" Ticket assignee is set to " + Agent + ".");
            }

            step.AddParagraph(p);
        }
    }
}
