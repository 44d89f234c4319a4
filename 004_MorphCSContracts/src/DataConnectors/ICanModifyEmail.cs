/*
 * Marks a connector that modifies email and reports whether moving a message changes its ID.
 */
namespace Morph.CSContracts.DataConnectors
{
    public interface ICanModifyEmail
    {
        bool MessageIdChangesAfterMove { get; }
    }
}
