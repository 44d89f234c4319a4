/*
 * Error that carries a caller-supplied message and shows it with a fixed prefix and a piece of
 * advice appended.
 */
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Errors;

internal sealed class CustomException : Error
{
    public string CustomMessage { get; set; } = string.Empty;
    public CustomException(string customMessage) => CustomMessage = customMessage;

    /// <summary>
    /// Trailing spaces and then trailing periods are trimmed before ". Please…" is appended, so
    /// "Disk full. " becomes "disk full. Please…" with no doubled dot. Null or empty text gives the
    /// no-details message.
    /// </summary>
    public override string Message
    {
        // ReSharper disable once PossibleNullReferenceException
        get => string.IsNullOrEmpty(CustomMessage)
            ? "Exception. No details"
            : "Exception. " + CustomMessage.LowercaseFirst().TrimEnd().TrimEnd('.') + ". Please check your environment, try again and if needed report issue";
    }
}
