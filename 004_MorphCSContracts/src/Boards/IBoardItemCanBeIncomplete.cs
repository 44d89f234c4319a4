/*
 * A board item that can be flagged incomplete, paired with a settable configuration error message.
 */
namespace Morph.CSContracts.Boards
{
    public interface IBoardItemCanBeIncomplete
    {
        bool IsIncomplete { get; set; }
        string ConfigurationError { get; set; }
    }
}
