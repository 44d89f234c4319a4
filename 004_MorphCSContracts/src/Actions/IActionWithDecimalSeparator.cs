/*
 * Contract for actions whose decimal separator can be both read and changed.
 */
namespace Morph.CSContracts.Actions
{
    public interface IActionWithDecimalSeparator
    {
        DecimalSeparator DecimalSeparator { get; set; }
    }
}
