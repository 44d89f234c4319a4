using System.Text.RegularExpressions;

internal static class SharedState
{
    internal static readonly Regex EmailRegex;

    /// <summary>
    /// The address pattern that FunctionsText.emailRegex (ISEMAIL) reads; the default word
    /// separators stand nowhere in the tree and stay unset.
    /// </summary>
    static SharedState()
    {
        EmailRegex = new Regex(Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsText.GetEmailPattern());
    }

    internal static readonly char[] Separators;

    internal static readonly Morph.FSContracts.Cell DefaultCell;

    internal static readonly object LockObject;

    /// <summary>
    /// A plain static int, so concurrent updates need LockObject or interlocked operations.
    /// </summary>
    internal static int Counter;
}
