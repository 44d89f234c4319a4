/*
 * Zendesk command that deletes a ticket given a typed ticket id, which can refer to parameters or
 * input columns, and sets what happens when the ticket does not exist. In XML the id is a
 * ticket-id child element and the missing-ticket choice is an attribute. GenerateDocumentation
 * turns both into one sentence.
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
    [HelpTopic("zendeskcommand-deleteticket")]
    [ActionCapability(ActionCapability.DeleteTicket)]
    public class ZendeskCommandDeleteTicket : ZendeskCommandBase
    {
        private TypifiedText _ticketId = new TypifiedText(TypifiedTextType.Text);
        /// <summary>
        /// Starts at the enum's zero value; Read sets Fail when the attribute is absent.
        /// </summary>
        private ZendeskIssueNotExistOption _issueNotExistOption;


        public ZendeskCommandDeleteTicket(ZendeskCommandAction action)
            :
            base(action)
        {
        }


        public TypifiedText TicketId
        {
            get { return _ticketId; }
            set { _ticketId = value; }
        }


        public ZendeskIssueNotExistOption IssueNotExistOption
        {
            get { return _issueNotExistOption; }
            set { _issueNotExistOption = value; }
        }


        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // The id is the only setting checked; the missing-ticket option needs no validation.
            TicketId.ValidateProperties(res, "Ticket Id", true, parameters, this.FirstInput);
        }


        public override string GetDescription()
        {
            return "Delete Ticket";
        }


        public override void CollectParameterNames(List<string> refParameterNames)
        {
            TicketId.CollectParameterNames(refParameterNames);
        }


        public override void CollectColumnNames(List<string> refColumnNames)
        {
            TicketId.CollectColumnNames(refColumnNames);
        }


        public override void Read(XElement data)
        {
            // This element name must match the one Save writes.
            TicketId.Read(data.Element("ticket-id"));
            // A missing attribute gives Fail, which the documentation text below describes as
            // failing module execution.
            IssueNotExistOption = data.GetXAttributeEnumValue("issue-not-exist-option", ZendeskIssueNotExistOption.Fail);
        }


        public override XElement Save(string name)
        {
            var el = new XElement((XName)name,
                TicketId.Save("ticket-id"),
                XmlUtil.CreateAttribute("issue-not-exist-option", this.IssueNotExistOption)
                );

            return el;
        }


        public override ZendeskCommandBase Clone(ZendeskCommandAction action)
        {
            // The id is cloned so the copy is independent; the option is a plain enum.
            return new ZendeskCommandDeleteTicket(action)
            {
                TicketId = TicketId.Clone(),
                IssueNotExistOption = IssueNotExistOption
            };
        }


        public override void GenerateDocumentation(Morph.CSContracts.Documentation.Step step, Project proj)
        {
            // TicketId is concatenated directly, so the text shows its string conversion.
            var p = new Paragraph("Once per row processed, delete ticket, id '" + TicketId + "'");
            p.AddText(" using Zendesk connection ");
            p.AddFileName(this.Action!.DataConnectorDefinition!.Name ?? string.Empty);
            p.AddText(".");
            p.AddText(" If ticket not exists ");
            // Each handled option finishes the sentence, so Warn gives "If ticket not exists then
            // write warning to log and proceed."; any other value adds nothing after the opening
            // clause.
            switch (IssueNotExistOption)
            {
                case ZendeskIssueNotExistOption.Fail:
                    p.AddText("then fail module execution.");
                    break;
                case ZendeskIssueNotExistOption.Warn:
                    p.AddText("then write warning to log and proceed.");
                    break;
                case ZendeskIssueNotExistOption.Ignore:
                    p.AddText("then ignore it and proceed.");
                    break;
                default:
                    break;
            }

            step.AddParagraph(p);
        }
    }
}
