/*
 * Command to run against the ticket service: create, update or delete a ticket, numbered 0 to 2.
 */
using System.ComponentModel;

namespace Morph.CSContracts
{
    public enum ZendeskCommandType
    {
        [Description("Create ticket")]
        CreateTicket = 0,
        [Description("Update ticket")]
        UpdateTicket = 1,
        [Description("Delete ticket")]
        DeleteTicket = 2,
    }
}
