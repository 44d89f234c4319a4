/*
 * What an import lists from the ticket service: tickets or users.
 */
using System.ComponentModel;

namespace Morph.CSContracts
{
    public enum ZendeskImportMode
    {
        [Description("List tickets")]
        ListTickets = 0,
        [Description("List users")]
        ListUsers = 1,
    }
}
