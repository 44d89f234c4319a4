/*
 * Ticket status values, from New at 0 through to Closed at 4.
 */
namespace Morph.CSContracts
{
    public enum ZendeskTicketStatus
    {
        New = 0,
        Open = 1,
        Pending = 2,
        Solved = 3,
        Closed = 4,
    }
}
