/*
 * Webhook command that confirms received messages, identified by the values in a named input
 * column, using a chosen confirmation option. The column name must be non-empty to pass
 * validation, and it is reported as a used column. Read and Save use the same two attribute names,
 * so a saved command reads back unchanged. The command always reports side effects.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using System.Xml.Linq;
using Morph.CSContracts.Util;
using System.Collections.Generic;



namespace Morph.CSContracts.Commands
{
    [HelpTopic("incomingwebhooks-confirm")]
    [ActionCapability(ActionCapability.ConfirmWebhook)]
    public class IncomingWebhooksCommandConfirm : IncomingWebhooksCommandBase
    {
        /// <summary>
        /// Starts empty, so validation fails until a column name is set or read.
        /// </summary>
        private string _messageIdsColumnName = string.Empty;
        private WebhookMessagesConfirmationOption _messagesConfirmationOption;

        public IncomingWebhooksCommandConfirm(IncomingWebhooksAction action)
            : base(action)
        {
            

        }


        public string MessageIdsColumnName
        {
            get
            {
                return _messageIdsColumnName;
            }

            set
            {
                _messageIdsColumnName = value;
            }
        }

        public WebhookMessagesConfirmationOption MessagesConfirmationOption
        {
            get
            {
                return _messagesConfirmationOption;
            }

            set
            {
                _messagesConfirmationOption = value;
            }
        }


        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // The column name is the only property checked; the confirmation option needs no
            // check.
            ValidationUtil.ValidateRequiredStringProperty(res, MessageIdsColumnName, nameof(MessageIdsColumnName), false);
        }

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            // The name is added as it stands, even when empty.
            refColumnNames.Add(MessageIdsColumnName);
        }


        /// <summary>
        /// Confirming changes message state on the webhook side, so it counts as a side effect
        /// whatever the settings.
        /// </summary>
        public override bool CausesSideEffects => true;

        public override void Read(XElement data)
        {
            MessageIdsColumnName = XmlUtil.GetXAttributeValue(data, "messageIdsColumnName", true, false);
            // When the attribute is absent the option falls back to Processed.
            MessagesConfirmationOption = XmlUtil.GetXAttributeEnumValue<WebhookMessagesConfirmationOption>(data, "messagesConfirmationOption", WebhookMessagesConfirmationOption.Processed);
        }

        public override XElement Save(string name)
        {
            var res = new XElement(name, new object[] 
			{
				XmlUtil.CreateAttribute("messageIdsColumnName", MessageIdsColumnName),
				XmlUtil.CreateAttribute("messagesConfirmationOption", MessagesConfirmationOption)
			});
						
			return res;
        }

        public override IncomingWebhooksCommandBase Clone(IncomingWebhooksAction action)
        {
           // Both properties are copied onto a new command bound to the given action; the original
           // keeps its own action.
           return new IncomingWebhooksCommandConfirm(action) {MessageIdsColumnName = this.MessageIdsColumnName,MessagesConfirmationOption = this.MessagesConfirmationOption};
        }

        public override void GenerateDocumentation(Step step)
        {
            step.Description.AddText("Sets messages to state: " + ContractsUtil.ColumnName(MessageIdsColumnName) + ".");
            // The option's enum description is lowercased before it goes into the sentence.
            step.Description.AddText("Sets expiration date to: " + EnumUtil.GetEnumDescription(MessagesConfirmationOption).ToLower() + ".");
            

        }
    }
}
