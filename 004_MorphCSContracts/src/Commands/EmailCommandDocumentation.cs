using Morph.CSContracts.Documentation;
using Morph.CSContracts.Exceptions;

namespace Morph.CSContracts.Commands;

/// <summary>
/// The sentence the e-mail commands add to their documentation about what is done when the operation on a
/// message fails (their FailureOption).
/// </summary>
public static class EmailCommandDocumentation
{
    public static void AddFileExistsOption(this Paragraph paragraph, EmailCommandFailureOption option)
    {
        switch (option)
        {
            case EmailCommandFailureOption.Fail:
                paragraph.AddText(" If the operation fails for a message, the project execution is halted.");
                break;
            case EmailCommandFailureOption.Warn:
                paragraph.AddText(" If the operation fails for a message, a warning is issued and the execution continues.");
                break;
            case EmailCommandFailureOption.AddColumnWithResult:
                paragraph.AddText(" The result of the operation for each message is written to a column.");
                break;
            default:
                throw new UnsupportedEnumValueException(option);
        }
    }
}
