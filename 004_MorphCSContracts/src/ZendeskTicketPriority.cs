/*
 * Ticket priority, ordered from Urgent at 0 down to Low at 3.
 */
namespace Morph.CSContracts
{
    public enum ZendeskTicketPriority
    {
        Urgent = 0,
        High = 1,
        Normal = 2,
        Low = 3,
    }
}
